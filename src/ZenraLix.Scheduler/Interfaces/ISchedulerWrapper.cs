/*
 * Declares the scheduler façade. It reads a trigger's fire time and job data by trigger and group
 * name, creates jobs and adds or removes triggers for a user, and controls start, shutdown and
 * commit.
 */
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Resolvers;
using System;

namespace ZenraLix.Scheduler.Interfaces
{
    public interface ISchedulerWrapper
    {
        DateTime GetTriggerFireTime( string triggerName, string groupName );        
        StringKeyValueCollection GetTriggerJobData( string triggerName, string groupName );
        void CreateJob(RuleResolver rule, int userId);
        void AddTrigger(RuleResolver rule, int userId);
        void RemoveTrigger(int triggerId, string triggerName, string groupName, int userId);

        void Start();
        void Shutdown();
        void Commit();
    }
}
