/*
 * Turns the time and day flags of a schedule template into a Quartz cron expression, reading the
 * flags by reflection from bool properties named after each weekday or day of the month.
 */
using System.Linq;
using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Interfaces;

namespace ZenraLix.Scheduler.Resolvers
{
    /// <summary>
    /// Builds the Quartz cron expression of a DayOfWeek or DayOfMonth schedule template:
    /// at its Hour:Minute:Second on each day it flags.
    /// </summary>
    public class CronExpressionBuilder : IExpressionBuilder
    {
        #region Data Members

        private static readonly string[] WeekDays = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };

        private readonly ScheduleTemplate _Schedule;

        #endregion

        #region Constructor

        public CronExpressionBuilder(ScheduleTemplate schedule)
        {
            _Schedule = schedule;
        }

        #endregion

        #region GeneralMethods

        public string BuildExpression()
        {
            // Unset time parts count as 0; for example Hour 9, Minute 30 with OnMonday and
            // OnFriday give "0 30 9 ? * MON,FRI", and OnDay1 with OnDay15 give "0 30 9 1,15 * ?".
            var time = string.Format("{0} {1} {2}", _Schedule.Second ?? 0, _Schedule.Minute ?? 0, _Schedule.Hour ?? 0);

            if (_Schedule.IntervalType == IntervalType.DayOfWeek)
            {
                var days = WeekDays.Where(day => Flagged(_Schedule.DayOfWeek, "On" + day))
                                   .Select(day => day.Substring(0, 3).ToUpperInvariant());
                return string.Format("{0} ? * {1}", time, string.Join(",", days));
            }

            // Every interval type other than DayOfWeek takes this branch.
            var monthDays = Enumerable.Range(1, 31).Where(day => Flagged(_Schedule.DayOfMonth, "OnDay" + day));
            return string.Format("{0} {1} * ?", time, string.Join(",", monthDays));
        }

        private static bool Flagged(object days, string flag)
        {
            // Throws when the flag property is missing or is not a bool.
            return (bool)days.GetType().GetProperty(flag).GetValue(days);
        }

        #endregion
    }
}
