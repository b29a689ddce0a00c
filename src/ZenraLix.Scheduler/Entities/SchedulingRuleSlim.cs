/*
 * Holds a scheduling rule's identity, description, action type and query parameters as plain
 * settable properties.
 */
namespace ZenraLix.Scheduler.Entities
{
    using ZenraLix.Scheduler.Helpers;

    public class SchedulingRuleSlim
    {
        public int RuleId { get; set; }
        public string RuleName { get; set; }
        public string RuleDesc { get; set; }
        public string ActionType { get; set; }

        public StringKeyValueCollection QueryParams { get; set; }
    }
}
