/*
 * Stores and reads the scheduler's rules, schedule templates, trigger mappings and execution logs
 * through one SqlDataContext per repository. Writes can be deferred: CreateScheduleTemplate with
 * commitLater keeps the template without storing it, and AddClientJobTriggerMap queues mappings.
 * Commit then creates the kept template if it still has no id, creates each queued mapping and
 * empties the queue. Lookups build an entity holding the keys, with extra keys under QueryParams,
 * and hand it to the data context's Get or GetAll.
 */
namespace ZenraLix.Scheduler.Repository
{
    using System.Collections.Generic;
    using ZenraLix.Scheduler.Entities;
    using ZenraLix.Scheduler.Helpers;
    using ZenraLix.Scheduler.Interfaces;

    /// <summary>
    /// JobsRepository class keeps the scheduler's rules, templates, trigger mappings and logs through a data context.
    /// </summary>
    public class JobsRepository : IJobRepository
    {
        #region Data Members

        private readonly IJobDataContext _DataContext = new SqlDataContext();
        private readonly List<ClientJobTriggerMap> _ClientTriggerMappings = new List<ClientJobTriggerMap>();
        /// <summary>
        /// The last template given to CreateScheduleTemplate, deferred or not; a later call
        /// replaces it, so only the latest deferred template reaches Commit.
        /// </summary>
        private ScheduleTemplate _ScheduleTemplate;

        #endregion

        #region Public Properties

        /// <summary>
        /// Trigger mappings waiting for Commit
        /// </summary>
        public List<ClientJobTriggerMap> ClientTriggerMappings
        {
            get
            {
                // Returns the live queue, not a copy: maps added to it are stored by the next
                // Commit, and Commit empties it.
                return _ClientTriggerMappings;
            }
        }

        #endregion

        #region GeneralMethods

        public void AddClientJobTriggerMap(ClientJobTriggerMap map)
        {
            _ClientTriggerMappings.Add(map);
        }

        public void CreateActionStatus(ActionExecutionStatus actionStatus)
        {
            _DataContext.Create(actionStatus);
        }

        public void CreateTriggerExecutionHistory(TriggerExecutionHistory triggerHistory)
        {
            _DataContext.Create(triggerHistory);
        }

        /// <summary>
        /// Store a schedule template, or keep it until Commit when commitLater is set.
        /// </summary>
        /// <returns>The new ScheduleId, 0 while the template waits for Commit</returns>
        public int CreateScheduleTemplate(ScheduleTemplate template, bool commitLater)
        {
            _ScheduleTemplate = template;
            if (!commitLater)
                template.ScheduleId = _DataContext.Create(template);
            return template.ScheduleId;
        }

        public void UpdateScheduleTemplate(ScheduleTemplate template)
        {
            _DataContext.Update(template);
        }

        public void RemoveTrigger(int triggerId, int userId)
        {
            // Nothing is deleted: an Update goes out with a map that has only its trigger id and
            // user id set.
            _DataContext.Update(new ClientJobTriggerMap { TriggerId = triggerId, UserId = userId });
        }

        /// <summary>
        /// Store the kept schedule template and the queued trigger mappings.
        /// </summary>
        public void Commit()
        {
            // The zero-id check keeps a second Commit, or a template already created without
            // commitLater, from creating the template twice.
            if (_ScheduleTemplate != null && _ScheduleTemplate.ScheduleId == 0)
                _ScheduleTemplate.ScheduleId = _DataContext.Create(_ScheduleTemplate);

            // If a Create throws partway, the maps before it are stored and Clear is not reached,
            // so the next Commit creates those again.
            foreach (var map in _ClientTriggerMappings)
                _DataContext.Create(map);

            _ClientTriggerMappings.Clear();
        }

        /// <summary>
        /// The rule of each rule type that RuleConstants names.
        /// </summary>
        public IList<SchedulingRule> GetAllRules()
        {
            var rules = new List<SchedulingRule>();
            // Each public field of RuleConstants counts as a rule type name; the cast needs every
            // one to hold a string, and GetValue(null) needs it to be static or const.
            foreach (var field in typeof(RuleConstants).GetFields())
            {
                var ruleType = (string)field.GetValue(null);
                var rule = GetRule(ruleType);
                rules.Add(new SchedulingRule
                {
                    RuleId = rule.RuleId,
                    RuleName = rule.RuleName,
                    RuleDesc = rule.RuleDesc,
                    ActionType = rule.ActionType,
                    RuleType = new RuleType { RuleTypeName = ruleType }
                });
            }
            return rules;
        }

        public IList<ScheduleTemplate> GetAllSchedules(int clientId, int propertyId, string ruleType)
        {
            var criteria = new ScheduleTemplate
            {
                ClientId = clientId,
                PropertyId = propertyId,
                QueryParams = new StringKeyValueCollection { { "RuleType", ruleType } }
            };
            return _DataContext.GetAll(criteria);
        }

        public SchedulingRule GetRuleWithSchedule(int clientId, int propertyId, string ruleType, int scheduleId)
        {
            var criteria = new SchedulingRule
            {
                ClientId = clientId,
                PropertyId = propertyId,
                RuleType = new RuleType { RuleTypeName = ruleType },
                Schedule = new ScheduleTemplate { ScheduleId = scheduleId }
            };
            return _DataContext.Get(criteria);
        }

        public SchedulingRuleSlim GetRule(string ruleType)
        {
            var criteria = new SchedulingRuleSlim
            {
                QueryParams = new StringKeyValueCollection { { "RuleType", ruleType } }
            };
            return _DataContext.Get(criteria);
        }

        /// <summary>
        /// The schedule template this repository kept or created last, with fromDataSource as the data source holds it.
        /// </summary>
        public ScheduleTemplate GetScheduleTemplate(bool fromDataSource)
        {
            if (!fromDataSource)
                return _ScheduleTemplate;

            // Needs an earlier CreateScheduleTemplate, or _ScheduleTemplate is null and this
            // throws; a deferred template still has ScheduleId 0 until Commit. The null rule type
            // goes to the data context as is.
            return GetRuleWithSchedule(_ScheduleTemplate.ClientId, _ScheduleTemplate.PropertyId, null, _ScheduleTemplate.ScheduleId).Schedule;
        }

        public IList<ClientJobTriggerMap> GetMappingBetweenClientAndTrigger(ClientJobTriggerMap map)
        {
            return _DataContext.GetAll(map);
        }

        public int GetUniqueTriggerId()
        {
            return _DataContext.GetUniqueId();
        }

        #endregion
    }
}
