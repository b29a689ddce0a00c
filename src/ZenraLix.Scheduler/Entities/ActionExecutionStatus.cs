/*
 * Carries the outcome of one action run under a trigger: client, property and trigger ids, trigger
 * and action names, a status text, an error description, UTC created and modified times and a user
 * id. Each property only reads or writes its own backing field, with no checks, so the object
 * holds whatever a caller sets.
 */
using System;

namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// ActionExecutionStatus class. 
    /// </summary>
    public class ActionExecutionStatus
    {
        #region Data Members

        /// <summary>
        /// The int ids default to 0 when never set, so 0 cannot be told apart from an unset id
        /// here.
        /// </summary>
        private int _ClientId;
        private int _PropertyId;
        private int _TriggerId;
        private string _TriggerName;
        private string _ActionName;
        /// <summary>
        /// Status is free text; nothing in this class limits it to a set of values.
        /// </summary>
        private string _Status;
        /// <summary>
        /// Null until set; no setter here ties it to Status.
        /// </summary>
        private string _ErrorDesc;
        /// <summary>
        /// Both DateTime fields start as DateTime.MinValue, and the Utc in their names is not
        /// enforced: a setter stores any DateTime, whatever its Kind.
        /// </summary>
        private DateTime _CreatedDateUtc;
        private DateTime _ModifiedDateUtc;
        /// <summary>
        /// Defaults to 0 like the other ids.
        /// </summary>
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
        /// Action Name
        /// </summary>
        public string ActionName
        {
            set
            {
                _ActionName = value;
            }
            get
            {
                return _ActionName;
            }
        }

        /// <summary>
        /// Status
        /// </summary>
        public string Status
        {
            set
            {
                // Any string, including null or empty, is stored as is.
                _Status = value;
            }
            get
            {
                return _Status;
            }
        }

        /// <summary>
        /// Error Description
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
        /// Created Date
        /// </summary>
        public System.DateTime CreatedDateUtc
        {
            set
            {
                // Stored as given; a local time passed here is not converted to UTC.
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
        public System.DateTime ModifiedDateUtc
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
        #endregion
    }
}
