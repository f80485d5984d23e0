// Stand-in for a SQL Server (none can run here): a small TDS 7.4 server on 127.0.0.1 that hands
// the SQL on to SQLite (Microsoft.Data.Sqlite). Each database (Initial Catalog) is the SQLite file
// "<database>.db" in the data folder. It speaks only what System.Data.SqlClient sends for the
// DatabaseLayer's calls: PRELOGIN (no encryption), LOGIN7 (any user and password are let in),
// SQL batches, RPC sp_executesql, transaction manager requests and attention.
namespace SqlServerStandIn {
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.Data.Sqlite;


/// <summary> Accepts the client connections, one session (two threads) each. </summary>
public sealed class CTdsServer : IDisposable {
	private readonly TcpListener m_oListener;
	private readonly string m_sDataFolder;

	public CTdsServer(int i_nPort, string i_sDataFolder) {
		m_oListener = new TcpListener(IPAddress.Loopback, i_nPort);
		m_sDataFolder = i_sDataFolder;
	}

	public int p_nPort {
		get { return ((IPEndPoint)m_oListener.LocalEndpoint).Port; }
	}

	public void Start() {
		Directory.CreateDirectory(m_sDataFolder);
		m_oListener.Start();
		new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
	}

	public void Dispose() {
		m_oListener.Stop();
	}

	private void AcceptLoop() {
		while(true) {
			TcpClient oClient;
			try {
				oClient = m_oListener.AcceptTcpClient();
			}
			catch(SocketException) {
				return;
			}
			catch(ObjectDisposedException) {
				return;
			}
			new Thread(new CTdsSession(oClient, m_sDataFolder).Run) { IsBackground = true, Name = "TDS session" }.Start();
		}
	}
}


/// <summary> One client connection: this thread reads the messages, a second one answers them,
/// so that an attention can interrupt the statement that runs. </summary>
internal sealed class CTdsSession {
	private const byte def_nSqlBatch = 0x01;
	private const byte def_nRpc = 0x03;
	private const byte def_nTabularResult = 0x04;
	private const byte def_nAttention = 0x06;
	private const byte def_nTransactionManager = 0x0E;
	private const byte def_nLogin7 = 0x10;
	private const byte def_nPrelogin = 0x12;
	private const byte def_nStatusEndOfMessage = 0x01;
	private const byte def_nStatusResetConnection = 0x08;
	private const ushort def_nProcIdExecuteSql = 10;

