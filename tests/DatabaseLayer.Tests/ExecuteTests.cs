// Jobs 4-7: ExecuteDataTable, ExecuteNonQuery, ExecuteScalar and ExecuteReader.
using System;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

public class ExecuteTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public ExecuteTests() {
		CTestDatabase.Init();
	}

	internal static CSQLCommandContainer Command(string i_sText, params CSQLCommandParameter[] i_oarrParams) {
		CSQLCommandContainer oCommand = new CSQLCommandContainer();
		oCommand.AddSQLCommandText(EDatabaseEngine.Default, i_sText);
		foreach(CSQLCommandParameter oParam in i_oarrParams) {
			oCommand.AddSQLCommandParameter(oParam);
		}
		return oCommand;
	}

	[Fact]
	public void ExecuteDataTable_OwnConnectionAndGivenConnection() {
		CTestDatabase.CreateTable("dt", "a", "b", "c");
		DataTable dtAll = m_oDataAccess.ExecuteDataTable("SELECT id, name FROM dt ORDER BY id", IsolationLevel.Serializable);
		Assert.Equal(new object[] { "a", "b", "c" }, new object[] { dtAll.Rows[0]["name"], dtAll.Rows[1]["name"], dtAll.Rows[2]["name"] });

		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			DataTable dtOne = m_oDataAccess.ExecuteDataTable(
				Command("SELECT name FROM dt WHERE id = @id", new CSQLCommandParameter_Int32("@id", 2)), dbcConnection);
			Assert.Single(dtOne.Rows);
			Assert.Equal("b", dtOne.Rows[0]["name"]);
		}
	}

	[Fact]
	public void ExecuteNonQuery_ReturnsRowsAffected() {
		CTestDatabase.CreateTable("nq", "a", "b", "c");
		Assert.Equal(2, m_oDataAccess.ExecuteNonQuery("UPDATE nq SET name = 'x' WHERE id > 1"));
		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			Assert.Equal(1, m_oDataAccess.ExecuteNonQuery(
				Command("DELETE FROM nq WHERE name = @name", new CSQLCommandParameter_String("@name", "a", 40)), dbcConnection));
		}
		Assert.Equal(2L, Convert.ToInt64(m_oDataAccess.ExecuteScalar("SELECT count(*) FROM nq WHERE name = 'x'")));
	}

	[Fact]
	public void ExecuteScalar_ReturnsTheFirstValue() {
		CTestDatabase.CreateTable("sc", "a", "b");
		Assert.Equal("b", m_oDataAccess.ExecuteScalar(
			Command("SELECT name FROM sc WHERE id = @id", new CSQLCommandParameter_Int64("@id", 2L)), IsolationLevel.ReadCommitted));
		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			Assert.Equal("a", m_oDataAccess.ExecuteScalar("SELECT name FROM sc ORDER BY id", dbcConnection));
		}
	}

	[Fact]
	public void ExecuteReader_ReadsTheRowsOnTheGivenConnection() {
		CTestDatabase.CreateTable("rd", "a", "b");
		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			using(IDataReader oReader = m_oDataAccess.ExecuteReader(
				Command("SELECT name FROM rd WHERE id >= @id ORDER BY id", new CSQLCommandParameter_Int16("@id", 1)), dbcConnection)) {
				Assert.True(oReader.Read());
				Assert.Equal("a", oReader.GetString(0));
				Assert.True(oReader.Read());
				Assert.Equal("b", oReader.GetString(0));
				Assert.False(oReader.Read());
			}
		}
	}
}
}
