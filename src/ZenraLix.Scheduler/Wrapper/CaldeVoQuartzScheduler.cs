/*
 * Wraps a Quartz scheduler so callers can queue triggers built from rule criteria, record each one
 * in the job repository, and then schedule them in one batch. CreateJob or AddTrigger takes a
 * fresh trigger id from the repository. It lets the RuleResolver build the trigger, adds the
 * trigger to the pending set and stores a ClientJobTriggerMap row. Commit then commits the
 * repository and hands the job and the pending triggers to Quartz. The job and the pending
 * triggers live in instance fields, so the queuing calls and Commit must go through the same
 * instance. Every method looks up the scheduler named by the InstanceName app setting and falls
 * back to the default scheduler.
 */
using System;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Interfaces;
using ZenraLix.Scheduler.Repository;
using Quartz;
using Quartz.Impl;
using System.Collections.Generic;
using System.Configuration;
using Quartz.Impl.Matchers;
using ZenraLix.Scheduler.Resolvers;
using ZenraLix.Scheduler.Helpers;
using System.Transactions;

namespace ZenraLix.Scheduler.Wrapper
{
    public class CaldeVoQuartzScheduler : ISchedulerWrapper
    {
        /// <summary>
        /// Reassigned at the start of every method before use, so it carries nothing between calls.
        /// </summary>
        private IScheduler sched;
        /// <summary>
        /// Job shared by every trigger queued before Commit. It is set by the first CreateJob or
        /// AddTrigger and is not reset by Commit, so later calls on this instance keep using it.
        /// </summary>
        private IJobDetail job;
        /// <summary>
        /// Triggers waiting for Commit, which clears this set only after Quartz has scheduled them.
        /// </summary>
        private HashSet<ITrigger> triggerList = new HashSet<ITrigger>();
        /// <summary>
        /// The same repository instance receives the map rows and the Commit call.
        /// </summary>
        private IJobRepository repository;

        public CaldeVoQuartzScheduler()
        {
            repository = new JobsRepository();
        }

        public void CreateJob(RuleResolver scheduleProc, int userId)
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            // StdSchedulerFactory returns null for a name it has no scheduler for, so this falls
            // back to the factory's default scheduler.
            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            // The id is passed to ProcessRule and also stored as the map row's TriggerId, which
            // links the two.
            var triggerId = repository.GetUniqueTriggerId();

            var trigger = scheduleProc.ProcessRule(repository, triggerId);

            // Only the first call builds the job from Criteria.JobType, JobName and GroupName.
            // Later calls on this instance keep the existing job, even if their criteria name a
            // different one.
            if (job == null)
            {
                job = JobBuilder.Create( scheduleProc.Criteria.JobType)
                                .WithIdentity(scheduleProc.Criteria.JobName, scheduleProc.Criteria.GroupName)
                                .Build();
            }

            triggerList.Add(trigger);

            var queryParams = new StringKeyValueCollection();

            // IsRecurring is saved with the map row as a query parameter.
            queryParams.Add("IsRecurring", scheduleProc.Criteria.SchedulingRule.Schedule.IsRecurring);

            // ReservationId from the rule parameters becomes the map row's ReferenceId.
            var reservationId = scheduleProc.Parameters.GetInt("ReservationId");

            var referenceTypeId = scheduleProc.Parameters.GetInt("ReferenceTypeId");

            var map = new ClientJobTriggerMap()
            {
                ClientId = scheduleProc.Criteria.SchedulingRule.ClientId,
                PropertyId = scheduleProc.Criteria.SchedulingRule.PropertyId,
                RuleId = scheduleProc.Criteria.SchedulingRule.RuleId,
                JobName = scheduleProc.Criteria.JobName,
                JobGroup = scheduleProc.Criteria.GroupName,
                TriggerId = triggerId,                
                TriggerName = scheduleProc.Criteria.Name,
                TriggerGroup = scheduleProc.Criteria.TriggerGroupName,
                IsCancelled = false,
                ScheduleId = scheduleProc.Criteria.SchedulingRule.Schedule.ScheduleId,
                UserId = userId,
                ReferenceId = reservationId,
                QueryParams = queryParams,
                ReferenceTypeId = referenceTypeId
            };

            // The map row is written now, but Quartz only sees the trigger after Commit.
            repository.AddClientJobTriggerMap(map);

        }

        public void AddTrigger(RuleResolver scheduleProc, int userId)
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            var triggerId = repository.GetUniqueTriggerId();

            var trigger = scheduleProc.ProcessRule(repository, triggerId);

            // A missing job is loaded from the scheduler by JobName and GroupName, so it must
            // already be stored there. If it is not, job stays null and Commit's Dictionary.Add
            // throws on the null key.
            if( job == null)
                job = sched.GetJobDetail(new JobKey(scheduleProc.Criteria.JobName, scheduleProc.Criteria.GroupName)).GetAwaiter().GetResult();

