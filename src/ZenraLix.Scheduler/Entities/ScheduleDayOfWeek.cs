/*
 * Records which weekdays a schedule uses as seven independent flags, one per day, plus an optional
 * id. Every flag starts false and can be set alone, so any combination, including none at all, is
 * possible; nothing here checks that at least one day is chosen.
 */
namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// ScheduleDayOfWeek class. 
    /// </summary>
    public class ScheduleDayOfWeek
    {
        #region Data Members

        /// <summary>
        /// Nullable: null means no id was given, which stays distinct from 0.
        /// </summary>
        private int? _DayOfWeekId;
        /// <summary>
        /// Each flag is separate; for example OnMonday and OnFriday true with the rest false marks
        /// just those two days. No combined value or list is built from the flags.
        /// </summary>
        private bool _OnMonday;
        private bool _OnTuesday;
        private bool _OnWednesday;
        private bool _OnThursday;
        private bool _OnFriday;
        private bool _OnSaturday;
        private bool _OnSunday; 
        #endregion

        #region Public Properties

        /// <summary>
        /// DayOfWeekId Property
        /// </summary>
        public int? DayOfWeekId
        {
            set
            {
                // Null is accepted and kept as null, not turned into 0.
                _DayOfWeekId = value;
            }
            get
            {
                return _DayOfWeekId;
            }
        }

        /// <summary>
        /// On Monday Flag
        /// </summary>
        public bool OnMonday
        {
            set
            {
                // Setting one day leaves the other six unchanged.
                _OnMonday = value;
            }
            get
            {
                return _OnMonday;
            }
        }

        /// <summary>
        /// On Tuesday Flag
        /// </summary>
        public bool OnTuesday
        {
            set
            {
                _OnTuesday = value;
            }
            get
            {
                return _OnTuesday;
            }
        }

        /// <summary>
        /// On Wednesday Flag
        /// </summary>
        public bool OnWednesday
        {
            set
            {
                _OnWednesday = value;
            }
            get
            {
                return _OnWednesday;
            }
        }

        /// <summary>
        /// On Thursday Flag
        /// </summary>
        public bool OnThursday
        {
            set
            {
                _OnThursday = value;
            }
            get
            {
                return _OnThursday;
            }
        }

        /// <summary>
        /// On Friday Flag
        /// </summary>
        public bool OnFriday
        {
            set
            {
                _OnFriday = value;
            }
            get
            {
                return _OnFriday;
            }
        }

        /// <summary>
        /// On Saturday Flag
        /// </summary>
        public bool OnSaturday
        {
            set
            {
                _OnSaturday = value;
            }
            get
            {
                return _OnSaturday;
            }
        }

        /// <summary>
        /// On Sunday Flag
        /// </summary>
        public bool OnSunday
        {
            set
            {
                // Sunday is stored like the other days; no ordering or numbering of days is
                // defined here.
                _OnSunday = value;
            }
            get
            {
                return _OnSunday;
            }
        } 
        #endregion
    }
}
