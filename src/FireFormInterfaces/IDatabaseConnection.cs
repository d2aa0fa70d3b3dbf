using System.Data.SqlClient;

namespace FireFormInterfaces
{
	/// <summary>
	/// The connection, and the transaction if one is open, that the program hands to the data operations.
	/// </summary>
	public interface IDatabaseConnection
	{
		SqlConnection Connection { get; }

		SqlTransaction? Transaction { get; }
	}
}
