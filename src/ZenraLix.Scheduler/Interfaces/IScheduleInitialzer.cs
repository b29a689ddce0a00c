using ZenraLix.Scheduler.Entities;
using ZenraLix.Scheduler.Helpers;
using ZenraLix.Scheduler.Resolvers;

namespace ZenraLix.Scheduler.Interfaces
{
    /// <summary>
    /// This interface build schedular context
    /// </summary>
    public interface IScheduleInitialzer
    {
        /// <summary>
        /// Initialize the schedular context 
        /// </summary>
        /// <param name="typeOfRule">e.g. Server_Load_Balancing or Database_Retention </param>
        /// <param name="ruleParameters">Query criteria that needs for data source query via stored procedure, sql query or web mothod</param>
        void Init( string typeOfRule, StringKeyValueCollection ruleParameters );

        /// <summary>
        /// This method should be used by invariant world libraries 
        /// </summary>
        /// <param name="typeOfRule">e.g. Server_Load_Balancing or Database_Retention  or Partition_Management</param>
        /// <param name="schedule">Query criteria instance</param>
        void Init(string typeOfRule, ScheduleCriteria schedule );
    }
}
