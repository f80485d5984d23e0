// Stand-in for a SQL Server (none can run here): the TDS tokens that the stand-in writes, the
// columns it describes from SQLite's results, and the typed values it reads and writes.
namespace SqlServerStandIn {
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Text;

using Microsoft.Data.Sqlite;


/// <summary> Writes the tokens of one tabular result (little-endian, strings in UTF-16). </summary>
internal sealed class CTdsWriter {
	public const byte def_nDone = 0xFD;
	public const byte def_nDoneProc = 0xFE;
	public const byte def_nDoneInProc = 0xFF;
	public const ushort def_nDoneMore = 0x01;
	public const ushort def_nDoneError = 0x02;
	public const ushort def_nDoneCount = 0x10;
	public const ushort def_nDoneAttention = 0x20;
	public const ushort def_nCommandSelect = 0xC1;
	public const byte def_nEnvDatabase = 1;
	public const byte def_nEnvPacketSize = 4;
	public const byte def_nEnvCollation = 7;
	public const byte def_nEnvBeginTransaction = 8;
	public const byte def_nEnvCommitTransaction = 9;
	public const byte def_nEnvRollbackTransaction = 10;
	public const byte def_nEnvResetConnection = 18;

	/// <summary> SQL_Latin1_General_CP1_CI_AS: LCID 1033, case and kana and width insensitive, sort 52. </summary>
	public static readonly byte[] sm_oarrCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

	private readonly MemoryStream m_oStream = new MemoryStream();
	private readonly BinaryWriter m_oWriter;
	/// <summary> Length up to the last whole token that an error keeps (no half result set). </summary>
	private long m_nCompleteLength;

	public CTdsWriter() {
		m_oWriter = new BinaryWriter(m_oStream);
	}

	public bool p_bError { get; private set; }

	public byte[] ToArray() {
		return m_oStream.ToArray();
	}

	public static byte[] BVarChar(string i_sValue) {
		byte[] oarrText = Encoding.Unicode.GetBytes(i_sValue);
		byte[] oarrValue = new byte[oarrText.Length + 1];
		oarrValue[0] = (byte)i_sValue.Length;
		Buffer.BlockCopy(oarrText, 0, oarrValue, 1, oarrText.Length);
		return oarrValue;
	}

	public static byte[] BVarByte(byte[] i_oarrValue) {
		byte[] oarrValue = new byte[i_oarrValue.Length + 1];
		oarrValue[0] = (byte)i_oarrValue.Length;
		Buffer.BlockCopy(i_oarrValue, 0, oarrValue, 1, i_oarrValue.Length);
		return oarrValue;
	}

	public void EnvChange(byte i_nType, byte[] i_oarrNewValue, byte[] i_oarrOldValue) {
		m_oWriter.Write((byte)0xE3);
		m_oWriter.Write((ushort)(1 + i_oarrNewValue.Length + i_oarrOldValue.Length));
		m_oWriter.Write(i_nType);
		m_oWriter.Write(i_oarrNewValue);
		m_oWriter.Write(i_oarrOldValue);
		m_nCompleteLength = m_oStream.Length;
	}

	public void LoginAck() {
		byte[] oarrProgram = BVarChar("SQLite stand-in");
		m_oWriter.Write((byte)0xAD);
		m_oWriter.Write((ushort)(1 + 4 + oarrProgram.Length + 4));
		m_oWriter.Write((byte)1); // SQL_TSQL
		m_oWriter.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
		m_oWriter.Write(oarrProgram);
		m_oWriter.Write(new byte[] { 11, 0, 0x0C, 0x38 }); // server version 11.0.3128
	}

	public void Done(byte i_nToken, ushort i_nStatus, ushort i_nCommand, long i_nRowCount) {
		m_oWriter.Write(i_nToken);
		m_oWriter.Write(i_nStatus);
		m_oWriter.Write(i_nCommand);
		m_oWriter.Write(i_nRowCount);
		m_nCompleteLength = m_oStream.Length;
	}

