using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Resolvers;

namespace ZenraLix.Scheduler.Interfaces
{
}
