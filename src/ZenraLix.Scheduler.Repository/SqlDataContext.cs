/*
 * Stores and loads scheduler entities through SQL Server stored procedures behind one set of
 * generic methods, picking the procedure and its parameters by comparing the generic argument T
 * with known entity types. Each data method opens its own SqlConnection from the configured
 * connection string, builds named input parameters from the entity's properties, runs one stored
 * procedure and disposes the connection, so no state carries from one call to the next. Reads turn
 * each returned row into new entity objects. GetScheduleTemplate is shared by the rule read and
 * the template read to fill the schedule, weekday and month-day parts of a row. Inserts return the
 * id the procedure writes to its @RetId output parameter, and GetUniqueId returns the scalar from
 * a separate id procedure.
 */
namespace ZenraLix.Scheduler.Repository
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.Data.SqlClient;
	using ZenraLix.Scheduler.Entities;
	using ZenraLix.Scheduler.Interfaces;
	
	/// <summary>
	/// All the scheduler's entity-specific SQL sits here behind the generic IJobDataContext
	/// methods. The class declares no fields, so instances are interchangeable and every call
	/// stands alone; the only input from outside the arguments is the configured connection string.
	/// </summary>
	public class SqlDataContext : IJobDataContext
	{
	    /// <summary>
	    /// Read from configuration on every access, so each data call uses the current value of the
	    /// named entry. If the entry is missing, ConnectionStrings returns null and this getter
	    /// throws NullReferenceException before any connection is created.
	    /// </summary>
	    public string ConnectionString
	    {
	        
	        get
	        {
	            return ConfigurationManager.ConnectionStrings["SchedulingFrameworkDB"].ConnectionString;
	        }
	    }
		/// <summary>
		/// Returns a single entity that matches the criteria. Dispatch uses the static type
		/// argument T, not the runtime type of criteria, and the comparison is exact. A subclass
		/// supplied as T, or a rule passed while T is object, skips both branches and is returned
		/// unchanged at the end.
		/// </summary>
		public T Get<T>(T criteria)
		{
			if (typeof(T) == typeof(SchedulingRule))
			{
				// The criteria must be non-null and must carry a non-null RuleType and Schedule.
				// All four lookup values are dereferenced here, before any connection is created,
				// so a missing part throws NullReferenceException without touching the database.
				var rule = criteria as SchedulingRule;
				var clientId = rule.ClientId;
			    var propId = rule.PropertyId;
			    var ruleType = rule.RuleType.RuleTypeName;
			    var scheduleId = rule.Schedule.ScheduleId;
                
				// Created before the query, so an empty result set still returns a fresh
				// SchedulingRule with default values, such as RuleId 0 and null strings, rather
				// than null. Not-found is signalled only by those defaults.
				var result = new SchedulingRule();
				using (var conn = new SqlConnection(ConnectionString))
				{
					var cmd = new SqlCommand("Get_Scheduler_Rules", conn);
					cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter clientIdParm = new SqlParameter();
					clientIdParm.ParameterName = "@ClientId";
					clientIdParm.SqlDbType = SqlDbType.Int;
					clientIdParm.Direction = ParameterDirection.Input;
					clientIdParm.Value = clientId;
					
					SqlParameter propIdParm = new SqlParameter();
					propIdParm.ParameterName = "@PropertyId";
					propIdParm.SqlDbType = SqlDbType.Int;
					propIdParm.Direction = ParameterDirection.Input;
					propIdParm.Value = propId;

					SqlParameter ruleTypeParm = new SqlParameter();
					ruleTypeParm.ParameterName = "@RuleTypeName";
					ruleTypeParm.SqlDbType = SqlDbType.VarChar;
					ruleTypeParm.Direction = ParameterDirection.Input;
					ruleTypeParm.Value = ruleType;
					
					SqlParameter scheduleIdParm = new SqlParameter();
					scheduleIdParm.ParameterName = "@ScheduleId";
					scheduleIdParm.SqlDbType = SqlDbType.Int;
					scheduleIdParm.Direction = ParameterDirection.Input;
					scheduleIdParm.Value = scheduleId;
					
					// SqlClient sends stored-procedure parameters by name, so binding depends on
					// ParameterName matching the procedure's declaration and not on the order of
					// these Add calls.
					cmd.Parameters.Add(clientIdParm);
					cmd.Parameters.Add(propIdParm);
					cmd.Parameters.Add(ruleTypeParm);
					cmd.Parameters.Add(scheduleIdParm);

					// The connection opens only after the command is fully built, which keeps it
					// open just for the execute and read; the using block closes it even if the
					// reader throws.
					conn.Open();
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						// Only the first row is mapped. Any further rows the procedure returns are
						// ignored.
						if (reader.HasRows)
						{
							reader.Read();
							// Every column is compared with DBNull first because Convert.ToInt32
							// and Convert.ToBoolean throw InvalidCastException when given
							// DBNull.Value. A NULL RuleId therefore becomes 0 and a NULL text
							// column becomes null. Indexing by a column name the result set lacks
							// throws IndexOutOfRangeException, so the procedure has to return
							// every column named here.
							result.RuleId = reader["RuleId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RuleId"]);
							result.ClientId = reader["ClientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ClientId"]);
							result.PropertyId = reader["PropertyId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PropertyId"]);
							result.RuleDesc = reader["RuleDesc"] == DBNull.Value ? null : reader["RuleDesc"].ToString();
							result.ActionType = reader["RuleActionType"] == DBNull.Value ? null : reader["RuleActionType"].ToString();
							result.ActionType = reader["RuleActionType"] == DBNull.Value ? null : reader["RuleActionType"].ToString();
							// A new RuleType is attached on every hit, so the returned rule never
							// shares this object with the criteria's RuleType.
							result.RuleType = new RuleType();
							result.RuleType.RuleTypeId = reader["RuleTypeId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RuleTypeId"]);
							result.RuleType.RuleTypeName = reader["RuleTypeName"] == DBNull.Value ? null : reader["RuleTypeName"].ToString();
							result.RuleType.Description = reader["Description"] == DBNull.Value ? null : reader["Description"].ToString();
							// GetScheduleTemplate reads from the same current row, so the schedule
							// columns must come back in the same row as the rule columns, and this
							// call must happen before any further Read.
							result.Schedule = GetScheduleTemplate(reader);
							// This sets a back reference from the schedule to its rule, so the two
							// objects point at each other. Code that walks the object graph
							// recursively has to stop at this link.
							result.Schedule.Rule = result;
						}
					}
				}
				// ChangeType returns object, which is then cast to T. The exact type check above
				// guarantees the object already is T, so the cast succeeds.
				return (T)Convert.ChangeType(result, typeof(T));
				
			}


			// A lighter read through the same procedure. Only the rule type comes from the
			// criteria, looked up in its QueryParams under the key RuleType. Client and property
			// are sent as 0, and no @ScheduleId parameter is added.
			if (typeof(T) == typeof(SchedulingRuleSlim))
			{
			    var rule = criteria as SchedulingRuleSlim;
			    var ruleType = rule.QueryParams.GetString("RuleType");

			    // As in the full read, an empty result set yields this default object rather than
			    // null.
			    var result = new SchedulingRuleSlim();
			    using (var conn = new SqlConnection(ConnectionString))
			    {
			        var cmd = new SqlCommand("Get_Scheduler_Rules", conn);
			        cmd.CommandType = CommandType.StoredProcedure;

			        SqlParameter clientIdParm = new SqlParameter();
			        clientIdParm.ParameterName = "@ClientId";
			        clientIdParm.SqlDbType = SqlDbType.Int;
			        clientIdParm.Direction = ParameterDirection.Input;
			        clientIdParm.Value = 0;

			        SqlParameter propIdParm = new SqlParameter();
			        propIdParm.ParameterName = "@PropertyId";
			        propIdParm.SqlDbType = SqlDbType.Int;
			        propIdParm.Direction = ParameterDirection.Input;
			        propIdParm.Value = 0;

			        SqlParameter ruleTypeParm = new SqlParameter();
			        ruleTypeParm.ParameterName = "@RuleTypeName";
			        ruleTypeParm.SqlDbType = SqlDbType.VarChar;
			        ruleTypeParm.Direction = ParameterDirection.Input;
			        ruleTypeParm.Value = ruleType;


			        cmd.Parameters.Add(clientIdParm);
			        cmd.Parameters.Add(propIdParm);
			        cmd.Parameters.Add(ruleTypeParm);

			        conn.Open();
			        using (SqlDataReader reader = cmd.ExecuteReader())
			        {
			            // Only the first row is used. Four columns fill the slim entity, including
			            // RuleName, which the full read above does not map.
			            if (reader.HasRows)
			            {
			                reader.Read();
			                result.RuleId = reader["RuleId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RuleId"]);
			                result.RuleDesc = reader["RuleDesc"] == DBNull.Value ? null : reader["RuleDesc"].ToString();
			                result.ActionType = reader["RuleActionType"] == DBNull.Value
			                    ? null
			                    : reader["RuleActionType"].ToString();
			                result.RuleName = reader["RuleName"] == DBNull.Value ? null : reader["RuleName"].ToString();
			            }
			        }
			    }
			    return (T)Convert.ChangeType(result, typeof(T));
			}
			// Any other T returns the criteria object itself without calling the database.
			return criteria;
		}

	    /// <summary>
	    /// Returns every matching row as a list, for ClientJobTriggerMap and ScheduleTemplate. Any
	    /// other T throws NotImplementedException. For supported types an empty result set gives an
	    /// empty list, never null.
	    /// </summary>
	    public IList<T> GetAll<T>(T criteria)
	    {
            var returnCol = new List<T>();
            
	        if (typeof (T) == typeof (ClientJobTriggerMap))
	        {
                // The criteria must be non-null. Its client, property, schedule and reference ids
                // are the four filters sent to the trigger query.
                var map = criteria as ClientJobTriggerMap;
	            using (var conn = new SqlConnection(ConnectionString))
	            {
	                var cmd = new SqlCommand("Get_ScheduleTrigger_Details", conn);
	                cmd.CommandType = CommandType.StoredProcedure;

	                SqlParameter clientIdParm = new SqlParameter();
	                clientIdParm.ParameterName = "@ClientId";
	                clientIdParm.SqlDbType = SqlDbType.Int;
	                clientIdParm.Direction = ParameterDirection.Input;
	                clientIdParm.Value = map.ClientId;

	                SqlParameter propIdParm = new SqlParameter();
	                propIdParm.ParameterName = "@PropertyId";
	                propIdParm.SqlDbType = SqlDbType.Int;
	                propIdParm.Direction = ParameterDirection.Input;
	                propIdParm.Value = map.PropertyId;


	                SqlParameter scheduleIdParm = new SqlParameter();
	                scheduleIdParm.ParameterName = "@ScheduleId";
	                scheduleIdParm.SqlDbType = SqlDbType.Int;
	                scheduleIdParm.Direction = ParameterDirection.Input;
	                scheduleIdParm.Value = map.ScheduleId;

	                SqlParameter referenceIdParm = new SqlParameter();
	                referenceIdParm.ParameterName = "@ReferenceId";
	                referenceIdParm.SqlDbType = SqlDbType.Int;
	                referenceIdParm.Direction = ParameterDirection.Input;
	                referenceIdParm.Value = map.ReferenceId;

	                cmd.Parameters.Add(clientIdParm);
	                cmd.Parameters.Add(propIdParm);
	                cmd.Parameters.Add(scheduleIdParm);
	                cmd.Parameters.Add(referenceIdParm);

	                conn.Open();
	                using (SqlDataReader reader = cmd.ExecuteReader())
	                {
	                    if (reader.HasRows)
	                    {
	                        // Each row becomes its own ClientJobTriggerMap, so three returned rows
	                        // give a list of three independent objects.
	                        while (reader.Read())
	                        {
	                            var result = new ClientJobTriggerMap();
	                            result.RuleId = reader["RuleId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RuleId"]);
	                            result.JobName = reader["JobName"] == DBNull.Value ? null : reader["JobName"].ToString();
	                            result.JobGroup = reader["JobGroup"] == DBNull.Value ? null : reader["JobGroup"].ToString();
	                            result.TriggerName = reader["TriggerName"] == DBNull.Value
	                                ? null
	                                : reader["TriggerName"].ToString();

	                            result.TriggerId = reader["TriggerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["TriggerId"]);
                                result.TriggerGroup = reader["TriggerGroup"] == DBNull.Value ? null : reader["TriggerGroup"].ToString();
                                // A NULL flag counts as false. The && short-circuit keeps
                                // Convert.ToBoolean from ever seeing DBNull. For example, 1 gives
                                // true, while 0 or NULL gives false.
                                result.IsCancelled = reader["IsCancelled"] != DBNull.Value && Convert.ToBoolean(reader["IsCancelled"]);
	                            
                                // Adding inside the loop keeps the rows in the order the procedure
                                // returns them.
                                returnCol.Add((T)Convert.ChangeType(result, typeof(T)));
	                        }
	                    }

	                }
                    
	            }
                return returnCol;
	        }
            
           if (typeof(T) == typeof(ScheduleTemplate))
           {
               // The criteria must be non-null, and its QueryParams must be present, because the
               // rule type is read from it below.
               var rule = criteria as ScheduleTemplate;
               using (var conn = new SqlConnection(ConnectionString))
               {
                   var cmd = new SqlCommand("Get_Scheduler_Rules", conn);
                   cmd.CommandType = CommandType.StoredProcedure;

                   SqlParameter clientIdParm = new SqlParameter();
                   clientIdParm.ParameterName = "@ClientId";
                   clientIdParm.SqlDbType = SqlDbType.Int;
                   clientIdParm.Direction = ParameterDirection.Input;
                   clientIdParm.Value = rule.ClientId;

                   SqlParameter propIdParm = new SqlParameter();
                   propIdParm.ParameterName = "@PropertyId";
                   propIdParm.SqlDbType = SqlDbType.Int;
                   propIdParm.Direction = ParameterDirection.Input;
                   propIdParm.Value = rule.PropertyId;

                   SqlParameter scheduleIdParm = new SqlParameter();
                   scheduleIdParm.ParameterName = "@ScheduleId";
                   scheduleIdParm.SqlDbType = SqlDbType.Int;
                   scheduleIdParm.Direction = ParameterDirection.Input;
                   // @ScheduleId is fixed at 0 here rather than taken from the criteria, so only
                   // client, property and rule type are drawn from the caller.
                   scheduleIdParm.Value = 0;

                   // The check runs after the first parameters are built but before the connection
                   // opens. A missing or empty rule type therefore throws ArgumentException with
                   // no database round trip, and the surrounding using still disposes the unopened
                   // connection.
                   if (String.IsNullOrEmpty(rule.QueryParams.GetString("RuleType")))
                   {
                       throw new ArgumentException("RuleType is not supplied as parameter in the QueryParams collection.");
                   }

                   // Sent as NVarChar in this branch, whereas the single-rule read sends
                   // @RuleTypeName as VarChar.
                   SqlParameter ruleTypeNameParm = new SqlParameter();
                   ruleTypeNameParm.ParameterName = "@RuleTypeName";
                   ruleTypeNameParm.SqlDbType = SqlDbType.NVarChar;
                   ruleTypeNameParm.Direction = ParameterDirection.Input;
                   ruleTypeNameParm.Value = rule.QueryParams.GetString("RuleType");

                   cmd.Parameters.Add(clientIdParm);
                   cmd.Parameters.Add(propIdParm);
                   cmd.Parameters.Add(scheduleIdParm);
                   cmd.Parameters.Add(ruleTypeNameParm);

                   conn.Open();
                   using (SqlDataReader reader = cmd.ExecuteReader())
                   {
                       if (reader.HasRows)
                       {
                           while (reader.Read())
                           {
                               // Each row produces a template and its owning rule from the same
                               // columns, so ClientId and PropertyId are read into both objects.
                               var template = GetScheduleTemplate(reader);
                               
                               var thisRule = new SchedulingRule();
                               thisRule.RuleId = reader["RuleId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["RuleId"]);
                               thisRule.ClientId = reader["ClientId"] == DBNull.Value
                                   ? 0
                                   : Convert.ToInt32(reader["ClientId"]);
                               thisRule.PropertyId = reader["PropertyId"] == DBNull.Value
                                   ? 0
                                   : Convert.ToInt32(reader["PropertyId"]);
                               thisRule.RuleDesc = reader["RuleDesc"] == DBNull.Value
                                   ? null
                                   : reader["RuleDesc"].ToString();
                               thisRule.ActionType = reader["RuleActionType"] == DBNull.Value
                                   ? null
                                   : reader["RuleActionType"].ToString();
                               thisRule.ActionType = reader["RuleActionType"] == DBNull.Value
                                   ? null
                                   : reader["RuleActionType"].ToString();
                               thisRule.RuleType = new RuleType();
                               thisRule.RuleType.RuleTypeId = reader["RuleTypeId"] == DBNull.Value
                                   ? 0
                                   : Convert.ToInt32(reader["RuleTypeId"]);
                               thisRule.RuleType.RuleTypeName = reader["RuleTypeName"] == DBNull.Value
                                   ? null
                                   : reader["RuleTypeName"].ToString();
                               thisRule.RuleType.Description = reader["Description"] == DBNull.Value
                                   ? null
                                   : reader["Description"].ToString();
                               // GetScheduleTemplate leaves RuleId unset, so it is copied from the
                               // rule just read from this row.
                               template.RuleId = thisRule.RuleId;
                               // The link runs only from template to rule here. Unlike Get, the
                               // rule's Schedule is not pointed back at the template.
                               template.Rule = thisRule;
                               // The list holds the templates, and each rule is reachable only
                               // through its template's Rule property.
                               returnCol.Add((T) Convert.ChangeType(template, typeof (T)));
                           }


                       }
                   }


               }
               return returnCol;
           }
           // The message names the unsupported type. For example, GetAll called with T as string
           // reports 'System.String'.
           throw new NotImplementedException(string.Format("The type provided '{0}' is not implemented by the data context.",
               typeof(T).ToString()));
	    }

		/// <summary>
		/// Inserts one entity through its stored procedure and returns the new id. The supported
		/// types are ClientJobTriggerMap, ActionExecutionStatus, TriggerExecutionHistory and
		/// ScheduleTemplate. Any other T throws NotImplementedException inside the using block,
		/// before the connection is opened.
		/// </summary>
		public int Create<T>(T data)
		{
            // Every supported branch overwrites this and the final else throws, so a call that
            // completes never returns this initial 0.
            int response = 0;
            using (var conn = new SqlConnection(ConnectionString))
	        {
	            SqlCommand cmd;
                if (typeof(T) == typeof(ClientJobTriggerMap))
                {
                    cmd = new SqlCommand("Insert_ScheduleJob_Mapping", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The data must be non-null. The as cast yields null for a null argument, and
                    // the first property read then throws NullReferenceException.
                    var map = data as ClientJobTriggerMap;
                    SqlParameter clientIdParm = new SqlParameter();
                    clientIdParm.ParameterName = "@ClientId";
                    clientIdParm.SqlDbType = SqlDbType.Int;
                    clientIdParm.Direction = ParameterDirection.Input;
                    clientIdParm.Value = map.ClientId;

                    SqlParameter propIdParm = new SqlParameter();
                    propIdParm.ParameterName = "@PropertyId";
                    propIdParm.SqlDbType = SqlDbType.Int;
                    propIdParm.Direction = ParameterDirection.Input;
                    propIdParm.Value = map.PropertyId;


                    SqlParameter ruleIdParam = new SqlParameter();
                    ruleIdParam.ParameterName = "@RuleId";
                    ruleIdParam.SqlDbType = SqlDbType.Int;
                    ruleIdParam.Direction = ParameterDirection.Input;
                    ruleIdParam.Value = map.RuleId;

                    SqlParameter scheduleIdParm = new SqlParameter();
                    scheduleIdParm.ParameterName = "@ScheduleId";
                    scheduleIdParm.SqlDbType = SqlDbType.Int;
                    scheduleIdParm.Direction = ParameterDirection.Input;
                    scheduleIdParm.Value = map.ScheduleId;

                    SqlParameter jobNameParm = new SqlParameter();
                    jobNameParm.ParameterName = "@JobName";
                    jobNameParm.SqlDbType = SqlDbType.VarChar;
                    jobNameParm.Direction = ParameterDirection.Input;
                    // A null string is sent as an unsupplied parameter rather than as SQL NULL,
                    // because SqlClient leaves out parameters whose Value is null. The procedure's
                    // default then applies, or the call fails if the procedure declares none.
                    jobNameParm.Value = map.JobName;

                    SqlParameter triggerNameParm = new SqlParameter();
                    triggerNameParm.ParameterName = "@TriggerName";
                    triggerNameParm.SqlDbType = SqlDbType.VarChar;
                    triggerNameParm.Direction = ParameterDirection.Input;
                    triggerNameParm.Value = map.TriggerName;

                    SqlParameter jobGroupParm = new SqlParameter();
                    jobGroupParm.ParameterName = "@JobGroup";
                    jobGroupParm.SqlDbType = SqlDbType.VarChar;
                    jobGroupParm.Direction = ParameterDirection.Input;
                    jobGroupParm.Value = map.JobGroup;

                    SqlParameter triggerGroupParm = new SqlParameter();
                    triggerGroupParm.ParameterName = "@TriggerGroup";
                    triggerGroupParm.SqlDbType = SqlDbType.VarChar;
                    triggerGroupParm.Direction = ParameterDirection.Input;
                    triggerGroupParm.Value = map.TriggerGroup;

                    SqlParameter isCancelledParam = new SqlParameter();
                    isCancelledParam.ParameterName = "@IsCancelled";
                    isCancelledParam.SqlDbType = SqlDbType.VarChar;
                    isCancelledParam.Direction = ParameterDirection.Input;
                    isCancelledParam.Value = map.IsCancelled;

                    SqlParameter userIdParam = new SqlParameter();
                    userIdParam.ParameterName = "@UserId";
                    userIdParam.SqlDbType = SqlDbType.Int;
                    userIdParam.Direction = ParameterDirection.Input;
                    userIdParam.Value = map.UserId;

                    SqlParameter recurringParam = new SqlParameter();
                    recurringParam.ParameterName = "@IsRecurring";
                    recurringParam.SqlDbType = SqlDbType.Bit;
                    recurringParam.Direction = ParameterDirection.Input;
                    // The recurring flag comes from the QueryParams bag under the key IsRecurring,
                    // not from a property of the map.
                    recurringParam.Value = map.QueryParams.GetBoolean("IsRecurring");
                    
                    SqlParameter referenceTypeParm = new SqlParameter();
                    referenceTypeParm.ParameterName = "@referenceTypeID";
                    referenceTypeParm.SqlDbType = SqlDbType.Int;
                    referenceTypeParm.Direction = ParameterDirection.Input;
                    referenceTypeParm.Value = map.ReferenceTypeId;

                    SqlParameter referenceIdParm = new SqlParameter();
                    referenceIdParm.ParameterName = "@referenceID";
                    referenceIdParm.SqlDbType = SqlDbType.Int;
                    referenceIdParm.Direction = ParameterDirection.Input;
                    referenceIdParm.Value = map.ReferenceId;

                    SqlParameter triggerIdParam = new SqlParameter();
                    triggerIdParam.ParameterName = "@TriggerID";
                    triggerIdParam.SqlDbType = SqlDbType.Int;
                    triggerIdParam.Direction = ParameterDirection.Input;
                    triggerIdParam.Value = map.TriggerId;

                    // The procedure must assign this output. Its value is readable only after
                    // ExecuteNonQuery returns, and an unassigned output comes back as DBNull,
                    // which the int cast below rejects with InvalidCastException.
                    SqlParameter retIdParm = new SqlParameter();
                    retIdParm.ParameterName = "@RetId";
                    retIdParm.SqlDbType = SqlDbType.Int;
                    retIdParm.Direction = ParameterDirection.Output;

                    // The Add order differs from branch to branch, for example @RetId is added
                    // before @TriggerID further down. This is harmless because binding goes by
                    // name.
                    cmd.Parameters.Add(clientIdParm);
                    cmd.Parameters.Add(propIdParm);
                    cmd.Parameters.Add(ruleIdParam);
                    cmd.Parameters.Add(scheduleIdParm);
                    cmd.Parameters.Add(jobNameParm);
                    cmd.Parameters.Add(triggerNameParm);
                    cmd.Parameters.Add(jobGroupParm);
                    cmd.Parameters.Add(triggerGroupParm);
                    cmd.Parameters.Add(isCancelledParam);
                    cmd.Parameters.Add(recurringParam);
                    cmd.Parameters.Add(userIdParam);
                    cmd.Parameters.Add(triggerIdParam);
                    cmd.Parameters.Add(referenceIdParm);
                    cmd.Parameters.Add(referenceTypeParm);
                    cmd.Parameters.Add(retIdParm);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    // The unboxing cast requires the output to arrive as a boxed Int32, which the
                    // Int SqlDbType set above provides for a non-NULL value.
                    response = (int)retIdParm.Value;
                }
	            else if (typeof (T) == typeof (ActionExecutionStatus))
	            {
	                // Records the outcome of one action run, including its status text and error
	                // description, and returns the new row id the same way as the mapping insert.
	                cmd = new SqlCommand("Insert_ScheduleAction_Execution", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The data must be non-null, as with the other insert branches.
                    var exec = data as ActionExecutionStatus;
                    SqlParameter clientIdParm = new SqlParameter();
	                clientIdParm.ParameterName = "@ClientId";
	                clientIdParm.SqlDbType = SqlDbType.Int;
	                clientIdParm.Direction = ParameterDirection.Input;
	                clientIdParm.Value = exec.ClientId;

	                SqlParameter propIdParm = new SqlParameter();
	                propIdParm.ParameterName = "@PropertyId";
	                propIdParm.SqlDbType = SqlDbType.Int;
	                propIdParm.Direction = ParameterDirection.Input;
	                propIdParm.Value = exec.PropertyId;

	                SqlParameter triggerNameParm = new SqlParameter();
	                triggerNameParm.ParameterName = "@TriggerName";
	                triggerNameParm.SqlDbType = SqlDbType.VarChar;
	                triggerNameParm.Direction = ParameterDirection.Input;
	                triggerNameParm.Value = exec.TriggerName;

                    SqlParameter actionNameParm = new SqlParameter();
	                actionNameParm.ParameterName = "@ActionName";
	                actionNameParm.SqlDbType = SqlDbType.VarChar;
	                actionNameParm.Direction = ParameterDirection.Input;
	                actionNameParm.Value = exec.ActionName;

                    SqlParameter statusNameParm = new SqlParameter();
	                statusNameParm.ParameterName = "@Status";
	                statusNameParm.SqlDbType = SqlDbType.VarChar;
	                statusNameParm.Direction = ParameterDirection.Input;
	                statusNameParm.Value = exec.Status;

                    SqlParameter errorDescParm = new SqlParameter();
	                errorDescParm.ParameterName = "@ErrorDesc";
	                errorDescParm.SqlDbType = SqlDbType.NVarChar;
	                errorDescParm.Direction = ParameterDirection.Input;
	                errorDescParm.Value = exec.ErrorDesc;

					SqlParameter userIdParam = new SqlParameter();
                    userIdParam.ParameterName = "@UserId";
                    userIdParam.SqlDbType = SqlDbType.Int;
                    userIdParam.Direction = ParameterDirection.Input;
                    userIdParam.Value = exec.UserId;

                    SqlParameter triggerIdParam = new SqlParameter();
                    triggerIdParam.ParameterName = "@TriggerID";
                    triggerIdParam.SqlDbType = SqlDbType.Int;
                    triggerIdParam.Direction = ParameterDirection.Input;
                    triggerIdParam.Value = exec.TriggerId;

                    SqlParameter retIdParm = new SqlParameter();
                    retIdParm.ParameterName = "@RetId";
                    retIdParm.SqlDbType = SqlDbType.Int;
                    retIdParm.Direction = ParameterDirection.Output;

                    cmd.Parameters.Add(clientIdParm);
	                cmd.Parameters.Add(propIdParm);
	                cmd.Parameters.Add(triggerNameParm);
                    cmd.Parameters.Add(actionNameParm);
                    cmd.Parameters.Add(errorDescParm);
	                cmd.Parameters.Add(statusNameParm);
	                cmd.Parameters.Add(userIdParam);
	                cmd.Parameters.Add(retIdParm);
                    cmd.Parameters.Add(triggerIdParam);

	                conn.Open();
	                cmd.ExecuteNonQuery();
	                // Same @RetId contract as the other inserts: a NULL output throws here after
	                // the insert has already run.
	                response = (int)retIdParm.Value;

	            }
	            else if (typeof (T) == typeof (TriggerExecutionHistory))
	            {
	                // Records one trigger firing, including the scheduler instance and the next
	                // fire time, and returns the new history row id.
	                cmd = new SqlCommand("Insert_ScheduleTrigger_ExecutionHistory", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    var exec = data as TriggerExecutionHistory;
	                SqlParameter clientIdParm = new SqlParameter();
	                clientIdParm.ParameterName = "@ClientId";
	                clientIdParm.SqlDbType = SqlDbType.Int;
	                clientIdParm.Direction = ParameterDirection.Input;
	                clientIdParm.Value = exec.ClientId;

	                SqlParameter propIdParm = new SqlParameter();
	                propIdParm.ParameterName = "@PropertyId";
	                propIdParm.SqlDbType = SqlDbType.Int;
	                propIdParm.Direction = ParameterDirection.Input;
	                propIdParm.Value = exec.PropertyId;

	                SqlParameter triggerParm = new SqlParameter();
	                triggerParm.ParameterName = "@TriggerName";
	                triggerParm.SqlDbType = SqlDbType.VarChar;
	                triggerParm.Direction = ParameterDirection.Input;
	                triggerParm.Value = exec.TriggerName;

	                SqlParameter statusParm = new SqlParameter();
	                statusParm.ParameterName = "@Status";
	                statusParm.SqlDbType = SqlDbType.VarChar;
	                statusParm.Direction = ParameterDirection.Input;
	                statusParm.Value = exec.Status;

	                SqlParameter instance = new SqlParameter();
	                instance.ParameterName = "@Instance";
	                instance.SqlDbType = SqlDbType.VarChar;
	                instance.Direction = ParameterDirection.Input;
	                instance.Value = exec.Instance;

                    SqlParameter nTimeParm = new SqlParameter();
                    nTimeParm.ParameterName = "@NextFireTimeUtc";
                    nTimeParm.SqlDbType = SqlDbType.DateTime;
                    nTimeParm.Direction = ParameterDirection.Input;
                    // SqlDbType.DateTime accepts only dates from 1753 onward, so a default
                    // DateTime value here is rejected when the command executes.
                    nTimeParm.Value = exec.NextFireTimeUtc;

                    SqlParameter errorDescParm = new SqlParameter();
	                errorDescParm.ParameterName = "@ErrorDesc";
	                errorDescParm.SqlDbType = SqlDbType.NVarChar;
	                errorDescParm.Direction = ParameterDirection.Input;
	                errorDescParm.Value = exec.ErrorDesc;

					SqlParameter userIdParam = new SqlParameter();
                    userIdParam.ParameterName = "@UserId";
                    userIdParam.SqlDbType = SqlDbType.Int;
                    userIdParam.Direction = ParameterDirection.Input;
                    userIdParam.Value = exec.UserId;

                    SqlParameter triggerIdParam = new SqlParameter();
                    triggerIdParam.ParameterName = "@TriggerID";
                    triggerIdParam.SqlDbType = SqlDbType.Int;
                    triggerIdParam.Direction = ParameterDirection.Input;
                    triggerIdParam.Value = exec.TriggerId;

                    SqlParameter retIdParm = new SqlParameter();
                    retIdParm.ParameterName = "@RetId";
                    retIdParm.SqlDbType = SqlDbType.Int;
                    retIdParm.Direction = ParameterDirection.Output;

                    cmd.Parameters.Add(clientIdParm);
	                cmd.Parameters.Add(propIdParm);
	                cmd.Parameters.Add(triggerParm);
	                cmd.Parameters.Add(statusParm);
	                cmd.Parameters.Add(instance);
	                cmd.Parameters.Add(nTimeParm);
                    cmd.Parameters.Add(errorDescParm);
	                cmd.Parameters.Add(userIdParam);
	                cmd.Parameters.Add(retIdParm);
                    cmd.Parameters.Add(triggerIdParam);

	                conn.Open();
	                cmd.ExecuteNonQuery();
	                response = (int)retIdParm.Value;

	            }
                else if (typeof (T) == typeof (ScheduleTemplate))
                {
                    // Creates a schedule template row and returns its id. The rule type goes in as
                    // a number taken from QueryParams, while the reads in this class select by
                    // rule type name.
                    cmd = new SqlCommand("Create_Schedule_Template", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The data must be non-null, and its QueryParams must be present for the
                    // RuleType lookup that follows.
                    var template = data as ScheduleTemplate;

                    var ruleType = template.QueryParams.GetInt("RuleType");

                    SqlParameter ruleTypeParm = new SqlParameter();
                    ruleTypeParm.ParameterName = "@RuleType";
                    ruleTypeParm.SqlDbType = SqlDbType.Int;
                    ruleTypeParm.Direction = ParameterDirection.Input;
                    ruleTypeParm.Value = ruleType;
                    
                    SqlParameter clientId = new SqlParameter();
                    clientId.ParameterName = "@ClientId";
                    clientId.SqlDbType = SqlDbType.Int;
                    clientId.Direction = ParameterDirection.Input;
                    clientId.Value = template.ClientId;

                    SqlParameter propId = new SqlParameter();
                    propId.ParameterName = "@PropertyId";
                    propId.SqlDbType = SqlDbType.Int;
                    propId.Direction = ParameterDirection.Input;
                    propId.Value = template.PropertyId;

                    SqlParameter intervalTypeId = new SqlParameter();
                    intervalTypeId.ParameterName = "@IntervalType";
                    intervalTypeId.SqlDbType = SqlDbType.Int;
                    intervalTypeId.Direction = ParameterDirection.Input;
                    intervalTypeId.Value = template.IntervalType;

                    SqlParameter intervalOperatorId = new SqlParameter();
                    intervalOperatorId.ParameterName = "@IntervalOperation";
                    intervalOperatorId.SqlDbType = SqlDbType.Int;
                    intervalOperatorId.Direction = ParameterDirection.Input;
                    intervalOperatorId.Value = template.IntervalOperator;

                    SqlParameter intervalId = new SqlParameter();
                    intervalId.ParameterName = "@Interval";
                    intervalId.SqlDbType = SqlDbType.Int;
                    intervalId.Direction = ParameterDirection.Input;
                    intervalId.Value = template.Interval;

                    SqlParameter hoursId = new SqlParameter();
                    hoursId.ParameterName = "@Hours";
                    hoursId.SqlDbType = SqlDbType.Int;
                    hoursId.Direction = ParameterDirection.Input;
                    hoursId.Value = template.Hour;

                    SqlParameter minutesId = new SqlParameter();
                    minutesId.ParameterName = "@Minutes";
                    minutesId.SqlDbType = SqlDbType.Int;
                    minutesId.Direction = ParameterDirection.Input;
                    minutesId.Value = template.Minute;
                    
                    SqlParameter secondsId = new SqlParameter();
                    secondsId.ParameterName = "@Seconds";
                    secondsId.SqlDbType = SqlDbType.Int;
                    secondsId.Direction = ParameterDirection.Input;
                    secondsId.Value = template.Second;

                    SqlParameter recurringId = new SqlParameter();
                    recurringId.ParameterName = "@IsRecurring";
                    recurringId.SqlDbType = SqlDbType.Bit;
                    recurringId.Direction = ParameterDirection.Input;
                    recurringId.Value = template.IsRecurring;

                    SqlParameter userIdParm = new SqlParameter();
                    userIdParm.ParameterName = "@UserId";
                    userIdParm.SqlDbType = SqlDbType.Int;
                    userIdParm.Direction = ParameterDirection.Input;
                    userIdParm.Value = template.UserId;

                    // The weekday and month-day selections go in as XML values, while the reads in
                    // GetScheduleTemplate get them back as separate flat columns, one per day.
                    SqlParameter dayOfWeekXml = new SqlParameter();
                    dayOfWeekXml.ParameterName = "@DayOfWeekXml";
                    dayOfWeekXml.SqlDbType = SqlDbType.Xml;
                    dayOfWeekXml.Direction = ParameterDirection.Input;
                    dayOfWeekXml.Value = template.DayOfWeekXml;

                    SqlParameter dayOfMonthXml = new SqlParameter();
                    dayOfMonthXml.ParameterName = "@DayOfMonthXml ";
                    dayOfMonthXml.SqlDbType = SqlDbType.Xml;
                    dayOfMonthXml.Direction = ParameterDirection.Input;
                    dayOfMonthXml.Value = template.DayOfMonthXml;

                    SqlParameter decisionCriteriaParm = new SqlParameter();
                    decisionCriteriaParm.ParameterName = "@DecisionCriteria ";
                    decisionCriteriaParm.SqlDbType = SqlDbType.NVarChar;
                    decisionCriteriaParm.Direction = ParameterDirection.Input;
                    decisionCriteriaParm.Value = template.DecisionCriteria;

                    SqlParameter activeParm = new SqlParameter();
                    activeParm.ParameterName = "@Active";
                    activeParm.SqlDbType = SqlDbType.Int;
                    activeParm.Direction = ParameterDirection.Input;
                    activeParm.Value = template.Active;

                    // The document id and the decision criteria are sent only on create; the
                    // template update below passes neither.
                    SqlParameter docId = new SqlParameter();
                    docId.ParameterName = "@documentID";
                    docId.SqlDbType = SqlDbType.Int;
                    docId.Direction = ParameterDirection.Input;
                    docId.Value = template.DocumentId;

                    SqlParameter retIdParm = new SqlParameter();
                    retIdParm.ParameterName = "@RetId";
                    retIdParm.SqlDbType = SqlDbType.Int;
                    retIdParm.Direction = ParameterDirection.Output;
                    
                    cmd.Parameters.Add(ruleTypeParm);
                    cmd.Parameters.Add(clientId);
                    cmd.Parameters.Add(propId);
                    cmd.Parameters.Add(intervalTypeId);
                    cmd.Parameters.Add(intervalOperatorId);
                    cmd.Parameters.Add(intervalId);
                    cmd.Parameters.Add(hoursId);
                    cmd.Parameters.Add(minutesId);
                    cmd.Parameters.Add(secondsId);
                    cmd.Parameters.Add(recurringId);
                    cmd.Parameters.Add(dayOfWeekXml);
                    cmd.Parameters.Add(dayOfMonthXml);
                    cmd.Parameters.Add(userIdParm);
                    cmd.Parameters.Add(decisionCriteriaParm);
                    cmd.Parameters.Add(activeParm);
                    cmd.Parameters.Add(docId);
                    cmd.Parameters.Add(retIdParm);
                    
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    // The cast expects a non-NULL integer output. A NULL @RetId throws after the
                    // template row has already been written.
                    response = (int)retIdParm.Value;
                }
                else
                {
                    // No procedure exists for this T, so the call fails before the connection
                    // opens.
                    throw new NotImplementedException();
                }
	            
	        }
	        // The connection is disposed by the using block before the id is returned.
	        return response;
            
	    }

		/// <summary>
		/// Writes changes for two types. A ClientJobTriggerMap is cancelled by trigger id, and a
		/// ScheduleTemplate has its schedule fields rewritten. The two checks are separate ifs, and
		/// for any other T no command runs and the call returns normally.
		/// </summary>
		public void Update<T>(T data)
		{
            using (var conn = new SqlConnection(ConnectionString))
			{
	            SqlCommand cmd;
                if (typeof(T) == typeof(ClientJobTriggerMap))
                {
                    // Only TriggerId and UserId are sent, so no other field of the map is written
                    // by this update.
                    cmd = new SqlCommand("Cancel_Schedule_Trigger", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    var map = data as ClientJobTriggerMap;
                    SqlParameter triggerIdParam = new SqlParameter();
                    triggerIdParam.ParameterName = "@TriggerID";
                    triggerIdParam.SqlDbType = SqlDbType.Int;
                    triggerIdParam.Direction = ParameterDirection.Input;
                    triggerIdParam.Value = map.TriggerId;

                    SqlParameter userIdParam = new SqlParameter();
                    userIdParam.ParameterName = "@UserId";
                    userIdParam.SqlDbType = SqlDbType.Int;
                    userIdParam.Direction = ParameterDirection.Input;
                    userIdParam.Value = map.UserId;

                    // Both parameters are required by name. A map with TriggerId 0 is still sent
                    // as is, and nothing here checks whether a row was affected.
                    cmd.Parameters.Add(triggerIdParam);
                    cmd.Parameters.Add(userIdParam);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                if (typeof (T) == typeof (ScheduleTemplate))
                {
                    // The row is identified by RuleId and ScheduleId together with client and
                    // property. Every schedule field is sent, so a property left at its default
                    // overwrites the stored value.
                    cmd = new SqlCommand("update_Schedule_Template", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The data must be non-null and should come from a read that filled RuleId and
                    // ScheduleId. GetAll fills both through GetScheduleTemplate and the RuleId
                    // copy.
                    var template = data as ScheduleTemplate;
                    
                    SqlParameter ruleId = new SqlParameter();
	                ruleId.ParameterName = "@RuleId";
	                ruleId.SqlDbType = SqlDbType.Int;
	                ruleId.Direction = ParameterDirection.Input;
	                ruleId.Value = template.RuleId;

	                SqlParameter clientId = new SqlParameter();
	                clientId.ParameterName = "@ClientId";
	                clientId.SqlDbType = SqlDbType.Int;
	                clientId.Direction = ParameterDirection.Input;
	                clientId.Value = template.ClientId;

	                SqlParameter propId = new SqlParameter();
	                propId.ParameterName = "@PropertyId";
	                propId.SqlDbType = SqlDbType.Int;
	                propId.Direction = ParameterDirection.Input;
	                propId.Value = template.PropertyId;

                    SqlParameter scheduleIdParam = new SqlParameter();
	                scheduleIdParam.ParameterName = "@ScheduleId";
	                scheduleIdParam.SqlDbType = SqlDbType.Int;
	                scheduleIdParam.Direction = ParameterDirection.Input;
	                scheduleIdParam.Value = template.ScheduleId;

	                SqlParameter intervalTypeId = new SqlParameter();
	                intervalTypeId.ParameterName = "@IntervalType";
	                intervalTypeId.SqlDbType = SqlDbType.Int;
	                intervalTypeId.Direction = ParameterDirection.Input;
	                intervalTypeId.Value = template.IntervalType;

	                SqlParameter intervalOperatorId = new SqlParameter();
	                intervalOperatorId.ParameterName = "@IntervalOperation";
	                intervalOperatorId.SqlDbType = SqlDbType.Int;
	                intervalOperatorId.Direction = ParameterDirection.Input;
	                intervalOperatorId.Value = template.IntervalOperator;

	                SqlParameter intervalId = new SqlParameter();
	                intervalId.ParameterName = "@Interval";
	                intervalId.SqlDbType = SqlDbType.Int;
	                intervalId.Direction = ParameterDirection.Input;
	                intervalId.Value = template.Interval;

	                SqlParameter hoursId = new SqlParameter();
	                hoursId.ParameterName = "@Hours";
	                hoursId.SqlDbType = SqlDbType.Int;
	                hoursId.Direction = ParameterDirection.Input;
	                hoursId.Value = template.Hour;

	                SqlParameter minutesId = new SqlParameter();
	                minutesId.ParameterName = "@Minutes";
	                minutesId.SqlDbType = SqlDbType.Int;
	                minutesId.Direction = ParameterDirection.Input;
	                minutesId.Value = template.Minute;

	                SqlParameter secondsId = new SqlParameter();
	                secondsId.ParameterName = "@Seconds";
	                secondsId.SqlDbType = SqlDbType.Int;
	                secondsId.Direction = ParameterDirection.Input;
	                secondsId.Value = template.Second;

	                SqlParameter recurringId = new SqlParameter();
	                recurringId.ParameterName = "@IsRecurring";
	                recurringId.SqlDbType = SqlDbType.Bit;
	                recurringId.Direction = ParameterDirection.Input;
	                recurringId.Value = template.IsRecurring;

					SqlParameter userIdParm = new SqlParameter();
                    userIdParm.ParameterName = "@UserId";
                    userIdParm.SqlDbType = SqlDbType.Int;
                    userIdParm.Direction = ParameterDirection.Input;
                    userIdParm.Value = template.UserId;

                    // As in create, the day selections are sent as XML values built from the
                    // template's XML properties, not from its DayOfWeek and DayOfMonth objects.
                    SqlParameter dayOfWeekXml = new SqlParameter();
                    dayOfWeekXml.ParameterName = "@DayOfWeekXml";
                    dayOfWeekXml.SqlDbType = SqlDbType.Xml;
                    dayOfWeekXml.Direction = ParameterDirection.Input;
                    dayOfWeekXml.Value = template.DayOfWeekXml;

                    SqlParameter dayOfMonthXml = new SqlParameter();
                    dayOfMonthXml.ParameterName = "@DayOfMonthXml ";
                    dayOfMonthXml.SqlDbType = SqlDbType.Xml;
                    dayOfMonthXml.Direction = ParameterDirection.Input;
                    dayOfMonthXml.Value = template.DayOfMonthXml;

                    SqlParameter activeParm = new SqlParameter();
                    activeParm.ParameterName = "@Active";
                    activeParm.SqlDbType = SqlDbType.Int;
                    activeParm.Direction = ParameterDirection.Input;
                    activeParm.Value = template.Active;

					cmd.Parameters.Add(ruleId);
	                cmd.Parameters.Add(clientId);
	                cmd.Parameters.Add(propId);
	                cmd.Parameters.Add(scheduleIdParam);
	                cmd.Parameters.Add(intervalTypeId);
	                cmd.Parameters.Add(intervalOperatorId);
	                cmd.Parameters.Add(intervalId);
	                cmd.Parameters.Add(hoursId);
	                cmd.Parameters.Add(minutesId);
	                cmd.Parameters.Add(secondsId);
	                cmd.Parameters.Add(recurringId);
	                cmd.Parameters.Add(userIdParm);
                    cmd.Parameters.Add(dayOfWeekXml);
                    cmd.Parameters.Add(dayOfMonthXml);
                    cmd.Parameters.Add(activeParm);

                        // The open comes after all parameters are attached. The row count from
                        // ExecuteNonQuery is discarded, so a template that matches no row still
                        // returns normally.
                        conn.Open();
                        cmd.ExecuteNonQuery();
                }
			}
		}

		/// <summary>
		/// Removes a trigger mapping by TriggerId only. For any other T the connection is created
		/// and disposed without being opened, and no command runs.
		/// </summary>
		public void Delete<T>(T data)
		{
			using (SqlConnection conn = new SqlConnection(ConnectionString))
			{
				if (typeof(T) == typeof(ClientJobTriggerMap))
				{
					var cmd = new SqlCommand("Delete_Schedule_Trigger", conn);
					cmd.CommandType = CommandType.StoredProcedure;

					// The data must be non-null. Only its TriggerId is used, so the other fields
					// of the map may be left unset.
					var trigger = data as ClientJobTriggerMap;
					SqlParameter triggerIdParam = new SqlParameter();
					triggerIdParam.ParameterName = "@TriggerID";
					triggerIdParam.SqlDbType = SqlDbType.Int;
					triggerIdParam.Direction = ParameterDirection.Input;
					triggerIdParam.Value = trigger.TriggerId;
					
					cmd.Parameters.Add(triggerIdParam);
					conn.Open();
					cmd.ExecuteNonQuery();

				}
				
			}		
		}

        /// <summary>
        /// Builds a ScheduleTemplate from the reader's current row, so the caller must already have
        /// called Read successfully. The helper leaves RuleId and Rule unset; Get and GetAll fill
        /// those from the rule columns of the same row.
        /// </summary>
        private ScheduleTemplate GetScheduleTemplate(IDataReader reader)
		{
			var result = new ScheduleTemplate();
			// NULL ids become 0, following the same DBNull-before-Convert pattern used by the
			// callers.
			result.ScheduleId = reader["ScheduleId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ScheduleId"]);
			result.ClientId = reader["ClientId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["ClientId"]);
		    result.PropertyId = reader["PropertyId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["PropertyId"]);
			// A NULL value maps to the None member. A non-NULL value is cast without checking, so
			// a stored 99 becomes (IntervalType)99 even if the enum has no such member.
			result.IntervalType = (IntervalType)(reader["IntervalType"] == DBNull.Value ? (int)IntervalType.None : Convert.ToInt32(reader["IntervalType"]));
			result.IntervalOperator = (IntervalOperator) (
                reader["IntervalOperation"] == DBNull.Value
				? (int)IntervalOperator.None
				: Convert.ToInt32(reader["IntervalOperation"]));
			result.Interval = reader["Interval"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Interval"]);
			// Unboxing with (int?) requires the column to arrive as a boxed Int32. A smallint or
			// bigint column would throw InvalidCastException here, unlike the Convert.ToInt32
			// lines above. NULL gives null, so a missing hour stays distinguishable from hour 0.
			result.Hour = reader["Hours"] == DBNull.Value ? null : (int?)reader["Hours"];
			result.Minute = reader["Minutes"] == DBNull.Value ? null : (int?)reader["Minutes"];
			result.Second = reader["Seconds"] == DBNull.Value ? null : (int?)reader["Seconds"];
			// NULL reads as false, and the short-circuit keeps DBNull away from Convert.ToBoolean.
			result.IsRecurring = reader["IsRecurring"] != DBNull.Value && Convert.ToBoolean(reader["IsRecurring"]);
			result.Active = (reader["Active"] == DBNull.Value ? 0 : Convert.ToInt32(reader["Active"]));
			result.DecisionCriteria = reader["DecisionCriteria"] == DBNull.Value ? null : reader["DecisionCriteria"].ToString();

			result.DayOfWeek = new ScheduleDayOfWeek();
			// A NULL weekday id stays null, whereas a NULL month-day id further down becomes 0.
			// The two child objects mark an absent row differently.
			result.DayOfWeek.DayOfWeekId = reader["DayOfWeekId"] == DBNull.Value ? null : (int?) reader["DayOfWeekId"];
			result.DayOfWeek.OnMonday = reader["DayMonday"] != DBNull.Value && Convert.ToBoolean(reader["DayMonday"]);
			result.DayOfWeek.OnTuesday = reader["DayTuesday"] != DBNull.Value && Convert.ToBoolean(reader["DayTuesday"]);
			result.DayOfWeek.OnWednesday = reader["DayWednesday"] != DBNull.Value && Convert.ToBoolean(reader["DayWednesday"]);
			result.DayOfWeek.OnThursday = reader["DayThursday"] != DBNull.Value && Convert.ToBoolean(reader["DayThursday"]);
			result.DayOfWeek.OnFriday = reader["DayFriday"] != DBNull.Value && Convert.ToBoolean(reader["DayFriday"]);
			result.DayOfWeek.OnSaturday = reader["DaySaturday"] != DBNull.Value && Convert.ToBoolean(reader["DaySaturday"]);
			result.DayOfWeek.OnSunday = reader["DaySunday"] != DBNull.Value && Convert.ToBoolean(reader["DaySunday"]);

			// A DayOfMonth object is always attached, even when every month-day column is NULL, so
			// callers never get a null DayOfMonth from this helper.
			result.DayOfMonth = new ScheduleDayOfMonth();
            // A direct int unbox, so this column must arrive as Int32 when it is not NULL.
            result.DayOfMonth.DayOfMonthId = reader["DayOfMonthId"] == DBNull.Value ? 0 : (int)reader["DayOfMonthId"];
			// Columns Day1 to Day31 map one to one onto OnDay1 to OnDay31, with NULL read as
			// false. For example, a row whose only set column is Day15 yields OnDay15 true and the
			// other thirty flags false.
			result.DayOfMonth.OnDay1 = reader["Day1"] != DBNull.Value && Convert.ToBoolean(reader["Day1"]);
			result.DayOfMonth.OnDay2 = reader["Day2"] != DBNull.Value && Convert.ToBoolean(reader["Day2"]);
			result.DayOfMonth.OnDay3 = reader["Day3"] != DBNull.Value && Convert.ToBoolean(reader["Day3"]);
			result.DayOfMonth.OnDay4 = reader["Day4"] != DBNull.Value && Convert.ToBoolean(reader["Day4"]);
			result.DayOfMonth.OnDay5 = reader["Day5"] != DBNull.Value && Convert.ToBoolean(reader["Day5"]);
			result.DayOfMonth.OnDay6 = reader["Day6"] != DBNull.Value && Convert.ToBoolean(reader["Day6"]);
			result.DayOfMonth.OnDay7 = reader["Day7"] != DBNull.Value && Convert.ToBoolean(reader["Day7"]);
			result.DayOfMonth.OnDay8 = reader["Day8"] != DBNull.Value && Convert.ToBoolean(reader["Day8"]);
			result.DayOfMonth.OnDay9 = reader["Day9"] != DBNull.Value && Convert.ToBoolean(reader["Day9"]);
			result.DayOfMonth.OnDay10 = reader["Day10"] != DBNull.Value && Convert.ToBoolean(reader["Day10"]);
			result.DayOfMonth.OnDay11 = reader["Day11"] != DBNull.Value && Convert.ToBoolean(reader["Day11"]);
			result.DayOfMonth.OnDay12 = reader["Day12"] != DBNull.Value && Convert.ToBoolean(reader["Day12"]);
			result.DayOfMonth.OnDay13 = reader["Day13"] != DBNull.Value && Convert.ToBoolean(reader["Day13"]);
			result.DayOfMonth.OnDay14 = reader["Day14"] != DBNull.Value && Convert.ToBoolean(reader["Day14"]);
			result.DayOfMonth.OnDay15 = reader["Day15"] != DBNull.Value && Convert.ToBoolean(reader["Day15"]);
			result.DayOfMonth.OnDay16 = reader["Day16"] != DBNull.Value && Convert.ToBoolean(reader["Day16"]);
			result.DayOfMonth.OnDay17 = reader["Day17"] != DBNull.Value && Convert.ToBoolean(reader["Day17"]);
			result.DayOfMonth.OnDay18 = reader["Day18"] != DBNull.Value && Convert.ToBoolean(reader["Day18"]);
			result.DayOfMonth.OnDay19 = reader["Day19"] != DBNull.Value && Convert.ToBoolean(reader["Day19"]);
			result.DayOfMonth.OnDay20 = reader["Day20"] != DBNull.Value && Convert.ToBoolean(reader["Day20"]);
			result.DayOfMonth.OnDay21 = reader["Day21"] != DBNull.Value && Convert.ToBoolean(reader["Day21"]);
			result.DayOfMonth.OnDay22 = reader["Day22"] != DBNull.Value && Convert.ToBoolean(reader["Day22"]);
			result.DayOfMonth.OnDay23 = reader["Day23"] != DBNull.Value && Convert.ToBoolean(reader["Day23"]);
			result.DayOfMonth.OnDay24 = reader["Day24"] != DBNull.Value && Convert.ToBoolean(reader["Day24"]);
			result.DayOfMonth.OnDay25 = reader["Day25"] != DBNull.Value && Convert.ToBoolean(reader["Day25"]);
			result.DayOfMonth.OnDay26 = reader["Day26"] != DBNull.Value && Convert.ToBoolean(reader["Day26"]);
			result.DayOfMonth.OnDay27 = reader["Day27"] != DBNull.Value && Convert.ToBoolean(reader["Day27"]);
			result.DayOfMonth.OnDay28 = reader["Day28"] != DBNull.Value && Convert.ToBoolean(reader["Day28"]);
			result.DayOfMonth.OnDay29 = reader["Day29"] != DBNull.Value && Convert.ToBoolean(reader["Day29"]);
			result.DayOfMonth.OnDay30 = reader["Day30"] != DBNull.Value && Convert.ToBoolean(reader["Day30"]);
			result.DayOfMonth.OnDay31 = reader["Day31"] != DBNull.Value && Convert.ToBoolean(reader["Day31"]);
			return result;
		}

        /// <summary>
        /// Asks a dedicated procedure for the next trigger id, using its own connection.
        /// ExecuteScalar returns the first column of the first row and ignores anything else.
        /// </summary>
        public int GetUniqueId()
        {
            // This initial value is never returned. Either the conversion below assigns the
            // response, or an exception leaves the method first.
            int response = -1;
            using(SqlConnection conn = new SqlConnection(ConnectionString))
            {
                SqlCommand cmd = new SqlCommand("get_Next_ScheduleTriggerID", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                conn.Open();
                object result = cmd.ExecuteScalar();

                // A null result, meaning the procedure returned no rows, converts to 0. A DBNull
                // result throws InvalidCastException. A numeric value outside the Int32 range
                // throws OverflowException.
                response = Convert.ToInt32(result);
            }
            return response;
        }

	}
}
