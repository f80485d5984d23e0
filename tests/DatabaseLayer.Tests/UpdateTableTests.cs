// UpdateTable saving a DataTable's inserted, changed and deleted rows.
using System.Collections.Generic;
using System.Data;

using Telviro.Common.Database.DatabaseLayer;
using Xunit;

namespace DatabaseLayer.Tests {

/// <summary>
/// Tests CDataAccess.UpdateTable, which writes a DataTable's pending inserts, changes and deletes
/// back to the database. ChangedTable loads a three-row table and leaves one Modified, one Deleted
/// and one Added row. UpdateTable then saves them, either by deriving commands from a SELECT or by
/// using the explicit commands from ExplicitCommands, and Saved reads the rows back as text.
/// Handlers passed to UpdateTable record the statement types and row states, while the
/// p_bAcceptSuccessfulUpdate and p_bContinueUpdateOnError flags change whether rows are accepted
/// and whether a failing row stops the save.
/// </summary>
public class UpdateTableTests {
	private readonly CDataAccess m_oDataAccess = new CDataAccess();

	public UpdateTableTests() {
		CTestDatabase.Init();
	}

	/// <summary> Changes row 1, deletes row 2 and inserts row 4 of a new table holding a, b, c. </summary>
	private DataTable ChangedTable(CDBConnection i_dbcConnection, string i_sTable) {
		CTestDatabase.CreateTable(i_dbcConnection, i_sTable, "a", "b", "c");
		DataTable dtTable = m_oDataAccess.ExecuteDataTable("SELECT id, name FROM " + i_sTable + " ORDER BY id", i_dbcConnection);
		dtTable.Rows[0]["name"] = "A";
		dtTable.Rows[1].Delete();
		// The values fill the columns in order, id then name.
		dtTable.Rows.Add(4, "d");
		return dtTable;
	}

	/// <summary>
	/// Returns the rows as "id=name" joined by commas, so that saving ChangedTable's edits gives
	/// "1=A,3=c,4=d".
	/// </summary>
	private string Saved(CDBConnection i_dbcConnection, string i_sTable) {
		List<string> oRows = new List<string>();
		foreach(DataRow oRow in m_oDataAccess.ExecuteDataTable("SELECT id, name FROM " + i_sTable + " ORDER BY id", i_dbcConnection).Rows) {
			oRows.Add(oRow["id"] + "=" + oRow["name"]);
		}
		return string.Join(",", oRows);
	}

	/// <summary>
	/// The parameters name a source column ("id", "name") instead of a value, so each row supplies
	/// its own values. The array order is update, insert, delete, which matches UpdateTable's
	/// argument order.
	/// </summary>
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
	public void UpdateTable_FromSelect_OnItsOwnConnection() {
		DataTable dtTable;
		using(CDBConnection dbcConnection = CTestDatabase.Open(null)) {
			dtTable = ChangedTable(dbcConnection, "ownselect");
		}
		// The connection the table was read on is already closed, so UpdateTable works from the
		// SELECT alone on its own connection.
		m_oDataAccess.UpdateTable(dtTable, "SELECT id, name FROM ownselect");
		using(CDBConnection dbcConnection = CTestDatabase.Open(null)) {
			Assert.Equal("1=A,3=c,4=d", Saved(dbcConnection, "ownselect"));
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void UpdateTable_FromSelect_SavesRows(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			DataTable dtTable = ChangedTable(dbcConnection, "fromselect");
			m_oDataAccess.UpdateTable(dtTable, "SELECT id, name FROM fromselect", dbcConnection);
			Assert.Equal("1=A,3=c,4=d", Saved(dbcConnection, "fromselect"));

			// After the first save only this change and the new row 5 are pending, which is why
			// the handler below records just Update and Insert.
			dtTable.Rows[0]["name"] = "AA";
			dtTable.Rows.Add(5, "e");
			List<StatementType> oUpdated = new List<StatementType>();
			m_oDataAccess.UpdateTable(dtTable, ExecuteTests.Command("SELECT id, name FROM fromselect"), dbcConnection,
				e => Assert.NotNull(e.Command), e => oUpdated.Add(e.StatementType));
			Assert.Equal(new[] { StatementType.Update, StatementType.Insert }, oUpdated);
			Assert.Equal("1=AA,3=c,4=d,5=e", Saved(dbcConnection, "fromselect"));
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void UpdateTable_ExplicitCommands_SaveRowsAndCallHandlers(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			DataTable dtTable = ChangedTable(dbcConnection, "explicit");
			CSQLCommandContainer[] oarrCommands = ExplicitCommands("explicit");
			List<StatementType> oUpdating = new List<StatementType>();
			List<string> oUpdated = new List<string>();
			m_oDataAccess.UpdateTable(dtTable, oarrCommands[0], oarrCommands[1], oarrCommands[2], dbcConnection,
				e => oUpdating.Add(e.StatementType),
				e => oUpdated.Add(e.StatementType + ":" + e.Row.RowState));

			// The rows are processed in table order: row 1 is updated, row 2 deleted, and the new
			// row 4 inserted.
			Assert.Equal(new[] { StatementType.Update, StatementType.Delete, StatementType.Insert }, oUpdating);
			// Accepted rows end as Unchanged, and an accepted delete leaves the row Detached.
			Assert.Equal(new[] { "Update:Unchanged", "Delete:Detached", "Insert:Unchanged" }, oUpdated);
			Assert.Equal("1=A,3=c,4=d", Saved(dbcConnection, "explicit"));
			// GetChanges returns null when every change was accepted, so nothing is left pending.
			Assert.Null(dtTable.GetChanges());
		}
	}

	[Theory]
	[InlineData(null)]
	[InlineData(CTestDatabase.def_sOracle)]
	public void UpdateTable_AcceptAndContinueOnError_Act(string i_sDatabaseId) {
		using(CDBConnection dbcConnection = CTestDatabase.Open(i_sDatabaseId)) {
			DataTable dtTable = ChangedTable(dbcConnection, "flags");
			// Id 3 already exists, so this insert fails on the duplicate key.
			dtTable.Rows.Add(3, "duplicate key");
			CSQLCommandContainer[] oarrCommands = ExplicitCommands("flags");
			m_oDataAccess.p_bAcceptSuccessfulUpdate = false;
			m_oDataAccess.p_bContinueUpdateOnError = true;
			List<string> oUpdated = new List<string>();
			m_oDataAccess.UpdateTable(dtTable, oarrCommands[0], oarrCommands[1], oarrCommands[2], dbcConnection,
				e => { }, e => oUpdated.Add(e.StatementType + ":" + e.Row.RowState));

			// Four rows are handled: the update, the delete, the insert of 4 and the failing
			// insert of 3.
			Assert.Equal(4, oUpdated.Count);
			// With p_bAcceptSuccessfulUpdate off, even a successful update leaves its row
			// Modified.
			Assert.Equal("Update:Modified", oUpdated[0]);
			// Rows[3] is the duplicate row, and it keeps its error instead of stopping the save.
			Assert.True(dtTable.Rows[3].HasErrors);
			Assert.Equal("1=A,3=c,4=d", Saved(dbcConnection, "flags"));

			// The changes were never accepted, so running the save again sends them again, and
			// with p_bContinueUpdateOnError off the failure surfaces as a CDatabaseException.
			m_oDataAccess.p_bContinueUpdateOnError = false;
			dtTable.Rows[3].ClearErrors();
			Assert.Throws<CDatabaseException>(() => m_oDataAccess.UpdateTable(dtTable,
				oarrCommands[0], oarrCommands[1], oarrCommands[2], dbcConnection));
		}
	}
}
}
