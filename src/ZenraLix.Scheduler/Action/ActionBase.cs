/*
 * Runs a scheduled action between status records. Run copies ActionType into ActionName, saves a
 * Started record, calls the subclass's ExecuteAction, then saves a Completed record. If anything
 * in that sequence throws, Run saves an Error record carrying the exception's message and stack
 * trace, and does not rethrow. Each record is filled from values in the parameter collection and
 * saved through a new JobsRepository.
 */
namespace ZenraLix.Scheduler.Action
{
    using Helpers;
    using Entities;
    using Repository;
    using System;
    using ZenraLix.Scheduler.Interfaces;
    public enum ActionStatus
    {
        Start,
        Completed,
        Error
    }
    public abstract class ActionBase : IAction
    {
        /// <summary>
        /// Subclasses do their work here; any exception thrown is caught by Run and recorded as an
        /// Error status.
        /// </summary>
        protected abstract void ExecuteAction(StringKeyValueCollection parameters);

        private void LogAction(ActionStatus status,
            StringKeyValueCollection parameters,
            Exception ex)
        {
            var executionStatus = new ActionExecutionStatus();

            executionStatus.ClientId = parameters.GetInt("ClientId");
            executionStatus.PropertyId = parameters.GetInt("PropertyId");
            executionStatus.ActionName = parameters.GetString("ActionName");
            executionStatus.TriggerName = parameters.GetString("TriggerName");
            executionStatus.UserId = parameters.GetInt("UserId");
            executionStatus.TriggerId = parameters.GetInt("TriggerId");

            if(status == ActionStatus.Start)
            {
                executionStatus.Status = "Started";
            }
            else if(status == ActionStatus.Completed)
            {
                executionStatus.Status = "Completed";
            }
            else if (status == ActionStatus.Error)
            {
                executionStatus.Status = "Error";
                // An Error logged without an exception leaves ErrorDesc at its default.
                if(ex != null)
                    executionStatus.ErrorDesc = ex.Message + Environment.NewLine + ex.StackTrace;
            }
            else
            {
                throw new ArgumentException(string.Format("Invalid status- {0}. Please supply the correct Status.", status.ToString()));
            }

            IJobRepository jobsRepository = new JobsRepository();
            jobsRepository.CreateActionStatus(executionStatus);
        }

        public void Run(StringKeyValueCollection parameters)
        {
            try
            {
                // ActionName has to be set before the Start record is written, because LogAction
                // reads it from the collection.
                parameters.Put("ActionName", parameters.GetString("ActionType"));

                LogAction(ActionStatus.Start, parameters, null);
                ExecuteAction(parameters);
                // This line is reached only when ExecuteAction returns normally, so a failed run
                // has a Started and an Error record but no Completed one.
                LogAction(ActionStatus.Completed, parameters, null);
            }
            catch (Exception ex)
            {
                LogAction(ActionStatus.Error, parameters, ex);
            }
        }
}
}
