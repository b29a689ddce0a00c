using System.Collections.Generic;
using System.Linq;

namespace ZenraLix.Scheduler.Interfaces
{
    public interface IJobDataContext
    {
        /// <summary>
        /// Get data from data source either stored procedure or sql query or even stored web service
        /// This method should impement on base of base class for all entities e.g. ScheduleCriteria
        /// </summary>
        T Get<T>( T criteria );

        /// <summary>
        /// Get unique id based on guid returned as 32 bit integer
        /// </summary>
        /// <returns>32 bit id</returns>
        int GetUniqueId();
        /// <summary>
        /// Get all data
        /// </summary>
        IList<T> GetAll<T>( T criteria );
        /// <summary>
        /// Create new record
        /// </summary>
        int Create<T>( T data );
        void Update<T>( T data );
        /// <summary>
        /// Delete an existing record either soft or hard-delete
        /// In the implementation, decide which delete type it will be
        /// </summary>
        /// <param name="data"></param>
        void Delete<T> ( T data );
    }
}
