// Stand-in for System.Data.OracleClient (that assembly is not served for .NET): the data adapter
// and its row events. Fill and Update are DbDataAdapter's own, over the OracleCommand stand-in.
namespace System.Data.OracleClient {
using System.Data.Common;


public delegate void OracleRowUpdatingEventHandler(object sender, OracleRowUpdatingEventArgs e);
public delegate void OracleRowUpdatedEventHandler(object sender, OracleRowUpdatedEventArgs e);

public sealed class OracleRowUpdatingEventArgs : RowUpdatingEventArgs {
	public OracleRowUpdatingEventArgs(DataRow row, IDbCommand command,
		StatementType statementType, DataTableMapping tableMapping)
	: base(row, command, statementType, tableMapping) {
	}
}

public sealed class OracleRowUpdatedEventArgs : RowUpdatedEventArgs {
	public OracleRowUpdatedEventArgs(DataRow row, IDbCommand command,
		StatementType statementType, DataTableMapping tableMapping)
	: base(row, command, statementType, tableMapping) {
	}
}

public sealed class OracleDataAdapter : DbDataAdapter {
	public OracleDataAdapter() {
	}

	/// <summary>
	/// Only the empty and select-command constructors exist in this stub; the public
	/// OracleDataAdapter also has constructors that take a select text with an OracleConnection or
	/// with a connection string.
	/// </summary>
	public OracleDataAdapter(OracleCommand selectCommand) {
		SelectCommand = selectCommand;
	}

	public event OracleRowUpdatingEventHandler RowUpdating;
	public event OracleRowUpdatedEventHandler RowUpdated;

	public new OracleCommand SelectCommand {
		get { return (OracleCommand)base.SelectCommand; }
		set { base.SelectCommand = value; }
	}

	public new OracleCommand UpdateCommand {
		get { return (OracleCommand)base.UpdateCommand; }
		set { base.UpdateCommand = value; }
	}

	public new OracleCommand InsertCommand {
		get { return (OracleCommand)base.InsertCommand; }
		set { base.InsertCommand = value; }
	}

	public new OracleCommand DeleteCommand {
		get { return (OracleCommand)base.DeleteCommand; }
		set { base.DeleteCommand = value; }
	}

	protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow,
		IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
	{
		return new OracleRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
	}

	protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow,
		IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
	{
		return new OracleRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
	}

	protected override void OnRowUpdating(RowUpdatingEventArgs value) {
		if(RowUpdating != null) {
			RowUpdating(this, (OracleRowUpdatingEventArgs)value);
		}
	}

	protected override void OnRowUpdated(RowUpdatedEventArgs value) {
		if(RowUpdated != null) {
			RowUpdated(this, (OracleRowUpdatedEventArgs)value);
		}
	}
}
}
