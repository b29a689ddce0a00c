using Quartz;
using System.Threading.Tasks;

namespace ZenraLix.Scheduler.Wrapper
{
    /// <summary>
    /// Base of the Quartz jobs of the scheduler: Quartz runs the job through Execute.
    /// </summary>
    public abstract class ZenraLixJobBase : IJob
    {
        Task IJob.Execute(IJobExecutionContext context)
        {
            Execute(context);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Run the job for the trigger that fired.
        /// </summary>
        public virtual void Execute(IJobExecutionContext context)
        {
        }
    }
}
