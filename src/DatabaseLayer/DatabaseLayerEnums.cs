// Enumeracje EDatabaseLib i EDatabaseEngine biblioteki DatabaseLayer.
namespace Telviro.Interfaces.Common.Database.DatabaseLayer {

/// <summary> Biblioteka dostępu do bazy danych (sterownik ADO.NET). </summary>
public enum EDatabaseLib {
	/// <summary>
	/// Zero, so a field that is never assigned reads as Unspecified.
	/// </summary>
	Unspecified = 0,
	SqlClient = 1,
	OleDb = 2,
	OracleClient = 3,
}//end of enum EDatabaseLib

/// <summary> Silnik bazy danych, dla którego przeznaczony jest tekst polecenia SQL. </summary>
public enum EDatabaseEngine {
	Unspecified = 0,
	Default = 1,
	MsSQL = 2,
	Oracle = 3,
}//end of enum EDatabaseEngine
}
