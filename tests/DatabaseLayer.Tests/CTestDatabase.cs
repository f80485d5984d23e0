// Test helper: registers the connection parameters once per test process, the way a program does.
using System;
using System.IO;

using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DatabaseLayer.Tests {

internal static class CTestDatabase {
	/// <summary> Temporary folder of this test run: database files and the DBE error log. </summary>
	public static readonly string sm_sFolder;

	static CTestDatabase() {
		sm_sFolder = Path.Combine(Path.GetTempPath(), "DatabaseLayerTests_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(sm_sFolder);
		CDatabaseException.ChangeLogDir(Path.Combine(sm_sFolder, "Log"));
		CDBConnection.SetDefaultConnectionParams(OracleParams(Path.Combine(sm_sFolder, "oracle.db")));
	}

	public static void Init() {
	}

	public static CDBConnectionParams OracleParams(string i_sFile) {
		CDBConnectionParams oParams = new CDBConnectionParams();
		oParams.p_eDatabaseLib = EDatabaseLib.Oracle;
		oParams.p_sServer = i_sFile;
		oParams.p_sUserName = "scott";
		oParams.p_sPasswd = "tiger";
		return oParams;
	}

	/// <summary> Makes a new table (id, name) with the given rows. </summary>
	public static void CreateTable(string i_sTable, params string[] i_sarrNames) {
		CDataAccess oDataAccess = new CDataAccess();
		oDataAccess.ExecuteNonQuery("CREATE TABLE " + i_sTable + " (id INTEGER PRIMARY KEY, name VARCHAR(40))");
		for(int i = 0; i < i_sarrNames.Length; i++) {
			oDataAccess.ExecuteNonQuery(String.Format("INSERT INTO {0} VALUES ({1}, '{2}')", i_sTable, i + 1, i_sarrNames[i]));
		}
	}

	public static string ErrorLog() {
		string sFile = Path.Combine(sm_sFolder, "Log", "DBE_DB.log");
		return File.Exists(sFile) ? File.ReadAllText(sFile) : "";
	}

	public static string TraceLog(string i_sLogName) {
		string sFile = Path.Combine("Log", i_sLogName + ".log");
		return File.Exists(sFile) ? File.ReadAllText(sFile) : "";
	}
}
}