	public void Error(int i_nNumber, string i_sMessage) {
		p_bError = true;
		// Cutting back to the last complete token means a failing statement sends none of its
		// rows, whereas SQL Server can deliver rows ahead of an error in the same result.
		m_oStream.SetLength(m_nCompleteLength);
		byte[] oarrMessage = Encoding.Unicode.GetBytes(i_sMessage);
		byte[] oarrServer = BVarChar("SqlServerStandIn");
		m_oWriter.Write((byte)0xAA);
		m_oWriter.Write((ushort)(4 + 1 + 1 + 2 + oarrMessage.Length + oarrServer.Length + 1 + 4));
		m_oWriter.Write(i_nNumber);
		m_oWriter.Write((byte)1); // state
		m_oWriter.Write((byte)16); // class: an error of the statement
		m_oWriter.Write((ushort)i_sMessage.Length);
		m_oWriter.Write(oarrMessage);
		m_oWriter.Write(oarrServer);
		m_oWriter.Write((byte)0); // no procedure name
		m_oWriter.Write(1); // line
	}

	public void ReturnStatus(int i_nStatus) {
		m_oWriter.Write((byte)0x79);
		m_oWriter.Write(i_nStatus);
	}

	public void ColumnMetadata(CTdsColumn[] i_oarrColumns) {
		m_oWriter.Write((byte)0x81);
		m_oWriter.Write((ushort)i_oarrColumns.Length);
		foreach(CTdsColumn oColumn in i_oarrColumns) {
			m_oWriter.Write(0); // user type
			// nullable, read/write, identity
			m_oWriter.Write((ushort)(0x0001 | 0x0004 | (oColumn.p_bIdentity ? 0x0010 : 0)));
			CTdsValues.WriteTypeInfo(m_oWriter, oColumn);
			m_oWriter.Write(BVarChar(oColumn.p_sName));
		}
	}

	/// <summary> TABNAME and COLINFO: the base table, key and base name of each column. </summary>
	public void TableNamesAndColumnInfo(CTdsColumn[] i_oarrColumns) {
		List<string> oTables = new List<string>();
		MemoryStream oColumnInfo = new MemoryStream();
		for(int i = 0; i < i_oarrColumns.Length; i++) {
			CTdsColumn oColumn = i_oarrColumns[i];
			bool bBase = !String.IsNullOrEmpty(oColumn.p_sBaseTable);
			if(bBase && !oTables.Contains(oColumn.p_sBaseTable)) {
				oTables.Add(oColumn.p_sBaseTable);
			}
			bool bOtherName = bBase && oColumn.p_sBaseColumn != oColumn.p_sName;
			oColumnInfo.WriteByte((byte)(i + 1));
			oColumnInfo.WriteByte((byte)(bBase ? oTables.IndexOf(oColumn.p_sBaseTable) + 1 : 0));
			oColumnInfo.WriteByte((byte)((bBase ? 0 : 0x04) | (oColumn.p_bKey ? 0x08 : 0) | (bOtherName ? 0x20 : 0)));
			if(bOtherName) {
				byte[] oarrName = BVarChar(oColumn.p_sBaseColumn);
				oColumnInfo.Write(oarrName, 0, oarrName.Length);
			}
		}
		MemoryStream oTableNames = new MemoryStream();
		foreach(string sTable in oTables) {
			oTableNames.WriteByte(1); // one part
			oTableNames.Write(BitConverter.GetBytes((ushort)sTable.Length), 0, 2);
			byte[] oarrName = Encoding.Unicode.GetBytes(sTable);
			oTableNames.Write(oarrName, 0, oarrName.Length);
		}
		m_oWriter.Write((byte)0xA4);
		m_oWriter.Write((ushort)oTableNames.Length);
		m_oWriter.Write(oTableNames.ToArray());
		m_oWriter.Write((byte)0xA5);
		m_oWriter.Write((ushort)oColumnInfo.Length);
		m_oWriter.Write(oColumnInfo.ToArray());
	}

