namespace Telviro.Common.Database.DatabaseLayer
{
	using System;
	using System.Text;

	using System.Collections;


	using Telviro.Common.Base.CoreUtils;
	using Telviro.Interfaces.Common.Database.DatabaseLayer;


	/// <summary>
	/// Klasa zawiera parametry połączenia z bazą danych
	/// </summary>
	public class CDBConnectionParams
	{
		#region class consts
		/// <summary>
		///	separator parametrów connection stringa
		/// </summary>
		protected const string def_sSeparatorString			= ";";

		/// <summary>
		/// segment connection stringa zawierający login użytkownika
		/// </summary>
		protected const string def_sUserNameString			= "User id=";

		/// <summary>
		/// segment connection stringa zawierający hasło użytkownika
		/// </summary>
		protected const string def_sPasswordString			= "Password=";

		/// <summary>
		/// segment connection stringa zawierający nazwę bazy danych
		/// </summary>
		protected const string def_sDatabaseString			= "Initial Catalog=";

		/// <summary>
		/// segment connection stringa określający czas dla połączenia
		/// </summary>
		protected const string def_sTimeOutString			= "Connection Timeout=";


		/// <summary>
		/// segment connection stringa określający serwer bazy
		/// </summary>
		private const string def_sServerString				= "Server=";

		/// <summary>
		/// segment connection stringa określający driver bazodanowy
		/// </summary>
		private const string def_sProviderString			= "Provider=";

		/// <summary>
		/// segment connection stringa zawierający minimalną ilość elelmentów w poolu
		/// </summary>
		private const string def_sMinPoolSizeString			= "Min Pool Size=";

		/// <summary>
		/// segment connection stringa zawierający maksymalną ilość elelmentów w poolu
		/// </summary>
		private const string def_sMaxPoolSizeString			= "Max Pool Size=";

		/// <summary>
		/// segment connection stringa włączający connection poolong
		/// </summary>
		private const string def_sConnectionPooling			= "Pooling=";

		/// <summary>
		/// segment connection stringa określający serwer bazy dla OLE DB
		/// </summary>
		private const string def_sOleDbServerString			= "Data Source=";

		/// <summary>
		/// segment connection stringa określający serwer bazy dla Oracle
		/// </summary>
		private const string def_sOracleDataSourceString	= "Data Source=";

		/// <summary>
		/// domyślny timeout połączenia z bazą danych
		/// </summary>
		private const int def_nConnectionTimeout = 10;

		/// <summary>
		/// Identyfikator bazy używany w CConnectionMgr w wtrybie pracy wiele baz danych na aplikację.
		/// Identyfikuje w konfiguracji sekcję definiującą ustawienia dla tej bazy danych.
		/// </summary>
		string m_sDatabaseId = null;

		#endregion
		//////////////////////////////////////////////////////////////////////////////

		#region instance data
		/// <summary>
		/// 	data povider, to use with given database
		/// </summary>
		private string			m_sProvider				= String.Empty;

		/// <summary>
		/// string with server name
		/// </summary>
		private string			m_sServer				= String.Empty;

		/// <summary>
		/// database catalog
		/// </summary>
		private string			m_sDatabaseName			= String.Empty;

		/// <summary>
		/// user name to connecto to database
		/// </summary>
		private string			m_sUserName				= String.Empty;

		/// <summary>
		/// 	password to connect to database
		/// </summary>
		private string			m_sPassword				= String.Empty;

		/// <summary>
		/// database engine
		/// </summary>
		private EDatabaseEngine	m_eDatabaseEngine		= EDatabaseEngine.Unspecified;

		/// <summary>
		/// 	database Lib Type
		/// </summary>
		private EDatabaseLib	m_eDatabaseLib			= EDatabaseLib.Unspecified;
		

		/// <summary>
		/// 	query to use to check database connection
		/// </summary>
		private string			m_sConnectionCheckQuery	= String.Empty;

		/// <summary>
		/// 	timeout of database connection
		/// </summary>
		private int				m_nTimeOut				= def_nConnectionTimeout;

		/// <summary>
		///	Domyślny timeout wykonania zapytania
		/// </summary>
		private int m_nDefaultCommandTimeOut = 20;

