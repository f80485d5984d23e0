// Stand-in for the maker's base library Telviro.Common.Base (not available): CUfxAssert,
// CExceptionSink, CDisposableCore and CExceptionBase, only the members DatabaseLayer calls.
namespace Telviro.Common.Base.CoreUtils {
using System;

using Telviro.Common.Base.Utils;


/// <summary> Checks of the caller's assumptions. A failed check writes its message to the
/// assert log and returns: the code after each check handles the case itself. </summary>
public static class CUfxAssert {
	private static readonly CDevelopTrace sm_oAssertLog = new CDevelopTrace("Assert", true,
		CDevelopTrace.EPreferedDebugOutput.ePreferFile, 0);

	public static void Assert(bool i_bCondition, string i_sMessage) {
		if(!i_bCondition) {
			Fail(i_sMessage);
		}
	}//end of method Assert

	public static void IsNotNull(object i_oObject) {
		IsNotNull(i_oObject, "Object is null");
	}//end of method IsNotNull

	public static void IsNotNull(object i_oObject, string i_sMessage) {
		Assert(i_oObject != null, i_sMessage);
	}//end of method IsNotNull

	public static void IsNull(object i_oObject) {
		IsNull(i_oObject, "Object is not null");
	}//end of method IsNull

	public static void IsNull(object i_oObject, string i_sMessage,
			params object[] i_oarrArgs) {
		if(i_oObject != null) {
			Fail(i_sMessage, i_oarrArgs);
		}
	}//end of method IsNull

	public static void StringNotEmpty(string i_sString) {
		StringNotEmpty(i_sString, "String is null or empty");
	}//end of method StringNotEmpty

	public static void StringNotEmpty(string i_sString, string i_sMessage) {
		Assert(!String.IsNullOrEmpty(i_sString), i_sMessage);
	}//end of method StringNotEmpty

	public static void IsPositive(int i_nValue) {
		Assert(i_nValue > 0, "Value is not positive: " + i_nValue);
	}//end of method IsPositive

	public static void Impossible(string i_sFormat, params object[] i_oarrArgs) {
		Fail(i_sFormat, i_oarrArgs);
	}//end of method Impossible

	private static void Fail(string i_sFormat, params object[] i_oarrArgs) {
		string sMessage = (i_oarrArgs == null || i_oarrArgs.Length == 0)
			? i_sFormat : String.Format(i_sFormat, i_oarrArgs);
		sm_oAssertLog.Log(0, "Assertion failed: " + sMessage
			+ Environment.NewLine + Environment.StackTrace);
	}//end of method Fail
}//end of class CUfxAssert


/// <summary> Last resort for exceptions that nobody else can handle: writes them to a log. </summary>
public static class CExceptionSink {
	private static readonly CDevelopTrace sm_oExceptionLog = new CDevelopTrace("Exceptions", true,
		CDevelopTrace.EPreferedDebugOutput.ePreferFile, 0);

	public static void LogException(Exception i_oException) {
		sm_oExceptionLog.Log(0, i_oException == null ? "null" : i_oException.ToString());
	}//end of method LogException
}//end of class CExceptionSink


/// <summary> IDisposable whose Dispose() calls the protected virtual Dispose(bool). </summary>
public abstract class CDisposableCore : IDisposable {
	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}//end of method Dispose

	protected virtual void Dispose(bool i_bDisposing) {
	}//end of method Dispose
}//end of class CDisposableCore


/// <summary> Base of the exceptions that can describe themselves for the logs. </summary>
public class CExceptionBase : Exception {
	public CExceptionBase() {
	}//end of constructor CExceptionBase

	public CExceptionBase(Exception i_oInnerException)
	: base(i_oInnerException == null ? null : i_oInnerException.Message, i_oInnerException) {
	}//end of constructor CExceptionBase

	public virtual string GetLongMessage() {
		return Message;
	}//end of method GetLongMessage

	public virtual string GetExceptionName() {
		return GetType().Name;
	}//end of method GetExceptionName
}//end of class CExceptionBase
}
