/*
 * Names the decision criteria as string constants and offers them as a list of key/value pairs,
 * where each pair holds the same string as key and value, in a fixed order ending with None.
 */
using System.Collections.Generic;
namespace ZenraLix.Scheduler
{
    /// <summary>
    /// DecisionCriteriaConstants class holds the constant values of DecisionCriteria. 
    /// </summary>
    public class DecisionCriteriaConstants
    {
        public const string BasedOnCheckInDate = "BasedOnCheckInDate";
        public const string BasedOnReservationDate = "BasedOnReservationDate";
        public const string BasedOnReservationCancel = "BasedOnReservationCancel";
        public const string BasedOnReservationRenew = "BasedOnReservationRenew";
        public const string None = "None";

        #region GeneralMethods
        /// <summary>
        /// Create a list of predefined criterias.
        /// </summary>
        /// <returns>List of DecisionCriteria</returns>
        public List<KeyValuePair<string, string>> DecisionCriteriaList()
        {
            // A new list is built on every call, so changes one caller makes to its list never
            // reach another caller's list.
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>(BasedOnCheckInDate, BasedOnCheckInDate));
            list.Add(new KeyValuePair<string, string>(BasedOnReservationDate, BasedOnReservationDate));
            list.Add(new KeyValuePair<string, string>(BasedOnReservationCancel, BasedOnReservationCancel));
            list.Add(new KeyValuePair<string, string>(BasedOnReservationRenew, BasedOnReservationRenew));
            // None is added last, so it is always the fifth and final entry.
            list.Add(new KeyValuePair<string, string>(None, None));
            return list;
        }
        #endregion
    }
}
