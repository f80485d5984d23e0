// Example: uses the DatabaseLayer as a caller does, against a SQL Server (here: the stand-in of
// stubs/SqlServer). Usage: dotnet run --project example -- <server>, e.g. 127.0.0.1,14330
using System;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;

namespace DatabaseLayer.Example {

public static class Program {
	public static int Main(string[] i_sarrArgs) {
		// Exits with code 2 unless exactly one argument, the server address, is given; a normal
		// run returns 0.
		if(i_sarrArgs.Length != 1) {
			Console.Error.WriteLine("usage: Example <server>, e.g. 127.0.0.1,14330");
			return 2;
		}
		CDBConnectionParams oParams = new CDBConnectionParams();
		oParams.p_eDatabaseLib = EDatabaseLib.SqlClient;
		oParams.p_sServer = i_sarrArgs[0];
		oParams.p_sDatabaseName = "example";
		oParams.p_sUserName = "example";
		oParams.p_sPasswd = "example";
		// This runs before any connection is created, because the CDataAccess calls and the new
		// CDBConnection objects below are given no connection parameters of their own.
		CDBConnection.SetDefaultConnectionParams(oParams);

		CDataAccess oDataAccess = new CDataAccess();
		// Dropping the table first lets the program run again: the ids 1 to 3 would otherwise
		// collide with the primary key left by an earlier run.
		oDataAccess.ExecuteNonQuery("DROP TABLE IF EXISTS person");
		oDataAccess.ExecuteNonQuery("CREATE TABLE person (id int PRIMARY KEY, name nvarchar(40), born date, salary decimal(10,2))");

		string[] sarrNames = { "Anna", "Bartosz", "Cecylia" };
		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			// All three inserts use this one opened connection, and they become committed together
			// only when CommitTransaction is reached after the loop.
			dbcConnection.BeginTransaction();
			for(int i = 0; i < sarrNames.Length; i++) {
				CSQLCommandContainer oInsert = new CSQLCommandContainer();
				oInsert.AddSQLCommandText(EDatabaseEngine.Default,
					"INSERT INTO person (id, name, born, salary) VALUES (@id, @name, @born, @salary)");
				oInsert.AddSQLCommandParameter(new CSQLCommandParameter_Int32("@id", i + 1));
				oInsert.AddSQLCommandParameter(new CSQLCommandParameter_String("@name", sarrNames[i], 40));
				// The row index drives the values. i = 0 gives 1980-01-10, i = 1 gives 1981-02-10
				// and i = 2 gives 1982-03-10.
				oInsert.AddSQLCommandParameter(new CSQLCommandParameter_Date("@born", new DateTime(1980 + i, i + 1, 10)));
				// This yields salaries of 3500.50 for Anna, 4500.50 for Bartosz and 5500.50 for
				// Cecylia.
				oInsert.AddSQLCommandParameter(new CSQLCommandParameter_Decimal("@salary", 3500.50m + 1000 * i));
				oDataAccess.ExecuteNonQuery(oInsert, dbcConnection);
			}
			dbcConnection.CommitTransaction();
		}

		DataTable dtPersons = oDataAccess.ExecuteDataTable("SELECT id, name, born, salary FROM person ORDER BY id");
		Print("ExecuteDataTable:", dtPersons);
		Console.WriteLine("ExecuteScalar: {0} persons", oDataAccess.ExecuteScalar("SELECT count(*) FROM person"));

		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			CSQLCommandContainer oSelect = new CSQLCommandContainer();
			oSelect.AddSQLCommandText(EDatabaseEngine.Default, "SELECT name FROM person WHERE salary > @min ORDER BY name");
			// With a minimum of 4000, Anna (3500.50) is filtered out, so the reader yields Bartosz
			// and then Cecylia, in name order.
			oSelect.AddSQLCommandParameter(new CSQLCommandParameter_Decimal("@min", 4000m));
			using(IDataReader oReader = oDataAccess.ExecuteReader(oSelect, dbcConnection)) {
				while(oReader.Read()) {
					Console.WriteLine("ExecuteReader: {0} earns more than 4000", oReader.GetString(0));
				}
			}
		}

		// The first row (Anna) gets a new salary, the second row (Bartosz) is marked deleted, and
		// a new row (Dawid, id 4) is added. UpdateTable is then handed these changes together with
		// the SELECT that describes the table.
		dtPersons.Rows[0]["salary"] = 3900m;
		dtPersons.Rows[1].Delete();
		dtPersons.Rows.Add(4, "Dawid", new DateTime(1990, 4, 4), 4100m);
		oDataAccess.UpdateTable(dtPersons, "SELECT id, name, born, salary FROM person");
		// The table is queried again rather than printing dtPersons, so the output shows what the
		// database holds after the update.
		Print("After UpdateTable:", oDataAccess.ExecuteDataTable("SELECT id, name, born, salary FROM person ORDER BY id"));
		return 0;
	}

	private static void Print(string i_sTitle, DataTable i_dtTable) {
		Console.WriteLine(i_sTitle);
		foreach(DataRow oRow in i_dtTable.Rows) {
			// {1,-8} left-aligns the name in eight characters, and the date is printed as
			// year-month-day.
			Console.WriteLine("  {0} {1,-8} {2:yyyy-MM-dd} {3}", oRow["id"], oRow["name"], oRow["born"], oRow["salary"]);
		}
	}
}
}