	public void Row(CTdsColumn[] i_oarrColumns, object[] i_oarrValues) {
		m_oWriter.Write((byte)0xD1);
		for(int i = 0; i < i_oarrColumns.Length; i++) {
			CTdsValues.WriteValue(m_oWriter, i_oarrColumns[i], i_oarrValues[i]);
		}
	}
}


internal enum ETdsKind {
	Unknown, Int16, Int32, Int64, Double, Decimal, Date, DateTime, String, Text, Binary,
}


/// <summary> A result column: its name, the .NET type it keeps and where it comes from. </summary>
internal sealed class CTdsColumn {
	public string p_sName { get; private set; }
	public ETdsKind p_eKind { get; private set; }
	public byte p_nPrecision { get; private set; }
	public byte p_nScale { get; private set; }
	public string p_sBaseTable { get; private set; }
	public string p_sBaseColumn { get; private set; }
	public bool p_bKey { get; private set; }
	public bool p_bIdentity { get; private set; }

	/// <summary> Describes the columns from the reader's schema and the declared column types;
	/// a column of no covered declared type takes the SQLite type of its first value. </summary>
	public static CTdsColumn[] Describe(SqliteDataReader i_oReader, SqliteCommand i_oCommand) {
		DataTable dtSchema = i_oReader.GetSchemaTable();
		CTdsColumn[] oarrColumns = new CTdsColumn[i_oReader.FieldCount];
		for(int i = 0; i < oarrColumns.Length; i++) {
			DataRow oSchema = dtSchema.Rows[i];
			CTdsColumn oColumn = new CTdsColumn {
				p_sName = i_oReader.GetName(i),
				p_sBaseTable = oSchema["BaseTableName"] as string,
				p_sBaseColumn = oSchema["BaseColumnName"] as string,
				p_bKey = true.Equals(oSchema["IsKey"]),
				p_bIdentity = true.Equals(oSchema["IsAutoIncrement"]),
			};
			oColumn.SetKind(DeclaredType(i_oCommand, oColumn.p_sBaseTable, oColumn.p_sBaseColumn));
			oarrColumns[i] = oColumn;
		}
		return oarrColumns;
	}

	public static void ResolveKinds(CTdsColumn[] io_oarrColumns, List<object[]> i_oRows) {
		for(int i = 0; i < io_oarrColumns.Length; i++) {
			if(io_oarrColumns[i].p_eKind != ETdsKind.Unknown) {
				continue;
			}
			object oFirst = null;
			foreach(object[] oarrRow in i_oRows) {
				if(!(oarrRow[i] is DBNull)) {
					oFirst = oarrRow[i];
					break;
				}
			}
			// Computed columns take their kind from their values. So count(*) comes back as bigint
			// rather than SQL Server's int, and a column holding only NULL comes back as
			// nvarchar(max).
			io_oarrColumns[i].p_eKind = oFirst is long ? ETdsKind.Int64
				: oFirst is double ? ETdsKind.Double
				: oFirst is byte[] ? ETdsKind.Binary
				: ETdsKind.Text;
		}
	}

	private static string DeclaredType(SqliteCommand i_oCommand, string i_sTable, string i_sColumn) {
		if(String.IsNullOrEmpty(i_sTable)) {
			return null;
		}
		using(SqliteCommand oCommand = i_oCommand.Connection.CreateCommand()) {
			oCommand.Transaction = i_oCommand.Transaction;
			oCommand.CommandText = "SELECT type FROM pragma_table_info($table) WHERE name = $column";
			oCommand.Parameters.AddWithValue("$table", i_sTable);
			oCommand.Parameters.AddWithValue("$column", i_sColumn);
			return oCommand.ExecuteScalar() as string;
		}
	}

