// Stand-in for System.Data.OracleClient (that assembly is not served for .NET): the command builder.
// DbCommandBuilder generates the update, insert and delete commands from the key and base-table
// columns of the schema that the SQLite reader gives for the select; parameters are ":p1", ":p2"...
namespace System.Data.OracleClient {
using System.Data.Common;


public sealed class OracleCommandBuilder : DbCommandBuilder {
	public OracleCommandBuilder(OracleDataAdapter adapter) {
		DataAdapter = adapter;
	}

	/// <summary>
	/// Empty here. The real builder sets each parameter's Oracle type from the schema row.
	/// </summary>
	protected override void ApplyParameterInfo(DbParameter parameter, DataRow row,
		StatementType statementType, bool whereClause)
	{
		// the SQLite statement takes the values as they come
	}

	protected override string GetParameterName(int parameterOrdinal) {
		return "p" + parameterOrdinal;
	}

	protected override string GetParameterName(string parameterName) {
		return parameterName;
	}

	protected override string GetParameterPlaceholder(int parameterOrdinal) {
		return ":" + GetParameterName(parameterOrdinal);
	}

	protected override void SetRowUpdatingHandler(DbDataAdapter adapter) {
		// called with the current adapter to unbind it, with a new one to bind it
		if(adapter == DataAdapter) {
			((OracleDataAdapter)adapter).RowUpdating -= OnRowUpdating;
		}
		else {
			((OracleDataAdapter)adapter).RowUpdating += OnRowUpdating;
		}
	}

	private void OnRowUpdating(object sender, OracleRowUpdatingEventArgs e) {
		RowUpdatingHandler(e);
	}
}
}
