using ZenraLix.Scheduler.Helpers;

namespace ZenraLix.Scheduler.Interfaces
{
    /// <summary>
    /// This interface must be implemented to execute an ation
    /// </summary>
    public interface IAction
    {
        void Run( StringKeyValueCollection parameters );
    }
}
