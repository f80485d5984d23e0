// Stand-in for System.Data.OracleClient (that assembly is not served for .NET): the connection.
// No Oracle server runs here: the SQL is handed on to SQLite (Microsoft.Data.Sqlite), on the
// database file named by the Data Source of the connection string. User and password are not checked.
namespace System.Data.OracleClient {
using System.Data.Common;

using Microsoft.Data.Sqlite;


public delegate void OracleInfoMessageEventHandler(object sender, OracleInfoMessageEventArgs e);

/// <summary> Messages of the server that are not errors (SQLite sends none). </summary>
public sealed class OracleInfoMessageEventArgs : EventArgs {
	public string Message { get; set; }
}

public sealed class OracleConnection : DbConnection {
	private string m_sConnectionString;
	private SqliteConnection m_oSqliteConnection;

	public OracleConnection(string connectionString) {
		m_sConnectionString = connectionString;
	}

#pragma warning disable 67 // SQLite sends no informational messages
	public event OracleInfoMessageEventHandler InfoMessage;
#pragma warning restore 67

	public override string ConnectionString {
		get { return m_sConnectionString; }
		set { m_sConnectionString = value; }
	}

	public override string DataSource {
		get {
			DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder();
			oBuilder.ConnectionString = m_sConnectionString;
			object oDataSource;
			return oBuilder.TryGetValue("Data Source", out oDataSource) ? (string)oDataSource : "";
		}
	}

	public override string Database {
		get { return ""; }
	}

	public override string ServerVersion {
		get { return p_oSqliteConnection.ServerVersion; }
	}

	public override ConnectionState State {
		get { return m_oSqliteConnection == null ? ConnectionState.Closed : ConnectionState.Open; }
	}

	internal SqliteConnection p_oSqliteConnection {
		get {
			if(m_oSqliteConnection == null) {
				throw new InvalidOperationException("The connection is not open.");
			}
			return m_oSqliteConnection;
		}
	}

	public override void Open() {
		if(m_oSqliteConnection != null) {
			throw new InvalidOperationException("The connection is already open.");
		}
		SqliteConnection oSqliteConnection = new SqliteConnection(
			new SqliteConnectionStringBuilder { DataSource = DataSource }.ToString());
		try {
			oSqliteConnection.Open();
		}
		catch(SqliteException e) {
			oSqliteConnection.Dispose();
			throw new OracleException(e);
		}
		m_oSqliteConnection = oSqliteConnection;
		OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
	}

	public override void Close() {
		if(m_oSqliteConnection == null) {
			return;
		}
		m_oSqliteConnection.Dispose();
		m_oSqliteConnection = null;
		OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
	}

	public override void ChangeDatabase(string databaseName) {
		throw new NotSupportedException();
	}

	protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) {
		return p_oSqliteConnection.BeginTransaction(isolationLevel);
	}

	protected override DbCommand CreateDbCommand() {
		OracleCommand oCommand = new OracleCommand();
		oCommand.Connection = this;
		return oCommand;
	}

	protected override void Dispose(bool disposing) {
		if(disposing) {
			Close();
		}
		base.Dispose(disposing);
	}
}

/// <summary> An error of the database (here: of SQLite, with its message and code). </summary>
public sealed class OracleException : DbException {
	internal OracleException(SqliteException i_oSqliteException)
	: base(i_oSqliteException.Message, i_oSqliteException.SqliteErrorCode) {
	}

	public int Code {
		get { return ErrorCode; }
	}
}
}