	private void SetKind(string i_sDeclaredType) {
		string sType = (i_sDeclaredType ?? "").ToLowerInvariant();
		int nParenthesis = sType.IndexOf('(');
		string[] sarrArgs = nParenthesis < 0 ? new string[0]
			: sType.Substring(nParenthesis + 1).TrimEnd(')', ' ').Split(',');
		switch((nParenthesis < 0 ? sType : sType.Substring(0, nParenthesis)).Trim()) {
			case "smallint" : p_eKind = ETdsKind.Int16; break;
			case "int" : p_eKind = ETdsKind.Int32; break;
			case "bigint" : p_eKind = ETdsKind.Int64; break;
			case "nvarchar" : case "nchar" : case "varchar" : case "char" :
				p_eKind = sType.Contains("max") ? ETdsKind.Text : ETdsKind.String;
				break;
			case "date" : p_eKind = ETdsKind.Date; break;
			case "datetime" : p_eKind = ETdsKind.DateTime; break;
			case "decimal" : case "numeric" :
				p_eKind = ETdsKind.Decimal;
				p_nPrecision = sarrArgs.Length > 0 ? byte.Parse(sarrArgs[0].Trim()) : (byte)18;
				p_nScale = sarrArgs.Length > 1 ? byte.Parse(sarrArgs[1].Trim()) : (byte)0;
				break;
			default : // SQLite's type affinity of the declared type, else the values decide
				// Declared types not covered above, such as bit, money or datetime2, get their
				// kind from SQLite's affinity or from their first value. They come back as bigint,
				// float, nvarchar(max) or varbinary(max) rather than as the type SQL Server would
				// report.
				p_eKind = sType.Contains("int") ? ETdsKind.Int64
					: sType.Contains("char") || sType.Contains("clob") || sType.Contains("text") ? ETdsKind.Text
					: sType.Contains("blob") ? ETdsKind.Binary
					: sType.Contains("real") || sType.Contains("floa") || sType.Contains("doub") ? ETdsKind.Double
					: ETdsKind.Unknown;
				break;
		}
	}
}


/// <summary> TYPE_INFO and values of the TDS types that the stand-in reads and writes. </summary>
internal static class CTdsValues {
	private const byte def_nIntN = 0x26;
	private const byte def_nDateN = 0x28;
	private const byte def_nBitN = 0x68;
	private const byte def_nDecimalN = 0x6A;
	private const byte def_nNumericN = 0x6C;
	private const byte def_nFloatN = 0x6D;
	private const byte def_nDateTimeN = 0x6F;
	private const byte def_nBigVarBinary = 0xA5;
	private const byte def_nBigVarChar = 0xA7;
	private const byte def_nBigBinary = 0xAD;
	private const byte def_nBigChar = 0xAF;
	private const byte def_nNVarChar = 0xE7;
	private const byte def_nNChar = 0xEF;
	private const ulong def_nPlpNull = 0xFFFFFFFFFFFFFFFF;
	private const ushort def_nMaxShortLength = 8000;
	private static readonly DateTime sm_dtDateTimeBase = new DateTime(1900, 1, 1);
	private static readonly Encoding sm_oAnsi = CodePagesEncodingProvider.Instance.GetEncoding(1252);

	#region reading (RPC parameters)

	public static object ReadValue(BinaryReader i_oReader) {
		byte nType = i_oReader.ReadByte();
		switch(nType) {
			case def_nIntN : case def_nBitN : case def_nFloatN : case def_nDateTimeN :
				return ReadFixed(i_oReader, nType);
			case def_nDecimalN : case def_nNumericN : {
				i_oReader.ReadByte(); // max length
				byte nPrecision = i_oReader.ReadByte();
				byte nScale = i_oReader.ReadByte();
				int nLength = i_oReader.ReadByte();
				if(nLength == 0) {
					return DBNull.Value;
				}
				bool bPositive = i_oReader.ReadByte() == 1;
				int[] narrData = new int[4];
				for(int i = 0; i < (nLength - 1) / 4; i++) {
					narrData[i] = i_oReader.ReadInt32();
				}
				return new SqlDecimal(nPrecision, nScale, bPositive, narrData).Value;
			}
			case def_nDateN : {
				int nLength = i_oReader.ReadByte();
				if(nLength == 0) {
					return DBNull.Value;
				}
				byte[] oarrDays = i_oReader.ReadBytes(3);
				return DateTime.MinValue.AddDays(oarrDays[0] | (oarrDays[1] << 8) | (oarrDays[2] << 16));
			}
			case def_nNVarChar : case def_nNChar : case def_nBigVarChar : case def_nBigChar :
			case def_nBigVarBinary : case def_nBigBinary : {
				ushort nMaxLength = i_oReader.ReadUInt16();
				bool bText = nType != def_nBigVarBinary && nType != def_nBigBinary;
				if(bText) {
					i_oReader.ReadBytes(5); // collation
				}
				byte[] oarrValue = nMaxLength == 0xFFFF ? ReadPlp(i_oReader) : ReadShortLength(i_oReader);
				if(oarrValue == null) {
					return DBNull.Value;
				}
				if(!bText) {
					return oarrValue;
				}
				return (nType == def_nNVarChar || nType == def_nNChar ? Encoding.Unicode : sm_oAnsi).GetString(oarrValue);
			}
			default :
				throw new CTdsError(0, String.Format("Parameter type 0x{0:X2} is not supported by the stand-in", nType));
		}
	}

