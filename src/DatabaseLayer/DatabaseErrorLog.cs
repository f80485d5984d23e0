/*
 * Writes database error reports to a trace log. Each report is one text block: caller and error,
 * then an optional comment, SQL text, parameters and exception text, then the current stack, and
 * finally a separator line. The header fields and the "DBE" log name part are fixed for every
 * instance: the fields by the static constructor, the name part in the base constructor call. Any
 * failure while building or writing a report is caught inside Log.
 */
namespace Telviro.Common.Database.DatabaseLayer {
using System;
using System.Diagnostics;
using System.Text;

using Telviro.Common.Base.BasicTypes;
using Telviro.Common.Base.CoreUtils;


public class CDatabaseErrorLog : CTraceCore {
	private static readonly CMessageField[] def_oMessageFieldsArray;

	/// <summary>
	/// The fields are ordered as log count, local time, thread id (shown as Thr padded to width 8),
	/// then the user message, so each entry starts with that header.
	/// </summary>
	static CDatabaseErrorLog() {
		// Tworzy statyczną tablicę pól Message.
		// Próba stworzenia go jako pole zwykłe rzuca wyjątki w AppDomain.Unload
		def_oMessageFieldsArray = new CMessageField[4];
		def_oMessageFieldsArray[0] = new CMessageField(
			EMessageFieldType.LOG_COUNT);
		def_oMessageFieldsArray[1] = new CMessageField(
			EMessageFieldType.LOCAL_DATE_TIME);
		def_oMessageFieldsArray[2] = new CMessageField(
			EMessageFieldType.TRACE_CORE_THREAD_ID,
		                                                    "Thr({0,8})");
		def_oMessageFieldsArray[3] = new CMessageField(
		   EMessageFieldType.USER_MESSAGE);
	}

	/// <summary>
	/// Globalna flaga włączania i wyłączania logów.
	/// </summary>
	public static bool sm_bGlobalLogOn = true;


	/// <summary> Konstruktor </summary>
	public
	CDatabaseErrorLog(
	  string   i_sDirectory,
	  string   i_sLogName,
	  bool     i_bAppendLog)
	: base(
		i_sDirectory,
		"DBE",
		i_sLogName,
		null,
		null,
		0,
		def_oMessageFieldsArray,
		i_bAppendLog,
		0)
	{
	}//end of constructor CDatabaseErrorLog

	
	/// <summary> Konstruktor </summary>
	public
	CDatabaseErrorLog( string i_sLogName, bool i_bAppendLog )
	: this(null, i_sLogName, i_bAppendLog)
	{
	}//end of constructor CDatabaseErrorLog

	
	/// <summary> szablon tworzenia logu </summary>
	public void Log( string i_sClassName, string i_sMethod, string i_sError,
		string i_sComment, string i_sSQLQuery, string i_sParameters,
		Exception i_oException )
	{
		try {
			// The stack is captured without file and line info and before anything else, so the
			// trace starts inside Log and shows its callers.
			StackTrace oStack = new StackTrace(false);

			StringBuilder oMessageBuilder = new StringBuilder(2048);
			oMessageBuilder.AppendFormat(
				"{0}.{1} - Error({2})",
				i_sClassName, i_sMethod, i_sError );

			// Empty optional parts are skipped. For example, with no comment, query, parameters or
			// exception, the block is "Cls.Meth - Error(x)", a newline, and then the Stack
			// section.
			if( !CStringExt.IsNullOrEmpty(i_sComment) ) {
				oMessageBuilder.AppendFormat(", Comment({0})", i_sComment);
			}

			oMessageBuilder.Append( "\n" );
			if( !CStringExt.IsNullOrEmpty(i_sSQLQuery) ) {
				oMessageBuilder.Append( "SQLCommand:\n" );
				oMessageBuilder.Append( i_sSQLQuery );
			}

			if( !CStringExt.IsNullOrEmpty(i_sParameters) ) {
				oMessageBuilder.Append( "\n\nSQLCommand Parameters:\n" );
				oMessageBuilder.Append( i_sParameters );
			}

			if( i_oException != null ) {
				string sException;
				// Exceptions derived from CExceptionBase contribute their long message. Any other
				// exception contributes only its Message, so inner exceptions are not written.
				CExceptionBase oExceptionBase =
					i_oException as CExceptionBase;
				if (oExceptionBase != null) {
					sException = oExceptionBase.GetLongMessage();
				} else {
					sException =
						i_oException.Message;
				}

				oMessageBuilder.Append("\n\nException:\n");
				oMessageBuilder.Append(sException);
			}

			oMessageBuilder.Append("\n\nStack:\n");
			oMessageBuilder.Append(oStack.ToString());
			oMessageBuilder.Append(
"\n\n#############################################################################\n");

			Trace(oMessageBuilder.ToString());
		}
		catch (Exception e) {
			// A failure while formatting or tracing is passed to CExceptionSink and not rethrown
			// here, so reporting one database error does not raise another from Log.
			CExceptionSink.LogException(e);
		}
	}//end of method Log

}//end of class CDatabaseErrorLog

// namespace Telviro.Common.Database.DatabaseLayer {
}
