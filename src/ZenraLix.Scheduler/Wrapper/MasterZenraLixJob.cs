/*
 * Implements one Quartz job that dispatches to a configured action. After the base step runs, it
 * copies every merged job-data entry into a StringKeyValueCollection and adds the trigger's name.
 * It then loads the assembly named by the ActionAssembly setting and creates the type named by
 * ActionType. Finally it passes that collection to the instance's Run method.
 */
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Interfaces;
using Quartz;
using System;
using System.Configuration;
using System.Reflection;

namespace ZenraLix.Scheduler.Wrapper
{
    /// <summary>
    /// Quartz stores changes to the job's JobDataMap after each run, so later runs see them.
    /// </summary>
    [PersistJobDataAfterExecution]
    public class MasterZenraLixJob : ZenraLixJobBase
    {
        public override void Execute(IJobExecutionContext context)
        {
            base.Execute(context);

            var actionType = context.MergedJobDataMap.GetString("ActionType");

            var data = new StringKeyValueCollection();

            // MergedJobDataMap combines job and trigger data, and trigger values win on a shared
            // key.
            foreach (var item in context.MergedJobDataMap)
                data.Add(item.Key, item.Value);

            // add trigger name in the collection, any 'execute' methon of assembly can perform specified actions as per their designed
            
            data.Add( "TriggerName", context.Trigger.Key.Name);

            var executeThis = Assembly.LoadFrom(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ActionAssembly"])).GetType(actionType);

            var instance = Activator.CreateInstance(executeThis) as IAction;

            instance.Run(data);
            
        }
    }
}
