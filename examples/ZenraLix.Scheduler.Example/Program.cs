/*
 * Runs the library end to end for one reservation: it creates a schedule template for the
 * arrival-date rule type and lists the templates, then builds a RuleResolver from criteria and
 * parameters, and has the scheduler create the job, commit and start. It prints the trigger's fire
 * time and data, sleeps until just past that time, reads the reservation's trigger mappings,
 * removes the trigger and shuts down. Every lookup after CreateJob uses the same trigger name and
 * group.
 */
using System;
using System.Configuration;
using System.Threading;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Factories;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Resolvers;
using ZenraLix.Scheduler.Wrapper;

namespace ZenraLix.Scheduler.Example
{
    /// <summary>
    /// What a hotel back end does with the library: a schedule template for the arrival-date rule,
    /// then a trigger for one reservation that runs the rule's action a few seconds later.
    /// </summary>
    public class Program
    {
        const int ClientId = 1001, PropertyId = 1, UserId = 7, ReservationId = 50123, ArrivalDateRuleType = 3;
        const string TriggerGroup = "Reservations";

        public static void Main()
        {
            var factory = new QuartzSchedulerFactory();
            var rules = factory.GetRuleOperation();

            // Seconds, After and an interval of 5 lead RuleResolver.Interval to start the trigger
            // 5 seconds after its reference time, which is the current UTC time here because the
            // criteria set no ThresholdDateUtc.
            var scheduleId = rules.CreateScheduleTemplate(false, ArrivalDateRuleType, ClientId, PropertyId, 0, IntervalType.Seconds, IntervalOperator.After, false, UserId,
                interval: 5, isActive: 1, decisionCriteria: DecisionCriteriaConstants.BasedOnReservationDate);
            Console.WriteLine("Created schedule template {0}", scheduleId);
            foreach (var template in rules.GetSchedule(ClientId, PropertyId, RuleConstants.ReservationArrivalDateRule))
                Console.WriteLine("  template {0}: rule {1} runs {2}, {3} {4} {5}, recurring: {6}", template.ScheduleId, template.Rule.RuleType.RuleTypeName,
                    template.Rule.ActionType, template.IntervalOperator, template.Interval, template.IntervalType, template.IsRecurring);

            // Name carries the reservation id, so each reservation gets its own trigger name in
            // the group; SchedulingRule holds only the keys that RuleResolver.ProcessRule looks
            // the rule up by, and ProcessRule replaces it with the loaded rule.
            var criteria = new ScheduleCriteria
            {
                Name = "Reservation-" + ReservationId,
                TriggerGroupName = TriggerGroup,
                JobName = ConfigurationManager.AppSettings["MasterJobName"],
                GroupName = ConfigurationManager.AppSettings["JobGroupName"],
                JobType = typeof(MasterZenraLixJob),
                SchedulingRule = new SchedulingRule
                {
                    ClientId = ClientId,
                    PropertyId = PropertyId,
                    RuleType = new RuleType { RuleTypeName = RuleConstants.ReservationArrivalDateRule },
                    Schedule = new ScheduleTemplate { ScheduleId = scheduleId }
                }
            };
            // ProcessRule copies these pairs into the trigger's job data before it writes
            // ClientId, PropertyId, TriggerId, RuleId and ActionType, so a pair under one of those
            // keys would be overwritten.
            var resolver = new RuleResolver(criteria, new StringKeyValueCollection { { "UserId", UserId }, { "ReservationId", ReservationId } });

            var scheduler = factory.GetScheduler();
            scheduler.CreateJob(resolver, UserId);
            scheduler.Commit();
            scheduler.Start();

            var fireTime = scheduler.GetTriggerFireTime(criteria.Name, TriggerGroup);
            // criteria.TriggerId stays 0 unless RuleResolver.ProcessRule has run with these
            // criteria and written the id it was given.
            Console.WriteLine("Trigger {0} (id {1}) fires at {2:HH:mm:ss}, with the data:", criteria.Name, criteria.TriggerId, fireTime);
            foreach (var item in scheduler.GetTriggerJobData(criteria.Name, TriggerGroup))
                Console.WriteLine("  {0} = {1}", item.Key, item.Value);

            // Waits two seconds beyond the fire time; for example, a fire time of 10:00:05 read at
            // 10:00:00 gives a sleep of 7 seconds.
            Thread.Sleep(fireTime - DateTime.Now + TimeSpan.FromSeconds(2));
            Console.WriteLine("Fired; GetTriggerFireTime now gives {0}", scheduler.GetTriggerFireTime(criteria.Name, TriggerGroup));

            Console.WriteLine("Trigger mappings of reservation {0}:", ReservationId);
            foreach (var map in rules.GetClientJobTriggerMap(ClientId, PropertyId, scheduleId, ReservationId))
                Console.WriteLine("  trigger {0} {1}/{2} of job {3}/{4}, cancelled: {5}", map.TriggerId, map.TriggerGroup, map.TriggerName, map.JobGroup, map.JobName, map.IsCancelled);

            scheduler.RemoveTrigger(criteria.TriggerId, criteria.Name, TriggerGroup, UserId);
            // Index 0 needs at least one mapping to come back, or this line throws.
            Console.WriteLine("Removed; cancelled: {0}", rules.GetClientJobTriggerMap(ClientId, PropertyId, scheduleId, ReservationId)[0].IsCancelled);

            scheduler.Shutdown();
            Console.WriteLine("Scheduler shut down");
        }
    }
}
