// Errors with their codes and logs, and the trace logs.
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;

using Telviro.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

/// <summary>
/// Tests how CDataAccess reports failures: a bad statement on the default database and on the
/// Oracle one, errors with logging switched off, a command timeout, a failing connection check, and
/// the two trace logs at their levels. Each test runs CTestDatabase.Init first and then reads back
/// what was written through CTestDatabase.ErrorLog or CTestDatabase.TraceLog. The trace-level test
/// changes static levels on CDBConnection and restores them in a finally block so that later tests
/// see the old values.
/// </summary>
public class ErrorTests {
	/// <summary>
	/// xUnit builds a new instance of the class for each test, so a flag changed here, such as
	/// p_bLogException, stays within that test.
	/// </summary>
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public ErrorTests() {
		CTestDatabase.Init();
	}

	[Theory]
	[InlineData(null, CDatabaseException.EErrorCode.eExecute_SQLException, typeof(SqlException), "@id")]
	[InlineData(CTestDatabase.def_sOracle, CDatabaseException.EErrorCode.eExecute_OracleException, typeof(OracleException), ":id")]
	public void BadSql_GivesTheProvidersCode_AndWritesTheErrorLog(string i_sDatabaseId,
		CDatabaseException.EErrorCode i_eErrorCode, System.Type i_oProviderException, string i_sParameter)
	{
		// The table name includes the database id, so the default run and the Oracle run look for
		// different missing tables.
		string sTable = "no_such_table_" + (i_sDatabaseId ?? "default");
		CSQLCommandContainer oCommand = ExecuteTests.Command("INSERT INTO " + sTable + " VALUES (@id)",
			new CSQLCommandParameter_Int32("@id", 7));
		// This is the text the messages and log are expected to show. It uses the provider's own
		// parameter marker, so the Oracle case expects ':id' even though the command was written
		// with '@id'.
		string sSql = "INSERT INTO " + sTable + " VALUES (" + i_sParameter + ")";
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			// Assert.Throws matches the exact type, so a subclass such as
			// CDatabaseConnectionException would fail this test.
			CDatabaseException oException = Assert.Throws<CDatabaseException>(
				() => m_oDataAccess.ExecuteNonQuery(oCommand, dbcConnection));
			Assert.Equal(i_eErrorCode, oException.p_eErrorCode);
			Assert.IsType(i_oProviderException, oException.InnerException);
			Assert.Contains("no such table", oException.Message);
			Assert.Contains("CDataAccess.ExecuteNonQuery - ErrorCode(" + i_eErrorCode + ")", oException.Message);
			// The SQL text is checked only in GetLongMessage, not in Message.
			Assert.Contains("SQLCommand(" + sSql + ")", oException.GetLongMessage());
		}
		string sLog = CTestDatabase.ErrorLog();
		Assert.Contains("CDataAccess.ExecuteNonQuery - Error(" + i_eErrorCode + ")", sLog);
		// The log is expected to hold the SQL text, then a blank line, then each parameter as
		// name(value), here @id(7).
		Assert.Contains("SQLCommand:\n" + sSql + "\n\nSQLCommand Parameters:\n@id(7)", sLog);
	}

	[Fact]
	public void ErrorLog_IsSkippedWithoutLogException() {
		m_oDataAccess.p_bLogException = false;
		// The statement still throws; only the error-log entry is expected to be missing.
		Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT * FROM not_logged_table"));
		Assert.DoesNotContain("not_logged_table", CTestDatabase.ErrorLog());
	}

	[Fact]
	public void CommandTimeout_GivesTimeOut() {
		// The recursive CTE counts up to ten billion rows, so the query runs far longer than the
		// timeout set below.
		CSQLCommandContainer oCommand = ExecuteTests.Command("WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c)"
			+ " SELECT count(*) FROM (SELECT x FROM c LIMIT 10000000000)");
		oCommand.p_nSQLCommandTimeout = 1;
		CDatabaseException oException = Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar(oCommand));
		Assert.Equal(CDatabaseException.EErrorCode.eTimeOut, oException.p_eErrorCode);
		// SqlClient reports a timeout with error number -2, and the test expects that code to be
		// mapped to eTimeOut.
		Assert.Equal(-2, Assert.IsType<SqlException>(oException.InnerException).Number);
		// A query run after the timeout must still succeed, and the integer comes back as a long.
		Assert.Equal(1L, m_oDataAccess.ExecuteScalar("SELECT 1"));
	}

	[Fact]
	public void FailingConnectionCheck_GivesConnectionException() {
		// The default parameters are cloned so that the bad check query affects only this
		// connection.
		CDBConnectionParams oParams = CDBConnection.p_oDefaultConnectionParams.Clone();
		oParams.p_sConnectionCheckQuery = "SELECT * FROM no_such_check_table";
		using(CDBConnection dbcConnection = new CDBConnection(oParams)) {
			dbcConnection.Open();
			// The failing check query turns into a connection error instead of the DELETE's own
			// SQL error.
			CDatabaseException oException = Assert.Throws<CDatabaseConnectionException>(
				() => m_oDataAccess.ExecuteNonQuery("DELETE FROM no_such_table", dbcConnection));
			Assert.Equal(CDatabaseException.EErrorCode.eConnection_OpenException, oException.p_eErrorCode);
		}
	}

	[Fact]
	public void TraceLogs_FollowTheirLevels() {
		CSQLCommandContainer oCommand = ExecuteTests.Command("SELECT 1");
		oCommand.p_nSQLCommandTimeout = 7;
		// The levels are static and shared by all tests, so they are saved here and put back in
		// the finally block.
		int nDevTraceLevel = CDBConnection.p_nDevTraceLogLevel;
		int nDBLogLevel = CDBConnection.p_nDtrDBLogLevel;
		try {
			CDBConnection.p_nDevTraceLogLevel = 10;
			m_oDataAccess.ExecuteScalar(oCommand);
			Assert.Contains("ExecuteScalar, Command type: Text, Command: SELECT 1, Timeout: 7", CTestDatabase.TraceLog("DatabaseLog"));

			CDBConnection.p_nDevTraceLogLevel = 0;
			// The log length is taken before the call so that the next assertion can show that
			// level 0 appended nothing.
			int nLength = CTestDatabase.TraceLog("DatabaseLog").Length;
			m_oDataAccess.ExecuteScalar(oCommand);
			Assert.Equal(nLength, CTestDatabase.TraceLog("DatabaseLog").Length);

			// With the DB log level at its saved value, this error is expected in the "DB" trace
			// log.
			Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT * FROM db_logged_table"));
			Assert.Contains("no such table: db_logged_table", CTestDatabase.TraceLog("DB"));
			CDBConnection.p_nDtrDBLogLevel = 0;
			Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT * FROM db_not_logged_table"));
			Assert.DoesNotContain("db_not_logged_table", CTestDatabase.TraceLog("DB"));
		}
		finally {
			CDBConnection.p_nDevTraceLogLevel = nDevTraceLevel;
			CDBConnection.p_nDtrDBLogLevel = nDBLogLevel;
		}
	}
}
}
