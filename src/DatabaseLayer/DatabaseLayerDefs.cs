namespace Telviro.Common.Database.DatabaseLayer {
using System.Data.Common;

using Telviro.Common.Base.BasicTypes;
using Telviro.Common.Base.CoreUtils;

using Telviro.Interfaces.Common.Database.DatabaseLayer;


/// <summary> Klasa definiująca ustawienia biblioteki DatabaseLayer. </summary>
public class CDatabaseLayerDefs {
	/// <summary> Zbiór rozdzielaczy ciągu tekstowego przechowującego polecenie SQL
	/// dla derywatu OleDb. Znak "?" w tym zbiorze nie jest jednak traktowany
	/// jako rozdzielacz obsługujący parametryzację zapytania. </summary>
	public static char[] def_oOleDbParamSp = new char[] { ' ',
		',', ';', '(', ')'};
	/// <summary> Znak używany przez silnik OleDb do parametryzacji zapytania </summary>
	public static char def_cOleDbParam = '?';

	/// <summary> Klasa przechowuje prefiksy parametrów w instrukcji SQL </summary>
	internal class CCommandParameterPrefix {
		public const string def_sDefault = "@";
		public const string def_sCommon = "@";
		public const string def_sMsSQL = "@";
		/// <summary>
		/// Oracle marks parameters in the SQL text with ":", while the other engines use "@".
		/// </summary>
		public const string def_sOracle = ":";
	}

	/// <summary> Klasa przechowuje prefiksy nazwy parametru używane przez
	///	          różne silniki bazodanowe. </summary>
	internal class CParameterPrefix {
		/// <summary>
		/// ReplaceParameterPrefix treats "@" as "leave the name as written". Names are written with
		/// "@", so that value and this check must stay in step.
		/// </summary>
		public const string def_sDefault = "@";
		public const string def_sCommon = "@";
		public const string def_sMsSQL = "@";
		public const string def_sOracle = "";
	}

	/// <summary> Klasa przechowuje prefiksy nazwy parametru procedury składowanej
	///	          używane przez różne silniki bazodanowe. </summary>
	internal class CSP_ParameterPrefix {
		/// <summary>
		/// Prefixes for stored-procedure commands. Per engine they currently equal the
		/// CParameterPrefix values.
		/// </summary>
		public const string def_sDefault = "@";
		public const string def_sCommon = "@";
		public const string def_sMsSQL = "@";
		public const string def_sOracle = "";
	}


	/// <summary> Zdarzenie wykonywane przez DataAdapter'a
	/// po modyfikacju jednego wiersza bazy danych. </summary>
	public delegate void RowUpdatedEventHandler(
		RowUpdatedEventArgs i_oArgs);

	/// <summary> Zdarzenie wykonywane przez DataAdapter'a
	/// przed modyfikacją jednego wiersza bazy danych. </summary>
	public delegate void RowUpdatingEventHandler(
		RowUpdatingEventArgs i_oArgs );


	/// <summary> Zwraca prefiks używany w danym silniku bazodanowym parametru
	///           instrukcji SQL. </summary>
	internal static string
	GetCommandParameterPrefix(EDatabaseEngine i_eDatabaseEngine) {
		// Unspecified and unknown engines fall through to the exception after the assertion, so no
		// prefix is ever returned for them.
		switch(i_eDatabaseEngine) {
			// Default and MsSQL resolve to the same "@" prefix.
			case EDatabaseEngine.Default :
				return CCommandParameterPrefix.def_sCommon;
			case EDatabaseEngine.MsSQL :
				return CCommandParameterPrefix.def_sMsSQL;
			case EDatabaseEngine.Oracle :
				return CCommandParameterPrefix.def_sOracle;
			case EDatabaseEngine.Unspecified :
				CUfxAssert.Impossible(
					"Niezdefioniowany DatabaseEngine");
				break;
			default :
				CUfxAssert.Impossible(
					"Niemożliwy warunek switch(i_eDatabaseEngine) z wartością({0})",
					i_eDatabaseEngine.ToString());
				break;
		}

		throw new CDatabaseException("CDatabaseLayerDefs",
			"GetCommandParameterPrefix",
			CDatabaseException.EErrorCode.eUnspecifiedDatabaseEngine);
	}//end of method GetCommandParameterPrefix

	/// <summary> Zwraca prefiks używany w danym silniku bazodanowym parametru
	///           stored procedure. </summary>
	internal static string
	GetParameterPrefix(EDatabaseEngine i_eDatabaseEngine,
			bool i_bIsStoredProcedureCmd) {
		switch(i_eDatabaseEngine) {
			case EDatabaseEngine.Default :
				// Stored-procedure commands take the CSP_ParameterPrefix values; all others take
				// CParameterPrefix.
				return i_bIsStoredProcedureCmd
					? CSP_ParameterPrefix.def_sCommon
					: CParameterPrefix.def_sCommon;
			case EDatabaseEngine.MsSQL :
				return i_bIsStoredProcedureCmd
					? CSP_ParameterPrefix.def_sMsSQL
					:CParameterPrefix.def_sMsSQL;
			case EDatabaseEngine.Oracle :
				return i_bIsStoredProcedureCmd
					? CSP_ParameterPrefix.def_sOracle
					: CParameterPrefix.def_sOracle;
			case EDatabaseEngine.Unspecified :
				CUfxAssert.Impossible(
					"Niezdefioniowany DatabaseEngine");
				break;
			default :
				CUfxAssert.Impossible(
					"Niemożliwy warunek switch(i_eDatabaseEngine) z wartością({0})",
					i_eDatabaseEngine.ToString());
				break;
		}

		throw new CDatabaseException("CDatabaseLayerDefs",
			"GetParameterPrefix",
			CDatabaseException.EErrorCode.eUnspecifiedDatabaseEngine);
	}//end of method GetParameterPrefix
}//end of class CDatabaseLayerDefs
}
