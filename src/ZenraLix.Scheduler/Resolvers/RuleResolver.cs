/*
 * Turns a rule's keys into a Quartz trigger. ProcessRule loads the full rule and its schedule
 * template from the repository and stores it and the trigger id back into the criteria. It fills
 * the job data from the caller's parameters and the rule, and takes the trigger's and job's names
 * from the criteria. Schedule then times the trigger by IntervalType: an offset from a UTC
 * reference with an optional fixed repeat through Interval, or a UTC cron expression for
 * day-of-week and day-of-month templates; other types fire once at the reference.
 */
using Quartz;
using System;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Interfaces;

namespace ZenraLix.Scheduler.Resolvers
{
    /// <summary>
    /// RuleResolver class turns a scheduling rule and its schedule template into a Quartz trigger.
    /// </summary>
    public class RuleResolver
    {
        #region Data Members

        /// <summary>
        /// ProcessRule writes SchedulingRule and TriggerId back into this object, so the caller's
        /// criteria show the loaded rule afterward.
        /// </summary>
        private ScheduleCriteria _Criteria;
        private StringKeyValueCollection _Parameters;

        #endregion

        #region Constructor

        /// <param name="criteria">Job, trigger and rule keys (ClientId, PropertyId, RuleType.RuleTypeName, Schedule.ScheduleId)</param>
        /// <param name="parameters">Data handed to the action, e.g. UserId and ReservationId</param>
        public RuleResolver(ScheduleCriteria criteria, StringKeyValueCollection parameters)
        {
            _Criteria = criteria;
            _Parameters = parameters;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Schedule Criteria
        /// </summary>
        public ScheduleCriteria Criteria
        {
            get
            {
                return _Criteria;
            }
        }

        /// <summary>
        /// Parameters of the trigger
        /// </summary>
        public StringKeyValueCollection Parameters
        {
            get
            {
                return _Parameters;
            }
        }

        #endregion

        #region GeneralMethods

        /// <summary>
        /// Load the rule with its schedule template and build the trigger that it times.
        /// </summary>
        public ITrigger ProcessRule(IJobRepository repository, int triggerId)
        {
            var keys = _Criteria.SchedulingRule;
            // keys.RuleType and keys.Schedule must be set, or this throws before the repository is
            // called.
            _Criteria.SchedulingRule = repository.GetRuleWithSchedule(keys.ClientId, keys.PropertyId, keys.RuleType.RuleTypeName, keys.Schedule.ScheduleId);
            _Criteria.TriggerId = triggerId;

            var rule = _Criteria.SchedulingRule;
            var data = new JobDataMap();
            // Parameters go in first, so the rule fields written below replace any parameter with
            // the same key.
            foreach (var item in _Parameters)
                data[item.Key] = item.Value;
            data["ClientId"] = rule.ClientId;
            data["PropertyId"] = rule.PropertyId;
            data["TriggerId"] = triggerId;
            data["RuleId"] = rule.RuleId;
            data["ActionType"] = rule.ActionType;

            var trigger = TriggerBuilder.Create()
                                        .WithIdentity(_Criteria.Name, _Criteria.TriggerGroupName)
                                        .ForJob(_Criteria.JobName, _Criteria.GroupName)
                                        .UsingJobData(data);

            // SpecifyKind relabels the value as UTC without converting it, so ThresholdDateUtc
            // must already hold a UTC time.
            var reference = DateTime.SpecifyKind(_Criteria.ThresholdDateUtc ?? DateTime.UtcNow, DateTimeKind.Utc);

            return Schedule(trigger, rule.Schedule, reference).Build();
        }

        private static TriggerBuilder Schedule(TriggerBuilder trigger, ScheduleTemplate schedule, DateTime reference)
        {
            switch (schedule.IntervalType)
            {
                case IntervalType.Seconds:
                    return Interval(trigger, schedule, reference, TimeSpan.FromSeconds(schedule.Interval));
                case IntervalType.Minutes:
                    return Interval(trigger, schedule, reference, TimeSpan.FromMinutes(schedule.Interval));
                case IntervalType.Hours:
                    return Interval(trigger, schedule, reference, TimeSpan.FromHours(schedule.Interval));
                case IntervalType.Days:
                    return Interval(trigger, schedule, reference, TimeSpan.FromDays(schedule.Interval));
                case IntervalType.DayOfWeek:
                case IntervalType.DayOfMonth:
                    // The expression is evaluated in UTC, so the template's Hour, Minute and
                    // Second are UTC times.
                    var expression = new CronExpression(new CronExpressionBuilder(schedule).BuildExpression()) { TimeZone = TimeZoneInfo.Utc };
                    if (schedule.IsRecurring)
                        return trigger.WithSchedule(CronScheduleBuilder.CronSchedule(expression)).StartAt(new DateTimeOffset(reference));
                    // Fires once at the first match after the reference; for example, MON,FRI at
                    // 09:00 with a Wednesday 10:00 reference gives Friday 09:00. GetTimeAfter
                    // gives null when nothing matches, and Value then throws.
                    return trigger.StartAt(expression.GetTimeAfter(new DateTimeOffset(reference)).Value);
                default:
                    return trigger.StartAt(new DateTimeOffset(reference));
            }
        }

        /// <summary>
        /// Fires the interval before or after the reference (at it for On and None), every interval when recurring.
        /// </summary>
        private static TriggerBuilder Interval(TriggerBuilder trigger, ScheduleTemplate schedule, DateTime reference, TimeSpan interval)
        {
            // For example, a 10:00:00 reference with a 5-second interval starts at 10:00:05 for
            // After and at 09:59:55 for Before.
            var start = reference;
            if (schedule.IntervalOperator == IntervalOperator.Before)
                start = reference - interval;
            else if (schedule.IntervalOperator == IntervalOperator.After)
                start = reference + interval;

            // Days keeps the shifted date but takes the time of day from the template, falling
            // back part by part and dropping fractions of a second; Tuesday 14:20:10, After, 2
            // days and Hour 9 give Thursday 09:20:10.
            if (schedule.IntervalType == IntervalType.Days)
                start = start.Date.Add(new TimeSpan(schedule.Hour ?? start.Hour, schedule.Minute ?? start.Minute, schedule.Second ?? start.Second));

            trigger.StartAt(new DateTimeOffset(start));
            if (schedule.IsRecurring)
                trigger.WithSimpleSchedule(simple => simple.WithInterval(interval).RepeatForever());
            return trigger;
        }

        #endregion
    }
}
