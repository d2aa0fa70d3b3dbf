/*
 * Moves 1099-MISC form objects between the caller and the [Forms2025].[1099-MISC] SQL Server
 * table, sending each batch as one table-valued parameter named @rows of type
 * Forms2025.1099-MISC_tbl. SetConnection must be called first. Select, Insert, Update and Delete
 * each filter the input down to I_1099_MISC objects, build a DataTable from them and run one
 * generated statement per batch, except that Insert splits very large lists. The columns of that
 * DataTable, the generated SQL and the properties copied all come from one column list read once
 * from the table type's definition, so an optional column missing from the type is skipped
 * everywhere. Select writes result rows back into the caller's objects by matching Id through a
 * dictionary filled just before the query, and optional delegates move the two TIN fields into
 * companion __enc columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;
using FireFormCode;
using FireFormInterfaces;
using FireFormInterfaces.Forms2025;

namespace FireFormData.Forms2025
{
	/// <summary>
	/// The attributes register the class for form type 1099-MISC and year 2025. Each instance holds
	/// one connection, an optional transaction and optional TIN encryption delegates, so
	/// SetConnection, and SetEncryptionMethods if wanted, are called before any data method.
	/// </summary>
	[FireFormInterfaces.FormType("1099-MISC")]
	[FireFormInterfaces.FormYear(2025)]
	[FireFormInterfaces.DataOperations]
	public class _1099_MISC_DatabaseOperations: IDatabaseOperations
	{
		#region WorkFields
		/// <summary>
		/// Maps record ids to the data objects being processed, so that query results can be written back to them.
		/// </summary>
		private Dictionary<Int64, I_1099_MISC> _IdDataObjectDict = new Dictionary<Int64, I_1099_MISC>();
		private Dictionary<Guid, I_1099_MISC> _ObjectIdDataObjectDict = new Dictionary<Guid, I_1099_MISC>();
		/// <summary>
		/// Connection that is set in SetConnection method.
		/// </summary>
		private SqlConnection _connection;
		/// <summary>
		/// this will store any transaction that is set in SetConnection method even if it is null
		/// </summary>
		private SqlTransaction? _transaction;
		private delegate void SetSqlParameters(SqlParameterCollection parameters, I_1099_MISC data);
		
		/// <summary>
		/// When set, GetDataIntoTableValue passes each TIN through this delegate into the __enc
		/// column and writes an empty plain column. When null, TINs are stored in plain text.
		/// </summary>
		private Func<string, string>? _encrypt = null;
		/// <summary>
		/// When set, FillObjectFromDataRow uses this delegate for a TIN whose plain column is null
		/// or whitespace. When null, only the plain column is read.
		/// </summary>
		private Func<string, string>? _decrypt = null;
		#endregion

		/// <summary>
		/// Both delegates are replaced together and affect only later calls. Rows written earlier
		/// without encryption stay readable, because reads prefer a non-blank plain TIN over the
		/// __enc value.
		/// </summary>
		public void SetEncryptionMethods(Func<string,string> encrypt, Func<string,string> decrypt)
		{
			_encrypt = encrypt;
			_decrypt = decrypt;
		}

        /// <summary>
        /// Copies the connection and the transaction out of the wrapper and does not keep the
        /// wrapper, so a transaction the wrapper starts later does not reach this instance until
        /// SetConnection is called again.
        /// </summary>
        public void SetConnection(IDatabaseConnection connection)
		{
			_connection = connection.Connection;
			// A null transaction is stored as is. Commands then run without one, and each
			// statement commits on its own.
			_transaction = connection.Transaction;
        }

		#region Methods
		/// <summary>
		/// this method gets the data for the given objects (which should be compatible with list of interface type I_1099_MISC). This method should be used sparingly, select only the records you need
		/// </summary>
		/// <param name="dataItems">a list of data items that are compatible with interface type I_1099_MISC are located in the list</param>
		/// <returns>returns a Database operation result. If successful the objects will be filled with data. if it is not successful an error will be present in the extended class returned</returns>
		public DatabaseOperationResult Select(List<object> dataItems)
		{
			// Throws before any SQL is built if SetConnection has not stored a connection.
			CheckConnection();
			
			// The SQL is built before the dictionary is filled. On first use this can itself query
			// the table type's columns over the stored connection.
			string sql = GetSelectSql();
			// Keys the filtered objects by Id so that ExecuteData can write each result row back
			// into the matching object. Duplicate Ids make ToDictionary throw here, outside
			// ExecuteData's try, so the exception reaches the caller instead of a failed result.
			FillDictionary(ChangeListType(dataItems));
			// Objects are filled in place. An object whose Id has no stored row is left unchanged
			// and the call still succeeds, because only rows that come back are mapped.
			DatabaseOperationResult result = ExecuteData(ChangeListType(dataItems), sql);
			return result;
		}

		/// <summary>
		/// Inserts the given objects; large lists are inserted in chunks.
		/// </summary>
		/// <param name="dataItems">a list of data items that are compatible with interface type I_1099_MISC are located in the list</param>
		/// <returns>returns a Database operation result. if it is not successful an error will be present in the extended class returned</returns>
		public DatabaseOperationResult Insert(List<object> dataItems)
		{
			CheckConnection();
			string sql = GetInsertSql();
            // The threshold counts the raw list, including items that ChangeListType later drops.
            // So 999 items go in one statement, while 1,000 or more take the chunked path.
            if (dataItems.Count < 1000)
            {
				// Runs inside the transaction from SetConnection when one was given, as one
				// statement for the whole filtered list.
				return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
			}
			else
			{
				// The chunks run one after another on this thread. The bag only gathers their
				// results.
				ConcurrentBag<DatabaseOperationResult> bag = new ConcurrentBag<DatabaseOperationResult>();
				// ChunkBy is given a size of 500. A failing chunk does not stop the loop, so later
				// chunks are still sent. Rows written by other chunks stay written unless the
				// caller rolls back its transaction.
				foreach (List<object> x in SplitItemsByFormtype.ChunkBy(dataItems, 500))
				{
					DatabaseOperationResult r = ExecuteSql(ChangeListType(x), sql, _connection, _transaction);
					bag.Add(r);
				}
				// Checked only after every chunk has run. The bag's enumeration order is not
				// insertion order, so when several chunks fail, which failure is returned is not
				// fixed.
				foreach (DatabaseOperationResult r in bag)
				{
					if (!r.Success)
					{
						// Returns the first failed result found. The success results gathered
						// alongside it are discarded.
						return r;
					}
				}
				// With no failure, any one success result is returned. Each success result is
				// built with a null exception and empty SQL, so which one is taken does not
				// matter.
				bag.TryTake(out DatabaseOperationResult databaseOperationResult);
				return databaseOperationResult;
			}
		}

		/// <summary>
		/// Updates the records of the given objects.
		/// </summary>
		/// <param name="dataItems">a list of data items that are compatible with interface type I_1099_MISC are located in the list</param>
		/// <returns>returns a Database operation result. if it is not successful an error will be present in the extended class returned</returns>
		public DatabaseOperationResult Update(List<object> dataItems)
		{
			CheckConnection();
			string sql = GetUpdateSql();
			// The dictionary is refilled here too, so duplicate Ids throw before the statement
			// runs. The map left behind reflects this call's objects.
			FillDictionary(ChangeListType(dataItems));
			// Rows are matched on Id. An object whose Id is not stored changes nothing and raises
			// no error, since the affected row count is never checked.
			DatabaseOperationResult result = ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
			return result;
		}

		/// <summary>
		/// Deletes the records of the given objects.
		/// </summary>
		/// <param name="dataItems">a list of data items that are compatible with interface type I_1099_MISC are located in the list</param>
		/// <returns>returns a Database operation result. if it is not successful an error will be present in the extended class returned</returns>
		public DatabaseOperationResult Delete(List<object> dataItems)
		{
			CheckConnection();
			// The delete SQL joins on Id only, but the table-valued parameter still carries every
			// table-type column of each object.
			string sql = GetDeleteSql();
			FillDictionary(ChangeListType(dataItems));
			// Ids with no stored row are ignored without error.
			DatabaseOperationResult result = ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
			return result;
		}

		/// <summary>
		/// Keeps only objects whose runtime type implements I_1099_MISC and casts them, dropping
		/// the rest silently. A null entry throws, because GetType is called on it. Each call
		/// builds a new list, so the two calls in Select, Update and Delete yield separate lists
		/// holding the same object references.
		/// </summary>
		private List<I_1099_MISC> ChangeListType(List<object> objects)
		{
			Type behaviorInteface = typeof(I_1099_MISC);
			var i_1099_MISCs = objects.Where(q => behaviorInteface.IsAssignableFrom(q.GetType()))
				.Select(q => (I_1099_MISC)q).ToList();
			return i_1099_MISCs;
		}

		/// <summary>
		/// Applies the same filter as ChangeListType but returns the items uncast. A caller can use
		/// it to find which objects of a mixed list this class will act on.
		/// </summary>
		public List<object> ExtractOperableItems(List<object> objects)
		{
			Type behaviorInteface = typeof(I_1099_MISC);
			var filteredList = objects.Where(q => behaviorInteface.IsAssignableFrom(q.GetType())).ToList();
			return filteredList;
		}

		/// <summary>
		/// Only checks that a connection was stored. Opening it is left to ExecuteData, ExecuteSql
		/// and GetTableParameterColumnNames, which open it when it is closed.
		/// </summary>
		private void CheckConnection()
		{
			if (_connection == null)
			{
				throw new Exception("SetConnection must be called before other methods");
			}
		}
		
		/// <summary>
		/// Empties the current Id map in place. FillDictionary then replaces the map with a new
		/// one.
		/// </summary>
		private void ClearDictionaries()
		{
			_IdDataObjectDict.Clear();
			
		}
		
		/// <summary>
		/// Rebuilds the Id map from scratch on every call, so a result row can only be mapped onto
		/// an object from the current batch. ToDictionary throws ArgumentException if two objects
		/// share an Id.
		/// </summary>
		private void FillDictionary(List<I_1099_MISC> dataItems)
		{
			ClearDictionaries();
			// The objects themselves are the values, so writes made during Select reach the
			// caller's own instances.
			_IdDataObjectDict = dataItems.ToDictionary(x => x.Id, x => x);
		}

		/// <summary>
		/// This method will execute SELECT sql using a datatable.
		/// Items queried will be updated in the items list that was passed in to this method.
		/// </summary>
		/// <param name="dataItems"></param>
		/// <param name="sql"></param>
		private DatabaseOperationResult ExecuteData(List<I_1099_MISC> dataItems, string sql)
		{
			// Opens the connection on demand and leaves it open afterwards. Closing it is up to
			// the caller.
			if (_connection.State == ConnectionState.Closed)
			{
				_connection.Open();
			}
			using (SqlCommand tableValueCommand = new SqlCommand())
			{
				// SqlClient rejects a command that runs on a connection with a pending local
				// transaction unless the command is enlisted in it. So the stored transaction is
				// attached whenever there is one.
				if (_transaction != null)
				{
					tableValueCommand.Transaction = _transaction;
				}
				tableValueCommand.Connection = _connection;
				tableValueCommand.CommandType = CommandType.Text;
				tableValueCommand.CommandText = sql;
				// Built outside the try. An error while filling the table, such as a table type
				// without an Id column, is thrown to the caller rather than returned as a failed
				// result.
				DataTable dataTable = GetDataIntoTableValue(dataItems);
                // TypeName must name the same table type whose columns
                // GetTableParameterColumnNames reads. SqlClient sends DataTable columns to a table
                // type by position, not by name.
                SqlParameter tableValueParameter = new SqlParameter("@rows", SqlDbType.Structured)
                {
                    Value = dataTable,
                    TypeName = "Forms2025.1099-MISC_tbl"
                };
				// Each generated statement refers to this parameter as @rows.
				tableValueCommand.Parameters.Add(tableValueParameter);
				try
				{
					using (SqlDataAdapter dataAdapter = new SqlDataAdapter(tableValueCommand))
					{
						DataSet dataSet = new DataSet();
						// Because the connection is already open, Fill leaves it open. The SELECT
						// returns one result set, read as Tables[0].
						dataAdapter.Fill(dataSet);
						DataTable table = dataSet.Tables[0];

						// Objects are filled one row at a time. If a later row fails, objects
						// filled earlier keep their new values even though a failed result is
						// returned.
						foreach (DataRow row in table.Rows)
						{
							// Matches by Id alone, so the order of the result rows does not
							// matter.
							I_1099_MISC? dataObject = FindDataObjectUsingDataRow(row);
							
							if (dataObject == null)
							{
								// A row whose Id is not in the dictionary stops the mapping. The
								// catch below turns this into a failed result carrying the SQL
								// text.
								throw new Exception("Value not found when mapping results");
							}
							
							FillObjectFromDataRow(row, dataObject);
						}
					}
				}
				catch (Exception e)
				{
					// Any exception from the query or the mapping becomes a failed result with the
					// SQL attached. The success result below carries an empty SQL string.
					return new DatabaseOperationResult(false, e, sql);
				}
			}
			
			return new DatabaseOperationResult(true, null, "");
		}

		/// <summary>
		/// Reads the Id with a direct unboxing cast, so the column must come back as bigint. A NULL
		/// or an int value throws InvalidCastException, which ExecuteData reports as a failed
		/// result.
		/// </summary>
		private I_1099_MISC? FindDataObjectUsingDataRow(DataRow row)
		{
            long idKeyValue = (long)row["Id"];
            if (_IdDataObjectDict.ContainsKey(idKeyValue))
            {
                return _IdDataObjectDict[idKeyValue];
            }
			else
			{
				return null;
			}
        }
		
		/// <summary>
		/// Copies into the object only the columns that exist in the table type, so the set of
		/// filled properties follows the type's definition. Table-type columns with no branch here,
		/// other than Id, are ignored on read.
		/// </summary>
		private void FillObjectFromDataRow(DataRow row, I_1099_MISC dataObject)
		{
			// Served from the static cache after the first call, so no query runs per row. Only
			// the hash set is rebuilt for each row.
			List<string> columnNames = GetTableParameterColumnNames("Forms2025", "1099-MISC_tbl");
			HashSet<string> columnNamesHash = new HashSet<string>();
			foreach (string columnName in columnNames) {
				columnNamesHash.Add(columnName);
			}
			
			// Copied unconditionally. It equals the dictionary key the object was found by.
			dataObject.Id = (long)row["Id"];
			// When the plain TIN column is in the table type, GetSelectSql also selects its __enc
			// companion. That is why the __enc column is read here without its own check.
			if (columnNamesHash.Contains("PAYERS_TIN_"))
			{
				if (_decrypt != null) 
				{
					// With decryption set, a non-blank plain value wins. A row written with
					// encryption has a blank plain column, so its __enc value is decrypted. A row
					// written without encryption keeps its plain value as is.
					if (!string.IsNullOrWhiteSpace(row.Field<string>("PAYERS_TIN_")))
					{
						dataObject.PAYERS_TIN_ = row.Field<string>("PAYERS_TIN_");
					}
					else
					{
						// The __enc value is handed to the delegate unchanged. Field<string> gives
						// null for a database NULL.
						dataObject.PAYERS_TIN_ = _decrypt(row.Field<string>("PAYERS_TIN__enc"));
					}
				}
				else 
				{
					// Without a decrypt delegate only the plain column is used. For a row stored
					// with encryption, that column holds the empty string written at save time.
					dataObject.PAYERS_TIN_ = row.Field<string>("PAYERS_TIN_");
				}
			}
			
			// String columns go through Field<string>, which returns null for a database NULL.
			if (columnNamesHash.Contains("PAYERS_name_1_"))
			{
				dataObject.PAYERS_name_1_ = row.Field<string>("PAYERS_name_1_");
			}
			
			if (columnNamesHash.Contains("PAYERS_street_address_1_"))
			{
				dataObject.PAYERS_street_address_1_ = row.Field<string>("PAYERS_street_address_1_");
			}
			
			if (columnNamesHash.Contains("PAYERS_street_address_2_"))
			{
				dataObject.PAYERS_street_address_2_ = row.Field<string>("PAYERS_street_address_2_");
			}
			
			if (columnNamesHash.Contains("PAYERS_city_"))
			{
				dataObject.PAYERS_city_ = row.Field<string>("PAYERS_city_");
			}
			
			if (columnNamesHash.Contains("PAYERS_state_"))
			{
				dataObject.PAYERS_state_ = row.Field<string>("PAYERS_state_");
			}
			
			if (columnNamesHash.Contains("PAYERS_country_"))
			{
				dataObject.PAYERS_country_ = row.Field<string>("PAYERS_country_");
			}
			
			if (columnNamesHash.Contains("PAYERS_postal_code_"))
			{
				dataObject.PAYERS_postal_code_ = row.Field<string>("PAYERS_postal_code_");
			}
			
			if (columnNamesHash.Contains("PAYERS_telephone_no_"))
			{
				dataObject.PAYERS_telephone_no_ = row.Field<string>("PAYERS_telephone_no_");
			}
			
			if (columnNamesHash.Contains("Payer_email_"))
			{
				dataObject.Payer_email_ = row.Field<string>("Payer_email_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
			{
				if (_decrypt != null) 
				{
					if (!string.IsNullOrWhiteSpace(row.Field<string>("RECIPIENTS_TIN_")))
					{
						dataObject.RECIPIENTS_TIN_ = row.Field<string>("RECIPIENTS_TIN_");
					}
					else
					{
						dataObject.RECIPIENTS_TIN_ = _decrypt(row.Field<string>("RECIPIENTS_TIN__enc"));
					}
				}
				else 
				{
					dataObject.RECIPIENTS_TIN_ = row.Field<string>("RECIPIENTS_TIN_");
				}
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_name_1_"))
			{
				dataObject.RECIPIENTS_name_1_ = row.Field<string>("RECIPIENTS_name_1_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_name_2_"))
			{
				dataObject.RECIPIENTS_name_2_ = row.Field<string>("RECIPIENTS_name_2_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_street_address_1_"))
			{
				dataObject.RECIPIENTS_street_address_1_ = row.Field<string>("RECIPIENTS_street_address_1_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_street_address_2_"))
			{
				dataObject.RECIPIENTS_street_address_2_ = row.Field<string>("RECIPIENTS_street_address_2_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_city_"))
			{
				dataObject.RECIPIENTS_city_ = row.Field<string>("RECIPIENTS_city_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_state_"))
			{
				dataObject.RECIPIENTS_state_ = row.Field<string>("RECIPIENTS_state_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_country_"))
			{
				dataObject.RECIPIENTS_country_ = row.Field<string>("RECIPIENTS_country_");
			}
			
			if (columnNamesHash.Contains("RECIPIENTS_postal_code_"))
			{
				dataObject.RECIPIENTS_postal_code_ = row.Field<string>("RECIPIENTS_postal_code_");
			}
			
			if (columnNamesHash.Contains("Recipient_email_"))
			{
				dataObject.Recipient_email_ = row.Field<string>("Recipient_email_");
			}
			
			if (columnNamesHash.Contains("Recipient_phone_"))
			{
				dataObject.Recipient_phone_ = row.Field<string>("Recipient_phone_");
			}
			
			// Money columns are read as decimal?, so NULL becomes null. A column that comes back
			// as a different SQL type, such as float, makes Field throw InvalidCastException.
			if (columnNamesHash.Contains("Rents_"))
			{
				dataObject.Rents_ = row.Field<decimal?>("Rents_");
			}
			
			if (columnNamesHash.Contains("Royalties_"))
			{
				dataObject.Royalties_ = row.Field<decimal?>("Royalties_");
			}
			
			if (columnNamesHash.Contains("Other_income_"))
			{
				dataObject.Other_income_ = row.Field<decimal?>("Other_income_");
			}
			
			if (columnNamesHash.Contains("Federal_tax_withheld_"))
			{
				dataObject.Federal_tax_withheld_ = row.Field<decimal?>("Federal_tax_withheld_");
			}
			
			if (columnNamesHash.Contains("Tip_amount_"))
			{
				dataObject.Tip_amount_ = row.Field<decimal?>("Tip_amount_");
			}
			
			if (columnNamesHash.Contains("Overtime_amount_"))
			{
				dataObject.Overtime_amount_ = row.Field<decimal?>("Overtime_amount_");
			}
			
			if (columnNamesHash.Contains("Fishing_boat_proceeds_"))
			{
				dataObject.Fishing_boat_proceeds_ = row.Field<decimal?>("Fishing_boat_proceeds_");
			}
			
			if (columnNamesHash.Contains("Medical_and_health_"))
			{
				dataObject.Medical_and_health_ = row.Field<decimal?>("Medical_and_health_");
			}
			
			// Flag columns are read as bool?, so the column must come back as bit. NULL maps to
			// null.
			if (columnNamesHash.Contains("Payer_made_direct_"))
			{
				dataObject.Payer_made_direct_ = row.Field<bool?>("Payer_made_direct_");
			}
			
			if (columnNamesHash.Contains("Substitute_payments_"))
			{
				dataObject.Substitute_payments_ = row.Field<decimal?>("Substitute_payments_");
			}
			
			if (columnNamesHash.Contains("Crop_insurance_proceeds_"))
			{
				dataObject.Crop_insurance_proceeds_ = row.Field<decimal?>("Crop_insurance_proceeds_");
			}
			
			if (columnNamesHash.Contains("Gross_proceeds_paid_"))
			{
				dataObject.Gross_proceeds_paid_ = row.Field<decimal?>("Gross_proceeds_paid_");
			}
			
			if (columnNamesHash.Contains("Fish_purchased_resale_"))
			{
				dataObject.Fish_purchased_resale_ = row.Field<decimal?>("Fish_purchased_resale_");
			}
			
			if (columnNamesHash.Contains("Section_409A_deferrals_"))
			{
				dataObject.Section_409A_deferrals_ = row.Field<decimal?>("Section_409A_deferrals_");
			}
			
			if (columnNamesHash.Contains("FATCA_filing_requirement_"))
			{
				dataObject.FATCA_filing_requirement_ = row.Field<bool?>("FATCA_filing_requirement_");
			}
			
			if (columnNamesHash.Contains("Nonqualified_deferred_compensation_"))
			{
				dataObject.Nonqualified_deferred_compensation_ = row.Field<decimal?>("Nonqualified_deferred_compensation_");
			}
			
			if (columnNamesHash.Contains("State_filing_a_"))
			{
				dataObject.State_filing_a_ = row.Field<bool?>("State_filing_a_");
			}
			
			if (columnNamesHash.Contains("State_tax_withheld_A_"))
			{
				dataObject.State_tax_withheld_A_ = row.Field<decimal?>("State_tax_withheld_A_");
			}
			
			if (columnNamesHash.Contains("StatePayers_state_a1_"))
			{
				dataObject.StatePayers_state_a1_ = row.Field<string>("StatePayers_state_a1_");
			}
			
			if (columnNamesHash.Contains("StatePayers_state_no_A_"))
			{
				dataObject.StatePayers_state_no_A_ = row.Field<string>("StatePayers_state_no_A_");
			}
			
			if (columnNamesHash.Contains("State_income_A_"))
			{
				dataObject.State_income_A_ = row.Field<decimal?>("State_income_A_");
			}
			
			if (columnNamesHash.Contains("State_filing_b_"))
			{
				dataObject.State_filing_b_ = row.Field<bool?>("State_filing_b_");
			}
			
			if (columnNamesHash.Contains("State_tax_withheld_B_"))
			{
				dataObject.State_tax_withheld_B_ = row.Field<decimal?>("State_tax_withheld_B_");
			}
			
			if (columnNamesHash.Contains("StatePayers_state_b1_"))
			{
				dataObject.StatePayers_state_b1_ = row.Field<string>("StatePayers_state_b1_");
			}
			
			if (columnNamesHash.Contains("StatePayers_state_no_B_"))
			{
				dataObject.StatePayers_state_no_B_ = row.Field<string>("StatePayers_state_no_B_");
			}
			
			if (columnNamesHash.Contains("State_income_B_"))
			{
				dataObject.State_income_B_ = row.Field<decimal?>("State_income_B_");
			}
			
			if (columnNamesHash.Contains("Account_number_"))
			{
				dataObject.Account_number_ = row.Field<string>("Account_number_");
			}
			
			if (columnNamesHash.Contains("_2nd_TIN_not_"))
			{
				dataObject._2nd_TIN_not_ = row.Field<bool?>("_2nd_TIN_not_");
			}
			
			if (columnNamesHash.Contains("CORRECTED_"))
			{
				dataObject.CORRECTED_ = row.Field<bool?>("CORRECTED_");
			}
			
			if (columnNamesHash.Contains("VOID_"))
			{
				dataObject.VOID_ = row.Field<bool?>("VOID_");
			}
		}

		/// <summary>
		/// This should be abstracted by the chosen way to connect to the databse
		/// </summary>
		/// <param name="dataItems"></param>
		/// <param name="sql"></param>
		/// <param name="connection"></param>
		/// <param name="transaction"></param>
		private DatabaseOperationResult ExecuteSql(List<I_1099_MISC> dataItems, string sql, SqlConnection connection, SqlTransaction? transaction)
		{
			// Handles the connection and transaction like ExecuteData, but takes them as
			// arguments. Every caller shown passes the stored ones.
			if (connection.State == ConnectionState.Closed)
			{
				connection.Open();
			}
			using (SqlCommand tableValueCommand = new SqlCommand())
			{
				if (transaction != null)
				{
					tableValueCommand.Transaction = transaction;
				}
				tableValueCommand.Connection = connection;
				tableValueCommand.CommandType = CommandType.Text;
				tableValueCommand.CommandText = sql;
				// The whole batch travels as one table-valued parameter, so each statement runs
				// once per batch rather than once per object.
				DataTable dataTable = GetDataIntoTableValue(dataItems);
                SqlParameter tableValueParameter = new SqlParameter("@rows", SqlDbType.Structured)
                {
                    Value = dataTable,
                    TypeName = "Forms2025.1099-MISC_tbl"
                };
				tableValueCommand.Parameters.Add(tableValueParameter);
				try
				{
					// The affected row count is discarded, so a statement that matches no rows
					// still succeeds.
					tableValueCommand.ExecuteNonQuery();
				}
				catch (Exception e)
				{
					// The failed result carries the exception and the SQL text. The success result
					// below has neither.
					return new DatabaseOperationResult(false, e, sql);
				}
			}
			
			return new DatabaseOperationResult(true, null, "");
		}

		/// <summary>
		/// Builds the table value for the table type parameter from the given data items.
		/// </summary>
		/// <param name="dataItems"></param>
		/// <returns></returns>
		private DataTable GetDataIntoTableValue(List<I_1099_MISC> dataItems)
		{
			// Columns are added by name only, so each has the DataTable default type, string.
			// Their order follows the table type's column_id order, which the positional mapping
			// of the table-valued parameter depends on.
			DataTable dataTable = new DataTable();
			List<string> columnNames = GetTableParameterColumnNames("Forms2025", "1099-MISC_tbl");
			HashSet<string> columnNamesHash = new HashSet<string>();
			foreach (string columnName in columnNames) {
				dataTable.Columns.Add(columnName);
				columnNamesHash.Add(columnName);
			}
			
			// One row per object. An empty list gives an empty table, and the statement then runs
			// and affects nothing.
			foreach (I_1099_MISC dataObject in dataItems)
			{
				DataRow row = dataTable.NewRow();
				// Set without a column check, so the table type must have an Id column or the
				// indexer throws ArgumentException.
				row["Id"] = dataObject.Id;
				// Every other property is written only when its column exists in the table type.
				// Columns without a branch keep the new row's default value, DBNull.
				if (columnNamesHash.Contains("PAYERS_street_address_2_"))
				{
					row["PAYERS_street_address_2_"] = dataObject.PAYERS_street_address_2_;
				}
				if (columnNamesHash.Contains("PAYERS_street_address_1_"))
				{
					row["PAYERS_street_address_1_"] = dataObject.PAYERS_street_address_1_;
				}
				if (columnNamesHash.Contains("State_tax_withheld_A_"))
				{
					// An empty nullable number or flag is written as DBNull, so the parameter
					// carries SQL NULL. The same pattern repeats for every decimal? and bool?
					// field below.
					if (dataObject.State_tax_withheld_A_.HasValue)
					{
						row["State_tax_withheld_A_"] = dataObject.State_tax_withheld_A_;
					}
					else
					{
						row["State_tax_withheld_A_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Recipient_phone_"))
				{
					row["Recipient_phone_"] = dataObject.Recipient_phone_;
				}
				if (columnNamesHash.Contains("Recipient_email_"))
				{
					row["Recipient_email_"] = dataObject.Recipient_email_;
				}
				if (columnNamesHash.Contains("State_income_B_"))
				{
					if (dataObject.State_income_B_.HasValue)
					{
						row["State_income_B_"] = dataObject.State_income_B_;
					}
					else
					{
						row["State_income_B_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("State_income_A_"))
				{
					if (dataObject.State_income_A_.HasValue)
					{
						row["State_income_A_"] = dataObject.State_income_A_;
					}
					else
					{
						row["State_income_A_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("StatePayers_state_no_B_"))
				{
					row["StatePayers_state_no_B_"] = dataObject.StatePayers_state_no_B_;
				}
				if (columnNamesHash.Contains("StatePayers_state_b1_"))
				{
					row["StatePayers_state_b1_"] = dataObject.StatePayers_state_b1_;
				}
				if (columnNamesHash.Contains("StatePayers_state_no_A_"))
				{
					row["StatePayers_state_no_A_"] = dataObject.StatePayers_state_no_A_;
				}
				if (columnNamesHash.Contains("StatePayers_state_a1_"))
				{
					row["StatePayers_state_a1_"] = dataObject.StatePayers_state_a1_;
				}
				if (columnNamesHash.Contains("State_tax_withheld_B_"))
				{
					if (dataObject.State_tax_withheld_B_.HasValue)
					{
						row["State_tax_withheld_B_"] = dataObject.State_tax_withheld_B_;
					}
					else
					{
						row["State_tax_withheld_B_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Nonqualified_deferred_compensation_"))
				{
					if (dataObject.Nonqualified_deferred_compensation_.HasValue)
					{
						row["Nonqualified_deferred_compensation_"] = dataObject.Nonqualified_deferred_compensation_;
					}
					else
					{
						row["Nonqualified_deferred_compensation_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Section_409A_deferrals_"))
				{
					if (dataObject.Section_409A_deferrals_.HasValue)
					{
						row["Section_409A_deferrals_"] = dataObject.Section_409A_deferrals_;
					}
					else
					{
						row["Section_409A_deferrals_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Gross_proceeds_paid_"))
				{
					if (dataObject.Gross_proceeds_paid_.HasValue)
					{
						row["Gross_proceeds_paid_"] = dataObject.Gross_proceeds_paid_;
					}
					else
					{
						row["Gross_proceeds_paid_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Substitute_payments_"))
				{
					if (dataObject.Substitute_payments_.HasValue)
					{
						row["Substitute_payments_"] = dataObject.Substitute_payments_;
					}
					else
					{
						row["Substitute_payments_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Crop_insurance_proceeds_"))
				{
					if (dataObject.Crop_insurance_proceeds_.HasValue)
					{
						row["Crop_insurance_proceeds_"] = dataObject.Crop_insurance_proceeds_;
					}
					else
					{
						row["Crop_insurance_proceeds_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Payer_made_direct_"))
				{
					if (dataObject.Payer_made_direct_.HasValue)
					{
						row["Payer_made_direct_"] = dataObject.Payer_made_direct_;
					}
					else
					{
						row["Payer_made_direct_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("FATCA_filing_requirement_"))
				{
					if (dataObject.FATCA_filing_requirement_.HasValue)
					{
						row["FATCA_filing_requirement_"] = dataObject.FATCA_filing_requirement_;
					}
					else
					{
						row["FATCA_filing_requirement_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("_2nd_TIN_not_"))
				{
					if (dataObject._2nd_TIN_not_.HasValue)
					{
						row["_2nd_TIN_not_"] = dataObject._2nd_TIN_not_;
					}
					else
					{
						row["_2nd_TIN_not_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Account_number_"))
				{
					row["Account_number_"] = dataObject.Account_number_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_postal_code_"))
				{
					row["RECIPIENTS_postal_code_"] = dataObject.RECIPIENTS_postal_code_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_country_"))
				{
					row["RECIPIENTS_country_"] = dataObject.RECIPIENTS_country_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_state_"))
				{
					row["RECIPIENTS_state_"] = dataObject.RECIPIENTS_state_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_city_"))
				{
					row["RECIPIENTS_city_"] = dataObject.RECIPIENTS_city_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_street_address_2_"))
				{
					row["RECIPIENTS_street_address_2_"] = dataObject.RECIPIENTS_street_address_2_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_street_address_1_"))
				{
					row["RECIPIENTS_street_address_1_"] = dataObject.RECIPIENTS_street_address_1_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_name_2_"))
				{
					row["RECIPIENTS_name_2_"] = dataObject.RECIPIENTS_name_2_;
				}
				if (columnNamesHash.Contains("RECIPIENTS_name_1_"))
				{
					row["RECIPIENTS_name_1_"] = dataObject.RECIPIENTS_name_1_;
				}
				if (columnNamesHash.Contains("Medical_and_health_"))
				{
					if (dataObject.Medical_and_health_.HasValue)
					{
						row["Medical_and_health_"] = dataObject.Medical_and_health_;
					}
					else
					{
						row["Medical_and_health_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Fishing_boat_proceeds_"))
				{
					if (dataObject.Fishing_boat_proceeds_.HasValue)
					{
						row["Fishing_boat_proceeds_"] = dataObject.Fishing_boat_proceeds_;
					}
					else
					{
						row["Fishing_boat_proceeds_"] = DBNull.Value;
					}
				}
				// With encryption set, the plain column gets an empty string and the __enc column
				// gets the delegate's output; without it, the reverse. Both columns are written
				// together, so the table type must define RECIPIENTS_TIN__enc whenever it defines
				// RECIPIENTS_TIN_.
				if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
				{
					if (_encrypt != null) 
					{
						row["RECIPIENTS_TIN_"] = string.Empty;
						// The delegate receives the property value as is, and its output is stored
						// unchanged.
						row["RECIPIENTS_TIN__enc"] = _encrypt(dataObject.RECIPIENTS_TIN_);
					}
					else 
					{
						row["RECIPIENTS_TIN_"] = dataObject.RECIPIENTS_TIN_;
						row["RECIPIENTS_TIN__enc"] = string.Empty;
					}
				}
				// Follows the same rule as RECIPIENTS_TIN_, and likewise needs PAYERS_TIN__enc in
				// the table type.
				if (columnNamesHash.Contains("PAYERS_TIN_"))
				{
					if (_encrypt != null) 
					{
						row["PAYERS_TIN_"] = string.Empty;
						row["PAYERS_TIN__enc"] = _encrypt(dataObject.PAYERS_TIN_);
					}
					else 
					{
						row["PAYERS_TIN_"] = dataObject.PAYERS_TIN_;
						// In plain mode the __enc column is empty. When reading with decryption
						// set, the non-blank plain column is then used and the empty __enc value
						// is never decrypted.
						row["PAYERS_TIN__enc"] = string.Empty;
					}
				}
				if (columnNamesHash.Contains("Federal_tax_withheld_"))
				{
					if (dataObject.Federal_tax_withheld_.HasValue)
					{
						row["Federal_tax_withheld_"] = dataObject.Federal_tax_withheld_;
					}
					else
					{
						row["Federal_tax_withheld_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Other_income_"))
				{
					if (dataObject.Other_income_.HasValue)
					{
						row["Other_income_"] = dataObject.Other_income_;
					}
					else
					{
						row["Other_income_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("PAYERS_telephone_no_"))
				{
					row["PAYERS_telephone_no_"] = dataObject.PAYERS_telephone_no_;
				}
				if (columnNamesHash.Contains("PAYERS_postal_code_"))
				{
					row["PAYERS_postal_code_"] = dataObject.PAYERS_postal_code_;
				}
				if (columnNamesHash.Contains("PAYERS_country_"))
				{
					row["PAYERS_country_"] = dataObject.PAYERS_country_;
				}
				if (columnNamesHash.Contains("PAYERS_state_"))
				{
					row["PAYERS_state_"] = dataObject.PAYERS_state_;
				}
				if (columnNamesHash.Contains("PAYERS_city_"))
				{
					row["PAYERS_city_"] = dataObject.PAYERS_city_;
				}
				if (columnNamesHash.Contains("Royalties_"))
				{
					if (dataObject.Royalties_.HasValue)
					{
						row["Royalties_"] = dataObject.Royalties_;
					}
					else
					{
						row["Royalties_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Rents_"))
				{
					if (dataObject.Rents_.HasValue)
					{
						row["Rents_"] = dataObject.Rents_;
					}
					else
					{
						row["Rents_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("PAYERS_name_1_"))
				{
					row["PAYERS_name_1_"] = dataObject.PAYERS_name_1_;
				}
				if (columnNamesHash.Contains("CORRECTED_"))
				{
					if (dataObject.CORRECTED_.HasValue)
					{
						row["CORRECTED_"] = dataObject.CORRECTED_;
					}
					else
					{
						row["CORRECTED_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("VOID_"))
				{
					if (dataObject.VOID_.HasValue)
					{
						row["VOID_"] = dataObject.VOID_;
					}
					else
					{
						row["VOID_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Payer_email_"))
				{
					row["Payer_email_"] = dataObject.Payer_email_;
				}
				if (columnNamesHash.Contains("State_filing_b_"))
				{
					if (dataObject.State_filing_b_.HasValue)
					{
						row["State_filing_b_"] = dataObject.State_filing_b_;
					}
					else
					{
						row["State_filing_b_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("State_filing_a_"))
				{
					if (dataObject.State_filing_a_.HasValue)
					{
						row["State_filing_a_"] = dataObject.State_filing_a_;
					}
					else
					{
						row["State_filing_a_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Fish_purchased_resale_"))
				{
					if (dataObject.Fish_purchased_resale_.HasValue)
					{
						row["Fish_purchased_resale_"] = dataObject.Fish_purchased_resale_;
					}
					else
					{
						row["Fish_purchased_resale_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Overtime_amount_"))
				{
					if (dataObject.Overtime_amount_.HasValue)
					{
						row["Overtime_amount_"] = dataObject.Overtime_amount_;
					}
					else
					{
						row["Overtime_amount_"] = DBNull.Value;
					}
				}
				if (columnNamesHash.Contains("Tip_amount_"))
				{
					if (dataObject.Tip_amount_.HasValue)
					{
						row["Tip_amount_"] = dataObject.Tip_amount_;
					}
					else
					{
						row["Tip_amount_"] = DBNull.Value;
					}
				}
				dataTable.Rows.Add(row);
			}
			return dataTable;
		}

		private string GetInsertSql()
		{
			// Uses the same cached column list as the DataTable, so every column named in the
			// statement also exists in @rows.
			List<string> columnNames = GetTableParameterColumnNames("Forms2025", "1099-MISC_tbl");
			HashSet<string> columnNamesHash = new HashSet<string>();
			foreach (string columnName in columnNames) {
				columnNamesHash.Add(columnName);
			}
			// The target column list and the SELECT list grow in step and in the same order, so
			// the n-th target column receives the n-th selected column of @rows. The closing
			// parenthesis of the target list comes from the start of values.
			string sql = @"INSERT INTO [Forms2025].[1099-MISC] (";
			string values = @") SELECT ";
			
			// Listed first and without a check: the caller supplies the key. Because it is always
			// present, the trim below never cuts into the fixed prefix.
			sql += "[Id], ";
			values += "[Id], ";
			// The order here does not follow the table type's order. The INSERT names its columns
			// explicitly, so only the pairing with the SELECT list matters.
			if (columnNamesHash.Contains("PAYERS_street_address_2_"))
			{
				sql += "[PAYERS_street_address_2_], ";
				values += "[PAYERS_street_address_2_], ";
			}
			if (columnNamesHash.Contains("PAYERS_street_address_1_"))
			{
				sql += "[PAYERS_street_address_1_], ";
				values += "[PAYERS_street_address_1_], ";
			}
			if (columnNamesHash.Contains("State_tax_withheld_A_"))
			{
				sql += "[State_tax_withheld_A_], ";
				values += "[State_tax_withheld_A_], ";
			}
			if (columnNamesHash.Contains("Recipient_phone_"))
			{
				sql += "[Recipient_phone_], ";
				values += "[Recipient_phone_], ";
			}
			if (columnNamesHash.Contains("Recipient_email_"))
			{
				sql += "[Recipient_email_], ";
				values += "[Recipient_email_], ";
			}
			if (columnNamesHash.Contains("State_income_B_"))
			{
				sql += "[State_income_B_], ";
				values += "[State_income_B_], ";
			}
			if (columnNamesHash.Contains("State_income_A_"))
			{
				sql += "[State_income_A_], ";
				values += "[State_income_A_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_no_B_"))
			{
				sql += "[StatePayers_state_no_B_], ";
				values += "[StatePayers_state_no_B_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_b1_"))
			{
				sql += "[StatePayers_state_b1_], ";
				values += "[StatePayers_state_b1_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_no_A_"))
			{
				sql += "[StatePayers_state_no_A_], ";
				values += "[StatePayers_state_no_A_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_a1_"))
			{
				sql += "[StatePayers_state_a1_], ";
				values += "[StatePayers_state_a1_], ";
			}
			if (columnNamesHash.Contains("State_tax_withheld_B_"))
			{
				sql += "[State_tax_withheld_B_], ";
				values += "[State_tax_withheld_B_], ";
			}
			if (columnNamesHash.Contains("Nonqualified_deferred_compensation_"))
			{
				sql += "[Nonqualified_deferred_compensation_], ";
				values += "[Nonqualified_deferred_compensation_], ";
			}
			if (columnNamesHash.Contains("Section_409A_deferrals_"))
			{
				sql += "[Section_409A_deferrals_], ";
				values += "[Section_409A_deferrals_], ";
			}
			if (columnNamesHash.Contains("Gross_proceeds_paid_"))
			{
				sql += "[Gross_proceeds_paid_], ";
				values += "[Gross_proceeds_paid_], ";
			}
			if (columnNamesHash.Contains("Substitute_payments_"))
			{
				sql += "[Substitute_payments_], ";
				values += "[Substitute_payments_], ";
			}
			if (columnNamesHash.Contains("Crop_insurance_proceeds_"))
			{
				sql += "[Crop_insurance_proceeds_], ";
				values += "[Crop_insurance_proceeds_], ";
			}
			if (columnNamesHash.Contains("Payer_made_direct_"))
			{
				sql += "[Payer_made_direct_], ";
				values += "[Payer_made_direct_], ";
			}
			if (columnNamesHash.Contains("FATCA_filing_requirement_"))
			{
				sql += "[FATCA_filing_requirement_], ";
				values += "[FATCA_filing_requirement_], ";
			}
			if (columnNamesHash.Contains("_2nd_TIN_not_"))
			{
				sql += "[_2nd_TIN_not_], ";
				values += "[_2nd_TIN_not_], ";
			}
			if (columnNamesHash.Contains("Account_number_"))
			{
				sql += "[Account_number_], ";
				values += "[Account_number_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_postal_code_"))
			{
				sql += "[RECIPIENTS_postal_code_], ";
				values += "[RECIPIENTS_postal_code_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_country_"))
			{
				sql += "[RECIPIENTS_country_], ";
				values += "[RECIPIENTS_country_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_state_"))
			{
				sql += "[RECIPIENTS_state_], ";
				values += "[RECIPIENTS_state_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_city_"))
			{
				sql += "[RECIPIENTS_city_], ";
				values += "[RECIPIENTS_city_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_street_address_2_"))
			{
				sql += "[RECIPIENTS_street_address_2_], ";
				values += "[RECIPIENTS_street_address_2_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_street_address_1_"))
			{
				sql += "[RECIPIENTS_street_address_1_], ";
				values += "[RECIPIENTS_street_address_1_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_name_2_"))
			{
				sql += "[RECIPIENTS_name_2_], ";
				values += "[RECIPIENTS_name_2_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_name_1_"))
			{
				sql += "[RECIPIENTS_name_1_], ";
				values += "[RECIPIENTS_name_1_], ";
			}
			if (columnNamesHash.Contains("Medical_and_health_"))
			{
				sql += "[Medical_and_health_], ";
				values += "[Medical_and_health_], ";
			}
			if (columnNamesHash.Contains("Fishing_boat_proceeds_"))
			{
				sql += "[Fishing_boat_proceeds_], ";
				values += "[Fishing_boat_proceeds_], ";
			}
			// Each TIN adds its __enc companion right after the plain column, guarded only by the
			// plain column's presence.
			if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
			{
				sql += "[RECIPIENTS_TIN_], ";
				values += "[RECIPIENTS_TIN_], ";
				sql += "[RECIPIENTS_TIN__enc], ";
				values += "[RECIPIENTS_TIN__enc], ";
			}
			if (columnNamesHash.Contains("PAYERS_TIN_"))
			{
				sql += "[PAYERS_TIN_], ";
				values += "[PAYERS_TIN_], ";
				sql += "[PAYERS_TIN__enc], ";
				values += "[PAYERS_TIN__enc], ";
			}
			if (columnNamesHash.Contains("Federal_tax_withheld_"))
			{
				sql += "[Federal_tax_withheld_], ";
				values += "[Federal_tax_withheld_], ";
			}
			if (columnNamesHash.Contains("Other_income_"))
			{
				sql += "[Other_income_], ";
				values += "[Other_income_], ";
			}
			if (columnNamesHash.Contains("PAYERS_telephone_no_"))
			{
				sql += "[PAYERS_telephone_no_], ";
				values += "[PAYERS_telephone_no_], ";
			}
			if (columnNamesHash.Contains("PAYERS_postal_code_"))
			{
				sql += "[PAYERS_postal_code_], ";
				values += "[PAYERS_postal_code_], ";
			}
			if (columnNamesHash.Contains("PAYERS_country_"))
			{
				sql += "[PAYERS_country_], ";
				values += "[PAYERS_country_], ";
			}
			if (columnNamesHash.Contains("PAYERS_state_"))
			{
				sql += "[PAYERS_state_], ";
				values += "[PAYERS_state_], ";
			}
			if (columnNamesHash.Contains("PAYERS_city_"))
			{
				sql += "[PAYERS_city_], ";
				values += "[PAYERS_city_], ";
			}
			if (columnNamesHash.Contains("Royalties_"))
			{
				sql += "[Royalties_], ";
				values += "[Royalties_], ";
			}
			if (columnNamesHash.Contains("Rents_"))
			{
				sql += "[Rents_], ";
				values += "[Rents_], ";
			}
			if (columnNamesHash.Contains("PAYERS_name_1_"))
			{
				sql += "[PAYERS_name_1_], ";
				values += "[PAYERS_name_1_], ";
			}
			if (columnNamesHash.Contains("CORRECTED_"))
			{
				sql += "[CORRECTED_], ";
				values += "[CORRECTED_], ";
			}
			if (columnNamesHash.Contains("VOID_"))
			{
				sql += "[VOID_], ";
				values += "[VOID_], ";
			}
			if (columnNamesHash.Contains("Payer_email_"))
			{
				sql += "[Payer_email_], ";
				values += "[Payer_email_], ";
			}
			if (columnNamesHash.Contains("State_filing_b_"))
			{
				sql += "[State_filing_b_], ";
				values += "[State_filing_b_], ";
			}
			if (columnNamesHash.Contains("State_filing_a_"))
			{
				sql += "[State_filing_a_], ";
				values += "[State_filing_a_], ";
			}
			if (columnNamesHash.Contains("Fish_purchased_resale_"))
			{
				sql += "[Fish_purchased_resale_], ";
				values += "[Fish_purchased_resale_], ";
			}
			if (columnNamesHash.Contains("Overtime_amount_"))
			{
				sql += "[Overtime_amount_], ";
				values += "[Overtime_amount_], ";
			}
			if (columnNamesHash.Contains("Tip_amount_"))
			{
				sql += "[Tip_amount_], ";
				values += "[Tip_amount_], ";
			}
			// Removes the trailing ', ' from both lists. For a table type holding only Id and
			// Rents_, the result is INSERT INTO [Forms2025].[1099-MISC] ([Id], [Rents_]) SELECT
			// [Id], [Rents_] FROM @rows.
			sql = sql.Substring(0, sql.Length - 2);
			values = values.Substring(0, values.Length - 2);
			string sqlResult = sql + values + " FROM @rows";
			return sqlResult;
		}

		private string GetUpdateSql()
		{
			List<string> columnNames = GetTableParameterColumnNames("Forms2025", "1099-MISC_tbl");
			HashSet<string> columnNamesHash = new HashSet<string>();
			foreach (string columnName in columnNames) {
				columnNamesHash.Add(columnName);
			}
			// The result has the form UPDATE a SET ... FROM [Forms2025].[1099-MISC] a INNER JOIN
			// @rows b ON a.[Id] = b.Id. Id is the join key and is never assigned.
			string sql = @"UPDATE a SET ";
			string from = @" FROM [Forms2025].[1099-MISC] a INNER JOIN @rows b ";
			string where = @"ON a.[Id] = b.Id";
			
			// Every present column is overwritten from @rows, with NULL when the object's property
			// is empty. An update therefore writes the whole record, not just changed fields.
			if (columnNamesHash.Contains("PAYERS_street_address_2_"))
			{
				sql += "a.[PAYERS_street_address_2_] = b.[PAYERS_street_address_2_], ";
			}
			if (columnNamesHash.Contains("PAYERS_street_address_1_"))
			{
				sql += "a.[PAYERS_street_address_1_] = b.[PAYERS_street_address_1_], ";
			}
			if (columnNamesHash.Contains("State_tax_withheld_A_"))
			{
				sql += "a.[State_tax_withheld_A_] = b.[State_tax_withheld_A_], ";
			}
			if (columnNamesHash.Contains("Recipient_phone_"))
			{
				sql += "a.[Recipient_phone_] = b.[Recipient_phone_], ";
			}
			if (columnNamesHash.Contains("Recipient_email_"))
			{
				sql += "a.[Recipient_email_] = b.[Recipient_email_], ";
			}
			if (columnNamesHash.Contains("State_income_B_"))
			{
				sql += "a.[State_income_B_] = b.[State_income_B_], ";
			}
			if (columnNamesHash.Contains("State_income_A_"))
			{
				sql += "a.[State_income_A_] = b.[State_income_A_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_no_B_"))
			{
				sql += "a.[StatePayers_state_no_B_] = b.[StatePayers_state_no_B_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_b1_"))
			{
				sql += "a.[StatePayers_state_b1_] = b.[StatePayers_state_b1_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_no_A_"))
			{
				sql += "a.[StatePayers_state_no_A_] = b.[StatePayers_state_no_A_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_a1_"))
			{
				sql += "a.[StatePayers_state_a1_] = b.[StatePayers_state_a1_], ";
			}
			if (columnNamesHash.Contains("State_tax_withheld_B_"))
			{
				sql += "a.[State_tax_withheld_B_] = b.[State_tax_withheld_B_], ";
			}
			if (columnNamesHash.Contains("Nonqualified_deferred_compensation_"))
			{
				sql += "a.[Nonqualified_deferred_compensation_] = b.[Nonqualified_deferred_compensation_], ";
			}
			if (columnNamesHash.Contains("Section_409A_deferrals_"))
			{
				sql += "a.[Section_409A_deferrals_] = b.[Section_409A_deferrals_], ";
			}
			if (columnNamesHash.Contains("Gross_proceeds_paid_"))
			{
				sql += "a.[Gross_proceeds_paid_] = b.[Gross_proceeds_paid_], ";
			}
			if (columnNamesHash.Contains("Substitute_payments_"))
			{
				sql += "a.[Substitute_payments_] = b.[Substitute_payments_], ";
			}
			if (columnNamesHash.Contains("Crop_insurance_proceeds_"))
			{
				sql += "a.[Crop_insurance_proceeds_] = b.[Crop_insurance_proceeds_], ";
			}
			if (columnNamesHash.Contains("Payer_made_direct_"))
			{
				sql += "a.[Payer_made_direct_] = b.[Payer_made_direct_], ";
			}
			if (columnNamesHash.Contains("FATCA_filing_requirement_"))
			{
				sql += "a.[FATCA_filing_requirement_] = b.[FATCA_filing_requirement_], ";
			}
			if (columnNamesHash.Contains("_2nd_TIN_not_"))
			{
				sql += "a.[_2nd_TIN_not_] = b.[_2nd_TIN_not_], ";
			}
			if (columnNamesHash.Contains("Account_number_"))
			{
				sql += "a.[Account_number_] = b.[Account_number_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_postal_code_"))
			{
				sql += "a.[RECIPIENTS_postal_code_] = b.[RECIPIENTS_postal_code_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_country_"))
			{
				sql += "a.[RECIPIENTS_country_] = b.[RECIPIENTS_country_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_state_"))
			{
				sql += "a.[RECIPIENTS_state_] = b.[RECIPIENTS_state_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_city_"))
			{
				sql += "a.[RECIPIENTS_city_] = b.[RECIPIENTS_city_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_street_address_2_"))
			{
				sql += "a.[RECIPIENTS_street_address_2_] = b.[RECIPIENTS_street_address_2_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_street_address_1_"))
			{
				sql += "a.[RECIPIENTS_street_address_1_] = b.[RECIPIENTS_street_address_1_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_name_2_"))
			{
				sql += "a.[RECIPIENTS_name_2_] = b.[RECIPIENTS_name_2_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_name_1_"))
			{
				sql += "a.[RECIPIENTS_name_1_] = b.[RECIPIENTS_name_1_], ";
			}
			if (columnNamesHash.Contains("Medical_and_health_"))
			{
				sql += "a.[Medical_and_health_] = b.[Medical_and_health_], ";
			}
			if (columnNamesHash.Contains("Fishing_boat_proceeds_"))
			{
				sql += "a.[Fishing_boat_proceeds_] = b.[Fishing_boat_proceeds_], ";
			}
			// Both TIN columns are set, so the copy in the other column is replaced. An encrypted
			// write blanks the plain column, and a plain write blanks __enc.
			if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
			{
				sql += "a.[RECIPIENTS_TIN_] = b.[RECIPIENTS_TIN_], ";
				sql += "a.[RECIPIENTS_TIN__enc] = b.[RECIPIENTS_TIN__enc], ";
			}
			if (columnNamesHash.Contains("PAYERS_TIN_"))
			{
				sql += "a.[PAYERS_TIN_] = b.[PAYERS_TIN_], ";
				sql += "a.[PAYERS_TIN__enc] = b.[PAYERS_TIN__enc], ";
			}
			if (columnNamesHash.Contains("Federal_tax_withheld_"))
			{
				sql += "a.[Federal_tax_withheld_] = b.[Federal_tax_withheld_], ";
			}
			if (columnNamesHash.Contains("Other_income_"))
			{
				sql += "a.[Other_income_] = b.[Other_income_], ";
			}
			if (columnNamesHash.Contains("PAYERS_telephone_no_"))
			{
				sql += "a.[PAYERS_telephone_no_] = b.[PAYERS_telephone_no_], ";
			}
			if (columnNamesHash.Contains("PAYERS_postal_code_"))
			{
				sql += "a.[PAYERS_postal_code_] = b.[PAYERS_postal_code_], ";
			}
			if (columnNamesHash.Contains("PAYERS_country_"))
			{
				sql += "a.[PAYERS_country_] = b.[PAYERS_country_], ";
			}
			if (columnNamesHash.Contains("PAYERS_state_"))
			{
				sql += "a.[PAYERS_state_] = b.[PAYERS_state_], ";
			}
			if (columnNamesHash.Contains("PAYERS_city_"))
			{
				sql += "a.[PAYERS_city_] = b.[PAYERS_city_], ";
			}
			if (columnNamesHash.Contains("Royalties_"))
			{
				sql += "a.[Royalties_] = b.[Royalties_], ";
			}
			if (columnNamesHash.Contains("Rents_"))
			{
				sql += "a.[Rents_] = b.[Rents_], ";
			}
			if (columnNamesHash.Contains("PAYERS_name_1_"))
			{
				sql += "a.[PAYERS_name_1_] = b.[PAYERS_name_1_], ";
			}
			if (columnNamesHash.Contains("CORRECTED_"))
			{
				sql += "a.[CORRECTED_] = b.[CORRECTED_], ";
			}
			if (columnNamesHash.Contains("VOID_"))
			{
				sql += "a.[VOID_] = b.[VOID_], ";
			}
			if (columnNamesHash.Contains("Payer_email_"))
			{
				sql += "a.[Payer_email_] = b.[Payer_email_], ";
			}
			if (columnNamesHash.Contains("State_filing_b_"))
			{
				sql += "a.[State_filing_b_] = b.[State_filing_b_], ";
			}
			if (columnNamesHash.Contains("State_filing_a_"))
			{
				sql += "a.[State_filing_a_] = b.[State_filing_a_], ";
			}
			if (columnNamesHash.Contains("Fish_purchased_resale_"))
			{
				sql += "a.[Fish_purchased_resale_] = b.[Fish_purchased_resale_], ";
			}
			if (columnNamesHash.Contains("Overtime_amount_"))
			{
				sql += "a.[Overtime_amount_] = b.[Overtime_amount_], ";
			}
			if (columnNamesHash.Contains("Tip_amount_"))
			{
				sql += "a.[Tip_amount_] = b.[Tip_amount_], ";
			}
			// Trims the last ', ', which assumes at least one column besides Id was appended. With
			// only Rents_, the statement is UPDATE a SET a.[Rents_] = b.[Rents_] FROM
			// [Forms2025].[1099-MISC] a INNER JOIN @rows b ON a.[Id] = b.Id.
			sql = sql.Substring(0, sql.Length - 2);
			string sqlResult = sql + from + where;
			return sqlResult;
		}

		private string GetSelectSql()
		{
			List<string> columnNames = GetTableParameterColumnNames("Forms2025", "1099-MISC_tbl");
			HashSet<string> columnNamesHash = new HashSet<string>();
			foreach (string columnName in columnNames) {
				columnNamesHash.Add(columnName);
			}
			// Starts with a.[Id], which FindDataObjectUsingDataRow needs for mapping. It also
			// keeps the trim safe when the table type has no other column.
			string sql = @"SELECT a.[Id], ";
			string from = @" FROM [Forms2025].[1099-MISC] a INNER JOIN @rows b ";
			// The inner join limits the result to stored rows whose Id appears in @rows. @rows
			// adds no selected columns; it only filters.
			string where = @"ON a.[Id] = b.Id";
			
			// These are the same columns that FillObjectFromDataRow checks, so every column it
			// reads is present in the result.
			if (columnNamesHash.Contains("PAYERS_street_address_2_"))
			{
				sql += "a.[PAYERS_street_address_2_], ";
			}
			if (columnNamesHash.Contains("PAYERS_street_address_1_"))
			{
				sql += "a.[PAYERS_street_address_1_], ";
			}
			if (columnNamesHash.Contains("State_tax_withheld_A_"))
			{
				sql += "a.[State_tax_withheld_A_], ";
			}
			if (columnNamesHash.Contains("Recipient_phone_"))
			{
				sql += "a.[Recipient_phone_], ";
			}
			if (columnNamesHash.Contains("Recipient_email_"))
			{
				sql += "a.[Recipient_email_], ";
			}
			if (columnNamesHash.Contains("State_income_B_"))
			{
				sql += "a.[State_income_B_], ";
			}
			if (columnNamesHash.Contains("State_income_A_"))
			{
				sql += "a.[State_income_A_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_no_B_"))
			{
				sql += "a.[StatePayers_state_no_B_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_b1_"))
			{
				sql += "a.[StatePayers_state_b1_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_no_A_"))
			{
				sql += "a.[StatePayers_state_no_A_], ";
			}
			if (columnNamesHash.Contains("StatePayers_state_a1_"))
			{
				sql += "a.[StatePayers_state_a1_], ";
			}
			if (columnNamesHash.Contains("State_tax_withheld_B_"))
			{
				sql += "a.[State_tax_withheld_B_], ";
			}
			if (columnNamesHash.Contains("Nonqualified_deferred_compensation_"))
			{
				sql += "a.[Nonqualified_deferred_compensation_], ";
			}
			if (columnNamesHash.Contains("Section_409A_deferrals_"))
			{
				sql += "a.[Section_409A_deferrals_], ";
			}
			if (columnNamesHash.Contains("Gross_proceeds_paid_"))
			{
				sql += "a.[Gross_proceeds_paid_], ";
			}
			if (columnNamesHash.Contains("Substitute_payments_"))
			{
				sql += "a.[Substitute_payments_], ";
			}
			if (columnNamesHash.Contains("Crop_insurance_proceeds_"))
			{
				sql += "a.[Crop_insurance_proceeds_], ";
			}
			if (columnNamesHash.Contains("Payer_made_direct_"))
			{
				sql += "a.[Payer_made_direct_], ";
			}
			if (columnNamesHash.Contains("FATCA_filing_requirement_"))
			{
				sql += "a.[FATCA_filing_requirement_], ";
			}
			if (columnNamesHash.Contains("_2nd_TIN_not_"))
			{
				sql += "a.[_2nd_TIN_not_], ";
			}
			if (columnNamesHash.Contains("Account_number_"))
			{
				sql += "a.[Account_number_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_postal_code_"))
			{
				sql += "a.[RECIPIENTS_postal_code_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_country_"))
			{
				sql += "a.[RECIPIENTS_country_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_state_"))
			{
				sql += "a.[RECIPIENTS_state_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_city_"))
			{
				sql += "a.[RECIPIENTS_city_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_street_address_2_"))
			{
				sql += "a.[RECIPIENTS_street_address_2_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_street_address_1_"))
			{
				sql += "a.[RECIPIENTS_street_address_1_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_name_2_"))
			{
				sql += "a.[RECIPIENTS_name_2_], ";
			}
			if (columnNamesHash.Contains("RECIPIENTS_name_1_"))
			{
				sql += "a.[RECIPIENTS_name_1_], ";
			}
			if (columnNamesHash.Contains("Medical_and_health_"))
			{
				sql += "a.[Medical_and_health_], ";
			}
			if (columnNamesHash.Contains("Fishing_boat_proceeds_"))
			{
				sql += "a.[Fishing_boat_proceeds_], ";
			}
			// The __enc column is selected alongside the plain TIN, so FillObjectFromDataRow can
			// fall back to decryption without checking for it.
			if (columnNamesHash.Contains("RECIPIENTS_TIN_"))
			{
				sql += "a.[RECIPIENTS_TIN_], ";
				sql += "a.[RECIPIENTS_TIN__enc], ";
			}
			if (columnNamesHash.Contains("PAYERS_TIN_"))
			{
				sql += "a.[PAYERS_TIN_], ";
				sql += "a.[PAYERS_TIN__enc], ";
			}
			if (columnNamesHash.Contains("Federal_tax_withheld_"))
			{
				sql += "a.[Federal_tax_withheld_], ";
			}
			if (columnNamesHash.Contains("Other_income_"))
			{
				sql += "a.[Other_income_], ";
			}
			if (columnNamesHash.Contains("PAYERS_telephone_no_"))
			{
				sql += "a.[PAYERS_telephone_no_], ";
			}
			if (columnNamesHash.Contains("PAYERS_postal_code_"))
			{
				sql += "a.[PAYERS_postal_code_], ";
			}
			if (columnNamesHash.Contains("PAYERS_country_"))
			{
				sql += "a.[PAYERS_country_], ";
			}
			if (columnNamesHash.Contains("PAYERS_state_"))
			{
				sql += "a.[PAYERS_state_], ";
			}
			if (columnNamesHash.Contains("PAYERS_city_"))
			{
				sql += "a.[PAYERS_city_], ";
			}
			if (columnNamesHash.Contains("Royalties_"))
			{
				sql += "a.[Royalties_], ";
			}
			if (columnNamesHash.Contains("Rents_"))
			{
				sql += "a.[Rents_], ";
			}
			if (columnNamesHash.Contains("PAYERS_name_1_"))
			{
				sql += "a.[PAYERS_name_1_], ";
			}
			if (columnNamesHash.Contains("CORRECTED_"))
			{
				sql += "a.[CORRECTED_], ";
			}
			if (columnNamesHash.Contains("VOID_"))
			{
				sql += "a.[VOID_], ";
			}
			if (columnNamesHash.Contains("Payer_email_"))
			{
				sql += "a.[Payer_email_], ";
			}
			if (columnNamesHash.Contains("State_filing_b_"))
			{
				sql += "a.[State_filing_b_], ";
			}
			if (columnNamesHash.Contains("State_filing_a_"))
			{
				sql += "a.[State_filing_a_], ";
			}
			if (columnNamesHash.Contains("Fish_purchased_resale_"))
			{
				sql += "a.[Fish_purchased_resale_], ";
			}
			if (columnNamesHash.Contains("Overtime_amount_"))
			{
				sql += "a.[Overtime_amount_], ";
			}
			if (columnNamesHash.Contains("Tip_amount_"))
			{
				sql += "a.[Tip_amount_], ";
			}
			// Trims the final ', '. With only Rents_ besides Id, the statement is SELECT a.[Id],
			// a.[Rents_] FROM [Forms2025].[1099-MISC] a INNER JOIN @rows b ON a.[Id] = b.Id.
			sql = sql.Substring(0, sql.Length - 2);
			string sqlResult = sql + from + where;
			return sqlResult;
		}

		private string GetDeleteSql()
		{
			// Needs no column list: it deletes every stored row whose Id appears in @rows. Ids
			// with no stored row are ignored.
			string sql = @"DELETE a ";
			string from = @"FROM [Forms2025].[1099-MISC] a INNER JOIN @rows b ";
			string where = @"ON a.[Id] = b.Id";
			string sqlResult = sql + from + where;
			return sqlResult;
		}

		/// <summary>
		/// Static, so one cached column list is shared by every instance of this class in the
		/// process. It survives a later SetConnection with a different connection.
		/// </summary>
		private static List<string> _tableColumnNames = new List<string>();

		/// <summary>
		/// Returns the cached list whenever it is non-empty, without looking at schemaName or
		/// tableTypeName; every call in this class passes Forms2025 and 1099-MISC_tbl. An empty
		/// query result is not cached, so a missing table type is queried again on each call.
		/// </summary>
		public List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName)
		{
			if (_tableColumnNames.Count != 0) {
				return _tableColumnNames;
			}
			
			// Uses the stored connection without CheckConnection. A caller outside this class must
			// call SetConnection first, or the null connection throws NullReferenceException.
			if (_connection.State == ConnectionState.Closed)
			{
				_connection.Open();
			}
			List<string> resultNames = new List<string>();
			// Reads the table type's columns from the catalog views, ordered by column_id. This
			// keeps the DataTable built from them in the type's declared order, which the
			// positional mapping of @rows relies on.
			const string sql = @"SELECT c.name AS ColumnName
                FROM sys.table_types tt
                	INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id
                	INNER JOIN sys.schemas s ON tt.schema_id=s.schema_id
                WHERE tt.name=@tableTypeName
                	AND s.name=@schemaName
                	ORDER BY tt.name, c.column_id";
			using (SqlCommand tableValueCommand = new SqlCommand())
			{
				// Enlisted in the stored transaction for the same reason as the data commands;
				// otherwise the command is rejected while a transaction is pending.
				if (_transaction != null)
				{
					tableValueCommand.Transaction = _transaction;
				}
				tableValueCommand.Connection = _connection;
				tableValueCommand.CommandType = CommandType.Text;
				tableValueCommand.CommandText = sql;
				// The schema and type names are sent as parameters rather than concatenated into
				// the SQL text.
				tableValueCommand.Parameters.AddWithValue("tableTypeName", tableTypeName);
				tableValueCommand.Parameters.AddWithValue("schemaName", schemaName);
				// Fill leaves the already-open connection open for the data command that follows.
				using (SqlDataAdapter dataAdapter = new SqlDataAdapter(tableValueCommand))
				{
					DataSet dataSet = new DataSet();
					dataAdapter.Fill(dataSet);
					DataTable table = dataSet.Tables[0];
					
					foreach (DataRow row in table.Rows)
					{
						resultNames.Add(row["ColumnName"].ToString());
					}
				}
			}
			// The cache is set only after the query completes. An exception leaves it empty, so
			// the next call queries again.
			_tableColumnNames = resultNames;
			return resultNames;
		}
		#endregion
	}
}
