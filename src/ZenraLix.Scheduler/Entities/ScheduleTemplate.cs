/*
 * Describes how and when a rule's job runs: client, property, rule, schedule and document ids,
 * interval type, value and operator, optional hour, minute and second, optional end date, repeat
 * count, recurring flag, decision criteria name and an int active flag. Days are held twice, as
 * XML strings and as ScheduleDayOfWeek and ScheduleDayOfMonth objects, and nothing here keeps the
 * two forms in step. Rule points to a SchedulingRule whose Schedule can point back, but each
 * setter sets only its own field, so both links must be set separately.
 */
using System;
using ZenraLix.Scheduler.Helpers;

namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// ScheduleTemplate class. 
    /// </summary>
    public class ScheduleTemplate
    {
        #region Data Members

        /// <summary>
        /// Numeric ids default to 0 until set; no id is checked for a positive value.
        /// </summary>
        private int _ClientId;
        private int _PropertyId;
        private int _RuleId;
        private int _ScheduleId;
        private int _DocumentId;
        /// <summary>
        /// Defaults to the enum's zero value when never set.
        /// </summary>
        private IntervalType _IntervalType;
        /// <summary>
        /// Any int is stored; nothing rejects 0 or a negative interval.
        /// </summary>
        private int _Interval;
        /// <summary>
        /// Nullable time parts: null means that part was not given. No range check applies, so an
        /// Hour of 25 or a Minute of -1 is stored as is.
        /// </summary>
        private int? _Hour;
        private int? _Minute;
        private int? _Second;
        /// <summary>
        /// Null means no end date was given; the Utc in the name is not enforced.
        /// </summary>
        private DateTime? _EndDateUtc;
        /// <summary>
        /// Plain int with no bounds; a negative count is stored unchanged.
        /// </summary>
        private int _RepeatCount;
        /// <summary>
        /// Stored on its own; nothing here ties it to RepeatCount or EndDateUtc.
        /// </summary>
        private bool _IsRecurring;
        private int _UserId;
        /// <summary>
        /// Free text; DecisionCriteriaConstants lists the known names, but the setter accepts any
        /// string, including null.
        /// </summary>
        private string _DecisionCriteria;
        /// <summary>
        /// An int rather than a bool, so values other than 0 and 1 are stored too.
        /// </summary>
        private int _Active;
        /// <summary>
        /// Raw XML text, not parsed here; it is not derived from or written back to the DayOfWeek
        /// and DayOfMonth objects.
        /// </summary>
        private string _DayOfWeekXml;
        private string _DayOfMonthXml;
        /// <summary>
        /// Object forms of the day selection, null until set.
        /// </summary>
        private ScheduleDayOfWeek _DayOfWeek;
        private ScheduleDayOfMonth _DayOfMonth;
        /// <summary>
        /// Back reference to a SchedulingRule; null until set.
        /// </summary>
        private SchedulingRule _Rule;
        private IntervalOperator _IntervalOperator;
        /// <summary>
        /// Null until set; this class never creates the collection.
        /// </summary>
        private StringKeyValueCollection _QueryParams;
        #endregion 
        #region Public Properties

        /// <summary>
        /// Client Id
        /// </summary>
        public int ClientId
        {
            set
            {
                _ClientId = value;
            }
            get
            {
                return _ClientId;
            }
        }

        /// <summary>
        /// Property Id
        /// </summary>
        public int PropertyId
        {
            set
            {
                _PropertyId = value;
            }
            get
            {
                return _PropertyId;
            }
        }

        /// <summary>
        /// Rule Id
        /// </summary>
        public int RuleId
        {
            set
            {
                _RuleId = value;
            }
            get
            {
                return _RuleId;
            }
        }

        /// <summary>
        /// Schedule Id
        /// </summary>
        public int ScheduleId
        {
            set
            {
                _ScheduleId = value;
            }
            get
            {
                return _ScheduleId;
            }
        }
        
        /// <summary>
        /// Document Id for which Schedule is created
        /// </summary>
        public int DocumentId
        {
            set
            {
                _DocumentId = value;
            }
            get
            {
                return _DocumentId;
            }
        }

        /// <summary>
        /// Interval Type
        /// </summary>
        public IntervalType IntervalType
        {
            set
            {
                _IntervalType = value;
            }
            get
            {
                return _IntervalType;
            }
        }

        /// <summary>
        /// Interval Value
        /// </summary>
        public int Interval
        {
            set
            {
                _Interval = value;
            }
            get
            {
                return _Interval;
            }
        }

        /// <summary>
        /// Hour in day in which Job is to be executed
        /// </summary>
        public int? Hour
        {
            set
            {
                // Any int or null is stored without checking the 0 to 23 range.
                _Hour = value;
            }
            get
            {
                return _Hour;
            }
        }

        /// <summary>
        /// Minute in which Job is to be executed
        /// </summary>
        public int? Minute
        {
            set
            {
                _Minute = value;
            }
            get
            {
                return _Minute;
            }
        }
        
        /// <summary>
        /// Second in which Job is to be executed
        /// </summary>
        public int? Second
        {
            set
            {
                _Second = value;
            }
            get
            {
                return _Second;
            }
        }

        /// <summary>
        /// Job repeats till this date.
        /// </summary>
        public DateTime? EndDateUtc
        {
            set
            {
                _EndDateUtc = value;
            }
            get
            {
                return _EndDateUtc;
            }
        }

        /// <summary>
        /// How many time to repeat the Job
        /// </summary>
        public int RepeatCount
        {
            set
            {
                _RepeatCount = value;
            }
            get
            {
                return _RepeatCount;
            }
        }

        /// <summary>
        /// Is Job is Recurring Flag
        /// </summary>
        public bool IsRecurring
        {
            set
            {
                _IsRecurring = value;
            }
            get
            {
                return _IsRecurring;
            }
        }

        /// <summary>
        ///  Last User who modified it
        /// </summary>
        public int UserId
        {
            set
            {
                _UserId = value;
            }
            get
            {
                return _UserId;
            }
        }

        /// <summary>
        ///  Decision Criteria
        /// </summary>
        public string DecisionCriteria
        {
            set
            {
                // Compare with the DecisionCriteriaConstants values when reading it, since the
                // text is not validated here.
                _DecisionCriteria = value;
            }
            get
            {
                return _DecisionCriteria;
            }
        }

        /// <summary>
        ///  Active Flag
        /// </summary>
        public int Active
        {
            set
            {
                // Stored without mapping to true or false.
                _Active = value;
            }
            get
            {
                return _Active;
            }
        }

        /// <summary>
        /// Day Of Week Xml
        /// </summary>
        public string DayOfWeekXml
        {
            set
            {
                // Setting the XML does not update DayOfWeek.
                _DayOfWeekXml = value;
            }
            get
            {
                return _DayOfWeekXml;
            }
        }

        /// <summary>
        /// Day Of Month
        /// </summary>
        public string DayOfMonthXml
        {
            set
            {
                _DayOfMonthXml = value;
            }
            get
            {
                return _DayOfMonthXml;
            }
        }

        /// <summary>
        /// DayOfWeek Object property
        /// </summary>
        public ScheduleDayOfWeek DayOfWeek
        {
            set
            {
                // Setting the object does not update DayOfWeekXml.
                _DayOfWeek = value;
            }
            get
            {
                return _DayOfWeek;
            }
        }

        /// <summary>
        /// DayOfMonth Object property
        /// </summary>
        public ScheduleDayOfMonth DayOfMonth
        {
            set
            {
                _DayOfMonth = value;
            }
            get
            {
                return _DayOfMonth;
            }
        }

        /// <summary>
        /// Rule
        /// </summary>
        public SchedulingRule Rule
        {
            set
            {
                // Only this side of the link is set; SchedulingRule.Schedule is left as it was.
                _Rule = value;
            }
            get
            {
                return _Rule;
            }
        }

        /// <summary>
        /// Interval Operator
        /// </summary>
        public IntervalOperator IntervalOperator
        {
            set
            {
                _IntervalOperator = value;
            }
            get
            {
                return _IntervalOperator;
            }
        }

        /// <summary>
        /// QueryParams Object property
        /// </summary>
        public StringKeyValueCollection QueryParams
        {
            set
            {
                _QueryParams = value;
            }
            get
            {
                return _QueryParams;
            }
        } 
        #endregion
    }
}
