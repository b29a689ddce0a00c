/*
 * Exercises the rule operation from QuartzSchedulerFactory against the database. Schedule
 * templates are created, listed by client, property and rule type, and updated, with their day
 * flags passed as XML, and bad input is refused. Trigger mappings queued on a JobsRepository
 * appear only after Commit, and are then cancelled and deleted.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Factories;
using ZenraLix.Scheduler.Repository;
using Xunit;

namespace ZenraLix.Scheduler.Tests
{
    public class RuleOperationTests
    {
        /// <summary>
        /// Seeded from the current second count modulo 100000, times 1000. A run started when that
        /// count ends in 12345 hands out 12345001, 12345002 and so on, so runs started in different
        /// seconds draw from separate blocks of 1000 ids. The largest seed, 99999000, still fits in
        /// an int.
        /// </summary>
        static int lastClientId = (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 100000) * 1000;

        /// <summary>A client of its own for each test, so that runs against one database don't meet.</summary>
        internal static int NewClientId() => Interlocked.Increment(ref lastClientId);

        /// <summary>
        /// Serializes a value with XmlSerializer into the XML string that the dayOfWeek and
        /// dayOfMonth parameters take.
        /// </summary>
        internal static string Xml<T>(T days)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, days);
            return writer.ToString();
        }

        [Fact]
        public void CreatedTemplateIsListedWithItsFieldsAndDayFlags()
        {
            var rules = new QuartzSchedulerFactory().GetRuleOperation();
            var clientId = NewClientId();
            var week = new ScheduleDayOfWeek { OnMonday = true, OnFriday = true };
            var month = new ScheduleDayOfMonth { OnDay1 = true, OnDay31 = true };

            // The leading false stores the template at once, since it is listed with no Commit.
            // Rule type 3 is expected back under ReservationArrivalDateRule, and the true before
            // user id 7 comes back as IsRecurring.
            var scheduleId = rules.CreateScheduleTemplate(false, 3, clientId, 11, 0, IntervalType.DayOfWeek, IntervalOperator.On, true, 7,
                hour: 9, min: 30, sec: 15, dayOfWeek: Xml(week), dayOfMonth: Xml(month), isActive: 1, decisionCriteria: DecisionCriteriaConstants.BasedOnCheckInDate);

            // Assert.Single makes sure the fresh client has exactly this one template for property
            // 11 and this rule.
            var template = Assert.Single(rules.GetSchedule(clientId, 11, RuleConstants.ReservationArrivalDateRule));
            Assert.Equal(scheduleId, template.ScheduleId);
            Assert.Equal(RuleConstants.ReservationArrivalDateRule, template.Rule.RuleType.RuleTypeName);
            Assert.Equal((IntervalType.DayOfWeek, IntervalOperator.On, 9, 30, 15, true, 1),
                         (template.IntervalType, template.IntervalOperator, template.Hour, template.Minute, template.Second, template.IsRecurring, template.Active));
            Assert.Equal(DecisionCriteriaConstants.BasedOnCheckInDate, template.DecisionCriteria);
            Assert.True(template.DayOfWeek.OnMonday && template.DayOfWeek.OnFriday && !template.DayOfWeek.OnSunday);
            Assert.True(template.DayOfMonth.OnDay1 && template.DayOfMonth.OnDay31 && !template.DayOfMonth.OnDay15);
            // Flags read back from the stored XML, and the day-of-month row gets a nonzero id of
            // its own.
            Assert.NotEqual(0, template.DayOfMonth.DayOfMonthId);
            Assert.Empty(rules.GetSchedule(clientId, 11, RuleConstants.RoomChangeRule));
        }

        [Fact]
        public void UpdatedTemplateShowsTheChange()
        {
            var rules = new QuartzSchedulerFactory().GetRuleOperation();
            var clientId = NewClientId();
            var scheduleId = rules.CreateScheduleTemplate(false, 1, clientId, 12, 0, IntervalType.Minutes, IntervalOperator.After, false, 7, interval: 5,
                dayOfWeek: Xml(new ScheduleDayOfWeek { OnMonday = true }));
            // UpdateScheduleTemplate needs the rule id, which is read from the listing of the new
            // template.
            var ruleId = rules.GetSchedule(clientId, 12, RuleConstants.ReservationStatusChangeRule).Single().RuleId;

            // The update replaces interval type, operator, recurrence, interval, hour, active
            // state and day flags. Monday ends up cleared because the new XML sets only Sunday.
            rules.UpdateScheduleTemplate(ruleId, clientId, 12, scheduleId, IntervalType.Hours, IntervalOperator.Before, true, 8, interval: 2, hour: 6,
                dayOfWeek: Xml(new ScheduleDayOfWeek { OnSunday = true }), isActive: 1);

            var template = rules.GetSchedule(clientId, 12, RuleConstants.ReservationStatusChangeRule).Single();
            Assert.Equal((IntervalType.Hours, IntervalOperator.Before, 2, 6, true, 1),
                         (template.IntervalType, template.IntervalOperator, template.Interval, template.Hour, template.IsRecurring, template.Active));
            Assert.True(template.DayOfWeek.OnSunday && !template.DayOfWeek.OnMonday);
        }

        [Fact]
        public void GetScheduleWithoutRuleTypeIsRefused()
        {
            var rules = new QuartzSchedulerFactory().GetRuleOperation();

            // A null rule type name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => rules.GetSchedule(1, 1, null));
        }

        [Fact]
        public void TemplateOfUnknownRuleTypeFailsInTheDatabase()
        {
            var rules = new QuartzSchedulerFactory().GetRuleOperation();

            // Rule type 99 has no rule. The database raises the error, so it surfaces as
            // SqlException, and its message names the type.
            var error = Assert.Throws<SqlException>(() => rules.CreateScheduleTemplate(false, 99, NewClientId(), 1, 0, IntervalType.None, IntervalOperator.None, false, 7));
            Assert.Contains("No rule of rule type 99", error.Message);
        }

        [Fact]
        public void CommittedMappingIsListedCancelledAndDeleted()
        {
            var rules = new QuartzSchedulerFactory().GetRuleOperation();
            var clientId = NewClientId();
            var repository = new JobsRepository();
            var triggerIds = new[] { repository.GetUniqueTriggerId(), repository.GetUniqueTriggerId() };
            Assert.NotEqual(triggerIds[0], triggerIds[1]);
            foreach (var (triggerId, reservationId) in triggerIds.Zip(new[] { 501, 502 }))
            {
                var recurring = new Helpers.StringKeyValueCollection { { "IsRecurring", false } };
                repository.AddClientJobTriggerMap(new ClientJobTriggerMap
                {
                    ClientId = clientId, PropertyId = 13, RuleId = 1, ScheduleId = 77, JobName = "Job", JobGroup = "Jobs",
                    TriggerId = triggerId, TriggerName = "Trigger" + triggerId, TriggerGroup = "Triggers", UserId = 7,
                    ReferenceId = reservationId, QueryParams = recurring
                });
            }
            // AddClientJobTriggerMap only queues the mapping, so nothing is listed before Commit.
            Assert.Empty(rules.GetClientJobTriggerMap(clientId, 13, 77));

            repository.Commit();

            // Commit writes the queued mappings and empties ClientTriggerMappings.
            Assert.Empty(repository.ClientTriggerMappings);
            // The listing is expected in the order the mappings were added.
            Assert.Equal(triggerIds, rules.GetClientJobTriggerMap(clientId, 13, 77).Select(map => map.TriggerId));
            // The fourth argument filters by ReferenceId, so 502 picks out the second mapping
            // alone.
            var mapping = Assert.Single(rules.GetClientJobTriggerMap(clientId, 13, 77, 502));
            Assert.Equal((1, "Job", "Jobs", "Trigger" + triggerIds[1], "Triggers", false),
                         (mapping.RuleId, mapping.JobName, mapping.JobGroup, mapping.TriggerName, mapping.TriggerGroup, mapping.IsCancelled));

            // Removing the trigger, here as user 8, marks its mapping cancelled instead of
            // deleting it; the mapping for 501 stays uncancelled.
            repository.RemoveTrigger(triggerIds[1], 8);
            Assert.True(rules.GetClientJobTriggerMap(clientId, 13, 77, 502).Single().IsCancelled);
            Assert.False(rules.GetClientJobTriggerMap(clientId, 13, 77, 501).Single().IsCancelled);

            // Deleting through SqlDataContext removes the row, leaving only the first mapping
            // listed.
            new SqlDataContext().Delete(mapping);
            Assert.Equal(triggerIds[0], rules.GetClientJobTriggerMap(clientId, 13, 77).Single().TriggerId);
        }
    }
}
