/*
 * Writes a TriggerExecutionHistory row to the job repository each time Quartz starts or finishes a
 * job this listener is registered for. Each row takes client, property, user and trigger ids from
 * the merged job data map. The trigger name, fire instance id and next fire time come from the
 * execution context.
 */
using Quartz;
using System;
using ZenraLix.Scheduler.Interfaces;
using ZenraLix.Scheduler.Repository;
using ZenraLix.Scheduler.Entities;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;

namespace ZenraLix.Scheduler.Wrapper
{
    public class MasterJobListener : IJobListener
    {
        IJobRepository repository = new JobsRepository();

        /// <summary>
        /// Vetoed runs are not recorded.
        /// </summary>
        public async Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default)
        {
        }

        /// <summary>
        /// These methods contain no await, so the repository calls run synchronously on Quartz's
        /// thread before the task is returned.
        /// </summary>
        public async Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
        {
            // If writing the Started row throws, an Error row carrying that exception is written
            // instead. An exception from that second write is not caught here.
            try
            {
                repository.CreateTriggerExecutionHistory(InstantiateTriggerHistory(context, "Started", null));
            }
            catch( Exception ex)
            {
                repository.CreateTriggerExecutionHistory( InstantiateTriggerHistory(context, "Error", ex ));
            }        
        }

        public async Task JobWasExecuted(IJobExecutionContext context, JobExecutionException jobException, CancellationToken cancellationToken = default)
        {
            // A non-null jobException marks the run as Error with its message and stack trace;
            // otherwise the run is marked Completed.
            if (jobException != null)
            {
                repository.CreateTriggerExecutionHistory(InstantiateTriggerHistory(context, ActionStatus.Error.ToString(), jobException));
            }
            else
            {                
                repository.CreateTriggerExecutionHistory(InstantiateTriggerHistory(context, ActionStatus.Completed.ToString(), null));
            }
            
        }

        public string Name
        {
            // Uses the same MasterJobName setting that the scheduler's Start uses to build the
            // matched job key.
            get { return ConfigurationManager.AppSettings["MasterJobName"]; }
        }

        private TriggerExecutionHistory InstantiateTriggerHistory(IJobExecutionContext context, string status, Exception ex)
        {
            var history = new TriggerExecutionHistory();

            // MergedJobDataMap combines job and trigger data, with trigger values winning on
            // shared keys.
            history.PropertyId = context.MergedJobDataMap.GetInt("PropertyId");

            history.ClientId = context.MergedJobDataMap.GetInt("ClientId");

            history.UserId = context.MergedJobDataMap.GetInt("UserId");

            history.TriggerId = context.MergedJobDataMap.GetInt("TriggerId");

            history.TriggerName = context.Trigger.Key.Name;

            history.Status = status;

            if (ex != null)
                history.ErrorDesc = ex.Message + Environment.NewLine + ex.StackTrace;

            history.Instance = context.FireInstanceId;
            
            // A trigger's last firing has no next fire time, so the field is left unset.
            if( context.NextFireTimeUtc.HasValue )
                history.NextFireTimeUtc = context.NextFireTimeUtc.Value.DateTime;

            return history;
        }
    }
}