		/// <summary>
		/// 	minimum number of connection in MS SQl connection pool
		/// </summary>
		private uint			m_nMinPoolSize			= 0;

		/// <summary>
		/// 	maximum number of connection in MS SQl connection pool
		/// </summary>
		private uint			m_nMaxPoolSize			= 100;

		/// <summary>
		/// 	specify if connection pooling is on or not
		/// </summary>
		private bool				m_bConnectionPooling	= true;

		/// <summary>
		/// Temporarily switches off a pooling
		/// </summary>
		private bool				m_bTempPoolingOff	= false;

		/// <summary>
		/// 	hashtable of doditional params sed to build connection string
		/// </summary>
		private Hashtable		m_htAdditionalParams	= null;
		#endregion
		//////////////////////////////////////////////////////////////////////////////

		#region public instance methods
		/// <summary>
		/// Identyfikator bazy danych używany w połaczeniach działających w 
		/// trybie wiele baz danych na aplikację. Sluży m.in. w CConnectionMgr 
		/// do identyfikacji konfiguracji w pliku konfiguracyjnym.
		/// </summary>
		public string p_sDatabaseId
		{
			get
			{
				return m_sDatabaseId;
			}
			set
			{
				m_sDatabaseId = value;
			}
		}

		/// <summary>
		/// 	set/get database provider to use with connection
		/// </summary>
		public string p_sProvider
		{
			get 
			{
				return m_sProvider;
			}
			// The provider is overwritten whenever p_eDatabaseEngine is set, or p_eDatabaseLib is
			// set to SqlClient or OracleClient, so a custom value must be assigned after those.
			set
			{
				m_sProvider = value;
			}
		}

		
		/// <summary>
		/// 	set/get server name to use with connection
		/// </summary>
		public string p_sServer
		{
			get 
			{
				return m_sServer;
			}
			set
			{
				m_sServer = value;
			}
		}


		/// <summary>
		/// 	set/get database catalog to use with connection
		/// </summary>
		public string p_sDatabaseName
		{
			get 
			{
				return m_sDatabaseName;
			}
			set
			{
				m_sDatabaseName = value;
			}
		}


		/// <summary>
		/// 	set/get user name to use to connect to database
		/// </summary>
		public string p_sUserName
		{
			get 
			{
				return m_sUserName;
			}
			set
			{
				m_sUserName = value;
			}
		}


		/// <summary>
		/// 	set/get password to connect to database
		/// </summary>
		public string p_sPasswd
		{
			get 
			{
				return m_sPassword;
			}
			set
			{
				m_sPassword = value;
			}
		}


		/// <summary>
		/// 	set/get database library type
		/// </summary>
		public EDatabaseLib p_eDatabaseLib
		{
			get 
			{
				return m_eDatabaseLib;
			}
			set
			{
				// Setting the library also sets the engine, and through p_eDatabaseEngine the
				// provider string. Only SqlClient and OracleClient imply an engine. OleDb and
				// Unspecified leave the engine and provider as they were, so an OleDb setup needs
				// p_eDatabaseEngine set separately.
				m_eDatabaseLib = value;
				//set database engine depending on specified library
				switch(m_eDatabaseLib)
				{
				case EDatabaseLib.SqlClient:
					// This goes through the property rather than the field, so m_sProvider is
					// recomputed as well.
					this.p_eDatabaseEngine = EDatabaseEngine.MsSQL;
					break;
				case EDatabaseLib.OracleClient:
					this.p_eDatabaseEngine = EDatabaseEngine.Oracle;
					break;
				}
			}
		}


		/// <summary>
		/// 	set/get database type for library to use
		/// </summary>
		public EDatabaseEngine p_eDatabaseEngine
		{
			get 
			{
				return m_eDatabaseEngine;
			}
			set
			{
				// Every engine assignment recomputes the provider and replaces any value set
				// through p_sProvider. For Default, Unspecified or any other engine, SetProvider
				// ends in an exception, with m_eDatabaseEngine already stored and m_sProvider left
				// unchanged.
				m_eDatabaseEngine = value;
				m_sProvider = SetProvider(m_eDatabaseEngine);
			}
		}


