/*
 * Holds a rule type's id, name and description as plain fields behind properties, with no checks
 * or logic.
 */
namespace ZenraLix.Scheduler.Entities
{
    /// <summary>
    /// RuleType class. 
    /// </summary>
    public class RuleType
    {
        #region Data Members

        /// <summary>
        /// Defaults to 0 until set; the two strings default to null.
        /// </summary>
        private int _RuleTypeId;
        private string _RuleTypeName;
        private string _Description; 
        #endregion

        #region Public Properties

        /// <summary>
        /// Rule Type Id
        /// </summary>
        public int RuleTypeId
        {
            set
            {
                // No check that the id is positive.
                _RuleTypeId = value;
            }
            get
            {
                return _RuleTypeId;
            }
        }

        /// <summary>
        /// Rule Type Name
        /// </summary>
        public string RuleTypeName
        {
            set
            {
                // Any name is stored as given; nothing here ties it to the names in RuleConstants.
                _RuleTypeName = value;
            }
            get
            {
                return _RuleTypeName;
            }
        }

        /// <summary>
        /// Rule Description
        /// </summary>
        public string Description
        {
            set
            {
                _Description = value;
            }
            get
            {
                return _Description;
            }
        } 
        #endregion
    }
}
