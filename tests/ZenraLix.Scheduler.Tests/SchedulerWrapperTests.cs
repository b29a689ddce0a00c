/*
 * Drives ISchedulerWrapper from QuartzSchedulerFactory end to end. Each test stores a template
 * that fires a set number of seconds after a reference time, then builds a RuleResolver for one
 * reservation. It then checks the scheduler's fire times, the trigger's job data and the stored
 * trigger mappings. Each test commits after CreateJob or AddTrigger, while RemoveTrigger is
 * checked with no Commit after it. Two tests read the Postgres execution tables to see that a
 * fired or throwing action logs its Started, Completed or Error rows under its trigger id.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Factories;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Interfaces;
using ZenraLix.Scheduler.Resolvers;
using ZenraLix.Scheduler.Wrapper;
using Xunit;

namespace ZenraLix.Scheduler.Tests
{
    /// <summary>The jobs of ISchedulerWrapper; one class, as they share the process's Quartz scheduler.</summary>
    public class SchedulerWrapperTests
    {
        const int PropertyId = 21, UserId = 7;
        readonly QuartzSchedulerFactory factory = new QuartzSchedulerFactory();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own client and
        /// therefore its own templates and mappings.
        /// </summary>
        readonly int clientId = RuleOperationTests.NewClientId();

        /// <summary>A template of RoomRule that fires the given seconds after the reference, and a resolver for one reservation.</summary>
        RuleResolver Resolver(string triggerName, int reservationId, int afterSeconds = 3600, DateTime? threshold = null)
        {
            // Rule type 4 is the one the criteria name as RoomChangeRule. The template is stored
            // at once and is not recurring.
            var scheduleId = factory.GetRuleOperation().CreateScheduleTemplate(false, 4, clientId, PropertyId, 0, IntervalType.Seconds, IntervalOperator.After, false, UserId, interval: afterSeconds);
            // JobName and GroupName come from app settings, so every resolver here names the same
            // master job.
            var criteria = new ScheduleCriteria
            {
                Name = triggerName,
                TriggerGroupName = "Reservations",
                JobName = ConfigurationManager.AppSettings["MasterJobName"],
                GroupName = ConfigurationManager.AppSettings["JobGroupName"],
                JobType = typeof(MasterZenraLixJob),
                ThresholdDateUtc = threshold,
                SchedulingRule = new SchedulingRule
                {
                    ClientId = clientId,
                    PropertyId = PropertyId,
                    RuleType = new RuleType { RuleTypeName = RuleConstants.RoomChangeRule },
                    Schedule = new ScheduleTemplate { ScheduleId = scheduleId }
                }
            };
            // UserId and ReservationId travel into the trigger's job data, as the create test
            // reads back.
            return new RuleResolver(criteria, new StringKeyValueCollection { { "UserId", UserId }, { "ReservationId", reservationId } });
        }

        /// <summary>
        /// Counts rows for one trigger id, bound to the $1 placeholder. count(*) comes back from
        /// Postgres as a bigint, hence the cast to long.
        /// </summary>
        static long Count(string sql, int triggerId)
        {
            using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["SchedulingPostgres"].ConnectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue(triggerId);
                    return (long)command.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void CreatedJobIsScheduledAtTheTemplatesTimeAndMapped()
        {
            var scheduler = factory.GetScheduler();
            // A threshold a day ahead keeps the fire time in the future.
            var threshold = DateTime.UtcNow.AddDays(1);
            var resolver = Resolver("create-" + clientId, 601, 90, threshold);

            scheduler.CreateJob(resolver, UserId);
            scheduler.Commit();

            // GetTriggerFireTime answers in local time, hence ToLocalTime. The expected time is
            // the threshold plus 90 seconds, within one second.
            Assert.Equal(threshold.AddSeconds(90).ToLocalTime(), scheduler.GetTriggerFireTime("create-" + clientId, "Reservations"), TimeSpan.FromSeconds(1));
            var data = scheduler.GetTriggerJobData("create-" + clientId, "Reservations");
            // The job data joins the criteria's client and property, the resolver's parameters,
            // and the trigger id that resolving assigned.
            Assert.Equal((clientId, PropertyId, UserId, 601, resolver.Criteria.TriggerId), (data.GetInt("ClientId"), data.GetInt("PropertyId"), data.GetInt("UserId"), data.GetInt("ReservationId"), data.GetInt("TriggerId")));
            Assert.Equal(("ZenraLix.Scheduler.Action.DummyAction", resolver.Criteria.SchedulingRule.RuleId), (data.GetString("ActionType"), data.GetInt("RuleId")));
            // The mapping is filed under the template's schedule id, with reservation 601 as its
            // reference.
            var mapping = Assert.Single(factory.GetRuleOperation().GetClientJobTriggerMap(clientId, PropertyId, resolver.Criteria.SchedulingRule.Schedule.ScheduleId, 601));
            Assert.Equal((resolver.Criteria.TriggerId, "create-" + clientId, ConfigurationManager.AppSettings["MasterJobName"], false),
                         (mapping.TriggerId, mapping.TriggerName, mapping.JobName, mapping.IsCancelled));
        }

        [Fact]
        public void AddedTriggerJoinsTheJob()
        {
            var scheduler = factory.GetScheduler();
            scheduler.CreateJob(Resolver("first-" + clientId, 611), UserId);
            scheduler.Commit();

            var second = Resolver("second-" + clientId, 612);
            // AddTrigger attaches a second trigger to the job already committed, in a batch of its
            // own.
            scheduler.AddTrigger(second, UserId);
            scheduler.Commit();

            // DateTime.MinValue is what GetTriggerFireTime returns for a trigger that does not
            // exist.
            Assert.NotEqual(DateTime.MinValue, scheduler.GetTriggerFireTime("first-" + clientId, "Reservations"));
            Assert.NotEqual(DateTime.MinValue, scheduler.GetTriggerFireTime("second-" + clientId, "Reservations"));
            Assert.Single(factory.GetRuleOperation().GetClientJobTriggerMap(clientId, PropertyId, second.Criteria.SchedulingRule.Schedule.ScheduleId, 612));

            // the next batch's Commit schedules that batch alone: a trigger removed since stays gone
            scheduler.RemoveTrigger(second.Criteria.TriggerId, "second-" + clientId, "Reservations", UserId);
            scheduler.AddTrigger(Resolver("third-" + clientId, 613), UserId);
            scheduler.Commit();
            Assert.Equal(DateTime.MinValue, scheduler.GetTriggerFireTime("second-" + clientId, "Reservations"));
            Assert.NotEqual(DateTime.MinValue, scheduler.GetTriggerFireTime("third-" + clientId, "Reservations"));
        }

        [Fact]
        public void RemovedTriggerIsGoneAndItsMappingCancelled()
        {
            var scheduler = factory.GetScheduler();
            var resolver = Resolver("remove-" + clientId, 621);
            scheduler.CreateJob(resolver, UserId);
            scheduler.Commit();

            // No Commit follows, so the removal is expected to show at once in the scheduler and
            // in the mapping.
            scheduler.RemoveTrigger(resolver.Criteria.TriggerId, "remove-" + clientId, "Reservations", UserId);

            Assert.Equal(DateTime.MinValue, scheduler.GetTriggerFireTime("remove-" + clientId, "Reservations"));
            Assert.Empty(scheduler.GetTriggerJobData("remove-" + clientId, "Reservations"));
            Assert.True(factory.GetRuleOperation().GetClientJobTriggerMap(clientId, PropertyId, resolver.Criteria.SchedulingRule.Schedule.ScheduleId, 621).Single().IsCancelled);
        }

        [Fact]
        public void StartedSchedulerRunsTheActionAndLogsTheTrigger()
        {
            // a host program runs from any folder: ActionAssembly names the library beside it
            Directory.SetCurrentDirectory(Path.GetTempPath());
            var scheduler = factory.GetScheduler();
            // Fires one second after now, since no threshold is given.
            var resolver = Resolver("fire-" + clientId, 631, 1);
            scheduler.CreateJob(resolver, UserId);
            scheduler.Commit();
            var triggerId = resolver.Criteria.TriggerId;

            scheduler.Start();
            // Polls every 100 ms, at most 150 times (about 15 seconds), until the trigger's
            // history shows Completed; Shutdown follows either way.
            for (var waited = 0; waited < 150 && Count("SELECT count(*) FROM schedule_trigger_execution_history WHERE trigger_id = $1 AND status = 'Completed'", triggerId) == 0; waited++)
                Thread.Sleep(100);
            scheduler.Shutdown();

            Assert.Equal(1, Count("SELECT count(*) FROM schedule_action_execution WHERE trigger_id = $1 AND status = 'Started' AND action_name = 'ZenraLix.Scheduler.Action.DummyAction'", triggerId));
            // The logged trigger name is the one given, 'fire-' plus the client id, and the user
            // is 7.
            Assert.Equal(1, Count("SELECT count(*) FROM schedule_action_execution WHERE trigger_id = $1 AND status = 'Completed' AND trigger_name = 'fire-' || client_id AND user_id = 7", triggerId));
            Assert.Equal(1, Count("SELECT count(*) FROM schedule_trigger_execution_history WHERE trigger_id = $1 AND status = 'Started'", triggerId));
            Assert.Equal(1, Count("SELECT count(*) FROM schedule_trigger_execution_history WHERE trigger_id = $1 AND status = 'Completed'", triggerId));
        }

        class FailingAction : Action.ActionBase
        {
            protected override void ExecuteAction(StringKeyValueCollection parameters)
            {
                // The message is 6013 characters long: "Room ", 6000 nines, then " is gone".
                throw new InvalidOperationException("Room " + new string('9', 6000) + " is gone");
            }
        }

        [Fact]
        public void ActionThatThrowsLogsErrorWithItsMessage()
        {
            // The client id generator is reused to get a new number to use as the trigger id.
            var triggerId = RuleOperationTests.NewClientId();
            IAction action = new FailingAction();

            // Run is not expected to throw: the assertions below show it logs the action's
            // exception instead.
            action.Run(new StringKeyValueCollection { { "TriggerId", triggerId }, { "ActionType", "FailingAction" } });

            Assert.Equal(1, Count("SELECT count(*) FROM schedule_action_execution WHERE trigger_id = $1 AND status = 'Started'", triggerId));
            // The pattern needs " is gone" after the run of nines, so the stored description must
            // keep the long message through to its end.
            Assert.Equal(1, Count("SELECT count(*) FROM schedule_action_execution WHERE trigger_id = $1 AND status = 'Error' AND error_desc LIKE 'Room 9%9 is gone%'", triggerId));
            Assert.Equal(0, Count("SELECT count(*) FROM schedule_action_execution WHERE trigger_id = $1 AND status = 'Completed'", triggerId));
        }
    }
}
