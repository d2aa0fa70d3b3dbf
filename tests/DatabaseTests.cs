using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using FireFormData.Forms2025;
using FireFormInterfaces;
using SqlServerStub;
using Xunit;

namespace FireForm.Tests
{
	public class DatabaseTests : IClassFixture<DatabaseTests.StandInServer>
	{
		/// <summary>
		/// The SQL Server stand-in, running the schema script, for the tests of this class.
		/// </summary>
		public class StandInServer
		{
			public StandInServer()
			{
				Database database = new();
				// The schema script is found four directories above the test output directory.
				database.RunScript(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../sql/Forms2025.1099-MISC.sql")));
				// Start(0) binds a free port, and the port it returns goes into the connection
				// string.
				ConnectionString = $"Data Source=127.0.0.1,{new Server(database).Start(0)};User ID=sa;Password=stand-in";
			}

			public string ConnectionString { get; }
		}

		/// <summary>
		/// Transaction defaults to null, so operations run outside a transaction unless a test
		/// passes one.
		/// </summary>
		private record HostConnection(SqlConnection Connection, SqlTransaction? Transaction = null) : IDatabaseConnection;

		private readonly string _connectionString;

		public DatabaseTests(StandInServer server)
		{
			_connectionString = server.ConnectionString;
		}

		private _1099_MISC_DatabaseOperations Operations(SqlConnection? connection = null, SqlTransaction? transaction = null)
		{
			_1099_MISC_DatabaseOperations operations = new();
			operations.SetConnection(new HostConnection(connection ?? new(_connectionString), transaction));
			return operations;
		}

		private static _1099_MISC Form(long id) => new() { Id = id, PAYERS_TIN_ = "12-3456789", PAYERS_name_1_ = "Payer " + id, RECIPIENTS_TIN_ = "123-45-6789", Rents_ = 1250.5m, CORRECTED_ = true, VOID_ = false };

		private static List<object> List(params _1099_MISC[] forms) => forms.Cast<object>().ToList();

		/// <summary>
		/// Select fills the given forms in place and returns only a result. An id with no stored
		/// row leaves that form's fields null, which the delete and rollback tests rely on.
		/// </summary>
		private List<_1099_MISC> Load(_1099_MISC_DatabaseOperations operations, params long[] ids)
		{
			List<_1099_MISC> forms = ids.Select(id => new _1099_MISC { Id = id }).ToList();
			Assert.True(operations.Select(forms.Cast<object>().ToList()).Success);
			return forms;
		}

		private List<_1099_MISC> Load(params long[] ids) => Load(Operations(), ids);

		[Fact]
		public void InsertedFormsAreLoadedBySelect()
		{
			Assert.True(Operations().Insert(List(Form(1), Form(2))).Success);

			List<_1099_MISC> loaded = Load(1, 2);

			Assert.Equal(new[] { "Payer 1", "Payer 2" }, loaded.Select(form => form.PAYERS_name_1_));
			Assert.Equal("123-45-6789", loaded[0].RECIPIENTS_TIN_);
			Assert.Equal(1250.50m, loaded[0].Rents_);
			Assert.Null(loaded[0].Royalties_);
			Assert.True(loaded[0].CORRECTED_);
			Assert.False(loaded[0].VOID_);
		}

		[Fact]
		public void UpdateChangesTheStoredForms()
		{
			_1099_MISC form = Form(10);
			Assert.True(Operations().Insert(List(form)).Success);
			form.PAYERS_name_1_ = "Changed";
			// Setting Rents_ to null checks that Update writes nulls as well as values.
			form.Rents_ = null;

			Assert.True(Operations().Update(List(form)).Success);

			_1099_MISC loaded = Load(10)[0];
			Assert.Equal("Changed", loaded.PAYERS_name_1_);
			Assert.Null(loaded.Rents_);
		}

