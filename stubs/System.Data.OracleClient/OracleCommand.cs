// Stand-in for System.Data.OracleClient (that assembly is not served for .NET): the command and
// its parameters. The statement runs on SQLite; a parameter named "name" binds to ":name" in the text.
namespace System.Data.OracleClient {
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

using Microsoft.Data.Sqlite;


public sealed class OracleCommand : DbCommand {
	private readonly OracleParameterCollection m_oParameters = new OracleParameterCollection();
	private OracleConnection m_oConnection;
	private DbTransaction m_oTransaction;

	public OracleCommand() {
		CommandTimeout = 30;
		CommandType = CommandType.Text;
		UpdatedRowSource = UpdateRowSource.Both;
	}

	public override string CommandText { get; set; }
	public override int CommandTimeout { get; set; }
	public override CommandType CommandType { get; set; }
	public override UpdateRowSource UpdatedRowSource { get; set; }
	public override bool DesignTimeVisible { get; set; }

	public new OracleConnection Connection {
		get { return m_oConnection; }
		set { m_oConnection = value; }
	}

	public new OracleParameterCollection Parameters {
		get { return m_oParameters; }
	}

	protected override DbConnection DbConnection {
		get { return m_oConnection; }
		set { m_oConnection = (OracleConnection)value; }
	}

	protected override DbParameterCollection DbParameterCollection {
		get { return m_oParameters; }
	}

	protected override DbTransaction DbTransaction {
		get { return m_oTransaction; }
		set { m_oTransaction = value; }
	}

	/// <summary> Interrupts what runs on the connection's SQLite database. </summary>
	public override void Cancel() {
		if(m_oConnection != null && m_oConnection.State == ConnectionState.Open) {
			// Interrupts every statement running on the shared SQLite connection, not only this
			// command, whereas Cancel in System.Data.OracleClient cancels just the execution of
			// this command.
			SQLitePCL.raw.sqlite3_interrupt(m_oConnection.p_oSqliteConnection.Handle);
		}
	}

	public override void Prepare() {
	}

	protected override DbParameter CreateDbParameter() {
		return new OracleParameter();
	}

	public override int ExecuteNonQuery() {
		using(SqliteCommand oCommand = CreateSqliteCommand()) {
			try {
				return oCommand.ExecuteNonQuery();
			}
			catch(SqliteException e) {
				throw new OracleException(e);
			}
		}
	}

	public override object ExecuteScalar() {
		using(SqliteCommand oCommand = CreateSqliteCommand()) {
			try {
				return oCommand.ExecuteScalar();
			}
			catch(SqliteException e) {
				throw new OracleException(e);
			}
		}
	}

	protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) {
		// the SQLite command stays alive as long as its reader
		SqliteCommand oCommand = CreateSqliteCommand();
		try {
			return oCommand.ExecuteReader(behavior);
		}
		catch(SqliteException e) {
			throw new OracleException(e);
		}
	}

	private SqliteCommand CreateSqliteCommand() {
		if(m_oConnection == null) {
			throw new InvalidOperationException("The command has no connection.");
		}
		SqliteCommand oCommand = m_oConnection.p_oSqliteConnection.CreateCommand();
		oCommand.CommandText = CommandText;
		oCommand.CommandType = CommandType;
		oCommand.CommandTimeout = CommandTimeout;
		oCommand.Transaction = (SqliteTransaction)m_oTransaction;
		// Only the name and the value of each parameter reach SQLite. Direction, DbType and Size
		// are ignored, so output and return-value parameters, which System.Data.OracleClient fills
		// after execution, keep their old Value here.
		foreach(OracleParameter oParameter in m_oParameters) {
			oCommand.Parameters.AddWithValue(":" + oParameter.ParameterName,
				oParameter.Value ?? DBNull.Value);
		}
		return oCommand;
	}
}

public sealed class OracleParameter : DbParameter {
	public OracleParameter() {
		DbType = DbType.AnsiString;
		Direction = ParameterDirection.Input;
		SourceVersion = DataRowVersion.Current;
	}

	public override DbType DbType { get; set; }
	public override ParameterDirection Direction { get; set; }
	public override bool IsNullable { get; set; }
	public override string ParameterName { get; set; }
	public override int Size { get; set; }
	public override string SourceColumn { get; set; }
	public override bool SourceColumnNullMapping { get; set; }
	public override DataRowVersion SourceVersion { get; set; }
	public override object Value { get; set; }

	public override void ResetDbType() {
		DbType = DbType.AnsiString;
	}
}

public sealed class OracleParameterCollection : DbParameterCollection {
	private readonly List<OracleParameter> m_oarrParameters = new List<OracleParameter>();

	public OracleParameterCollection() {
	}

	public override int Count {
		get { return m_oarrParameters.Count; }
	}

	public override object SyncRoot {
		get { return ((ICollection)m_oarrParameters).SyncRoot; }
	}

	public override int Add(object value) {
		m_oarrParameters.Add((OracleParameter)value);
		return m_oarrParameters.Count - 1;
	}

	public override void AddRange(Array values) {
		foreach(object oValue in values) {
			Add(oValue);
		}
	}

	public override void Clear() {
		m_oarrParameters.Clear();
	}

	public override bool Contains(object value) {
		return IndexOf(value) >= 0;
	}

	public override bool Contains(string value) {
		return IndexOf(value) >= 0;
	}

	public override void CopyTo(Array array, int index) {
		((ICollection)m_oarrParameters).CopyTo(array, index);
	}

	public override IEnumerator GetEnumerator() {
		return m_oarrParameters.GetEnumerator();
	}

	public override int IndexOf(object value) {
		return m_oarrParameters.IndexOf(value as OracleParameter);
	}

	public override int IndexOf(string parameterName) {
		return m_oarrParameters.FindIndex(oParameter => oParameter.ParameterName == parameterName);
	}

	public override void Insert(int index, object value) {
		m_oarrParameters.Insert(index, (OracleParameter)value);
	}

	public override void Remove(object value) {
		m_oarrParameters.Remove((OracleParameter)value);
	}

	public override void RemoveAt(int index) {
		m_oarrParameters.RemoveAt(index);
	}

	public override void RemoveAt(string parameterName) {
		RemoveAt(IndexOfExisting(parameterName));
	}

	protected override DbParameter GetParameter(int index) {
		return m_oarrParameters[index];
	}

	protected override DbParameter GetParameter(string parameterName) {
		return m_oarrParameters[IndexOfExisting(parameterName)];
	}

	protected override void SetParameter(int index, DbParameter value) {
		m_oarrParameters[index] = (OracleParameter)value;
	}

	protected override void SetParameter(string parameterName, DbParameter value) {
		m_oarrParameters[IndexOfExisting(parameterName)] = (OracleParameter)value;
	}

	private int IndexOfExisting(string i_sParameterName) {
		int nIndex = IndexOf(i_sParameterName);
		if(nIndex < 0) {
			throw new IndexOutOfRangeException("No parameter named " + i_sParameterName);
		}
		return nIndex;
	}
}
}
