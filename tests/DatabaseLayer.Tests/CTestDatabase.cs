// Test helper: registers the connection parameters once per test process, the way a program does:
// the default database on SqlClient against the SQL Server stand-in (started in-process on a free
// loopback port), and the named database "oracle" on the Oracle stand-in.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using SqlServerStandIn;
using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DatabaseLayer.Tests {

/// <summary>
/// Setup runs once per process in the static constructor. Tests reach it through Init.
/// </summary>
internal static class CTestDatabase {
	/// <summary> Id of the named database on the Oracle stand-in. </summary>
	public const string def_sOracle = "oracle";
	/// <summary> Temporary folder of this test run: database files and the DBE error log. </summary>
	public static readonly string sm_sFolder;
	private static readonly CTdsServer sm_oServer;

	static CTestDatabase() {
		// A new GUID folder per run, so no file left by an earlier run is seen.
		sm_sFolder = Path.Combine(Path.GetTempPath(), "DatabaseLayerTests_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(sm_sFolder);
		// Redirected before any test can log, so ErrorLog reads this run's file.
		CDatabaseException.ChangeLogDir(Path.Combine(sm_sFolder, "Log"));
		// Port 0: the port actually used is read back from p_nPort.
		sm_oServer = StartServer(0);
		CDBConnection.SetDefaultConnectionParams(SqlServerParams(sm_oServer.p_nPort));
		CDBConnectionParams oOracle = OracleParams(Path.Combine(sm_sFolder, "oracle.db"));
		oOracle.p_sDatabaseId = def_sOracle;
		CDBConnection.SetInstanceConnectionParams(oOracle);
	}

	/// <summary>
	/// Empty: calling it only forces the static constructor to run.
	/// </summary>
	public static void Init() {
	}

	public static CTdsServer StartServer(int i_nPort) {
		CTdsServer oServer = new CTdsServer(i_nPort, Path.Combine(sm_sFolder, "sqlserver"));
		oServer.Start();
		return oServer;
	}

	/// <summary> A loopback port where nothing listens. </summary>
	public static int FreePort() {
		TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
		oListener.Start();
		int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
		oListener.Stop();
		return nPort;
	}

	public static CDBConnectionParams SqlServerParams(int i_nPort) {
		CDBConnectionParams oParams = new CDBConnectionParams();
		oParams.p_eDatabaseLib = EDatabaseLib.SqlClient;
		oParams.p_sServer = "127.0.0.1," + i_nPort;
		oParams.p_sDatabaseName = "tests";
		oParams.p_sUserName = "sa";
		oParams.p_sPasswd = "any";
		return oParams;
	}

	public static CDBConnectionParams OracleParams(string i_sFile) {
		CDBConnectionParams oParams = new CDBConnectionParams();
		oParams.p_eDatabaseLib = EDatabaseLib.OracleClient;
		oParams.p_sServer = i_sFile;
		oParams.p_sUserName = "scott";
		oParams.p_sPasswd = "tiger";
		return oParams;
	}

	/// <summary> An open connection to the default database (null) or to a named one. </summary>
	public static CDBConnection Open(string i_sDatabaseId) {
		CDBConnection dbcConnection = i_sDatabaseId == null ? new CDBConnection() : new CDBConnection(i_sDatabaseId);
		dbcConnection.Open();
		return dbcConnection;
	}

	/// <summary> Makes a new table (id, name) with the given rows. </summary>
	public static void CreateTable(CDBConnection i_dbcConnection, string i_sTable, params string[] i_sarrNames) {
		CDataAccess oDataAccess = new CDataAccess();
		// Names go between single quotes as given. Ids run 1, 2, 3... in argument order.
		oDataAccess.ExecuteNonQuery("CREATE TABLE " + i_sTable + " (id INTEGER PRIMARY KEY, name VARCHAR(40))", i_dbcConnection);
		for(int i = 0; i < i_sarrNames.Length; i++) {
			oDataAccess.ExecuteNonQuery(String.Format("INSERT INTO {0} VALUES ({1}, '{2}')", i_sTable, i + 1, i_sarrNames[i]),
				i_dbcConnection);
		}
	}

	public static string ErrorLog() {
		// Lies under the directory given to ChangeLogDir in the static constructor.
		string sFile = Path.Combine(sm_sFolder, "Log", "DBE_DB.log");
		return File.Exists(sFile) ? File.ReadAllText(sFile) : "";
	}

	public static string TraceLog(string i_sLogName) {
		// Relative to the current directory, where CDevelopTrace writes, not under sm_sFolder.
		string sFile = Path.Combine("Log", i_sLogName + ".log");
		return File.Exists(sFile) ? File.ReadAllText(sFile) : "";
	}
}
}
