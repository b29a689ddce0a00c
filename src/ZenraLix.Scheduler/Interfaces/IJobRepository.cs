/*
 * Declares the persistence contract the scheduler relies on: creating and updating schedule
 * templates, reading rules and schedules by client, property and rule type, recording action
 * status and trigger execution history, mapping clients to triggers, and issuing trigger ids.
 * Template creation takes a commitLater flag, and a separate Commit member is declared alongside
 * it.
 */
using ZenraLix.Scheduler.Entities;
using System.Collections.Generic;

namespace ZenraLix.Scheduler.Interfaces
{
    public interface IJobRepository
    {
        List<ClientJobTriggerMap> ClientTriggerMappings { get; }
        
        void AddClientJobTriggerMap( ClientJobTriggerMap map );

        void CreateActionStatus( ActionExecutionStatus actionStatus );

        void CreateTriggerExecutionHistory(TriggerExecutionHistory triggerHistory);

        int CreateScheduleTemplate(ScheduleTemplate template, bool commitLater);
        
        void UpdateScheduleTemplate(ScheduleTemplate template);
        
        void RemoveTrigger(int triggerId, int userId);
        void Commit();
        IList<SchedulingRule> GetAllRules();
        IList<ScheduleTemplate> GetAllSchedules(int clientId, int propertyId, string ruleType);
        SchedulingRule GetRuleWithSchedule(int clientId, int propertyId, string ruleType, int scheduleId);
        SchedulingRuleSlim GetRule( string ruleType );
        ScheduleTemplate GetScheduleTemplate(bool fromDataSource);
        /// <summary>
        /// The map argument serves as the lookup criteria, and the matching mappings come back as a
        /// list.
        /// </summary>
        IList<ClientJobTriggerMap> GetMappingBetweenClientAndTrigger(ClientJobTriggerMap map);
        int GetUniqueTriggerId();
    }
}
