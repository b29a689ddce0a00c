namespace ZenraLix.Scheduler.Interfaces
{
}
