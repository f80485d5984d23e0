// Job 10: CSQLCommandContainer texts per engine, parameter prefix rewriting and typed parameters.
using System;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

public class CommandTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public CommandTests() {
		CTestDatabase.Init();
	}

	[Fact]
	public void CommandText_FallsBackToDefaultAndRewritesPrefixes() {
		CSQLCommandContainer oCommand = new CSQLCommandContainer();
		Assert.True(oCommand.p_bIsEmptyCommandText);
		oCommand.AddSQLCommandText(EDatabaseEngine.Default, "SELECT a FROM t WHERE id = @id AND x IN (@id10,@id)");
		Assert.False(oCommand.p_bIsEmptyCommandText);

		Assert.Equal("SELECT a FROM t WHERE id = :id AND x IN (:id10,:id)",
			oCommand.GetSQLCommandText(EDatabaseLib.Oracle, EDatabaseEngine.Default, EDatabaseEngine.Oracle));
		Assert.Equal("SELECT a FROM t WHERE id = ? AND x IN (?,?)",
			oCommand.GetSQLCommandText(EDatabaseLib.OLEDB, EDatabaseEngine.Default));
		Assert.Equal("SELECT a FROM t WHERE id = @id AND x IN (@id10,@id)",
			oCommand.GetSQLCommandText(EDatabaseLib.SqlClient, EDatabaseEngine.Default, EDatabaseEngine.SqlClient));
		Assert.Equal("", oCommand.GetSQLCommandText(EDatabaseLib.SqlClient, EDatabaseEngine.SqlClient));

		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			CSQLCommandContainer oPerEngine = ExecuteTests.Command("SELECT 'default'");
			Assert.Equal("default", m_oDataAccess.ExecuteScalar(oPerEngine, dbcConnection));
			oPerEngine.AddSQLCommandText(EDatabaseEngine.Oracle, "SELECT 'oracle'");
			oPerEngine.AddSQLCommandText(EDatabaseEngine.SqlClient, "SELECT 'sql server'");
			Assert.Equal("oracle", m_oDataAccess.ExecuteScalar(oPerEngine, dbcConnection));
		}
	}

	[Fact]
	public void TypedParameters_BindEveryTypeAndNull() {
		m_oDataAccess.ExecuteNonQuery("CREATE TABLE typed (i16 smallint, i32 int, i64 bigint, s nvarchar(10), sf nchar(3),"
			+ " a varchar(10), af char(3), d date, dt datetime, m decimal(10,2), n int)");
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
		Assert.Equal(DBNull.Value, oInsert.GetSqlCommandParameter("@n").p_oValue);
		Assert.Null(oInsert.GetSqlCommandParameter("@missing"));
		Assert.Equal(1, m_oDataAccess.ExecuteNonQuery(oInsert));

		DataRow oRow = m_oDataAccess.ExecuteDataTable("SELECT * FROM typed").Rows[0];
		Assert.Equal(16, Convert.ToInt32(oRow["i16"]));
		Assert.Equal(32, Convert.ToInt32(oRow["i32"]));
		Assert.Equal(64L, Convert.ToInt64(oRow["i64"]));
		Assert.Equal("ząb", oRow["s"].ToString().TrimEnd());
		Assert.Equal("sf", oRow["sf"].ToString().TrimEnd());
		Assert.Equal("ansi", oRow["a"].ToString());
		Assert.Equal("af", oRow["af"].ToString().TrimEnd());
		Assert.Equal(new DateTime(2024, 5, 6), Convert.ToDateTime(oRow["d"]));
		Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), Convert.ToDateTime(oRow["dt"]));
		Assert.Equal(12.34m, Convert.ToDecimal(oRow["m"]));
		Assert.Equal(DBNull.Value, oRow["n"]);
	}
}
}
