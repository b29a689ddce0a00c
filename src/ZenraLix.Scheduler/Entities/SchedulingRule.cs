/*
 * Represents a scheduling rule: client, property and rule ids, a name, description and action type
 * string, and links to its RuleType, its ScheduleTemplate and its ClientJobTriggerMap. All three
 * links are null until set, and setting Schedule does not set the template's Rule, so a two-way
 * link needs both sides assigned.
 */
namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// SchedulingRule class. 
    /// </summary>
    public class SchedulingRule
    {
        #region Data Members

        /// <summary>
        /// Ids default to 0 until set.
        /// </summary>
        private int _ClientId;
        private int _PropertyId;
        private int _RuleId;
        private string _RuleName;
        private string _RuleDesc;
        /// <summary>
        /// Free text with no check against any list of values.
        /// </summary>
        private string _ActionType;       
        /// <summary>
        /// Related objects are held by reference, so changes made through one holder are seen
        /// through every other holder of the same object.
        /// </summary>
        private RuleType _RuleType;
        /// <summary>
        /// ScheduleTemplate has its own RuleId and a Rule link; nothing here keeps them equal to
        /// this rule's RuleId.
        /// </summary>
        private ScheduleTemplate _Schedule;
        /// <summary>
        /// A new map gets ReferenceTypeId 3 from its constructor; this class does not create one.
        /// </summary>
        private ClientJobTriggerMap _ClientTriggerMap; 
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
                // Not copied to Schedule or ClientTriggerMap when changed.
                _RuleId = value;
            }
            get
            {
                return _RuleId;
            }
        }

        /// <summary>
        /// Rule Name
        /// </summary>
        public string RuleName
        {
            set
            {
                _RuleName = value;
            }
            get
            {
                return _RuleName;
            }
        }

        /// <summary>
        /// Rule Description
        /// </summary>
        public string RuleDesc
        {
            set
            {
                _RuleDesc = value;
            }
            get
            {
                return _RuleDesc;
            }
        }       

        /// <summary>
        /// ActionType Property
        /// </summary>
        public string ActionType
        {
            set
            {
                _ActionType = value;
            }
            get
            {
                return _ActionType;
            }
        }

        /// <summary>
        /// Rule Type Object property
        /// </summary>
        public RuleType RuleType
        {
            set
            {
                _RuleType = value;
            }
            get
            {
                return _RuleType;
            }
        }

        /// <summary>
        /// Schedule Template Object property
        /// </summary>
        public ScheduleTemplate Schedule
        {
            set
            {
                // Does not set value.Rule to this rule; assign it separately when both directions
                // are needed.
                _Schedule = value;
            }
            get
            {
                return _Schedule;
            }
        }

        /// <summary>
        /// Client Trigger Map
        /// </summary>
        public ClientJobTriggerMap ClientTriggerMap
        {
            set
            {
                _ClientTriggerMap = value;
            }
            get
            {
                return _ClientTriggerMap;
            }
        } 
        #endregion
    }
}
