// Jobs 8-9: UpdateTable saving a DataTable's inserted, changed and deleted rows.
using System.Collections.Generic;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

public class UpdateTableTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public UpdateTableTests() {
		CTestDatabase.Init();
	}

	/// <summary> Changes row 1, deletes row 2 and inserts row 4 of a table holding a, b, c. </summary>
	private DataTable ChangedTable(string i_sTable) {
		CTestDatabase.CreateTable(i_sTable, "a", "b", "c");
		DataTable dtTable = m_oDataAccess.ExecuteDataTable("SELECT id, name FROM " + i_sTable + " ORDER BY id");
		dtTable.Rows[0]["name"] = "A";
		dtTable.Rows[1].Delete();
		dtTable.Rows.Add(4, "d");
		return dtTable;
	}

	private string Saved(string i_sTable) {
		DataTable dtTable = m_oDataAccess.ExecuteDataTable("SELECT id, name FROM " + i_sTable + " ORDER BY id");
		List<string> oRows = new List<string>();
		foreach(DataRow oRow in dtTable.Rows) {
			oRows.Add(oRow["id"] + "=" + oRow["name"]);
		}
		return string.Join(",", oRows);
	}

	private static CSQLCommandContainer[] ExplicitCommands(string i_sTable) {
		return new[] {
			ExecuteTests.Command("UPDATE " + i_sTable + " SET name = @name WHERE id = @id",
				new CSQLCommandParameter_String("@name", 40, "name"), new CSQLCommandParameter_Int32("@id", "id")),
			ExecuteTests.Command("INSERT INTO " + i_sTable + " (id, name) VALUES (@id, @name)",
				new CSQLCommandParameter_Int32("@id", "id"), new CSQLCommandParameter_String("@name", 40, "name")),
			ExecuteTests.Command("DELETE FROM " + i_sTable + " WHERE id = @id",
				new CSQLCommandParameter_Int32("@id", "id")),
		};
	}

	[Fact]
	public void UpdateTable_FromSelect_SavesRows() {
		DataTable dtTable = ChangedTable("fromselect");
		m_oDataAccess.UpdateTable(dtTable, "SELECT id, name FROM fromselect");
		Assert.Equal("1=A,3=c,4=d", Saved("fromselect"));

		dtTable.Rows[0]["name"] = "AA";
		dtTable.Rows.Add(5, "e");
		List<StatementType> oUpdated = new List<StatementType>();
		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			m_oDataAccess.UpdateTable(dtTable, ExecuteTests.Command("SELECT id, name FROM fromselect"), dbcConnection,
				e => Assert.NotNull(e.Command), e => oUpdated.Add(e.StatementType));
		}
		Assert.Equal(new[] { StatementType.Update, StatementType.Insert }, oUpdated);
		Assert.Equal("1=AA,3=c,4=d,5=e", Saved("fromselect"));
	}

	[Fact]
	public void UpdateTable_ExplicitCommands_SaveRowsAndCallHandlers() {
		DataTable dtTable = ChangedTable("explicit");
		CSQLCommandContainer[] oarrCommands = ExplicitCommands("explicit");
		List<StatementType> oUpdating = new List<StatementType>();
		List<string> oUpdated = new List<string>();
		m_oDataAccess.UpdateTable(dtTable, oarrCommands[0], oarrCommands[1], oarrCommands[2],
			e => oUpdating.Add(e.StatementType),
			e => oUpdated.Add(e.StatementType + ":" + e.Row.RowState));

		Assert.Equal(new[] { StatementType.Update, StatementType.Delete, StatementType.Insert }, oUpdating);
		Assert.Equal(new[] { "Update:Unchanged", "Delete:Detached", "Insert:Unchanged" }, oUpdated);
		Assert.Equal("1=A,3=c,4=d", Saved("explicit"));
		Assert.Null(dtTable.GetChanges());
	}

	[Fact]
	public void UpdateTable_AcceptAndContinueOnError_Act() {
		DataTable dtTable = ChangedTable("flags");
		dtTable.Rows.Add(3, "duplicate key");
		CSQLCommandContainer[] oarrCommands = ExplicitCommands("flags");
		m_oDataAccess.p_bAcceptSuccessfulUpdate = false;
		m_oDataAccess.p_bContinueUpdateOnError = true;
		List<string> oUpdated = new List<string>();
		using(CDBConnection dbcConnection = new CDBConnection()) {
			dbcConnection.Open();
			m_oDataAccess.UpdateTable(dtTable, oarrCommands[0], oarrCommands[1], oarrCommands[2], dbcConnection,
				e => { }, e => oUpdated.Add(e.StatementType + ":" + e.Row.RowState));
		}

		Assert.Equal(4, oUpdated.Count);
		Assert.Equal("Update:Modified", oUpdated[0]);
		Assert.True(dtTable.Rows[3].HasErrors);
		Assert.Equal("1=A,3=c,4=d", Saved("flags"));

		m_oDataAccess.p_bContinueUpdateOnError = false;
		dtTable.Rows[3].ClearErrors();
		Assert.Throws<CDatabaseException>(() => m_oDataAccess.UpdateTable(dtTable,
			oarrCommands[0], oarrCommands[1], oarrCommands[2]));
	}
}
}