		[Fact]
		public void DeleteRemovesOnlyTheGivenForms()
		{
			Assert.True(Operations().Insert(List(Form(20), Form(21))).Success);

			Assert.True(Operations().Delete(List(Form(20))).Success);

			List<_1099_MISC> loaded = Load(20, 21);
			Assert.Null(loaded[0].PAYERS_name_1_);
			Assert.Equal("Payer 21", loaded[1].PAYERS_name_1_);
		}

		[Fact]
		public void TinsAreStoredEncryptedAndDecryptedOnSelect()
		{
			_1099_MISC_DatabaseOperations encrypting = Operations();
			// The two delegates are a reversible Base64 round trip of the UTF-8 bytes, so
			// decrypting gives back exactly the TINs that were inserted.
			encrypting.SetEncryptionMethods(text => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty)), text => Encoding.UTF8.GetString(Convert.FromBase64String(text)));
			Assert.True(encrypting.Insert(List(Form(30))).Success);

			_1099_MISC stored = Load(30)[0];
			_1099_MISC decrypted = Load(encrypting, 30)[0];

			// A reader without the decrypting methods gets empty TINs rather than the stored text.
			Assert.Equal(string.Empty, stored.PAYERS_TIN_);
			Assert.Equal(string.Empty, stored.RECIPIENTS_TIN_);
			Assert.Equal("12-3456789", decrypted.PAYERS_TIN_);
			Assert.Equal("123-45-6789", decrypted.RECIPIENTS_TIN_);
		}

		[Fact]
		public void AThousandFormsOrMoreAreInsertedInChunks()
		{
			// Range(1000, 1001) gives 1001 ids, 1000 through 2000, so the insert receives one form
			// more than a thousand.
			long[] ids = Enumerable.Range(1000, 1001).Select(id => (long)id).ToArray();

			DatabaseOperationResult result = Operations().Insert(ids.Select(id => (object)Form(id)).ToList());

			Assert.True(result.Success);
			Assert.All(Load(ids), form => Assert.Equal("Payer " + form.Id, form.PAYERS_name_1_));
		}

		[Fact]
		public void ADuplicateIdFailsWithTheSql()
		{
			Assert.True(Operations().Insert(List(Form(40))).Success);

			// The second insert of id 40 must fail. The result carries the SqlException and the
			// SQL that was sent.
			DatabaseOperationResult result = Operations().Insert(List(Form(40)));

			Assert.False(result.Success);
			Assert.IsType<SqlException>(result.Exception);
			Assert.StartsWith("INSERT INTO [Forms2025].[1099-MISC]", result.Sql);
		}

		[Fact]
		public void EveryOperationNeedsSetConnection()
		{
			_1099_MISC_DatabaseOperations operations = new();
			List<Func<List<object>, DatabaseOperationResult>> jobs = new() { operations.Insert, operations.Update, operations.Delete, operations.Select };

			// Each of the four methods is called on an object that never had SetConnection, and
			// each must throw this exact message.
			Assert.All(jobs, job => Assert.Equal("SetConnection must be called before other methods", Assert.Throws<Exception>(() => job(List(Form(45)))).Message));
		}

		[Fact]
		public void ARolledBackTransactionLeavesNothingBehindWhileACommittedOneStays()
		{
			using SqlConnection connection = new(_connectionString);
			connection.Open();
			// Both transactions run on one connection, one after the other. Id 50 is rolled back
			// and id 51 is committed.
			foreach ((long id, bool commit) in new[] { (50L, false), (51L, true) })
			{
				using SqlTransaction transaction = connection.BeginTransaction();
				Assert.True(Operations(connection, transaction).Insert(List(Form(id))).Success);
				if (commit)
				{
					transaction.Commit();
				}
				else
				{
					transaction.Rollback();
				}
			}

			// Load opens a new connection after both transactions have ended, so it sees only what
			// was committed.
			List<_1099_MISC> loaded = Load(50, 51);
			Assert.Null(loaded[0].PAYERS_name_1_);
			Assert.Equal("Payer 51", loaded[1].PAYERS_name_1_);
		}
	}
}