	private static object ReadFixed(BinaryReader i_oReader, byte i_nType) {
		i_oReader.ReadByte(); // max length
		int nLength = i_oReader.ReadByte();
		switch(nLength) {
			case 0 : return DBNull.Value;
			case 1 : return i_nType == def_nBitN ? (object)(i_oReader.ReadByte() != 0) : i_oReader.ReadByte();
			case 2 : return i_oReader.ReadInt16();
			case 4 : return i_nType == def_nFloatN ? (object)i_oReader.ReadSingle()
				: i_nType == def_nDateTimeN ? (object)sm_dtDateTimeBase.AddDays(i_oReader.ReadUInt16()).AddMinutes(i_oReader.ReadUInt16())
				: i_oReader.ReadInt32();
			default :
				if(i_nType == def_nFloatN) {
					return i_oReader.ReadDouble();
				}
				if(i_nType == def_nDateTimeN) {
					int nDays = i_oReader.ReadInt32();
					return sm_dtDateTimeBase.AddDays(nDays).AddMilliseconds(Math.Round(i_oReader.ReadUInt32() * 10 / 3.0));
				}
				return i_oReader.ReadInt64();
		}
	}

	private static byte[] ReadShortLength(BinaryReader i_oReader) {
		ushort nLength = i_oReader.ReadUInt16();
		return nLength == 0xFFFF ? null : i_oReader.ReadBytes(nLength);
	}

	private static byte[] ReadPlp(BinaryReader i_oReader) {
		if(i_oReader.ReadUInt64() == def_nPlpNull) {
			return null;
		}
		MemoryStream oValue = new MemoryStream();
		for(int nChunk = i_oReader.ReadInt32(); nChunk > 0; nChunk = i_oReader.ReadInt32()) {
			oValue.Write(i_oReader.ReadBytes(nChunk), 0, nChunk);
		}
		return oValue.ToArray();
	}

	#endregion

	#region writing (result columns)

	public static void WriteTypeInfo(BinaryWriter i_oWriter, CTdsColumn i_oColumn) {
		switch(i_oColumn.p_eKind) {
			case ETdsKind.Int16 : i_oWriter.Write(new byte[] { def_nIntN, 2 }); break;
			case ETdsKind.Int32 : i_oWriter.Write(new byte[] { def_nIntN, 4 }); break;
			case ETdsKind.Int64 : i_oWriter.Write(new byte[] { def_nIntN, 8 }); break;
			case ETdsKind.Double : i_oWriter.Write(new byte[] { def_nFloatN, 8 }); break;
			case ETdsKind.Decimal : i_oWriter.Write(new byte[] { def_nDecimalN, 17, i_oColumn.p_nPrecision, i_oColumn.p_nScale }); break;
			case ETdsKind.Date : i_oWriter.Write(def_nDateN); break;
			case ETdsKind.DateTime : i_oWriter.Write(new byte[] { def_nDateTimeN, 8 }); break;
			case ETdsKind.Binary : i_oWriter.Write(def_nBigVarBinary); i_oWriter.Write((ushort)0xFFFF); break;
			default :
				i_oWriter.Write(def_nNVarChar);
				// nvarchar(4000) for the declared string kinds, nvarchar(max) for the rest
				i_oWriter.Write(i_oColumn.p_eKind == ETdsKind.String ? def_nMaxShortLength : (ushort)0xFFFF);
				i_oWriter.Write(CTdsWriter.sm_oarrCollation);
				break;
		}
	}

