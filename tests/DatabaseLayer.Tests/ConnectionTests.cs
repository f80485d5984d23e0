// Connection settings, connections and transactions.
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;

using SqlServerStandIn;
using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

/// <summary>
/// Tests share the parameters registered by CTestDatabase; those that register more (offline,
/// second, broken) add named databases and leave the default ones untouched.
/// </summary>
public class ConnectionTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public ConnectionTests() {
		CTestDatabase.Init();
	}

	[Fact]
	public void ConnectionString_IsBuiltForEachLibrary() {
		// Every setting is given, so each library's string shows which settings it keeps and which
		// it drops.
		CDBConnectionParams oParams = new CDBConnectionParams();
		oParams.p_eDatabaseLib = EDatabaseLib.SqlClient;
		oParams.p_sServer = "srv";
		oParams.p_sDatabaseName = "db";
		oParams.p_sUserName = "usr";
		oParams.p_sPasswd = "pwd";
		oParams.p_nTimeOut = 5;
		oParams.p_nMinPoolSize = 1;
		oParams.p_nMaxPoolSize = 7;
		oParams.p_bPooling = false;
		oParams.p_htAdditionalParams = new Hashtable { { "Application Name", "app" } };
		// SqlClient keeps all the settings, pool ones included, and each additional parameter is
		// appended after them as Name = "value".
		Assert.Equal("Server=srv;Initial Catalog=db;User id=usr;Password=pwd;Connection Timeout=5;"
			+ "Min Pool Size=1;Max Pool Size=7;Pooling=False;Application Name = \"app\";", oParams.GetConnectionString());

		// OleDb with the default engine adds the SQLOLEDB provider and drops the pool settings,
		// but keeps the timeout.
		oParams.p_eDatabaseLib = EDatabaseLib.OleDb;
		Assert.Equal("Provider=SQLOLEDB;Data Source=srv;Initial Catalog=db;User id=usr;Password=pwd;"
			+ "Connection Timeout=5;Application Name = \"app\";", oParams.GetConnectionString());
		// With the Oracle engine, OleDb switches to the MSDAORA provider and leaves out Initial
		// Catalog.
		oParams.p_eDatabaseEngine = EDatabaseEngine.Oracle;
		Assert.Equal("Provider=MSDAORA;Data Source=srv;User id=usr;Password=pwd;Connection Timeout=5;"
			+ "Application Name = \"app\";", oParams.GetConnectionString());

		// OracleClient keeps only data source, user, password and the additional parameters: no
		// catalog, timeout or pool settings.
		oParams.p_eDatabaseLib = EDatabaseLib.OracleClient;
		Assert.Equal("Data Source=srv;User id=usr;Password=pwd;Application Name = \"app\";", oParams.GetConnectionString());
		// The clone gives the same string and also keeps the engine, which the OracleClient string
		// does not show.
		CDBConnectionParams oClone = oParams.Clone();
		Assert.Equal(oParams.GetConnectionString(), oClone.GetConnectionString());
		Assert.Equal(EDatabaseEngine.Oracle, oClone.p_eDatabaseEngine);

		oParams.p_eDatabaseLib = EDatabaseLib.Unspecified;
		// With no library set, GetConnectionString throws eUnspecifiedDatabaseLib instead of
		// building a string.
		CDatabaseException oException = Assert.Throws<CDatabaseException>(() => oParams.GetConnectionString());
		Assert.Equal(CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib, oException.p_eErrorCode);
	}

	/// <summary>
	/// The second value is a piece that the database's connection string must contain: the catalog
	/// on SQL Server, the file name on SQLite.
	/// </summary>
	[Theory]
	[InlineData(null, "Initial Catalog=tests")]
	[InlineData(CTestDatabase.def_sOracle, "oracle.db")]
	public void Connection_OpensRunsAndCloses(string i_sDatabaseId, string i_sInConnectionString) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			Assert.Equal(ConnectionState.Open, dbcConnection.p_oState);
			Assert.Contains(i_sInConnectionString, dbcConnection.p_sConnectionString);
			IDbCommand cmCommand = dbcConnection.CreateCommand();
			cmCommand.CommandText = "SELECT 6 * 7";
			// Both servers return 6 * 7 as a 64-bit integer, so the expected value is 42L and not
			// 42.
			Assert.Equal(42L, cmCommand.ExecuteScalar());
			dbcConnection.Close();
			// Closing drops the wrapped provider connection, so p_cnConnection becomes null while
			// the wrapper is still in scope.
			Assert.Null(dbcConnection.p_cnConnection);
		}
	}

	[Fact]
	public void WrappedConnection_RunsInTheCallersTransaction() {
		using(CDBConnection dbcConnection = CTestDatabase.Open(null)) {
			// The table is created and its connection closed first, so the table exists outside
			// the transaction that is rolled back below.
			CTestDatabase.CreateTable(dbcConnection, "wrapped");
		}
		using(SqlConnection cnConnection = new SqlConnection(CDBConnection.p_oDefaultConnectionParams.GetConnectionString())) {
			cnConnection.Open();
			IDbTransaction trTransaction = cnConnection.BeginTransaction();
			// The wrapper is given the caller's open connection and transaction, so the insert
			// joins that transaction.
			using(CDBConnection dbcWrapper = new CDBConnection(cnConnection, trTransaction)) {
				Assert.Equal(1, m_oDataAccess.ExecuteNonQuery("INSERT INTO wrapped VALUES (1, 'a')", dbcWrapper));
			}
			// Disposing a wrapper that did not open the connection leaves it open; the rollback
			// then removes the insert, so a new default connection counts 0 rows.
			Assert.Equal(ConnectionState.Open, cnConnection.State);
			trTransaction.Rollback();
		}
		Assert.Equal(0L, m_oDataAccess.ExecuteScalar("SELECT count(*) FROM wrapped"));
	}

	[Fact]
	public void OpenWhereNothingListens_ThrowsConnectionException_AndTurnsPoolingOffUntilAGoodOpen() {
		// A port where nothing listens and a timeout of one second make Open fail quickly instead
		// of waiting.
		int nPort = CTestDatabase.FreePort();
		CDBConnectionParams oOffline = CTestDatabase.SqlServerParams(nPort);
		oOffline.p_sDatabaseId = "offline";
		oOffline.p_nTimeOut = 1;
		CDBConnection.SetInstanceConnectionParams(oOffline);

		// The failure arrives as CDatabaseConnectionException with eConnection_OpenException,
		// keeping the provider's SqlException as the inner exception.
		CDatabaseConnectionException oException = Assert.Throws<CDatabaseConnectionException>(
			() => new CDBConnection("offline").Open());
		Assert.Equal(CDatabaseException.EErrorCode.eConnection_OpenException, oException.p_eErrorCode);
		Assert.IsType<SqlException>(oException.InnerException);
		// After the failed open, the registered parameters of "offline" have pooling turned off,
		// while the default parameters keep it.
		Assert.Contains("Pooling=False", new CDBConnection("offline").p_oConnectionParams.GetConnectionString());
		Assert.True(CDBConnection.p_oDefaultConnectionParams.p_bPooling);

		// A server is now started on the same port; the first good open still uses the string
		// without pooling, and only afterwards is pooling on again for later connections to
		// "offline".
		using(CTdsServer oServer = CTestDatabase.StartServer(nPort))
		using(CDBConnection dbcConnection = CTestDatabase.Open("offline")) {
			Assert.Contains("Pooling=False", dbcConnection.p_sConnectionString);
		}
		Assert.True(new CDBConnection("offline").p_oConnectionParams.p_bPooling);
	}

	[Fact]
	public void NamedDatabase_OpensItsOwnParameters_AndAFailedOpenLeavesTheDefaultPooling() {
		// "second" is a file in the same folder as "oracle.db"; "broken" lies in a folder that
		// does not exist, so SQLite cannot open it.
		CDBConnectionParams oSecond = CTestDatabase.OracleParams(Path.Combine(CTestDatabase.sm_sFolder, "second.db"));
		oSecond.p_sDatabaseId = "second";
		CDBConnection.SetInstanceConnectionParams(oSecond);
		CDBConnectionParams oBroken = CTestDatabase.OracleParams(Path.Combine(CTestDatabase.sm_sFolder, "missing", "broken.db"));
		oBroken.p_sDatabaseId = "broken";
		CDBConnection.SetInstanceConnectionParams(oBroken);

		using(CDBConnection dbcSecond = CTestDatabase.Open("second")) {
			Assert.Contains("second.db", dbcSecond.p_sConnectionString);
			m_oDataAccess.ExecuteNonQuery("CREATE TABLE only_in_second (id INTEGER)", dbcSecond);
		}
		using(CDBConnection dbcOracle = CTestDatabase.Open(CTestDatabase.def_sOracle)) {
			// A table made in "second" is not seen from "oracle", so each named database opens its
			// own file.
			Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT count(*) FROM only_in_second", dbcOracle));
		}

		// A failed open turns pooling off only for the parameters of the database that failed.
		Assert.Throws<CDatabaseConnectionException>(() => new CDBConnection("broken").Open());
		Assert.True(CDBConnection.p_oDefaultConnectionParams.p_bPooling);
		Assert.False(new CDBConnection("broken").p_oConnectionParams.p_bPooling);
	}

	[Fact]
	public void UnknownDatabaseId_GivesUnspecifiedConnectionParameters() {
		// The constructor rejects the unknown id by throwing a CDatabaseException whose inner
		// exception carries eUnspecifiedConnectionParameters.
		CDatabaseException oException = Assert.Throws<CDatabaseException>(() => new CDBConnection("no such database"));
		CDatabaseException oCause = Assert.IsType<CDatabaseException>(oException.InnerException);
		Assert.Equal(CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters, oCause.p_eErrorCode);
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void Transactions_CommitRollbackAndRollbackOnDispose(string i_sDatabaseId) {
		// Row 1 is rolled back, row 2 is committed at Serializable, and row 3 is left in an open
		// transaction when the connection is disposed, so only row 2 may remain.
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			CTestDatabase.CreateTable(dbcConnection, "tx");
			dbcConnection.BeginTransaction();
			m_oDataAccess.ExecuteNonQuery("INSERT INTO tx VALUES (1, 'rolled back')", dbcConnection);
			dbcConnection.RollbackTransaction();

			dbcConnection.BeginTransaction(IsolationLevel.Serializable);
			m_oDataAccess.ExecuteNonQuery("INSERT INTO tx VALUES (2, 'committed')", dbcConnection);
			dbcConnection.CommitTransaction();

			dbcConnection.BeginTransaction();
			m_oDataAccess.ExecuteNonQuery("INSERT INTO tx VALUES (3, 'left open')", dbcConnection);
		}
		// A new connection sees only committed rows, so finding the single "committed" row shows
		// that dispose rolled back row 3.
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			DataTable dtRows = m_oDataAccess.ExecuteDataTable("SELECT name FROM tx", dbcConnection);
			Assert.Single(dtRows.Rows);
			Assert.Equal("committed", dtRows.Rows[0]["name"]);
		}
	}

	[Fact]
	public void Dispose_WhenTheRollbackOfALeftTransactionFails_StillClosesTheConnection() {
		IDbConnection cnConnection;
		using(CDBConnection dbcConnection = CTestDatabase.Open(CTestDatabase.def_sOracle)) {
			cnConnection = dbcConnection.p_cnConnection;
			dbcConnection.BeginTransaction();
			// Sending COMMIT as plain SQL ends the SQLite transaction behind the wrapper's back,
			// so the rollback that dispose tries on the transaction left open fails.
			m_oDataAccess.ExecuteNonQuery("COMMIT", dbcConnection);
		}
		// Despite that failed rollback, the provider connection is closed after the using block.
		Assert.Equal(ConnectionState.Closed, cnConnection.State);
	}
}
}
