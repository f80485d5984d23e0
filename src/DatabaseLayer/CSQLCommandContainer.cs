namespace Telviro.Common.Database.DatabaseLayer
{
	using System;
	using System.Data;
	using System.Text;
	using System.Collections;


	using Telviro.Common.Base;
	using Telviro.Common.Base.BasicTypes;
	using Telviro.Common.Base.CoreUtils;
	using Telviro.Interfaces.Common.Database.DatabaseLayer;

	/// <summary>
	///	Klasa CSQLCommandContainer przechowuje zapytanie SQL oraz typ SQL'a
	/// </summary>
	public class CSQLCommandContainer
	{
		#region class consts
		#endregion

		#region class data

		/// <summary>
		/// domyślny typ komendy dla wszystkich zapytań stosowanych poprzez DB
		/// </summary>
		public static CommandType sm_eSqlCommandType = CommandType.Text;

		/// <summary>
		/// domyślny Timeout timeoutu wszystkich zapytań stosowanych poprzez DB
		/// </summary>
		public static int sm_nCommandTimeout = 20;
		#endregion

		#region instance data
		#region protected

		/// <summary>
		/// Tekst zapytania SQL.
		/// Tablica odpowiada zapytaniom kompatybilnym z rożnymi silnikami baz danych.
		/// </summary>
		protected string [] m_sarrSQLCommandText;

		/// <summary>
		///	Typ zapytania SQL
		/// </summary>
		protected CommandType m_eSQLCommandType = sm_eSqlCommandType;

		/// <summary>
		///	Kolekcja parametrów zapytania SQL
		/// </summary>
		protected ArrayList m_alSQLCommandParameterCollection = new ArrayList();

		/// <summary>
		///	Czas oczekiwania na wykonanie zapytania
		/// </summary>
		protected int m_nCommandTimeout = sm_nCommandTimeout;

		#endregion
		#endregion

		#region constructor & destructor
		/// <summary>
		/// Konstruktor obiektu CSQLCommandContainer
		/// </summary>
		public CSQLCommandContainer()
		{
			//Liczba elementów wszytskich Enumeratorów typu EDatabaseEngine. Jeśli dodamy do EDtabaseEngine
			//nową wartość, ona także znajdzie się w m_sarrSQLCommandText i nie trzeba będzie nic robić.
			System.Array aenma = Enum.GetValues(typeof(EDatabaseEngine));
			// One slot per EDatabaseEngine value, including Unspecified. GetSQLCommandArrayIndex
			// maps only Default to 0, MsSQL to 1 and Oracle to 2, and the array always has room
			// for those three.
			int cenma = aenma.Length;
	
			CUfxAssert.IsPositive(cenma);

			//tablica tekstów poceń o liczbie elementów równych liczbie silników baz danych
			m_sarrSQLCommandText = new String [cenma];

			//zainicjowanie pól tablicy dla poszczególych silników bazy danych	
			for (int i=0; i<cenma; ++i)
			{
				// Slots start as empty strings, never null, so every emptiness check treats "no
				// text for this engine" the same way.
				m_sarrSQLCommandText[i] = "";
			}

			// Replaces the field initializer: a new container takes its timeout from the default
			// connection params, not from sm_nCommandTimeout.
			m_nCommandTimeout = CDBConnection.p_oDefaultConnectionParams.p_nDefaultCommandTimeOut;
		}
		#endregion

		#region public instance properities

		/// <summary>
		///	Property typu SQL Command (StoreProcedure, Text, Table)
		/// </summary>
		public CommandType p_eCommandType
		{
			get
			{
				return m_eSQLCommandType;
			}
			set
			{
				m_eSQLCommandType = value;				
			}
		}

		/// <summary>
		///	Czas oczekiwania na wykonanie zapytania
		/// </summary>
		public int p_nSQLCommandTimeout
		{
			get
			{
				return m_nCommandTimeout;
			}
			set
			{
				m_nCommandTimeout = value;				
			}
		}

		/// <summary>
		/// Zwraca true, gdy nie wskazano ani jednego tekstu
		/// komendy SQL dla żadnego silnika bazy danych.
		/// </summary>
		public bool p_bIsEmptyCommandText
		{
			get
			{
				//Liczba elementów wszytskich Enumeratorów typu EDatabaseEngine. Jeśli dodamy do EDtabaseEngine
				//nową wartość, ona także znajdzie się w m_sarrSQLCommandText i nie trzeba będzie nic robić.
				System.Array aenmaDatabaseEngine = Enum.GetValues(typeof(EDatabaseEngine));
				int cenmaDatabaseEngine = aenmaDatabaseEngine.Length;
				CUfxAssert.IsPositive(cenmaDatabaseEngine);

				for (int i=0; i<cenmaDatabaseEngine; ++i)
				{
					// Assumes the array length equals the enum's value count, as set up in the
					// constructor.
					if (m_sarrSQLCommandText[i] != String.Empty)
						return false;
				}
				
				return true;
			}
		}
		#endregion

		#region public instance methods


		/// <summary>
		///	Ustawienie tekstu polecenia SQL dla podanego silnika bazy danych.
		/// </summary>
		/// <param name="i_eDatabaseEngine">silnik bazy danych</param>
		/// <param name="i_sSQLCommandText">tekst polecenia SQL dla podanego silnika bazy danych</param>
		public void AddSQLCommandText(EDatabaseEngine i_eDatabaseEngine, string i_sSQLCommandText)
		{
			// Empty text is rejected. A second call for the same engine overwrites the previous
			// text.
			CUfxAssert.StringNotEmpty(i_sSQLCommandText);

			//ustawienie tekstu SQL polecenia
			this.SetSQLCommand(i_eDatabaseEngine, i_sSQLCommandText);
		}

		/// <summary>
		/// Zwaraca tekst zapytania domyślnego silnika bazy danych dla domyslneo połączenia
		/// </summary>
		/// <returns>tekst zapytania domyślnego silnika bazy danych dla domyslneo połączenia</returns>
		public string GetSQLCommandText()
		{
			return GetSQLCommandText((CDBConnection)null);
		}

		/// <summary>
		/// Zwraca tekst polecenia pasujący do silnika skojarzonego z danym połączeniem. 
		/// Jeśli polecenie dla danego silnika nie istnieje, zwraca wersję polecenia
		/// przeznaczoną dla domyślnego silnika bazy danych.
		/// Jeśli i to nie istnieje, zwraca pusty string.
		/// </summary>
		/// <param name="i_dbcConnection">Połaczenie z bazą danych</param>
		/// <returns>tekst polecenia dla danego silnika bazy danych lub silnika domyślnego gdy polecenia dla danego silnika nie istnieje.</returns>
		public string GetSQLCommandText(CDBConnection i_dbcConnection)
		{
			//pobranie reprezentujących połaczenie silnika i sterownika do bazy
			EDatabaseEngine eEngine = (i_dbcConnection == null) ? CDBConnection.p_oDefaultConnectionParams.p_eDatabaseEngine : i_dbcConnection.p_eDatabaseEngine;
			// A null connection means the default connection params supply both the engine and the
			// lib.
			EDatabaseLib	eLib = (i_dbcConnection == null) ? CDBConnection.p_oDefaultConnectionParams.p_eDatabaseLib : i_dbcConnection.p_eDatabaseLib;

			// Example: with text stored only for Default as "... WHERE id=@id", an Oracle
			// connection gets that text with the Oracle prefix in place of '@'. With neither
			// stored, the result is an empty string.
			string strResult = GetSQLCommandText(eLib, eEngine);

			//jeżeli dla tego połączenia brak jeszcze komendy, pobierz po raz drugi (czyli wersję domyślną skojarzoną z połączeniem)
			if (strResult.IsNullOrEmpty())
			{
				//Pobierz wersję zapytania kompatybilną z domyślnym silnikiem
				strResult = GetSQLCommandText(eLib, EDatabaseEngine.Default, eEngine);
			}
			return strResult;
		}


		/// <summary>
		/// Zwraca tekst polecenia przeznaczony dla konkretnego sterownika i silnika bazy danych
		/// </summary>
		/// <param name="i_eDatabaseLib">sterownik bazy danych</param>
		/// <param name="i_eDatabaseEngine">silnik bazy bazy danych</param>
		/// <returns>tekst polecenia przeznaczony dla konkretnego silnika bazy danych - o ile istnieje; pusty tekst - jeżeli nie istnieje</returns>
		public string GetSQLCommandText(EDatabaseLib i_eDatabaseLib, EDatabaseEngine i_eDatabaseEngine)
		{
			// The same engine is used both to pick the stored text and to adapt its prefixes.
			return GetSQLCommandText(i_eDatabaseLib, i_eDatabaseEngine, i_eDatabaseEngine);
		}

		/// <summary>
		/// Zwraca tekst polecenia przeznaczony dla konkretnego sterownika i silnika bazy danych
		/// </summary>
		/// <param name="i_eDatabaseLib">sterownik bazy danych</param>
		/// <param name="i_eDatabaseEngine">silnik bazy bazy danych</param>
		/// <param name="i_eDatabaseEngineTarget">silnik bazy bazy danych</param>
		/// <returns>tekst polecenia przeznaczony dla konkretnego silnika bazy danych - o ile istnieje; pusty tekst - jeżeli nie istnieje</returns>
		public string GetSQLCommandText(EDatabaseLib i_eDatabaseLib, EDatabaseEngine i_eDatabaseEngine, EDatabaseEngine i_eDatabaseEngineTarget)
		{
			//pobierz zapytanie przeznaczone dla podanego silnika
			string strResult = GetSQLCommand(i_eDatabaseEngine);

			//jeżeli zapytania dla tego silnika brak, zwróć je bez zmian
			if (strResult.IsNullOrEmpty())
				return strResult;


			//zwróc komendę: dostosowaną do ew. wymagań sterownika
			return this.ReplaceCommandParameterPrefix(i_eDatabaseLib, i_eDatabaseEngineTarget, strResult); 
		}

		/// <summary>
		/// Dodaje parametr do kolekcji parametrów polecenia SQL
		/// </summary>
		/// <param name="i_oParameter">parametr stosowany z poleceniem SQL</param>
		public void AddSQLCommandParameter(CSQLCommandParameter i_oParameter)
		{
			//sprawdzić czy parametr jest podany
			CUfxAssert.IsNotNull(i_oParameter);

			//dodać paranetr do kolekcji (gdy nie jest null)
			if (i_oParameter != null)
			{
				// Null is skipped. Duplicates by name are kept, and GetSqlCommandParameter then
				// returns the first one. List order is the order in which parameters are added to
				// the command.
				m_alSQLCommandParameterCollection.Add(i_oParameter);
			}
		}

		/// <summary>
		/// Zwraca parametr pod daną nazwą lub null jeśli nie znaleziono
		/// </summary>
		/// <param name="i_sName"></param>
		public CSQLCommandParameter GetSqlCommandParameter(string i_sName)
		{
			//sprawdzić czy parametr jest podany
			CUfxAssert.StringNotEmpty(i_sName);

			for (int i=0; i<m_alSQLCommandParameterCollection.Count; ++i)
			{
				CSQLCommandParameter oParameter = m_alSQLCommandParameterCollection[i] as CSQLCommandParameter;
				CUfxAssert.IsNotNull(oParameter, "W kontenerze jest coś innego niż CSQLCommandParameter");
				if (oParameter != null)
				{
					// Exact, case-sensitive match on the name as stored, without any prefix
					// adaptation.
					if (oParameter.p_sParameterName == i_sName)
					{
						return oParameter;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Zwraca kolekcję parametrów komendy SQL
		/// </summary>
		/// <returns>kolekcja params</returns>
		public ArrayList GetSQLCommandParameterCollection()
		{
			// Returns the live list, not a copy. Changes made by the caller, and values written
			// back after execution, land in this container.
			return m_alSQLCommandParameterCollection;
		}


		/// <summary>
		/// Log dump of all parameters
		/// </summary>
		/// <returns></returns>
		public string ParametersLogDump()
		{
			System.Text.StringBuilder oSb = new System.Text.StringBuilder(200);
			// Each entry is cast to CSQLCommandParameter, so any other object in the list throws
			// here. The output ends with "; ", e.g. "A; B; ".
			foreach(CSQLCommandParameter oParam in m_alSQLCommandParameterCollection)
			{
				oSb.Append(oParam.LogDump());
				oSb.Append("; ");
			}
			return oSb.ToString();
		}
		#endregion

		#region private methods

		/// <summary>
		/// Metoda zastępuje tekst prefiksy w zapytaniach określonej komendy SQL
		/// przezaczony dla danego silnika bazy danych.
		/// </summary>
		/// <param name="i_eDatabaseLib">sterownik do bazy dalnych, określonej jak w wyliczeniu typu EDatabaseLib</param>
		/// <param name="i_eDatabaseEngine">wybrany silnik bazy danych określony w wyliczeniu typu EDatabaseEngine</param>
		/// <param name="i_sSQLCommand">dane zapytanie w tablicy tekstów komend</param>
		/// <returns>Tekst zapytania SQL z prefiksami parametrów dostosowanymi do sterownika</returns>
		private string ReplaceCommandParameterPrefix(EDatabaseLib i_eDatabaseLib, EDatabaseEngine i_eDatabaseEngine, string i_sSQLCommand)
		{
			CUfxAssert.StringNotEmpty(i_sSQLCommand);

			// OleDb ignores the engine. SqlClient and OracleClient both use the engine's prefix.
			switch(i_eDatabaseLib)
			{
			case EDatabaseLib.OleDb:
				return ReplaceCommandParameterPrefix_OleDB(i_sSQLCommand);

			case EDatabaseLib.SqlClient:
			case EDatabaseLib.OracleClient:
				return ReplaceCommandParameterPrefix_SQL_Oracle(i_eDatabaseEngine, i_sSQLCommand);

			
			case EDatabaseLib.Unspecified:
				CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
				break;
			default:
				CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})", i_eDatabaseLib.ToString());
				break;
			}
		
			// Reached only for Unspecified or unknown libs, once the assertion returns.
			throw new CDatabaseException(this.GetType().Name, "ReplaceCommandParameterPrefix", CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
		}

		/// <summary>
		/// Metoda zastępuje tekst prefiksy w zapytaniach określonej komendy SQL
		/// przezaczony dla danego sterownika Oracle
		/// </summary>
		/// <param name="i_eDatabaseEngine">wybrany silnik bazy danych określony w wyliczeniu typu EDatabaseEngine</param>
		/// <param name="i_sSQLCommand">dane zapytanie w tablicy tekstów komend</param>
		/// <returns>Tekst zapytania SQL z prefiksem parametrów właściwym dla danego silnika bazy danych</returns>
		private static string ReplaceCommandParameterPrefix_SQL_Oracle(EDatabaseEngine i_eDatabaseEngine, string i_sSQLCommand)
		{
			CUfxAssert.StringNotEmpty(i_sSQLCommand);

			string strPrefix = CDatabaseLayerDefs.GetCommandParameterPrefix(i_eDatabaseEngine);
			//Command param prefix z CDatabaseLayerDefs.GetCommandParameterPrefix(...) to właśnie ten prefiks
			//stosowany w poleceniach SQL, więc jeśli nic nie trzeba zmieniać, zwracam polecnie bez zmian.
			if (strPrefix == "@")
				return i_sSQLCommand;
			// Every '@' in the text is replaced, not only those that start a parameter name.
			string strSQLCommand = i_sSQLCommand.Replace("@", strPrefix);
			return strSQLCommand;
		}

		/// <summary>
		/// Metoda zastępuje tekst prefiksu w zapytaniach określonej komendy SQL
		/// dla sterownika OLEDB, który wymaga by parametry nie byly nazwanie i miały postać "?"
		/// </summary>
		/// <remarks>
		/// Parametry w postaci @nazwa zastępowane są znakiem CDatabaseLayerDefs.def_cOleDbParam.
		/// Nazwa parametru kończy się przed pierwszym znakiem z CDatabaseLayerDefs.def_oOleDbParamSp.
		/// </remarks>
		/// <param name="i_sSQLCommand">dane zapytanie w tablicy tekstów komend</param>
		/// <returns>Tekst zapytania SQL z parametrami zastąpionymi znakiem parametru OleDB</returns>
		private static string ReplaceCommandParameterPrefix_OleDB(string i_sSQLCommand)
		{
			CUfxAssert.StringNotEmpty(i_sSQLCommand);

			string[] arrParams = ReplaceCommandParameterPrefix_OleDB_ExtractParams(i_sSQLCommand);

			//Nie znaleziono parametrów, nie przekształcaj zapytania
			if (arrParams == null || arrParams.Length == 0)
				return i_sSQLCommand;

			//dłuższe nazwy najpierw, by np. @p1 nie zostało podmienione wewnątrz @p10
			Array.Sort(arrParams, delegate(string a, string b) { return b.Length.CompareTo(a.Length); });

			// Example: "a=@p1 OR b=@p10 OR c=@p1" yields the names @p1 and @p10, sorted to @p10
			// then @p1. Replace changes every occurrence, leaving three markers.
			string strOleDbParam = CDatabaseLayerDefs.def_cOleDbParam.ToString();
			string strSQLCommand = i_sSQLCommand;
			for(int i = 0; i < arrParams.Length; i++)
			{
				strSQLCommand = strSQLCommand.Replace(arrParams[i], strOleDbParam);
			}

			return strSQLCommand;
		}

		/// <summary>
		/// Pobiera z zapytania SQL wszystkie nazwy parametrów rozpoczynające się od @.
		/// </summary>
		/// <param name="i_sSQLCommand">tekst zapytania</param>
		/// <returns>lista uniklanych fragmenów rozpoczynających się od @ w formacie @nazwa1234565</returns>
		private static string[] ReplaceCommandParameterPrefix_OleDB_ExtractParams(string i_sSQLCommand)
		{
			CUfxAssert.StringNotEmpty(i_sSQLCommand);

			//Puste zapytanie? Nie przekształcaj go.
			if (i_sSQLCommand.IsNullOrEmpty())
				return null;

			//Podziel zapytanie na fragmenty tak by znaki @ zawsze stanowiły początek nowego fragmentu
			int nIndex = i_sSQLCommand.IndexOf('@');

			//Brak parametrów w zapytaniu
			if (nIndex < 0)
				return null;

			bool bIndexIsAtFirstPosition = nIndex == 0;

			// Each fragment after the first starts right after an '@'. For example, "a=@x AND
			// b=@y" splits into "a=", "x AND b=" and "y".
			string[] arrSQLFragments = i_sSQLCommand.Split('@');

			CUfxAssert.Assert(arrSQLFragments.Length > 0, "Pusta tablica fragmentów zapytania");
			if (arrSQLFragments.Length == 0)
				return null;

			CUfxAssert.Assert(arrSQLFragments.Length > 1 || bIndexIsAtFirstPosition, "Brak parametrów w zapytaniu");
			if(arrSQLFragments.Length == 1 && !bIndexIsAtFirstPosition)
				return null;

			ArrayList alUniqueParams = new ArrayList();
			int nFirstFragment = bIndexIsAtFirstPosition ? 0 : 1;

			for(int i = nFirstFragment; i < arrSQLFragments.Length; i++)
			{
				string sUniqueParam = ReplaceCommandParameterPrefix_OleDB_ExtractParams_ExtractParamName(arrSQLFragments[i]);
				if (sUniqueParam != null)
				{
					// ArrayList.Contains compares strings by value, so each name is kept once, in
					// order of first appearance.
					if(!alUniqueParams.Contains(sUniqueParam))
						alUniqueParams.Add(sUniqueParam);
				}
			}

			return (string[])alUniqueParams.ToArray(typeof(string));
		}
		
		/// <summary>
		/// Ekstrahuje nazwę parametru z fragmentu zapytania.
		/// </summary>
		/// <param name="i_sParamString">Fragment zapytania następujący po znaku @.</param>
		/// <returns>nazwa parametru poprzedzona znakiem @; null dla pustego fragmentu lub fragmentu bez nazwy</returns>
		private static string ReplaceCommandParameterPrefix_OleDB_ExtractParams_ExtractParamName(string i_sParamString)
		{
			CUfxAssert.StringNotEmpty(i_sParamString, "W zapytaniu było @@ lub zapytanie kończyło się @");
			//Pusty fragment zapytania.
			if (i_sParamString.IsNullOrEmpty())
				return null;

			//Nazwa parametru kończy się przed pierwszym znakiem z CDatabaseLayerDefs.def_oOleDbParamSp.
			string strParams = "@";
			
			// The name runs up to the first separator character. With no separator it runs to the
			// end of the fragment, as for a parameter that ends the query.
			int nSpIndex = i_sParamString.IndexOfAny(CDatabaseLayerDefs.def_oOleDbParamSp);
			//Znak @ bez nazwy parametru (np. "@ ") nie jest parametrem.
			if (nSpIndex == 0)
				return null;
			if (nSpIndex > 0)
			{
				strParams += i_sParamString.Substring(0, nSpIndex);
			}
			else
			{
				strParams += i_sParamString;
			}

			return strParams;
		}


		/// <summary>
		///	Metoda ustawiająca tekst polecenia SQL
		/// </summary>
		///	<param name="i_eDatabaseEngine">silnik bazy danych określony w wyliczeniu typu EDatabaseEngine</param>
		///	<param name="i_sSQLCommandText">dane zapytanie w tablicy tekstów komend</param>
		private void SetSQLCommand(EDatabaseEngine i_eDatabaseEngine, string i_sSQLCommandText)
		{
			// Overwrites any text already stored for this engine.
			CUfxAssert.StringNotEmpty(i_sSQLCommandText);

			//wybór wiersza dla zapytania w tablicy zapytań
			int nIndex = this.GetSQLCommandArrayIndex(i_eDatabaseEngine);

			//ustawienie tekstu polecenia SQL
			m_sarrSQLCommandText[nIndex] = i_sSQLCommandText;
		}

		/// <summary>
		///	Metoda pobierająca tekst polecenia SQL
		/// </summary>
		///	<param name="i_eDatabaseEngine">silnik bazy danych określony w wyliczeniu typu EDatabaseEngine</param>
		///	<returns>dane zapytanie w tablicy tekstów komend; gdy nie ma takiego zapytania zwraca pusty tekst</returns>
		private string GetSQLCommand(EDatabaseEngine i_eDatabaseEngine)
		{
			//pobranie wiersza zapytania z tablicy
			int nIndex = this.GetSQLCommandArrayIndex(i_eDatabaseEngine);

			//zwraca dane zapytanie
			return m_sarrSQLCommandText[nIndex];		
		}

		/// <summary>
		/// Zwraca pozycję tablicy odnoszącą się do wskazanego silnika bazy danych
		/// </summary>
		/// <param name="i_eDatabaseEngine">silnik bazy danych określony w wyliczeniu typu EDatabaseEngine</param>
		/// <returns>zwraca pozycję tablicy dla silnika bazy danych określony w wyliczeniu typu EDatabaseEngine</returns>
		private int GetSQLCommandArrayIndex(EDatabaseEngine i_eDatabaseEngine)
		{
			// Fixed slot mapping. A new engine value needs a case here, or it throws below even
			// though the array already has a slot for it.
			switch(i_eDatabaseEngine)
			{
			case EDatabaseEngine.Default:
				return 0;

			case EDatabaseEngine.MsSQL:
				return 1;

			case EDatabaseEngine.Oracle:
				return 2;

			case EDatabaseEngine.Unspecified:
				CUfxAssert.Impossible("Niezdefioniowany DatabaseEngine");
				break;
			default:
				CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseEngine) z wartością({0})", i_eDatabaseEngine.ToString());
				break;
			}

			// Unspecified and unmapped engines always end here.
			throw new CDatabaseException(this.GetType().Name, "GetSQLCommandArrayIndex", CDatabaseException.EErrorCode.eUnspecifiedDatabaseEngine);
		}

		#endregion
	}

}
