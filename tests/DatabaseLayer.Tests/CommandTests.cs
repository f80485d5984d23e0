// CSQLCommandContainer texts per engine, parameter prefix rewriting and typed parameters.
using System;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

public class CommandTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public CommandTests() {
		// Calling Init runs the static constructor of CTestDatabase first, so the default and
		// "oracle" connection parameters are registered before any test body runs.
		CTestDatabase.Init();
	}

	[Fact]
	public void CommandText_FallsBackToDefaultAndRewritesPrefixes() {
		// A container with only a Default text serves every request that lists Default among its
		// engines, and the parameter prefix follows the library: ":" for OracleClient, "?" for
		// OleDb.
		CSQLCommandContainer oCommand = new CSQLCommandContainer();
		Assert.True(oCommand.p_bIsEmptyCommandText);
		oCommand.AddSQLCommandText(EDatabaseEngine.Default, "SELECT a FROM t WHERE id = @id AND x IN (@id10,@id)");
		Assert.False(oCommand.p_bIsEmptyCommandText);

		// The rewrite works on whole names, so "@id10" becomes ":id10" and is not split into ":id"
		// followed by "10".
		Assert.Equal("SELECT a FROM t WHERE id = :id AND x IN (:id10,:id)",
			oCommand.GetSQLCommandText(EDatabaseLib.OracleClient, EDatabaseEngine.Default, EDatabaseEngine.Oracle));
		// OleDb gets positional markers, so the three parameter uses become three "?" in the order
		// they appear.
		Assert.Equal("SELECT a FROM t WHERE id = ? AND x IN (?,?)",
			oCommand.GetSQLCommandText(EDatabaseLib.OleDb, EDatabaseEngine.Default));
		// Without a library or an engine, the text comes back as it was added, with its "@"
		// prefixes.
		Assert.Equal("SELECT a FROM t WHERE id = @id AND x IN (@id10,@id)", oCommand.GetSQLCommandText());
		// Only the engines passed are looked up, so asking for MsSQL alone finds no text and gives
		// an empty string rather than the Default text.
		Assert.Equal("", oCommand.GetSQLCommandText(EDatabaseLib.SqlClient, EDatabaseEngine.MsSQL));

		CSQLCommandContainer oPerEngine = ExecuteTests.Command("SELECT 'default'");
		// With only the Default text, the default SqlClient connection runs that text.
		Assert.Equal("default", m_oDataAccess.ExecuteScalar(oPerEngine));
		oPerEngine.AddSQLCommandText(EDatabaseEngine.Oracle, "SELECT 'oracle'");
		oPerEngine.AddSQLCommandText(EDatabaseEngine.MsSQL, "SELECT 'sql server'");
		// Once an MsSQL text exists, the default connection prefers it over Default, just as the
		// "oracle" connection below prefers the Oracle text.
		Assert.Equal("sql server", m_oDataAccess.ExecuteScalar(oPerEngine));
		using(CDBConnection dbcOracle = CTestDatabase.Open(CTestDatabase.def_sOracle)) {
			Assert.Equal("oracle", m_oDataAccess.ExecuteScalar(oPerEngine, dbcOracle));
		}
	}

	[Fact]
	public void CommandType_ReachesTheProvider() {
		// The name is sent as a stored procedure, not as SQL text; the server answers with its
		// missing-procedure error, which arrives wrapped with eExecute_SQLException and keeps the
		// provider's message.
		CSQLCommandContainer oCommand = ExecuteTests.Command("sp_no_such_procedure");
		oCommand.p_eCommandType = CommandType.StoredProcedure;
		CDatabaseException oException = Assert.Throws<CDatabaseException>(() => m_oDataAccess.ExecuteNonQuery(oCommand));
		Assert.Equal(CDatabaseException.EErrorCode.eExecute_SQLException, oException.p_eErrorCode);
		Assert.Contains("Could not find stored procedure 'sp_no_such_procedure'", oException.Message);
	}

	/// <summary> Through SqlClient every value keeps its .NET type; SQLite behind the Oracle
	/// stand-in gives its own types, so those are compared after conversion. </summary>
	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void TypedParameters_BindEveryTypeAndNull(string i_sDatabaseId) {
		// There is one parameter per column of the typed table, in column order; "@n" is made
		// without a value, so column n gets NULL.
		CSQLCommandContainer oInsert = ExecuteTests.Command(
			"INSERT INTO typed VALUES (@i16, @i32, @i64, @s, @sf, @a, @af, @d, @dt, @m, @n)",
			new CSQLCommandParameter_Int16("@i16", 16),
			new CSQLCommandParameter_Int32("@i32", 32),
			new CSQLCommandParameter_Int64("@i64", 64L),
			new CSQLCommandParameter_String("@s", "ząb", 10),
			new CSQLCommandParameter_StringFixedLength("@sf", "sf", 3),
			new CSQLCommandParameter_AnsiString("@a", "ansi", 10),
			new CSQLCommandParameter_AnsiStringFixedLength("@af", "af", 3),
			new CSQLCommandParameter_Date("@d", new DateTime(2024, 5, 6)),
			new CSQLCommandParameter_DateTime("@dt", new DateTime(2024, 5, 6, 7, 8, 9)),
			new CSQLCommandParameter_Decimal("@m", 12.34m),
			new CSQLCommandParameter_Int32("@n"));
		// A parameter made without a value holds DBNull.Value, and asking for a name that was
		// never added gives null rather than throwing.
		Assert.Equal(DBNull.Value, oInsert.GetSqlCommandParameter("@n").p_oValue);
		Assert.Null(oInsert.GetSqlCommandParameter("@missing"));

		DataRow oRow;
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			// The theory runs once per database, so each run creates its own "typed" table in a
			// different database.
			m_oDataAccess.ExecuteNonQuery("CREATE TABLE typed (i16 smallint, i32 int, i64 bigint, s nvarchar(10), sf nchar(3),"
				+ " a varchar(10), af char(3), d date, dt datetime, m decimal(10,2), n int)", dbcConnection);
			Assert.Equal(1, m_oDataAccess.ExecuteNonQuery(oInsert, dbcConnection));
			oRow = m_oDataAccess.ExecuteDataTable("SELECT * FROM typed", dbcConnection).Rows[0];
		}
		// These are the expected values of the first ten columns in table order; the last column,
		// n, is checked separately for DBNull.
		object[] oarrExpected = { (short)16, 32, 64L, "ząb", "sf", "ansi", "af",
			new DateTime(2024, 5, 6), new DateTime(2024, 5, 6, 7, 8, 9), 12.34m };
		for(int i = 0; i < oarrExpected.Length; i++) {
			// Through SqlClient each value must match in type too; from the "oracle" database it
			// is first converted to the expected type, so for example a 16 that SQLite returns as
			// a long is compared as (short)16.
			Assert.Equal(oarrExpected[i], i_sDatabaseId == null ? oRow[i]
				: Convert.ChangeType(oRow[i], oarrExpected[i].GetType()));
		}
		Assert.Equal(DBNull.Value, oRow["n"]);
	}
}
}
