// Stand-in for the maker's base library Telviro.Common.Base (not available): the trace writers
// CTraceWriter, CTraceCore, CMessageField and CDevelopTrace, only the members DatabaseLayer calls.
namespace Telviro.Common.Base.CoreUtils {
using System;
using System.IO;
using System.Text;
using System.Threading;


/// <summary> Appends text to one log file in a directory that can be changed. A relative
/// directory lies under the current directory; null means the current directory. </summary>
public class CTraceWriter {
	private static readonly object sm_oFileLock = new object();
	private string m_sDirectory;
	private readonly string m_sFileName;

	public CTraceWriter(string i_sDirectory, string i_sFileName, bool i_bAppendLog) {
		m_sDirectory = i_sDirectory ?? "";
		m_sFileName = i_sFileName;
		if(!i_bAppendLog) {
			File.Delete(p_sFilePath);
		}
	}//end of constructor CTraceWriter

	/// <summary> Full path of the file that the next record goes to. </summary>
	public string p_sFilePath {
		get {
			return Path.GetFullPath(Path.Combine(m_sDirectory, m_sFileName));
		}
	}//end of property p_sFilePath

	/// <summary> The later records go to the same file name in i_sDirectory. </summary>
	public void ChangeLogDir(string i_sDirectory) {
		CUfxAssert.StringNotEmpty(i_sDirectory);
		m_sDirectory = i_sDirectory;
	}//end of method ChangeLogDir

	protected void Write(string i_sText) {
		lock(sm_oFileLock) {
			string sFilePath = p_sFilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(sFilePath));
			File.AppendAllText(sFilePath, i_sText);
		}
	}//end of method Write
}//end of class CTraceWriter


public enum EMessageFieldType {
	LOG_COUNT,
	LOCAL_DATE_TIME,
	TRACE_CORE_THREAD_ID,
	USER_MESSAGE,
}//end of enum EMessageFieldType


/// <summary> One field of a log record, with an optional format of its value. </summary>
public class CMessageField {
	public CMessageField(EMessageFieldType i_eFieldType) : this(i_eFieldType, "{0}") {
	}//end of constructor CMessageField

	public CMessageField(EMessageFieldType i_eFieldType, string i_sFormat) {
		p_eFieldType = i_eFieldType;
		p_sFormat = i_sFormat;
	}//end of constructor CMessageField

	public EMessageFieldType p_eFieldType { get; private set; }
	public string p_sFormat { get; private set; }
}//end of class CMessageField


/// <summary> Log file named "{prefix}_{log name}.log" whose records are made of message fields. </summary>
public class CTraceCore : CTraceWriter {
	private readonly CMessageField[] m_oarrMessageFields;
	private int m_nLogCount;

	/// <param name="i_sHeader"> not used by this stand-in (callers pass null) </param>
	/// <param name="i_sExtension"> not used by this stand-in (callers pass null) </param>
	/// <param name="i_nMaxFileSize"> not used by this stand-in (callers pass 0) </param>
	/// <param name="i_nFlags"> not used by this stand-in (callers pass 0) </param>
	public CTraceCore(string i_sDirectory, string i_sFilePrefix, string i_sLogName,
			string i_sHeader, string i_sExtension, int i_nMaxFileSize,
			CMessageField[] i_oarrMessageFields, bool i_bAppendLog, int i_nFlags)
	: base(i_sDirectory, i_sFilePrefix + "_" + i_sLogName + ".log", i_bAppendLog) {
		CUfxAssert.IsNotNull(i_oarrMessageFields);
		m_oarrMessageFields = i_oarrMessageFields;
	}//end of constructor CTraceCore

	/// <summary> Appends one record of the message fields. </summary>
	protected void Trace(string i_sMessage) {
		int nLogCount = Interlocked.Increment(ref m_nLogCount);
		StringBuilder oRecord = new StringBuilder(i_sMessage.Length + 64);
		foreach(CMessageField oField in m_oarrMessageFields) {
			object oValue;
			switch(oField.p_eFieldType) {
				case EMessageFieldType.LOG_COUNT :
					oValue = nLogCount;
					break;
				case EMessageFieldType.LOCAL_DATE_TIME :
					oValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
					break;
				case EMessageFieldType.TRACE_CORE_THREAD_ID :
					oValue = Environment.CurrentManagedThreadId;
					break;
				default :
					oValue = i_sMessage;
					break;
			}
			oRecord.AppendFormat(oField.p_sFormat, oValue);
			oRecord.Append(' ');
		}
		oRecord.Append(Environment.NewLine);
		Write(oRecord.ToString());
	}//end of method Trace
}//end of class CTraceCore
}


namespace Telviro.Common.Base.Utils {
using System;

using Telviro.Common.Base.CoreUtils;


/// <summary> Developer's trace: "Log/{log name}.log", written for the levels up to p_nMaxTraceLevel. </summary>
public class CDevelopTrace : CTraceWriter {
	public enum EPreferedDebugOutput {
		ePreferFile,
	}

	public CDevelopTrace(string i_sLogName, bool i_bAppendLog,
			EPreferedDebugOutput i_ePreferedOutput, int i_nMaxTraceLevel)
	: base("Log", i_sLogName + ".log", i_bAppendLog) {
		p_nMaxTraceLevel = i_nMaxTraceLevel;
	}//end of constructor CDevelopTrace

	public int p_nMaxTraceLevel { get; set; }

	public void Log(int i_nLevel, string i_sMessage) {
		if(i_nLevel > p_nMaxTraceLevel) {
			return;
		}
		Write(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} Thr({1,8}) L{2} {3}{4}", DateTime.Now,
			Environment.CurrentManagedThreadId, i_nLevel, i_sMessage, Environment.NewLine));
	}//end of method Log
}//end of class CDevelopTrace
}


namespace Telviro.Common.Base.BasicTypes {

public static class CStringExt {
	public static bool IsNullOrEmpty(this string i_sString) {
		return string.IsNullOrEmpty(i_sString);
	}//end of method IsNullOrEmpty
}//end of class CStringExt
}
