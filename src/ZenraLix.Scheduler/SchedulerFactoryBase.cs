/*
 * Abstract factory pairing a scheduler wrapper with a rule-operation wrapper, implemented by
 * subclasses.
 */
namespace ZenraLix.Scheduler
{
    using ZenraLix.Scheduler.Interfaces;
    
    public abstract class SchedulerFactoryBase
    {
        public abstract ISchedulerWrapper GetScheduler();
        public abstract IRuleWrapper GetRuleOperation();
    }
}
