/*
 * Concrete factory that returns a new CaldeVoQuartzScheduler and a new RuleOperation on every
 * call, so callers never share an instance through it.
 */
namespace ZenraLix.Scheduler.Factories
{
    using ZenraLix.Scheduler.Interfaces;
    using ZenraLix.Scheduler.Wrapper;
    public class QuartzSchedulerFactory : SchedulerFactoryBase
    {
        public override ISchedulerWrapper GetScheduler()
        {
            return  new CaldeVoQuartzScheduler();
        }

        public override IRuleWrapper GetRuleOperation()
        {
            return new RuleOperation();
        }
    }
}
