/*
 * Tests JobsRepository directly. Seeded rules are found by rule type name, and all of them run the
 * dummy action. A schedule template held for commit is written only by Commit, after which it
 * reads back with an id given by the store and links to its rule for the client.
 */
using System.Linq;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Repository;
using Xunit;

namespace ZenraLix.Scheduler.Tests
{
    public class JobsRepositoryTests
    {
        const string DummyAction = "ZenraLix.Scheduler.Action.DummyAction";

        [Fact]
        public void SeededRulesAreFoundByRuleType()
        {
            var repository = new JobsRepository();

            var rule = repository.GetRule(RuleConstants.RoomChangeRule);
            Assert.Equal((RuleConstants.RoomChangeRule, DummyAction), (rule.RuleName, rule.ActionType));

            var rules = repository.GetAllRules();
            // The test expects one seeded rule for each public field of RuleConstants, so these
            // two counts must move together.
            Assert.Equal(typeof(RuleConstants).GetFields().Length, rules.Count);
            Assert.Contains(rules, r => r.RuleId == rule.RuleId && r.RuleType.RuleTypeName == RuleConstants.RoomChangeRule);
            Assert.All(rules, r => Assert.Equal(DummyAction, r.ActionType));
        }

        [Fact]
        public void TemplateKeptForCommitIsWrittenThenReadWithItsRule()
        {
            var repository = new JobsRepository();
            var clientId = RuleOperationTests.NewClientId();
            var template = new ScheduleTemplate
            {
                ClientId = clientId, PropertyId = 14, IntervalType = IntervalType.Seconds, IntervalOperator = IntervalOperator.After,
                Interval = 30, UserId = 7, QueryParams = new StringKeyValueCollection { { "RuleType", 4 } }
            };

            // Passing true holds the template back: the call returns 0, and the client has no
            // schedules until Commit.
            Assert.Equal(0, repository.CreateScheduleTemplate(template, true));
            Assert.Empty(repository.GetAllSchedules(clientId, 14, RuleConstants.RoomChangeRule));

            repository.Commit();

            var stored = repository.GetScheduleTemplate(true);
            Assert.NotEqual(0, stored.ScheduleId);
            // Commit also writes the new ScheduleId into the original template object.
            Assert.Equal((template.ScheduleId, IntervalType.Seconds, 30), (stored.ScheduleId, stored.IntervalType, stored.Interval));
            var rule = repository.GetRuleWithSchedule(clientId, 14, RuleConstants.RoomChangeRule, stored.ScheduleId);
            Assert.Equal((RuleConstants.RoomChangeRule, DummyAction, clientId), (rule.RuleType.RuleTypeName, rule.ActionType, rule.ClientId));
            // With false, the held template instance itself is returned.
            Assert.Same(template, repository.GetScheduleTemplate(false));
        }
    }
}
