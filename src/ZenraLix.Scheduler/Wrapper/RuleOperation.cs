using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Interfaces;
using ZenraLix.Scheduler.Repository;
using System;
using System.Collections.Generic;

namespace ZenraLix.Scheduler.Wrapper
{
    /// <summary>
    /// Creates, updates and queries schedule templates and client-trigger mappings through the jobs
    /// repository.
    /// </summary>
    public class RuleOperation : IRuleWrapper
    {
        IJobRepository repository;

        public RuleOperation()
        {
            repository = new JobsRepository();
        }

        /// <summary>
        /// Create schedule template for calendar type of scheduler and store it in database.
        /// </summary>
        /// <param name="ruleType">Rule for which creating job or trigger</param>
        /// <param name="clientId">Id of client</param>
        /// <param name="propertyId">Id of Property</param>
        /// <param name="intervalType">Type of Interval, either second, minute, hou, day and so on</param>
        /// <param name="operation">Operator for calendar instance, On, Before, After, None</param>
        /// <param name="isRecurring">Is this true, trigger will fire again at same time next day or next month</param>
        /// <param name="userId">Database user id of user object</param>
        /// <param name="interval">interval for hour, minutes and so on</param>
        /// <param name="hour">Which hour of day</param>
        /// <param name="min">Which minutes</param>
        /// <param name="sec">which second</param>
        /// <param name="isActive">is this schedule active</param>
        /// <param name="decisionCriteria">decision criteria key value pair</param>
        /// <param name="documentId">Which documentId to use</param>
        /// <returns></returns>

        public int CreateScheduleTemplate(bool commitLater, int ruleType, int clientId, int propertyId, int documentId, IntervalType intervalType, IntervalOperator operation, bool isRecurring, int userId, int interval = 0, int? hour = null, int? min = null, int? sec = null, string dayOfWeek = null, string dayOfMonth = null, int isActive = 0, string decisionCriteria = null)
        {
            var schedule = new ScheduleTemplate
            {
                ClientId = clientId,
                PropertyId = propertyId,
                IntervalType = intervalType,
                IntervalOperator = operation,
                Interval = interval,
                Hour = hour,
                Minute = min,
                Second = sec,
                IsRecurring = isRecurring,
                UserId = userId,
                DayOfWeekXml = dayOfWeek,
                DayOfMonthXml = dayOfMonth,
                Active = isActive,
                DecisionCriteria = decisionCriteria,
                DocumentId = documentId
            };

            schedule.QueryParams = new StringKeyValueCollection();

            // The rule type has no column on the template. It is carried only as the "RuleType"
            // query parameter.
            schedule.QueryParams.Add("RuleType", ruleType );

            return repository.CreateScheduleTemplate(schedule, commitLater);
        }

        /// <summary>
        /// Overwrites a template by ScheduleId and RuleId. DocumentId and the rule type are not set
        /// here.
        /// </summary>
        public void UpdateScheduleTemplate(int ruleId, int clientId, int propertyId, int scheduleId, IntervalType intervalType, IntervalOperator operation, bool isRecurring, int userId, int interval = 0, int? hour = null, int? min = null, int? sec = null, int? dayOfMonthId = null, int? dayOfWeekId = null, string dayOfWeek = null, string dayOfMonth = null, int isActive = 0, string decisionCriteria = null)
        {
            var schedule = new ScheduleTemplate
            {
                ScheduleId = scheduleId,
                RuleId = ruleId,
                ClientId = clientId,
                PropertyId = propertyId,
                IntervalType = intervalType,
                IntervalOperator = operation,
                Interval = interval,
                Hour = hour,
                Minute = min,
                Second = sec,
                IsRecurring = isRecurring,
                UserId = userId,
                DayOfWeekXml = dayOfWeek,
                DayOfMonthXml = dayOfMonth,
                DayOfMonth = dayOfMonthId.HasValue == true ? new ScheduleDayOfMonth{ DayOfMonthId = dayOfMonthId.Value } : null,
                DayOfWeek = dayOfWeekId.HasValue == true ? new ScheduleDayOfWeek { DayOfWeekId = dayOfWeekId.Value } : null,                
                Active = isActive,
                DecisionCriteria = decisionCriteria
            };

            repository.UpdateScheduleTemplate(schedule);

        }

        /// <summary>
        /// The map serves only as a filter. Only client, property and schedule are set.
        /// </summary>
        public IList<ClientJobTriggerMap> GetClientJobTriggerMap(int clientId, int propertyId, int scheduleId)
        {
            var map = new ClientJobTriggerMap
            {
                ClientId = clientId,
                PropertyId = propertyId,
                ScheduleId = scheduleId
            };

            return repository.GetMappingBetweenClientAndTrigger(map);
        }

        public IList<ClientJobTriggerMap> GetClientJobTriggerMap(int clientId, int propertyId, int scheduleId, int reservationId)
        {
            var map = new ClientJobTriggerMap
            {
                ClientId = clientId,
                PropertyId = propertyId,
                ScheduleId = scheduleId,
                ReferenceId = reservationId
            };

            return repository.GetMappingBetweenClientAndTrigger(map);
        }

        public IList<ScheduleTemplate> GetSchedule(int clientId, int propertyId, string ruleType)
        {
            return repository.GetAllSchedules(clientId, propertyId, ruleType );
        }
    }
}
