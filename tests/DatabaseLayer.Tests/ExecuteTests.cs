// ExecuteDataTable, ExecuteNonQuery, ExecuteScalar and ExecuteReader, on their own
// connection (the default database) and on a given one (SqlClient and Oracle).
using System;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

/// <summary>
/// Runs the four CDataAccess execute methods against tables that CTestDatabase creates. In one test
/// the calls open their own connection to the default database, with and without an isolation
/// level. In the other tests they run on a given connection, for the default database and for the
/// Oracle one. The static Command helper builds the parameterized commands used here and in the
/// other test classes. The expected counts and values assume that CreateTable gives the names ids
/// 1, 2, 3 in the order passed.
/// </summary>
public class ExecuteTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public ExecuteTests() {
		CTestDatabase.Init();
	}

	/// <summary>
	/// Adds the text for EDatabaseEngine.Default and then each parameter in the order given.
	/// </summary>
	internal static CSQLCommandContainer Command(string i_sText, params CSQLCommandParameter[] i_oarrParams) {
		CSQLCommandContainer oCommand = new CSQLCommandContainer();
		oCommand.AddSQLCommandText(EDatabaseEngine.Default, i_sText);
		foreach(CSQLCommandParameter oParam in i_oarrParams) {
			oCommand.AddSQLCommandParameter(oParam);
		}
		return oCommand;
	}

	[Fact]
	public void OwnConnection_RunsEachCallAndCommitsIt() {
		using(CDBConnection dbcConnection = CTestDatabase.Open(null)) {
			// The setup connection is disposed before the calls below, so those calls must open
			// their own connections and commit their work.
			CTestDatabase.CreateTable(dbcConnection, "auto", "a", "b", "c");
		}
		// The update matches ids 2 and 3, so it affects 2 rows.
		Assert.Equal(2, m_oDataAccess.ExecuteNonQuery("UPDATE auto SET name = 'x' WHERE id > 1"));
		Assert.Equal(1, m_oDataAccess.ExecuteNonQuery(
			Command("DELETE FROM auto WHERE id = @id", new CSQLCommandParameter_Int32("@id", 1)), IsolationLevel.Serializable));
		DataTable dtRows = m_oDataAccess.ExecuteDataTable(
			Command("SELECT id, name FROM auto WHERE name = @name ORDER BY id", new CSQLCommandParameter_String("@name", "x", 40)));
		Assert.Equal(2, dtRows.Rows.Count);
		Assert.Equal(2L, dtRows.Rows[0]["id"]);
		Assert.Equal("x", m_oDataAccess.ExecuteScalar("SELECT name FROM auto WHERE id = 3", IsolationLevel.ReadCommitted));
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void ExecuteDataTable_OnAGivenConnection(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			CTestDatabase.CreateTable(dbcConnection, "dt", "a", "b", "c");
			DataTable dtAll = m_oDataAccess.ExecuteDataTable("SELECT id, name FROM dt ORDER BY id", dbcConnection);
			// The names are compared as an object array because DataRow values are typed as
			// object.
			Assert.Equal(new object[] { "a", "b", "c" }, new[] { dtAll.Rows[0]["name"], dtAll.Rows[1]["name"], dtAll.Rows[2]["name"] });
			DataTable dtOne = m_oDataAccess.ExecuteDataTable(
				Command("SELECT name FROM dt WHERE id = @id", new CSQLCommandParameter_Int32("@id", 2)), dbcConnection);
			Assert.Single(dtOne.Rows);
			Assert.Equal("b", dtOne.Rows[0]["name"]);
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void ExecuteNonQuery_ReturnsRowsAffected(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			CTestDatabase.CreateTable(dbcConnection, "nq", "a", "b", "c");
			// The update matches ids 2 and 3; the parameterized DELETE below then removes only id
			// 1, whose name is 'a'.
			Assert.Equal(2, m_oDataAccess.ExecuteNonQuery("UPDATE nq SET name = 'x' WHERE id > 1", dbcConnection));
			Assert.Equal(1, m_oDataAccess.ExecuteNonQuery(
				Command("DELETE FROM nq WHERE name = @name", new CSQLCommandParameter_String("@name", "a", 40)), dbcConnection));
			// count(*) returns a long on both databases, which is why the expected value is 2L.
			Assert.Equal(2L, m_oDataAccess.ExecuteScalar("SELECT count(*) FROM nq WHERE name = 'x'", dbcConnection));
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void ExecuteScalar_ReturnsTheFirstValue(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			CTestDatabase.CreateTable(dbcConnection, "sc", "a", "b");
			Assert.Equal("a", m_oDataAccess.ExecuteScalar("SELECT name FROM sc ORDER BY id", dbcConnection));
			Assert.Equal("b", m_oDataAccess.ExecuteScalar(
				Command("SELECT name FROM sc WHERE id = @id", new CSQLCommandParameter_Int64("@id", 2L)), dbcConnection));
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void ExecuteReader_ReadsTheRowsOnTheGivenConnection(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			CTestDatabase.CreateTable(dbcConnection, "rd", "a", "b");
			using(IDataReader oReader = m_oDataAccess.ExecuteReader(
				Command("SELECT name FROM rd WHERE id >= @id ORDER BY id", new CSQLCommandParameter_Int16("@id", 1)), dbcConnection)) {
				Assert.True(oReader.Read());
				Assert.Equal("a", oReader.GetString(0));
				Assert.True(oReader.Read());
				Assert.Equal("b", oReader.GetString(0));
				Assert.False(oReader.Read());
			}
			// The first reader is disposed before this second reader runs on the same connection.
			using(IDataReader oReader = m_oDataAccess.ExecuteReader("SELECT count(*) FROM rd", dbcConnection)) {
				Assert.True(oReader.Read());
				Assert.Equal(2L, oReader.GetInt64(0));
			}
		}
	}
}
}
