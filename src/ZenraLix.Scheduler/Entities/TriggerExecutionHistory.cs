/*
 * Holds one recorded run of a trigger: client, property and trigger ids, trigger name, status
 * text, error description, an instance string, an optional next fire time, UTC created and
 * modified times and a user id. It carries much the same fields as ActionExecutionStatus, without
 * an action name but with Instance and NextFireTimeUtc. Each property only stores and returns its
 * own field.
 */
using System;
namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// TriggerExecutionHistory class. 
    /// </summary>
    public class TriggerExecutionHistory
    {
        #region Data Members

        /// <summary>
        /// Ids default to 0 until set.
        /// </summary>
        private int _ClientId;
        private int _PropertyId;
        private int _TriggerId;
        private string _TriggerName;
        /// <summary>
        /// Status and ErrorDesc are free text, null until set; no setter relates one to the other.
        /// </summary>
        private string _Status;
        private string _ErrorDesc;
        /// <summary>
        /// Free text stored as given; this class gives it no format.
        /// </summary>
        private string _Instance;
        /// <summary>
        /// Nullable, so a run with no next fire time can be stored as null rather than a
        /// placeholder date.
        /// </summary>
        private DateTime? _NextFireTimeUtc;
        /// <summary>
        /// Non-nullable dates start at DateTime.MinValue; the setters do not check that a value is
        /// UTC.
        /// </summary>
        private DateTime _CreatedDateUtc;
        private DateTime _ModifiedDateUtc;
        private int _UserId; 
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
        /// Trigger Id
        /// </summary>
        public int TriggerId
        {
            set
            {
                // Kept alongside TriggerName; nothing checks that the two refer to the same
                // trigger.
                _TriggerId = value;
            }
            get
            {
                return _TriggerId;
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
        /// Trigger Status
        /// </summary>
        public string Status
        {
            set
            {
                _Status = value;
            }
            get
            {
                return _Status;
            }
        }

        /// <summary>
        /// Trigger Error Description
        /// </summary>
        public string ErrorDesc
        {
            set
            {
                _ErrorDesc = value;
            }
            get
            {
                return _ErrorDesc;
            }
        }

        /// <summary>
        /// Trigger Instance
        /// </summary>
        public string Instance
        {
            set
            {
                _Instance = value;
            }
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Trigger Next Fire TimeUtc
        /// </summary>
        public DateTime? NextFireTimeUtc
        {
            set
            {
                // Null is accepted and kept.
                _NextFireTimeUtc = value;
            }
            get
            {
                return _NextFireTimeUtc;
            }
        }

        /// <summary>
        /// ExecutionDate
        /// </summary>
        public DateTime CreatedDateUtc
        {
            set
            {
                // Stored without conversion to UTC; a local time passed here keeps its local Kind.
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
                // Defaults to 0 when not set.
                _UserId = value;
            }
            get
            {
                return _UserId;
            }
        } 
        #endregion
    }
}
