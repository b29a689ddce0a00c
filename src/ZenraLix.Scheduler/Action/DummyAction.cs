namespace ZenraLix.Scheduler.Action
{
    using ZenraLix.Scheduler.Helpers;
    /// <summary>
    /// Does no work, yet Run still logs Started and Completed.
    /// </summary>
    public class DummyAction : ActionBase
    {
        #region implementation

        protected override void ExecuteAction(StringKeyValueCollection parameters)
        {
            // Do not do anything as of now
        }
        #endregion
    }
}
