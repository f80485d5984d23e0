// Enumeracje EDatabaseLib i EDatabaseEngine biblioteki DatabaseLayer (z aliasami nazw używanych w plikach).
namespace Telviro.Interfaces.Common.Database.DatabaseLayer {

/// <summary> Biblioteka dostępu do bazy danych (sterownik ADO.NET).
/// Kilka nazw tej samej wartości to aliasy używane w różnych plikach. </summary>
public enum EDatabaseLib {
	Unspecified = 0,
	e_Unspecified = Unspecified,
	eUndefined = Unspecified,
	Entity = Unspecified,

	SqlClient = 1,
	e_MsSQL = SqlClient,
	eSQL = SqlClient,

	OLEDB = 2,
	OleDb = OLEDB,
	e_OLEDB = OLEDB,
	eOLEDB = OLEDB,

	Oracle = 3,
	OracleClient = Oracle,
	e_Oracle = Oracle,
	eOracle = Oracle,
}//end of enum EDatabaseLib

/// <summary> Silnik bazy danych, dla którego przeznaczony jest tekst polecenia SQL.
/// Kilka nazw tej samej wartości to aliasy używane w różnych plikach. </summary>
public enum EDatabaseEngine {
	Unspecified = 0,
	unspecified = Unspecified,
	eUndefined = Unspecified,

	Default = 1,
	e_Default = Default,
	Common = Default,

	SqlClient = 2,
	MsSQL = SqlClient,

	Oracle = 3,
}//end of enum EDatabaseEngine
}