		/// <summary>
		/// 	property to check connection 
		/// </summary>
		public string p_sConnectionCheckQuery
		{
			get 
			{
				return m_sConnectionCheckQuery;
			}
			set
			{
				m_sConnectionCheckQuery = value;
			}
		}


		/// <summary>
		/// 	set/get connection timeout
		/// </summary>
		public int p_nTimeOut
		{
			get 
			{
				return m_nTimeOut;
			}
			set
			{
				// There is no range check; the value goes into Connection Timeout exactly as
				// written.
				m_nTimeOut = value;
			}
		}

		/// <summary>
		/// Domyślny timeout wykonania zapytania
		/// </summary>
		public int p_nDefaultCommandTimeOut
		{
			get
			{
				return this.m_nDefaultCommandTimeOut;
			}
			set
			{
				this.m_nDefaultCommandTimeOut = value;
			}
		}

		/// <summary>
		/// 	set/get minimal number of connection int conection pool
		/// </summary>
		public uint p_nMinPoolSize
		{
			get 
			{
				return m_nMinPoolSize;
			}
			// There is no check that the minimum stays at or below p_nMaxPoolSize. Both values
			// reach the SqlClient string unchanged.
			set
			{
				m_nMinPoolSize = value;
			}
		}


		/// <summary>
		/// 	set/get maximum number of connection int conection pool
		/// </summary>
		public uint p_nMaxPoolSize
		{
			get 
			{
				return m_nMaxPoolSize;
			}
			set
			{
				m_nMaxPoolSize = value;
			}
		}


		/// <summary>
		/// 	set/get type of connection pooling (on or off)
		/// </summary>
		public bool p_bPooling
		{
			get 
			{
				// Effective pooling: p_bTempPoolingOff overrides without touching the configured
				// m_bConnectionPooling, so clearing the temporary flag restores the configured
				// value. The setter writes only the configured flag, so reading back true after
				// setting true is not guaranteed.
				return !m_bTempPoolingOff && m_bConnectionPooling;
			}
			set
			{
				m_bConnectionPooling = value;
			}
		}

		/// <summary>
		/// Temporarily switches off a pooling
		/// </summary>
		public bool p_bTempPoolingOff
		{
			get 
			{
				return m_bTempPoolingOff;
			}
			set
			{
				// Only GetSqlConnectionString emits Pooling, so this flag has no effect on OleDb
				// or Oracle strings.
				m_bTempPoolingOff = value;
			}
		}

		/// <summary>
		/// 	set/get connection string's additional params
		/// </summary>
		public Hashtable p_htAdditionalParams
		{
			get 
			{
				return m_htAdditionalParams;
			}
			set
			{
				// The table is kept by reference, not copied, so later changes by the caller show
				// up in the next connection string.
				m_htAdditionalParams = value;
			}
		}
		