	public static void WriteValue(BinaryWriter i_oWriter, CTdsColumn i_oColumn, object i_oValue) {
		bool bNull = i_oValue == null || i_oValue is DBNull;
		CultureInfo oInvariant = CultureInfo.InvariantCulture;
		switch(i_oColumn.p_eKind) {
			case ETdsKind.Int16 :
				WriteFixed(i_oWriter, bNull ? null : BitConverter.GetBytes(Convert.ToInt16(i_oValue, oInvariant)));
				break;
			case ETdsKind.Int32 :
				WriteFixed(i_oWriter, bNull ? null : BitConverter.GetBytes(Convert.ToInt32(i_oValue, oInvariant)));
				break;
			case ETdsKind.Int64 :
				WriteFixed(i_oWriter, bNull ? null : BitConverter.GetBytes(Convert.ToInt64(i_oValue, oInvariant)));
				break;
			case ETdsKind.Double :
				WriteFixed(i_oWriter, bNull ? null : BitConverter.GetBytes(Convert.ToDouble(i_oValue, oInvariant)));
				break;
			case ETdsKind.Decimal : {
				if(bNull) {
					i_oWriter.Write((byte)0);
					break;
				}
				SqlDecimal oValue = SqlDecimal.ConvertToPrecScale(new SqlDecimal(Convert.ToDecimal(i_oValue, oInvariant)),
					i_oColumn.p_nPrecision, i_oColumn.p_nScale);
				i_oWriter.Write((byte)17);
				i_oWriter.Write((byte)(oValue.IsPositive ? 1 : 0));
				foreach(int nPart in oValue.Data) {
					i_oWriter.Write(nPart);
				}
				break;
			}
			case ETdsKind.Date : {
				if(bNull) {
					i_oWriter.Write((byte)0);
					break;
				}
				int nDays = (ToDateTime(i_oValue).Date - DateTime.MinValue).Days;
				i_oWriter.Write(new byte[] { 3, (byte)nDays, (byte)(nDays >> 8), (byte)(nDays >> 16) });
				break;
			}
			case ETdsKind.DateTime : {
				if(bNull) {
					i_oWriter.Write((byte)0);
					break;
				}
				DateTime dtValue = ToDateTime(i_oValue);
				i_oWriter.Write((byte)8);
				i_oWriter.Write((dtValue.Date - sm_dtDateTimeBase).Days);
				i_oWriter.Write((uint)Math.Round(dtValue.TimeOfDay.TotalMilliseconds * 0.3));
				break;
			}
			case ETdsKind.Binary :
				WritePlp(i_oWriter, bNull ? null : i_oValue as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(i_oValue, oInvariant)));
				break;
			default : {
				byte[] oarrText = bNull ? null : Encoding.Unicode.GetBytes(i_oValue is byte[]
					? Convert.ToBase64String((byte[])i_oValue) : Convert.ToString(i_oValue, oInvariant));
				if(i_oColumn.p_eKind == ETdsKind.Text) {
					WritePlp(i_oWriter, oarrText);
				}
				else if(oarrText == null) {
					i_oWriter.Write((ushort)0xFFFF);
				}
				else if(oarrText.Length > def_nMaxShortLength) {
					// SQLite stores strings longer than their declared length, so here the
					// truncation error arises when such a value is read back. SQL Server raises
					// 8152 already when the value is stored.
					throw new CTdsError(8152, "String or binary data would be truncated.");
				}
				else {
					i_oWriter.Write((ushort)oarrText.Length);
					i_oWriter.Write(oarrText);
				}
				break;
			}
		}
	}

	private static DateTime ToDateTime(object i_oValue) {
		return i_oValue is string ? DateTime.Parse((string)i_oValue, CultureInfo.InvariantCulture)
			: Convert.ToDateTime(i_oValue, CultureInfo.InvariantCulture);
	}

	private static void WriteFixed(BinaryWriter i_oWriter, byte[] i_oarrValue) {
		if(i_oarrValue == null) {
			i_oWriter.Write((byte)0);
			return;
		}
		i_oWriter.Write((byte)i_oarrValue.Length);
		i_oWriter.Write(i_oarrValue);
	}

	private static void WritePlp(BinaryWriter i_oWriter, byte[] i_oarrValue) {
		if(i_oarrValue == null) {
			i_oWriter.Write(def_nPlpNull);
			return;
		}
		i_oWriter.Write((ulong)i_oarrValue.Length);
		if(i_oarrValue.Length > 0) {
			i_oWriter.Write(i_oarrValue.Length);
			i_oWriter.Write(i_oarrValue);
		}
		i_oWriter.Write(0);
	}

	#endregion
}
}
