// Jobs 11-12: errors with their codes and logs, and the trace logs.
using System.Data;
using System.Data.OracleClient;

using Telviro.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

public class ErrorTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public ErrorTests() {
		CTestDatabase.Init();
	}

	[Fact]
	public void BadSql_GivesOracleExceptionCode_AndWritesTheErrorLog() {
		CSQLCommandContainer oCommand = ExecuteTests.Command("INSERT INTO no_such_table VALUES (@id)",
			new CSQLCommandParameter_Int32("@id", 7));
		CDatabaseException oException = Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteNonQuery(oCommand));
		Assert.Equal(CDatabaseException.EErrorCode.eExecute_OracleException, oException.p_eErrorCode);
		Assert.IsType<OracleException>(oException.InnerException);
		Assert.Contains("CDataAccess.ExecuteNonQuery - ErrorCode(eExecute_OracleException)", oException.Message);
		Assert.Contains("SQLCommand(INSERT INTO no_such_table VALUES (:id))", oException.GetLongMessage());
		string sLog = CTestDatabase.ErrorLog();
		Assert.Contains("CDataAccess.ExecuteNonQuery - Error(eExecute_OracleException)", sLog);
		Assert.Contains("INSERT INTO no_such_table VALUES (:id)", sLog);
		Assert.Contains("@id(7)", sLog);

		m_oDataAccess.p_bLogException = false;
		Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT * FROM not_logged_table"));
		Assert.DoesNotContain("not_logged_table", CTestDatabase.ErrorLog());
	}

	[Fact]
	public void FailingConnectionCheck_GivesConnectionException() {
		CDBConnectionParams oParams = CDBConnection.p_oDefaultConnectionParams.Clone();
		oParams.p_sConnectionCheckQuery = "SELECT * FROM no_such_check_table";
		using(CDBConnection dbcConnection = new CDBConnection(oParams)) {
			dbcConnection.Open();
			CDatabaseException oException = Assert.Throws<CDatabaseConnectionException>(
				() => m_oDataAccess.ExecuteNonQuery("DELETE FROM no_such_table", dbcConnection));
			Assert.Equal(CDatabaseException.EErrorCode.eConnection_OpenException, oException.p_eErrorCode);
		}
	}

	[Fact]
	public void TraceLogs_FollowTheirLevels() {
		CSQLCommandContainer oCommand = ExecuteTests.Command("SELECT 1");
		oCommand.p_nSQLCommandTimeout = 7;
		int nDevTraceLevel = CDBConnection.p_nDevTraceLogLevel;
		int nDBLogLevel = CDBConnection.p_nDtrDBLogLevel;
		try {
			CDBConnection.p_nDevTraceLogLevel = 10;
			m_oDataAccess.ExecuteScalar(oCommand);
			Assert.Contains("ExecuteScalar, Command type: Text, Command: SELECT 1, Timeout: 7", CTestDatabase.TraceLog("DatabaseLog"));

			CDBConnection.p_nDevTraceLogLevel = 0;
			int nLength = CTestDatabase.TraceLog("DatabaseLog").Length;
			m_oDataAccess.ExecuteScalar(oCommand);
			Assert.Equal(nLength, CTestDatabase.TraceLog("DatabaseLog").Length);

			nLength = CTestDatabase.TraceLog("DB").Length;
			Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT * FROM no_such_table"));
			Assert.True(CTestDatabase.TraceLog("DB").Length > nLength);
			CDBConnection.p_nDtrDBLogLevel = 0;
			nLength = CTestDatabase.TraceLog("DB").Length;
			Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteScalar("SELECT * FROM no_such_table"));
			Assert.Equal(nLength, CTestDatabase.TraceLog("DB").Length);
		}
		finally {
			CDBConnection.p_nDevTraceLogLevel = nDevTraceLevel;
			CDBConnection.p_nDtrDBLogLevel = nDBLogLevel;
		}
	}
}
}
