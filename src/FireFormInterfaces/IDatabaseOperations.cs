/*
 * Program calls SetConnection first, then SetEncryptionMethods only when a key is set, then one of
 * Select, Insert, Update or Delete with the forms, and it reads the result's Success.
 */
using System;
using System.Collections.Generic;

namespace FireFormInterfaces
{
	/// <summary>
	/// Stores the forms of one type and year in the database.
	/// </summary>
	public interface IDatabaseOperations
	{
		void SetEncryptionMethods(Func<string, string> encrypt, Func<string, string> decrypt);

		void SetConnection(IDatabaseConnection connection);

		DatabaseOperationResult Select(List<object> dataItems);

		DatabaseOperationResult Insert(List<object> dataItems);

		DatabaseOperationResult Update(List<object> dataItems);

		DatabaseOperationResult Delete(List<object> dataItems);

		List<object> ExtractOperableItems(List<object> objects);

		List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName);
	}
}
