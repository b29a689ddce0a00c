/*
 * Checks how RuleResolver turns a stored schedule template into a Quartz trigger. The Resolve
 * helper stores the template for a fresh client, points the criteria at it by schedule id only,
 * and returns what ProcessRule builds. The cases cover interval offsets before, after and on the
 * threshold, the time of day for day intervals, recurring repeats, flagged weekdays and days of
 * month, and a missing threshold.
 */
using System;
using Quartz;
using Quartz.Impl.Triggers;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Repository;
using ZenraLix.Scheduler.Resolvers;
using Xunit;

namespace ZenraLix.Scheduler.Tests
{
    public class RuleResolverTests
    {
        /// <summary>A Tuesday.</summary>
        static readonly DateTime Threshold = new DateTime(2026, 3, 10, 14, 45, 20, DateTimeKind.Utc);

        /// <summary>Stores the template for RateRule and resolves the trigger that it times.</summary>
        static ITrigger Resolve(ScheduleTemplate template, DateTime? threshold = null)
        {
            var repository = new JobsRepository();
            var clientId = RuleOperationTests.NewClientId();
            template.ClientId = clientId;
            template.PropertyId = 31;
            template.QueryParams = new StringKeyValueCollection { { "RuleType", 5 } };
            // Stored at once because of false. The criteria carry only this schedule id, so
            // ProcessRule reads the interval settings through the repository it is given.
            var scheduleId = repository.CreateScheduleTemplate(template, false);
            var criteria = new ScheduleCriteria
            {
                Name = "resolve-" + clientId,
                TriggerGroupName = "Reservations",
                JobName = "Job",
                GroupName = "Jobs",
                ThresholdDateUtc = threshold,
                SchedulingRule = new SchedulingRule
                {
                    ClientId = clientId,
                    PropertyId = 31,
                    RuleType = new RuleType { RuleTypeName = RuleConstants.RateChangeRule },
                    Schedule = new ScheduleTemplate { ScheduleId = scheduleId }
                }
            };
            var trigger = new RuleResolver(criteria, new StringKeyValueCollection { { "UserId", 7 } }).ProcessRule(repository, 4242);
            // ProcessRule records the trigger id 4242 in the criteria and keeps the schedule id
            // unchanged.
            Assert.Equal((scheduleId, 4242), (criteria.SchedulingRule.Schedule.ScheduleId, criteria.TriggerId));
            return trigger;
        }

        /// <summary>
        /// Before subtracts the interval, After adds it and On ignores it: 30 seconds before gives
        /// -30, 5 minutes after gives +300, and 3 hours on gives 0.
        /// </summary>
        [Theory]
        [InlineData(IntervalType.Seconds, IntervalOperator.Before, 30, -30)]
        [InlineData(IntervalType.Minutes, IntervalOperator.After, 5, 5 * 60)]
        [InlineData(IntervalType.Hours, IntervalOperator.On, 3, 0)]
        public void IntervalIsTakenBeforeOrAfterTheReferenceAndFiresOnce(IntervalType type, IntervalOperator operation, int interval, int offsetSeconds)
        {
            var trigger = (ISimpleTrigger)Resolve(new ScheduleTemplate { IntervalType = type, IntervalOperator = operation, Interval = interval }, Threshold);

            Assert.Equal(Threshold.AddSeconds(offsetSeconds), trigger.StartTimeUtc.UtcDateTime);
            // Without IsRecurring the trigger fires once, with no repeats.
            Assert.Equal(0, trigger.RepeatCount);
        }

        [Fact]
        public void DaysTakeTheTimeOfDayThatIsSet()
        {
            var trigger = Resolve(new ScheduleTemplate { IntervalType = IntervalType.Days, IntervalOperator = IntervalOperator.After, Interval = 2, Hour = 9, Minute = 30 }, Threshold);

            // The fire time is two days after the threshold. Hour and minute are replaced by 9 and
            // 30, while the threshold's 20 seconds stay.
            Assert.Equal(new DateTime(2026, 3, 12, 9, 30, 20), trigger.StartTimeUtc.UtcDateTime);
        }

        [Fact]
        public void RecurringIntervalRepeatsEveryInterval()
        {
            var trigger = (ISimpleTrigger)Resolve(new ScheduleTemplate { IntervalType = IntervalType.Minutes, IntervalOperator = IntervalOperator.After, Interval = 10, IsRecurring = true }, Threshold);

            Assert.Equal(Threshold.AddMinutes(10), trigger.StartTimeUtc.UtcDateTime);
            // A recurring interval still first fires a full interval after the threshold, then
            // repeats every 10 minutes without end.
            Assert.Equal((TimeSpan.FromMinutes(10), SimpleTriggerImpl.RepeatIndefinitely), (trigger.RepeatInterval, trigger.RepeatCount));
        }

        [Fact]
        public void RecurringDayOfWeekFiresOnEachFlaggedDay()
        {
            var trigger = Resolve(new ScheduleTemplate
            {
                IntervalType = IntervalType.DayOfWeek, IsRecurring = true, Hour = 8,
                DayOfWeekXml = RuleOperationTests.Xml(new ScheduleDayOfWeek { OnMonday = true, OnFriday = true })
            }, Threshold);

            // From the Tuesday threshold, the first fire after the start is Friday at 08:00:00,
            // three days on, and the next is Monday at 08:00:00. The unset minute and the seconds
            // come out as 0.
            var first = trigger.GetFireTimeAfter(trigger.StartTimeUtc).Value;
            Assert.Equal(new DateTime(2026, 3, 13, 8, 0, 0), first.UtcDateTime);
            Assert.Equal(new DateTime(2026, 3, 16, 8, 0, 0), trigger.GetFireTimeAfter(first).Value.UtcDateTime);
        }

        [Fact]
        public void DayOfMonthOnceFiresAtTheFirstFlaggedDayAfterTheReference()
        {
            var trigger = (ISimpleTrigger)Resolve(new ScheduleTemplate
            {
                IntervalType = IntervalType.DayOfMonth, Hour = 6, Minute = 30,
                DayOfMonthXml = RuleOperationTests.Xml(new ScheduleDayOfMonth { OnDay1 = true, OnDay15 = true })
            }, Threshold);

            // The threshold's day of month lies between 1 and 15, so day 1 is passed over and the
            // 15th at 06:30:00 is chosen, once.
            Assert.Equal(new DateTime(2026, 3, 15, 6, 30, 0), trigger.StartTimeUtc.UtcDateTime);
            Assert.Equal(0, trigger.RepeatCount);
        }

        [Fact]
        public void NoThresholdMeansNow()
        {
            var before = DateTimeOffset.UtcNow;
            var trigger = Resolve(new ScheduleTemplate { IntervalType = IntervalType.None, IntervalOperator = IntervalOperator.None });

            // With no ThresholdDateUtc the reference is the current time, and None adds no offset,
            // so the start falls between the two clock reads.
            Assert.InRange(trigger.StartTimeUtc, before, DateTimeOffset.UtcNow);
        }
    }
}