		/// <summary>
		/// 	provides the connection string (esensial for to open connextion)
		/// </summary>
		public virtual string GetConnectionString()
		{
			// Dispatch is on the library, not the engine, so an OleDb connection to Oracle is
			// built by GetOleDbConnectionString.
			switch( m_eDatabaseLib )
			{
			case EDatabaseLib.SqlClient:
				return GetSqlConnectionString();
			case EDatabaseLib.OleDb:
				return GetOleDbConnectionString();
			case EDatabaseLib.OracleClient:
				return GetOracleConnectionString();
			
			case EDatabaseLib.Unspecified:
				CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
				break;
			default:
				CUfxAssert.Impossible("Niemożliwy warunek switch(m_eDatabaseLib) z wartością({0})", m_eDatabaseLib.ToString());
				break;
			}

			throw new CDatabaseException(this.GetType().Name, "GetConnectionString", CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
		}

		
		/// <summary>
		/// Makes a copy of the instance
		/// </summary>
		public CDBConnectionParams Clone()
		{
			// Fields are copied directly rather than through the properties, so the engine and
			// library setters do not run and a custom provider survives the copy.
			CDBConnectionParams oClone = new CDBConnectionParams();

			oClone.m_sDatabaseId = this.m_sDatabaseId;
			oClone.m_sProvider = this.m_sProvider;
			oClone.m_sServer = this.m_sServer;
			oClone.m_sDatabaseName = this.m_sDatabaseName;
			oClone.m_sUserName = this.m_sUserName;
			oClone.m_sPassword = this.m_sPassword;
			oClone.m_eDatabaseEngine = this.m_eDatabaseEngine;
			oClone.m_eDatabaseLib = this.m_eDatabaseLib;
			oClone.m_sConnectionCheckQuery = m_sConnectionCheckQuery;
			oClone.m_nTimeOut = this.m_nTimeOut;
			oClone.m_nDefaultCommandTimeOut = this.m_nDefaultCommandTimeOut;
			oClone.m_nMinPoolSize = this.m_nMinPoolSize;
			oClone.m_nMaxPoolSize = this.m_nMaxPoolSize;
			oClone.m_bConnectionPooling = this.m_bConnectionPooling;
			oClone.m_bTempPoolingOff = this.m_bTempPoolingOff;
			// Hashtable.Clone is shallow. The clone gets its own table, so adding or removing keys
			// is independent, but the value objects are shared. A null table stays null in the
			// clone.
			if (this.m_htAdditionalParams != null)
				oClone.p_htAdditionalParams = (Hashtable)this.m_htAdditionalParams.Clone();

			return oClone;
		}


		// methods section ------------------------------------------------------
		#endregion
		#region protected methods
		/// <summary>
		/// Metoda ustawiająca driver bazy danych w zależności od silnika bazy
		/// </summary>
		/// <param name="i_eDatabaseEngine">Typ silnika bazy dancyh</param>
		protected static string SetProvider(EDatabaseEngine i_eDatabaseEngine)
		{
			// The provider name is only used by GetOleDbConnectionString.
			switch(i_eDatabaseEngine)
			{
			case EDatabaseEngine.MsSQL:
				return "SQLOLEDB";

			case EDatabaseEngine.Oracle:
				return "MSDAORA";
			
			/* Nie może być drivera dla standardowego silnika bazy danych, gdyż
			 * usunęłoby to 'niejednoznaczność' (podawałoby driver dla jednego z silników bazy)
			*/
			case EDatabaseEngine.Default:
				CUfxAssert.Impossible("DatabaseEngine Common");
				break;
			case EDatabaseEngine.Unspecified:
				CUfxAssert.Impossible("Niezdefioniowany DatabaseEngine");
				break;
			default:
				CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseEngine) z wartością({0})", i_eDatabaseEngine.ToString());
				break;
			}

			throw new CDatabaseException("CDatabaseLayerDefs", "GetParameterPrefix", CDatabaseException.EErrorCode.eUnspecifiedDatabaseEngine);
		}


