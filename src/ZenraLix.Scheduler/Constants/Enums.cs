/*
 * Defines the scheduling interval kinds, the on/before/after operators applied to them, and the
 * states recorded for an action run.
 */
namespace ZenraLix.Scheduler
{
    public enum IntervalType
    {
        Seconds = 1,

        Minutes,

        Hours,

        Days,

        DayOfWeek,

        DayOfMonth,

        /// <summary>
        /// None is explicitly zero, so it is the default of an unset IntervalType.
        /// </summary>
        None = 0,
    }

    public enum IntervalOperator
    {
        On = 1,

        Before,

        After,

        None         
    }

    public enum ActionStatus
    {        
        Start = 0,
        
        Completed,
        
        Error
    }
}
