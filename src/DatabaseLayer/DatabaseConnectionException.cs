namespace Telviro.Common.Database.DatabaseLayer {
using System;

using Telviro.Common.Base.CoreUtils;


/// <remarks>
/// Klasa dziedziczy klase CDatabaseException. Wszystkie operacje na bazie
/// danych związane z nawiązywaniem i zamykaniem połączeń powinny rzucać 
/// wyjątkiem CDatabaseConnectionException.
/// </remarks>
public class CDatabaseConnectionException : CDatabaseException {
	private const string def_sExceptionName = "Database Connection Exception";

	/// <summary>
	/// The error code is always eConnection_OpenException, whatever connection step failed. Callers
	/// supply only the context and the inner exception.
	/// </summary>
	public
	CDatabaseConnectionException(string i_sClassName, string i_sMethod,
				  string i_sSQLQuery, string i_sParameters, string i_sComment,
				  Exception i_oException, bool i_bLogError)
	: base(i_sClassName, i_sMethod,
					EErrorCode.eConnection_OpenException,
					i_sSQLQuery, i_sParameters, i_sComment,
					i_oException, i_bLogError)
	{
	}//end of constructor CDatabaseConnectionException


	/// <summary>
	/// Zwraca nazwe wyjątku.
	/// </summary>
	public override string GetExceptionName() {
		// A fixed name replaces the base exception name.
		return def_sExceptionName;
	}
}//class CDatabaseConnectionException
}