	private static readonly Regex sm_oSetOption = new Regex(
		@"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase);

	private readonly TcpClient m_oClient;
	private readonly NetworkStream m_oStream;
	private readonly string m_sDataFolder;
	private readonly BlockingCollection<CMessage> m_oMessages = new BlockingCollection<CMessage>();
	private readonly object m_oCancelLock = new object();
	private bool m_bRunning;
	private bool m_bCancelled;
	private SqliteConnection m_oDatabase;
	private SqliteTransaction m_oTransaction;
	private long m_nTransactionId;
	private int m_nPacketSize = 4096;
	private bool m_bSchemaOnly;
	private bool m_bKeyInfo;

	private sealed class CMessage {
		public byte m_nType;
		public byte m_nStatus;
		public byte[] m_oarrPayload;
	}

	public CTdsSession(TcpClient i_oClient, string i_sDataFolder) {
		m_oClient = i_oClient;
		m_oClient.NoDelay = true;
		m_oStream = i_oClient.GetStream();
		m_sDataFolder = i_sDataFolder;
	}

	public void Run() {
		new Thread(AnswerLoop) { IsBackground = true, Name = "TDS answers" }.Start();
		try {
			CMessage oMessage;
			while((oMessage = ReadMessage()) != null) {
				if(oMessage.m_nType == def_nAttention) {
					lock(m_oCancelLock) {
						m_bCancelled = true;
						if(m_bRunning) {
							SQLitePCL.raw.sqlite3_interrupt(m_oDatabase.Handle);
						}
					}
				}
				m_oMessages.Add(oMessage);
			}
		}
		catch(IOException) {
		}
		catch(ObjectDisposedException) {
		}
		m_oMessages.CompleteAdding();
	}

	private void AnswerLoop() {
		try {
			foreach(CMessage oMessage in m_oMessages.GetConsumingEnumerable()) {
				Answer(oMessage);
			}
		}
		catch(IOException) {
		}
		catch(ObjectDisposedException) {
		}
		finally {
			if(m_oTransaction != null) {
				m_oTransaction.Dispose();
			}
			if(m_oDatabase != null) {
				m_oDatabase.Dispose();
			}
			m_oClient.Dispose();
		}
	}

	#region packets

	private CMessage ReadMessage() {
		CMessage oMessage = null;
		MemoryStream oPayload = new MemoryStream();
		byte[] oarrHeader = new byte[8];
		while(true) {
			if(!ReadFully(oarrHeader)) {
				return null;
			}
			if(oMessage == null) {
				oMessage = new CMessage { m_nType = oarrHeader[0], m_nStatus = oarrHeader[1] };
			}
			byte[] oarrData = new byte[((oarrHeader[2] << 8) | oarrHeader[3]) - 8];
			if(!ReadFully(oarrData)) {
				return null;
			}
			oPayload.Write(oarrData, 0, oarrData.Length);
			if((oarrHeader[1] & def_nStatusEndOfMessage) != 0) {
				oMessage.m_oarrPayload = oPayload.ToArray();
				return oMessage;
			}
		}
	}

	private bool ReadFully(byte[] o_oarrBuffer) {
		int nRead = 0;
		while(nRead < o_oarrBuffer.Length) {
			int n = m_oStream.Read(o_oarrBuffer, nRead, o_oarrBuffer.Length - nRead);
			if(n == 0) {
				return false;
			}
			nRead += n;
		}
		return true;
	}

	/// <summary> Sends a tabular result in packets of the negotiated size. </summary>
	private void Send(byte[] i_oarrData) {
		int nChunk = m_nPacketSize - 8;
		byte nPacketId = 1;
		int nOffset = 0;
		do {
			int nLength = Math.Min(nChunk, i_oarrData.Length - nOffset);
			bool bLast = nOffset + nLength == i_oarrData.Length;
			byte[] oarrPacket = new byte[nLength + 8];
			oarrPacket[0] = def_nTabularResult;
			oarrPacket[1] = bLast ? def_nStatusEndOfMessage : (byte)0;
			oarrPacket[2] = (byte)((nLength + 8) >> 8);
			oarrPacket[3] = (byte)(nLength + 8);
			// Every packet carries the fixed session id 51, whereas SQL Server sends each
			// connection's own session id.
			oarrPacket[5] = 51; // SPID
			oarrPacket[6] = nPacketId++;
			Buffer.BlockCopy(i_oarrData, nOffset, oarrPacket, 8, nLength);
			m_oStream.Write(oarrPacket, 0, oarrPacket.Length);
			nOffset += nLength;
		} while(nOffset < i_oarrData.Length);
	}

	#endregion

	#region requests

	private void Answer(CMessage i_oMessage) {
		CTdsWriter oWriter = new CTdsWriter();
		BinaryReader oReader = new BinaryReader(new MemoryStream(i_oMessage.m_oarrPayload), Encoding.Unicode);
		switch(i_oMessage.m_nType) {
			case def_nPrelogin :
				Send(PreloginResponse());
				return;
			case def_nLogin7 :
				Login(oReader, oWriter);
				Send(oWriter.ToArray());
				return;
			case def_nAttention :
				lock(m_oCancelLock) {
					m_bCancelled = false;
				}
				oWriter.Done(CTdsWriter.def_nDone, CTdsWriter.def_nDoneAttention, 0, 0);
				Send(oWriter.ToArray());
				return;
		}

		oReader.BaseStream.Position = oReader.ReadInt32(); // ALL_HEADERS
		// A reset here only rolls back the open transaction and clears the FMTONLY and
		// NO_BROWSETABLE settings, while SQL Server restores much more of the session, such as
		// temporary tables and other SET options.
		if((i_oMessage.m_nStatus & def_nStatusResetConnection) != 0) {
			EndTransaction(false, null);
			m_bSchemaOnly = m_bKeyInfo = false;
			oWriter.EnvChange(CTdsWriter.def_nEnvResetConnection, new byte[] { 0 }, new byte[] { 0 });
		}
		bool bRpc = i_oMessage.m_nType == def_nRpc;
		try {
			switch(i_oMessage.m_nType) {
				case def_nSqlBatch :
					Batch(Encoding.Unicode.GetString(i_oMessage.m_oarrPayload, (int)oReader.BaseStream.Position,
						i_oMessage.m_oarrPayload.Length - (int)oReader.BaseStream.Position), oWriter);
					break;
				case def_nRpc :
					Rpc(oReader, oWriter);
					break;
				case def_nTransactionManager :
					TransactionRequest(oReader, oWriter);
					break;
				default :
					throw new CTdsError(0, "Request type " + i_oMessage.m_nType + " is not supported by the stand-in");
			}
		}
		catch(OperationCanceledException) {
			return; // the attention that cancelled it is answered next
		}
		catch(SqliteException e) {
			if(IsCancelled()) {
				return;
			}
			// SQLite's own error code goes out as the error number, so clients see numbers other
			// than SQL Server's, for example not 2627 for a duplicate primary key.
			oWriter.Error(e.SqliteErrorCode, e.Message);
		}
		catch(CTdsError e) {
			oWriter.Error(e.p_nNumber, e.Message);
		}
		catch(Exception e) { // a value that does not convert, as SQL Server's conversion errors
			// Such failures go out with error number 0 and the .NET message text, where SQL Server
			// sends its own numbered conversion error.
			oWriter.Error(0, e.Message);
		}
		if(bRpc) {
			oWriter.ReturnStatus(0);
		}
		oWriter.Done(bRpc ? CTdsWriter.def_nDoneProc : CTdsWriter.def_nDone,
			oWriter.p_bError ? CTdsWriter.def_nDoneError : (ushort)0, 0, 0);
		Send(oWriter.ToArray());
	}

	private static byte[] PreloginResponse() {
		// options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data
		byte[] oarrData = { 0x0B, 0x00, 0x0C, 0x38, 0x00, 0x00, 0x02, 0x00, 0x00 };
		byte[] oarrOptions = { 0, 1, 2, 3, 4 };
		int[] narrLengths = { 6, 1, 1, 0, 1 };
		MemoryStream oResponse = new MemoryStream();
		int nOffset = oarrOptions.Length * 5 + 1;
		int nDataOffset = 0;
		for(int i = 0; i < oarrOptions.Length; i++) {
			oResponse.Write(new byte[] { oarrOptions[i], (byte)(nOffset >> 8), (byte)nOffset, 0, (byte)narrLengths[i] }, 0, 5);
			nOffset += narrLengths[i];
			nDataOffset += narrLengths[i];
		}
		oResponse.WriteByte(0xFF);
		oResponse.Write(oarrData, 0, nDataOffset);
		return oResponse.ToArray();
	}

	private void Login(BinaryReader i_oReader, CTdsWriter io_oWriter) {
		i_oReader.BaseStream.Position = 8;
		int nPacketSize = i_oReader.ReadInt32();
		i_oReader.BaseStream.Position = 68;
		int nDatabaseOffset = i_oReader.ReadUInt16();
		int nDatabaseLength = i_oReader.ReadUInt16();
		i_oReader.BaseStream.Position = nDatabaseOffset;
		string sDatabase = new string(i_oReader.ReadChars(nDatabaseLength));
		if(sDatabase.Length == 0) {
			sDatabase = "master";
		}

		// Any database name opens its SQLite file and creates it if missing, whereas SQL Server
		// refuses the login when the requested database does not exist.
		m_oDatabase = new SqliteConnection(new SqliteConnectionStringBuilder {
			DataSource = Path.Combine(m_sDataFolder, sDatabase + ".db") }.ToString());
		m_oDatabase.Open();
		if(nPacketSize >= 512) {
			m_nPacketSize = nPacketSize;
		}
		io_oWriter.EnvChange(CTdsWriter.def_nEnvDatabase, CTdsWriter.BVarChar(sDatabase), CTdsWriter.BVarChar("master"));
		io_oWriter.EnvChange(CTdsWriter.def_nEnvCollation, CTdsWriter.BVarByte(CTdsWriter.sm_oarrCollation), new byte[] { 0 });
		string sPacketSize = m_nPacketSize.ToString();
		io_oWriter.EnvChange(CTdsWriter.def_nEnvPacketSize, CTdsWriter.BVarChar(sPacketSize), CTdsWriter.BVarChar(sPacketSize));
		io_oWriter.LoginAck();
		io_oWriter.Done(CTdsWriter.def_nDone, 0, 0, 0);
	}

	/// <summary> Runs a batch; its SET FMTONLY / NO_BROWSETABLE options hold for the SQL after them. </summary>
	private void Batch(string i_sBatch, CTdsWriter io_oWriter) {
		int nStart = 0;
		foreach(Match oMatch in sm_oSetOption.Matches(i_sBatch)) {
			Execute(i_sBatch.Substring(nStart, oMatch.Index - nStart), null, false, io_oWriter);
			bool bOn = oMatch.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
			if(oMatch.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) {
				m_bSchemaOnly = bOn;
			}
			else {
				m_bKeyInfo = bOn;
			}
			nStart = oMatch.Index + oMatch.Length;
		}
		Execute(i_sBatch.Substring(nStart), null, false, io_oWriter);
	}

	private void Rpc(BinaryReader i_oReader, CTdsWriter io_oWriter) {
		ushort nNameLength = i_oReader.ReadUInt16();
		string sProcedure = nNameLength == 0xFFFF ? null : new string(i_oReader.ReadChars(nNameLength));
		ushort nProcId = sProcedure == null ? i_oReader.ReadUInt16() : (ushort)0;
		i_oReader.ReadUInt16(); // option flags
		if(sProcedure != null || nProcId != def_nProcIdExecuteSql) {
			throw new CTdsError(2812, String.Format("Could not find stored procedure '{0}'.", sProcedure ?? "#" + nProcId));
		}

		List<KeyValuePair<string, object>> oParams = new List<KeyValuePair<string, object>>();
		while(i_oReader.BaseStream.Position < i_oReader.BaseStream.Length) {
			string sName = new string(i_oReader.ReadChars(i_oReader.ReadByte()));
			i_oReader.ReadByte(); // status flags
			oParams.Add(new KeyValuePair<string, object>(sName, CTdsValues.ReadValue(i_oReader)));
		}
		string sStatement = (string)oParams[0].Value;
		oParams.RemoveRange(0, Math.Min(2, oParams.Count)); // @stmt and @params
		Execute(sStatement, oParams, true, io_oWriter);
	}

	private void TransactionRequest(BinaryReader i_oReader, CTdsWriter io_oWriter) {
		ushort nRequest = i_oReader.ReadUInt16();
		switch(nRequest) {
			case 5 : // TM_BEGIN_XACT
				if(m_oTransaction != null) {
					throw new CTdsError(3902, "The stand-in runs one transaction a connection.");
				}
				// Only the request type is read, so the isolation level and transaction name in
				// the request are ignored, unlike SQL Server, which applies them.
				m_oTransaction = m_oDatabase.BeginTransaction();
				io_oWriter.EnvChange(CTdsWriter.def_nEnvBeginTransaction,
					CTdsWriter.BVarByte(BitConverter.GetBytes(++m_nTransactionId)), new byte[] { 0 });
				break;
			case 7 : // TM_COMMIT_XACT
			case 8 : // TM_ROLLBACK_XACT
				if(m_oTransaction == null) {
					throw new CTdsError(3902, "The COMMIT or ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
				}
				EndTransaction(nRequest == 7, io_oWriter);
				break;
			default :
				throw new CTdsError(0, "Transaction request " + nRequest + " is not supported by the stand-in");
		}
	}

	private void EndTransaction(bool i_bCommit, CTdsWriter io_oWriter) {
		if(m_oTransaction == null) {
			return;
		}
		SqliteTransaction oTransaction = m_oTransaction;
		m_oTransaction = null;
		if(i_bCommit) {
			oTransaction.Commit();
		}
		else {
			oTransaction.Rollback();
		}
		oTransaction.Dispose();
		if(io_oWriter != null) {
			io_oWriter.EnvChange(i_bCommit ? CTdsWriter.def_nEnvCommitTransaction : CTdsWriter.def_nEnvRollbackTransaction,
				new byte[] { 0 }, CTdsWriter.BVarByte(BitConverter.GetBytes(m_nTransactionId)));
		}
	}

	#endregion

	#region statements

	private bool IsCancelled() {
		lock(m_oCancelLock) {
			return m_bCancelled;
		}
	}

	/// <summary> Runs the SQL on SQLite and writes its results, row counts and end tokens. </summary>
	private void Execute(string i_sSql, List<KeyValuePair<string, object>> i_oParams, bool i_bInProc, CTdsWriter io_oWriter) {
		if(i_sSql.Trim().Length == 0) {
			return;
		}
		byte nDone = i_bInProc ? CTdsWriter.def_nDoneInProc : CTdsWriter.def_nDone;
		using(SqliteCommand oCommand = m_oDatabase.CreateCommand()) {
			oCommand.CommandText = i_sSql;
			oCommand.Transaction = m_oTransaction;
			if(i_oParams != null) {
				foreach(KeyValuePair<string, object> oParam in i_oParams) {
					oCommand.Parameters.AddWithValue(oParam.Key, oParam.Value);
				}
			}
			lock(m_oCancelLock) {
				if(m_bCancelled) {
					throw new OperationCanceledException();
				}
				m_bRunning = true;
			}
			try {
				using(SqliteDataReader oReader = oCommand.ExecuteReader(m_bSchemaOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default)) {
					do {
						if(oReader.FieldCount == 0) {
							continue;
						}
						CTdsColumn[] oarrColumns = CTdsColumn.Describe(oReader, oCommand);
						List<object[]> oRows = new List<object[]>();
						// All rows of a result are read into memory before any token is written,
						// unlike SQL Server, which streams rows as it produces them.
						while(!m_bSchemaOnly && oReader.Read()) {
							object[] oarrRow = new object[oReader.FieldCount];
							oReader.GetValues(oarrRow);
							oRows.Add(oarrRow);
							if(IsCancelled()) {
								throw new OperationCanceledException();
							}
						}
						CTdsColumn.ResolveKinds(oarrColumns, oRows);
						io_oWriter.ColumnMetadata(oarrColumns);
						if(m_bKeyInfo) {
							io_oWriter.TableNamesAndColumnInfo(oarrColumns);
						}
						foreach(object[] oarrRow in oRows) {
							io_oWriter.Row(oarrColumns, oarrRow);
						}
						io_oWriter.Done(nDone, CTdsWriter.def_nDoneMore | CTdsWriter.def_nDoneCount, CTdsWriter.def_nCommandSelect, oRows.Count);
					} while(oReader.NextResult());
					if(oReader.RecordsAffected >= 0) {
						io_oWriter.Done(nDone, CTdsWriter.def_nDoneMore | CTdsWriter.def_nDoneCount, 0, oReader.RecordsAffected);
					}
				}
			}
			finally {
				lock(m_oCancelLock) {
					m_bRunning = false;
				}
			}
		}
	}

	#endregion
}


/// <summary> An error that the stand-in answers with an ERROR token. </summary>
internal sealed class CTdsError : Exception {
	public CTdsError(int i_nNumber, string i_sMessage) : base(i_sMessage) {
		p_nNumber = i_nNumber;
	}

	public int p_nNumber { get; private set; }
}
}
