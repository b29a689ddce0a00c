/*
 * Gathers what describes one trigger and its job: trigger id, name and group, job name, group and
 * description, the job's System.Type, an optional UTC threshold date and a SchedulingRule. The
 * properties only store and return values, so any consistency between them rests on the caller.
 */
using System;

namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// ScheduleCriteria class. 
    /// </summary>
    public class ScheduleCriteria
    {
        #region Data Members

        private int _TriggerId;
        private string _Name;
        /// <summary>
        /// The trigger group and the job group are kept in separate fields, so a trigger and its
        /// job can sit in different groups.
        /// </summary>
        private string _TriggerGroupName;
        private string _GroupName;
        private string _JobName;
        private string _JobDesc;
        /// <summary>
        /// Holds a Type, not an instance; nothing here checks what type it is or creates one.
        /// </summary>
        private System.Type _JobType;
        /// <summary>
        /// Nullable, so null means no threshold was given, unlike a plain DateTime field that would
        /// start at MinValue; the Utc in the name is not enforced.
        /// </summary>
        private DateTime? _ThresholdDateUtc;
        /// <summary>
        /// Reference to a SchedulingRule; null until set.
        /// </summary>
        private SchedulingRule _SchedulingRule;
        #endregion
        #region Public Properties

        /// <summary>
        /// Trigger Id
        /// </summary>
        public int TriggerId
        {
            set 
            {
                // Defaults to 0 until set.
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
        public string Name
        {
            set
            {
                _Name = value;
            }
            get
            {
                return _Name;
            }
        }

        /// <summary>
        /// Trigger Group Name
        /// </summary>
        public string TriggerGroupName
        {
            set
            {
                _TriggerGroupName = value;
            }
            get
            {
                return _TriggerGroupName;
            }
        }

        /// <summary>
        /// Job Group
        /// </summary>
        public string GroupName
        {
            set
            {
                _GroupName = value;
            }
            get
            {
                return _GroupName;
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
        /// Job Description
        /// </summary>
        public string JobDesc
        {
            set
            {
                _JobDesc = value;
            }
            get
            {
                return _JobDesc;
            }
        }

        /// <summary>
        /// Job Type
        /// </summary>
        public System.Type JobType
        {
            set
            {
                // Null is accepted and stored.
                _JobType = value;
            }
            get
            {
                return _JobType;
            }
        }

        /// <summary>
        /// ThresholdDateUtc
        /// </summary>
        public DateTime? ThresholdDateUtc
        {
            set
            {
                // Assigning null clears a previously set threshold.
                _ThresholdDateUtc = value;
            }
            get
            {
                return _ThresholdDateUtc;
            }
        }

        /// <summary>
        /// Scheduling Rule
        /// </summary>
        public SchedulingRule SchedulingRule
        {
            set
            {
                _SchedulingRule = value;
            }
            get
            {
                return _SchedulingRule;
            }
        }
        #endregion
    }
}
