/*
 * Holds a monthly schedule's chosen days as one independent boolean per day number from 1 through
 * 31, alongside an identifier. Any combination can be set, including none or all.
 */
namespace ZenraLix.Scheduler.Entities
{
    public class ScheduleDayOfMonth
    {
        public int DayOfMonthId { get; set; }
        public bool OnDay1 { get; set; }
        public bool OnDay2 { get; set; }
        public bool OnDay3 { get; set; }
        public bool OnDay4 { get; set; }
        public bool OnDay5 { get; set; }
        public bool OnDay6 { get; set; }
        public bool OnDay7 { get; set; }
        public bool OnDay8 { get; set; }
        public bool OnDay9 { get; set; }
        public bool OnDay10 { get; set; }
        public bool OnDay11 { get; set; }
        public bool OnDay12 { get; set; }
        public bool OnDay13 { get; set; }
        public bool OnDay14 { get; set; }
        public bool OnDay15 { get; set; }
        public bool OnDay16 { get; set; }
        public bool OnDay17 { get; set; }
        public bool OnDay18 { get; set; }
        public bool OnDay19 { get; set; }
        public bool OnDay20 { get; set; }
        public bool OnDay21 { get; set; }
        public bool OnDay22 { get; set; }
        public bool OnDay23 { get; set; }
        public bool OnDay24 { get; set; }
        public bool OnDay25 { get; set; }
        public bool OnDay26 { get; set; }
        public bool OnDay27 { get; set; }
        public bool OnDay28 { get; set; }
        public bool OnDay29 { get; set; }
        public bool OnDay30 { get; set; }
        /// <summary>
        /// The class does no calendar checks, so days 29 to 31 can be flagged even though some
        /// months lack them.
        /// </summary>
        public bool OnDay31 { get; set; }
    }
}