            triggerList.Add(trigger);

            var queryParams = new StringKeyValueCollection();

            queryParams.Add("IsRecurring", scheduleProc.Criteria.SchedulingRule.Schedule.IsRecurring);

            var reservationId = scheduleProc.Parameters.GetInt("ReservationId");

            var referenceTypeId = scheduleProc.Parameters.GetInt("ReferenceTypeId");

            // Same row as CreateJob builds, so both paths store identical fields.
            var map = new ClientJobTriggerMap()
            {
                ClientId = scheduleProc.Criteria.SchedulingRule.ClientId,
                PropertyId = scheduleProc.Criteria.SchedulingRule.PropertyId,
                RuleId = scheduleProc.Criteria.SchedulingRule.RuleId,
                ScheduleId = scheduleProc.Criteria.SchedulingRule.Schedule.ScheduleId,
                JobName = scheduleProc.Criteria.JobName,
                JobGroup = scheduleProc.Criteria.GroupName,
                TriggerId = triggerId,
                TriggerName = scheduleProc.Criteria.Name,
                TriggerGroup = scheduleProc.Criteria.TriggerGroupName,
                IsCancelled = false,
                UserId = userId,
                ReferenceId = reservationId,
                QueryParams = queryParams,
                ReferenceTypeId = referenceTypeId
            };

            repository.AddClientJobTriggerMap(map);
        }

        public void RemoveTrigger( int triggerId, string triggerName, string groupName, int userId)
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            var trigKey = new TriggerKey( triggerName, groupName );

            // Quartz drops the trigger first, then the repository records the removal for the
            // user. The boolean result of UnscheduleJob is not checked, so an unknown key still
            // reaches the repository call.
            sched.UnscheduleJob( trigKey ).GetAwaiter().GetResult();

            repository.RemoveTrigger(triggerId, userId);
        }

        public void Start()
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            IJobListener jobListener = new MasterJobListener();

            // The listener is matched only to the job named by MasterJobName and JobGroupName, so
            // other jobs produce no execution history.
            IMatcher<JobKey> targetJobKey = KeyMatcher<JobKey>.KeyEquals(new JobKey(ConfigurationManager.AppSettings["MasterJobName"], ConfigurationManager.AppSettings["JobGroupName"]));

            // Registered before Start so that the earliest firings are already recorded.
            sched.ListenerManager.AddJobListener( jobListener, targetJobKey );

            sched.Start().GetAwaiter().GetResult();
        }

        public void Shutdown()
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            // Passing true makes the call wait for running jobs to finish before it returns.
            sched.Shutdown(true).GetAwaiter().GetResult();
        }

        public void Commit()
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();


            var dic = new Dictionary<IJobDetail, IReadOnlyCollection<ITrigger>>();

            // Requires job to be set by an earlier CreateJob or AddTrigger, since Dictionary.Add
            // throws on a null key.
            dic.Add(job, triggerList);

            // The repository is committed before Quartz scheduling. If ScheduleJobs throws, the
            // map rows stay saved and triggerList keeps its triggers for another Commit.
            repository.Commit();

            // With replace set to true, a stored job or trigger with the same key is overwritten
            // instead of raising an error.
            sched.ScheduleJobs(dic, true).GetAwaiter().GetResult();

            triggerList.Clear();

        }



        public StringKeyValueCollection GetTriggerJobData(string triggerName, string groupName)
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            var triggerKey = new TriggerKey(triggerName, groupName);

            var trigger = sched.GetTrigger( triggerKey ).GetAwaiter().GetResult();

            var data = new StringKeyValueCollection();

            // No trigger under the key gives an empty collection. Only the trigger's own
            // JobDataMap is copied, not the job's.
            if (trigger != null)
            {
                foreach (var item in trigger.JobDataMap)
                    data.Add(item.Key, item.Value);
            }

            return data;
        }

        public DateTime GetTriggerFireTime( string triggerName, string groupName)
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // get a scheduler

            sched = schedFact.GetScheduler(ConfigurationManager.AppSettings["InstanceName"]).GetAwaiter().GetResult();

            if (sched == null) sched = schedFact.GetScheduler().GetAwaiter().GetResult();

            var triggerKey = new TriggerKey(triggerName, groupName);

            var trigger = sched.GetTrigger(triggerKey).GetAwaiter().GetResult();

            // DateTime.MinValue signals that no trigger exists under that key.
            if (trigger == null)
                return DateTime.MinValue;

            // Converts the UTC next fire time to the machine's local time. For example, 14:00 UTC
            // on a UTC+2 machine gives 16:00.
            return TimeZone.CurrentTimeZone.ToLocalTime( trigger.GetNextFireTimeUtc().Value.DateTime );
        }
    }
}