		/// <summary>
		/// Zwraca string dla polaczenia typu SqlClient
		/// </summary>
		/// <returns></returns>
		protected string GetSqlConnectionString()
		{
			//producing connection string
			StringBuilder sbStringBuilder = new StringBuilder(1024);
			// The SqlClient string always carries these eight keys in this order, each ending with
			// ';'. With the defaults and Server "srv", database "db", user "u" and password "p" it
			// reads: Server=srv;Initial Catalog=db;User id=u;Password=p;Connection Timeout=10;Min
			// Pool Size=0;Max Pool Size=100;Pooling=True;
			sbStringBuilder.Append(def_sServerString);
			sbStringBuilder.Append(p_sServer);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sDatabaseString);
			sbStringBuilder.Append(p_sDatabaseName);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sUserNameString);
			sbStringBuilder.Append(p_sUserName);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sPasswordString);
			// Values are inserted without quoting, so they must not contain ';', or the rest would
			// be read as further keys.
			sbStringBuilder.Append(p_sPasswd);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sTimeOutString);
			sbStringBuilder.Append(p_nTimeOut);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sMinPoolSizeString);
			sbStringBuilder.Append(p_nMinPoolSize);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sMaxPoolSizeString);
			sbStringBuilder.Append(p_nMaxPoolSize);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sConnectionPooling);
			// A bool appends as True or False. The effective value is read, so a temporary
			// pooling-off yields Pooling=False.
			sbStringBuilder.Append(p_bPooling);
			sbStringBuilder.Append(def_sSeparatorString);

			// Additional parameters follow every fixed key.
			AppendAdditionalParams(sbStringBuilder);

			return sbStringBuilder.ToString();
		}

		/// <summary>
		/// metoda zwracająca string dla polaczenia typu OleDb
		/// </summary>
		/// <returns></returns>
		protected string GetOleDbConnectionString()
		{
			//producing connection string
			StringBuilder sbStringBuilder = new StringBuilder(1024);
			sbStringBuilder.Append(def_sProviderString);
			// The field is read directly, so the provider is whatever the last engine assignment
			// or p_sProvider set, whichever came later.
			sbStringBuilder.Append(m_sProvider);
			sbStringBuilder.Append(def_sSeparatorString);

			// OLE DB names the server with Data Source rather than Server.
			sbStringBuilder.Append(def_sOleDbServerString);
			sbStringBuilder.Append(m_sServer);
			sbStringBuilder.Append(def_sSeparatorString);

			// For Oracle, Initial Catalog is left out and only Data Source names the target.
			if( !(m_eDatabaseEngine == EDatabaseEngine.Oracle) )
			{
				sbStringBuilder.Append(def_sDatabaseString);
				sbStringBuilder.Append(p_sDatabaseName);
				sbStringBuilder.Append(def_sSeparatorString);
			}

			sbStringBuilder.Append(def_sUserNameString);
			sbStringBuilder.Append(p_sUserName);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sPasswordString);
			sbStringBuilder.Append(p_sPasswd);
			sbStringBuilder.Append(def_sSeparatorString);

			// No pool keys are written for OLE DB, so the pool sizes and pooling flags do not
			// apply here.
			sbStringBuilder.Append(def_sTimeOutString);
			sbStringBuilder.Append(p_nTimeOut);
			sbStringBuilder.Append(def_sSeparatorString);

			AppendAdditionalParams(sbStringBuilder);

			return sbStringBuilder.ToString();
		}

		/// <summary>
		/// metoda zwracająca string dla polaczenia Oracle
		/// </summary>
		/// <returns></returns>
		protected string GetOracleConnectionString()
		{
			//producing connection string
			StringBuilder sbStringBuilder = new StringBuilder(1024);
			// The Oracle string carries only Data Source, user and password, for example Data
			// Source=orcl;User id=u;Password=p; and database name, timeout and pool settings are
			// not emitted.
			sbStringBuilder.Append(def_sOracleDataSourceString);
			sbStringBuilder.Append(p_sServer);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sUserNameString);
			sbStringBuilder.Append(p_sUserName);
			sbStringBuilder.Append(def_sSeparatorString);

			sbStringBuilder.Append(def_sPasswordString);
			sbStringBuilder.Append(p_sPasswd);
			sbStringBuilder.Append(def_sSeparatorString);

			AppendAdditionalParams(sbStringBuilder);

			return sbStringBuilder.ToString();
		}

		/// <summary>
		/// Dodaje parametry do połaczenia
		/// </summary>
		/// <param name="io_sbConnString">string builder z peynym connection stringiem</param>
		private void AppendAdditionalParams(StringBuilder io_sbConnString)
		{
			CUfxAssert.IsNotNull(io_sbConnString);

			// With a null table nothing is added, and the string ends with the ';' after the last
			// fixed key.
			if (m_htAdditionalParams == null)
				return;

			// Hashtable enumeration order is unspecified, so additional keys may appear in a
			// different order than they were added.
			foreach(DictionaryEntry pair in m_htAdditionalParams)
			{
				io_sbConnString.Append(pair.Key);
				io_sbConnString.Append(" = ");
				// String values are wrapped in double quotes so a ';' inside them stays part of
				// the value. Other types go through ToString unquoted. Examples: key "A" with "x"
				// gives A = "x"; and key "B" with 5 gives B = 5;
				if (pair.Value is string)
					io_sbConnString.AppendFormat("\"{0}\"", pair.Value);
				else
					io_sbConnString.Append(pair.Value);
				io_sbConnString.Append(def_sSeparatorString);
			}
		}
		#endregion
	}
}
