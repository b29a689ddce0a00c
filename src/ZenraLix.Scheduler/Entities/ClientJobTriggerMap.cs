/*
 * Links a client's rule and schedule to a scheduler job and trigger, each identified by a name and
 * a group, alongside a cancel flag, audit fields, a reference id and type, and a collection of
 * query parameters. The only logic is the constructor, which sets ReferenceTypeId to the constant
 * 3, so every new map starts with that type until a caller changes it. All other members are plain
 * fields behind properties with no checks.
 */
using System;
using ZenraLix.Scheduler.Helpers;

namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// ClientJobTriggerMap class. 
    /// </summary>
    public class ClientJobTriggerMap
    {
        #region Constant

        /// <summary>
        /// Default reference type applied by the constructor; as a const, its value is built into
        /// any code that reads it, so changing it requires rebuilding that code too.
        /// </summary>
        public const int iRefferenceTypeId = 3;
        
        #endregion 
        #region Data Members

        /// <summary>
        /// Numeric ids default to 0 until set.
        /// </summary>
        private int _TriggerId;
        private int _ClientId;
        private int _PropertyId;
        private int _RuleId;
        private int _ScheduleId;
        /// <summary>
        /// Job and trigger are each named by a name and group pair; all four strings are null until
        /// set.
        /// </summary>
        private string _JobName;
        private string _JobGroup;
        private string _TriggerName;
        private string _TriggerGroup;
        /// <summary>
        /// False by default, so a new map is not cancelled.
        /// </summary>
        private bool _IsCancelled;
        /// <summary>
        /// Both timestamps start as DateTime.MinValue, and the setters do not check that a value is
        /// UTC.
        /// </summary>
        private DateTime _CreatedDateUtc;
        private DateTime _ModifiedDateUtc;
        private int _UserId;
        private int _ReferenceId;
        /// <summary>
        /// Holds 3 right after construction, then whatever a caller sets.
        /// </summary>
        private int _ReferenceTypeId;
        /// <summary>
        /// Null until set; this class never creates a collection, so readers must handle null.
        /// </summary>
        private StringKeyValueCollection _QueryParams;
        
        #endregion

        #region Public Properties

        /// <summary>
        /// Trigger Id
        /// </summary>
        public int TriggerId
        {
            set
            {
                _TriggerId = value;
            }
            get
            {
                return _TriggerId;
            }
        }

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
        /// Job Name
        /// </summary>
        public string JobName
        {
            set
            {
                _JobName = value;
            }
            get
            {
                return _JobName;
            }
        }

        /// <summary>
        /// Job Group
        /// </summary>
        public string JobGroup
        {
            set
            {
                _JobGroup = value;
            }
            get
            {
                return _JobGroup;
            }
        }

        /// <summary>
        /// Trigger Name
        /// </summary>
        public string TriggerName
        {
            set
            {
                _TriggerName = value;
            }
            get
            {
                return _TriggerName;
            }
        }

        /// <summary>
        /// Trigger Group
        /// </summary>
        public string TriggerGroup
        {
            set
            {
                _TriggerGroup = value;
            }
            get
            {
                return _TriggerGroup;
            }
        }

        /// <summary>
        /// IsCancelled Flag
        /// </summary>
        public bool IsCancelled
        {
            set
            {
                // Setting this only changes the flag; nothing in this class reacts to it.
                _IsCancelled = value;
            }
            get
            {
                return _IsCancelled;
            }
        }

        /// <summary>
        /// Created Date
        /// </summary>
        public DateTime CreatedDateUtc
        {
            set
            {
                _CreatedDateUtc = value;
            }
            get
            {
                return _CreatedDateUtc;
            }
        }

        /// <summary>
        /// Modified Date
        /// </summary>
        public DateTime ModifiedDateUtc
        {
            set
            {
                _ModifiedDateUtc = value;
            }
            get
            {
                return _ModifiedDateUtc;
            }
        }

        /// <summary>
        /// User Id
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
        /// ReferenceId
        /// </summary>
        public int ReferenceId
        {
            set
            {
                _ReferenceId = value;
            }
            get
            {
                return _ReferenceId;
            }
        }

        /// <summary>
        /// ReferenceTypeId
        /// </summary>
        public int ReferenceTypeId
        {
            set
            {
                // Any int is accepted, replacing the constructor's default of 3.
                _ReferenceTypeId = value;
            }
            get
            {
                return _ReferenceTypeId;
            }
        }

        /// <summary>
        /// QueryParams Property
        /// </summary>
        public StringKeyValueCollection QueryParams
        {
            set
            {
                // Stores the given reference; null is accepted.
                _QueryParams = value;
            }
            get
            {
                return _QueryParams;
            }
        }
        #endregion 
        #region Constructor

        /// <summary>
        /// Parameterless, so object initializers and property-by-property filling both work, with
        /// ReferenceTypeId already set.
        /// </summary>
        public ClientJobTriggerMap()
        {
            // Goes through the property setter; the result is the same as assigning the field,
            // since the setter only stores the value.
            ReferenceTypeId = iRefferenceTypeId;
        }

        #endregion
    }
}
