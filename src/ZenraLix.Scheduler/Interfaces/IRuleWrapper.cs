/*
 * Declares a field-level contract over schedule templates, taking separate values rather than
 * entity objects. Callers can create and update a template from an interval type, an operator, a
 * recurrence flag and optional time parts. They can also list schedules by client, property and
 * rule type, and look up client-to-trigger mappings.
 */
using ZenraLix.Scheduler.Entities;
using System.Collections.Generic;

namespace ZenraLix.Scheduler.Interfaces
{
    /// <summary>
    /// This interface class is used to intantiate calendar template
    /// </summary>
    public interface IRuleWrapper
    {
        /// <summary>
        /// isActive defaults to 0 here but to 1 in UpdateScheduleTemplate, so leaving it out gives
        /// different values on create and update.
        /// </summary>
        int CreateScheduleTemplate( bool commitLater, int ruleType, int clientId, int propertyId, int documentId, IntervalType intervalType, IntervalOperator operation, bool isRecurring, int userId, int interval = 0, int? hour = null, int? min = null, int? sec = null, string dayOfWeek = null, string dayOfMonth = null, int isActive = 0, string decisionCriteria = null);

        void UpdateScheduleTemplate(int ruleId, int clientId, int propertyId, int scheduleId, IntervalType intervalType, IntervalOperator operation, bool isRecurring, int userId, int interval = 0, int? hour = null, int? min = null, int? sec = null, int? dayOfMonthId = null, int? dayOfWeekId = null, string dayOfWeek = null, string dayOfMonth = null, int isActive = 1, string decisionCriteria = null);

        IList<ClientJobTriggerMap> GetClientJobTriggerMap(int clientId, int propertyId, int scheduleId);

        /// <summary>
        /// This overload narrows the mapping lookup further by reservationId.
        /// </summary>
        IList<ClientJobTriggerMap> GetClientJobTriggerMap(int clientId, int propertyId, int scheduleId, int reservationId);

        IList<ScheduleTemplate> GetSchedule(int clientId, int propertyId, string ruleType);
    }
}
