/*
 * String constants naming the scheduling rules; several values differ from their constant names,
 * for example ReservationStatusChangeRule holds "ReservationRule".
 */
namespace ZenraLix.Scheduler
{
    /// <summary>
    /// RuleConstants class holds the constant values of Rules. 
    /// </summary>
    public class RuleConstants
    {
        public const string ReservationStatusChangeRule = "ReservationRule";
        public const string ReservationDepartureDateRule = "DepartureDateRule";
        public const string ReservationArrivalDateRule = "ArrivalDateRule";
        public const string RoomChangeRule = "RoomRule";
        public const string RateChangeRule = "RateRule";
        public const string DateChangeRule = "DateRule";
        /// <summary>
        /// Match stored text against these values, not against the member names.
        /// </summary>
        public const string NoRule = "NoRule";
    }
}
