namespace Telviro.Common.Database.DatabaseLayer {
	using System;
	using System.Data;
	using System.Data.OleDb;

	using Telviro.Common.Base.BasicTypes;
	using Telviro.Common.Base.CoreUtils;

	using Telviro.Interfaces.Common.Database.DatabaseLayer;


	/// <summary> Klasa przechowuje informacje o parametrze wykonującym
	///           instrukcję SQL.
	/// </summary>
	public class CSQLCommandParameter {
		/// <summary> Typ danych parametru. </summary>
		protected DbType m_eDBType;
		/// <summary> Typ parametru. </summary>
		protected ParameterDirection m_eDirection;
		/// <summary> Czy parametr ma prawo przyjąć wartość NULL. </summary>
		protected bool m_bIsNullable;
		/// <summary> Nazwa parametru. </summary>
		protected string m_sParameterName;
		/// <summary>
		/// Name of the DataRow column this parameter maps to. Only the source-column constructors
		/// set it.
		/// </summary>
		protected string m_sSourceColumn;
		protected DataRowVersion m_eSourceVersion;
		/// <summary> Wartość parametru. </summary>
		protected object m_oValue;
		/// <summary> Maksymalna ilość cyfr liczby. </summary>
		protected byte m_nPrecision;
		/// <summary> Ilość miejsc po przecinku. </summary>
		protected byte m_nScale;
		/// <summary> Rozmiar parametru w bajtach. </summary>
		protected int m_nSize;


		/// <summary> Konstruktor obiektu klasy CSQLCommandParameter.
		/// </summary>
		/// <remarks> Parametr ma typ direction Input.
		/// </remarks>
		/// <param name="i_sParameterName"> nazwa parametru. </param>
		/// <param name="i_eDBType"> typ danych parametru. </param>
		/// <param name="i_nSize"> rozmiar danych parametru (w bajtach). </param>
		public CSQLCommandParameter(string i_sParameterName,
			DbType i_eDBType,
			int i_nSize) {
			// The name must be non-empty. ReplaceParameterPrefix asserts the same when the name
			// gets prefixed.
			CUfxAssert.StringNotEmpty(i_sParameterName);

			m_eDBType = i_eDBType;
			m_eDirection = ParameterDirection.Input;
			m_sParameterName = i_sParameterName;
			m_nSize = i_nSize;
		}

		/// <summary> Konstruktor obiektu klasy CSQLCommandParameter. </summary>
		/// <remarks> Parametr ma typ direction Input. </remarks>
		/// <param name="i_sParameterName"> nazwa parametru. </param>
		/// <param name="i_eDBType"> typ danych parametru. </param>
		/// <param name="i_nSize"> rozmiar danych parametru (w bajtach). </param>
		public CSQLCommandParameter(string i_sParameterName,
			DbType i_eDBType, int i_nSize, string i_sSourceColumn) {
			// The value stays null here rather than DBNull.Value, so LogDump reports it as "is
			// null".
			m_eDBType = i_eDBType;
			m_eDirection = ParameterDirection.Input;
			m_sParameterName = i_sParameterName;
			m_sSourceColumn = i_sSourceColumn;
			m_nSize = i_nSize;
		}


		/// <summary> Konstruktor obiektu klasy CSQLCommandParameter. </summary>
		/// <param name="i_sParameterName"> nazwa parametru. </param>
		/// <param name="i_eDBType"> typ danych parametru. </param>
		/// <param name="i_eDirection"> typ parametru. </param>
		/// <param name="i_nSize"> rozmiar danych parametru (w bajtach). </param>
		public CSQLCommandParameter(string i_sParameterName,
			DbType i_eDBType,
			ParameterDirection i_eDirection,
			int i_nSize,
			string i_sSourceColumn) {
			m_eDBType = i_eDBType;
			m_eDirection = i_eDirection;
			m_sParameterName = i_sParameterName;
			m_sSourceColumn = i_sSourceColumn;
			m_nSize = i_nSize;
		}

		/// <summary> Konstruktor obiektu klasy CSQLCommandParameter.
		/// </summary>
		/// <param name="i_oParam"></param>
		public CSQLCommandParameter(CSQLCommandParameter i_oParam) {
			// Copies every field, but m_oValue is copied as a reference. A mutable value such as
			// an array is therefore shared with the source.
			CUfxAssert.IsNotNull(i_oParam);
			m_eDBType = i_oParam.m_eDBType;
			m_eDirection = i_oParam.m_eDirection;
			m_sParameterName = i_oParam.m_sParameterName;
			m_sSourceColumn = i_oParam.m_sSourceColumn;
			m_eSourceVersion = i_oParam.m_eSourceVersion;
			m_oValue = i_oParam.m_oValue;
			m_nPrecision = i_oParam.m_nPrecision;
			m_nScale = i_oParam.m_nScale;
			m_nSize = i_oParam.m_nSize;
			m_bIsNullable = i_oParam.m_bIsNullable;
		}

		/// <summary> Typ danych parametru. </summary>
		public DbType p_eDBType {
			get {
				return m_eDBType;
			}
			set {
				m_eDBType = value;
			}
		}
		/// <summary> Typ parametru. </summary>
		public ParameterDirection p_eDirection {
			get {
				return m_eDirection;
			}
			set {
				m_eDirection = value;
			}
		}
		/// <summary> Czy parametr ma prawo przyjąć wartość NULL. </summary>
		public bool p_bIsNullable {
			get {
				return m_bIsNullable;
			}
			set {
				m_bIsNullable = value;
			}
		}
		/// <summary> Nazwa parametru. </summary>
		public string p_sParameterName {
			get {
				return m_sParameterName;
			}
			set {
				m_sParameterName = value;
			}
		}
		public string p_sSourceColumn {
			get {
				return m_sSourceColumn;
			}
			set {
				m_sSourceColumn = value;
			}
		}
		public DataRowVersion p_eSourceVersion {
			get {
				return m_eSourceVersion;
			}
			set {
				m_eSourceVersion = value;
			}
		}
		/// <summary> Wartość parametru. </summary>
		public object p_oValue {
			get {
				return m_oValue;
			}
			set {
				m_oValue = value;
			}
		}
		/// <summary> Maksymalna ilość cyfr liczby. </summary>
		public byte p_nPrecision {
			get {
				return m_nPrecision;
			}
			set {
				m_nPrecision = value;
			}
		}
		/// <summary> Ilość miejsc po przecinku. </summary>
		public byte p_nScale {
			get {
				return m_nScale;
			}
			set {
				m_nScale = value;
			}
		}
		/// <summary> Rozmiar danych parametru (w bajtach). </summary>
		public int p_nSize {
			get {
				return m_nSize;
			}
			set {
				m_nSize = value;
			}
		}

		/// <summary> Zwraca nazwę parametru poprzedzoną prefiksem w zwiążku
		///           z używanym silnikiem bazy danych i typem instrukcji SQL.
		/// </summary>
		internal string GetPrefixedName(EDatabaseEngine i_eDatabaseEngine,
			CommandType i_eCmdType) {
			// This uses the name prefix, not the SQL-text prefix. For Oracle the name gets ""
			// while the command text uses ":".
			return ReplaceParameterPrefix(i_eDatabaseEngine, i_eCmdType,
				m_sParameterName);
		}

		/// <summary> Tekst parametru używany do logowania. </summary>
		/// <returns></returns>
		internal string LogDump() {
			// Only a null value gives this text. DBNull.Value formats as empty, e.g. "@nId()".
			if(m_oValue == null) {
				return m_sParameterName + " is null";
			}
			// The value is formatted with the current culture, e.g. "@nId(42)".
			return String.Format("{0}({1})", m_sParameterName, m_oValue);
		}

		private static string ReplaceParameterPrefix(EDatabaseEngine i_eDatabaseEngine,
			CommandType i_eCmdType, string i_sParameterName) {
			CUfxAssert.StringNotEmpty(i_sParameterName);
			string sPrefix =
				CDatabaseLayerDefs.GetParameterPrefix(i_eDatabaseEngine,
				(i_eCmdType == CommandType.StoredProcedure));
			// An "@" prefix means the name is already in engine form. Any other prefix replaces
			// every "@" in the name, e.g. "@a@b" with "" gives "ab".
			if(sPrefix == "@") {
				return i_sParameterName;
			}
			string sPrefixedName = i_sParameterName.Replace("@", sPrefix);
			return sPrefixedName;
		}
	}//end of class CSQLCommandParameter


	/// <summary> Klasa reprezentuje parametr instrukcji SQL </summary>
	public class CSQLCommandParameter_Int16 : CSQLCommandParameter {
		public CSQLCommandParameter_Int16(string i_sParameterName) :
			base(i_sParameterName, DbType.Int16, 2) {
			// The value-less constructors of the typed parameters set DBNull.Value, so SQL NULL is
			// sent until a value is assigned. The source-column constructors leave the value null.
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_Int16(string i_sParameterName,
				short i_nParameterValue)
			: base(i_sParameterName, DbType.Int16, 2) {
			p_oValue = i_nParameterValue;
		}

		public CSQLCommandParameter_Int16(string i_sParameterName,
				string i_sSourceColumn)
			: base(i_sParameterName, DbType.Int16, 2, i_sSourceColumn) {
		}

		/// <summary>
		/// Taking the concrete type keeps the subclass when a parameter is copied.
		/// </summary>
		public CSQLCommandParameter_Int16(CSQLCommandParameter_Int16 i_oParam) :
			base(i_oParam) {
		}
	}//end of class CSQLCommandParameter_Int16


	/// <summary> Klasa reprezentuje parametr instrukcji SQL </summary>
	public class CSQLCommandParameter_Int32 : CSQLCommandParameter {
		/// <summary>
		/// 32-bit integer parameter with a fixed size of 4.
		/// </summary>
		public CSQLCommandParameter_Int32(string i_sParameterName) :
			base(i_sParameterName, DbType.Int32, 4) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_Int32(string i_sParameterName,
				int i_nParameterValue)
			: base(i_sParameterName, DbType.Int32, 4) {
			p_oValue = i_nParameterValue;
		}

		public CSQLCommandParameter_Int32(string i_sParameterName,
				string i_sSourceColumn)
			: base(i_sParameterName, DbType.Int32, 4, i_sSourceColumn) {
		}

		public CSQLCommandParameter_Int32(CSQLCommandParameter_Int32 i_oParam) :
			base(i_oParam) {
		}
	}//end of class CSQLCommandParameter_Int32


	/// <summary> Klasa reprezentuje parametr instrukcji SQL </summary>
	public class CSQLCommandParameter_Int64 : CSQLCommandParameter {
		/// <summary>
		/// 64-bit integer parameter with a fixed size of 8.
		/// </summary>
		public CSQLCommandParameter_Int64(string i_sParameterName) :
			base(i_sParameterName, DbType.Int64, 8) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_Int64(string i_sParameterName,
				long i_nParameterValue)
			: base(i_sParameterName, DbType.Int64, 8) {
			p_oValue = i_nParameterValue;
		}

		public CSQLCommandParameter_Int64(string i_sParameterName,
				string i_sSourceColumn)
			: base(i_sParameterName, DbType.Int64, 8, i_sSourceColumn) {
		}

		public CSQLCommandParameter_Int64(CSQLCommandParameter_Int64 i_oParam) :
			base(i_oParam) {
		}
	}//end of class CSQLCommandParameter_Int64


	/// <summary>
	/// Unicode variable-length string parameter whose size comes from the caller.
	/// </summary>
	public class CSQLCommandParameter_String : CSQLCommandParameter {
		public CSQLCommandParameter_String(string i_sParameterName,
				int i_nSize)
			: base(i_sParameterName, DbType.String, i_nSize) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_String(string i_sParameterName,
				string i_sParameterValue, int i_nSize) :
			base(i_sParameterName, DbType.String, i_nSize) {
			// Only null maps to DBNull.Value, and an empty string is sent as it is. The object
			// cast gives both branches of the conditional one type.
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}

		public CSQLCommandParameter_String(string i_sParameterName,
				int i_nSize, string i_sSourceColumn)
			: base(i_sParameterName, DbType.String, i_nSize, i_sSourceColumn) {
		}

		public CSQLCommandParameter_String(CSQLCommandParameter_String i_oParam) :
			base(i_oParam) {
		}

		/// <summary> Ustawia wartość parametru. </summary>
		/// <param name="i_sParameterValue"> wartość parametru. </param>
		public void SetValue(string i_sParameterValue) {
			// Same null-to-DBNull rule as the value constructor, so a reused parameter can be
			// reset to NULL.
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}
	}//end of class CSQLCommandParameter_String



	/// <summary>
	/// Unicode fixed-length string parameter whose size comes from the caller.
	/// </summary>
	public class CSQLCommandParameter_StringFixedLength : CSQLCommandParameter {
		public CSQLCommandParameter_StringFixedLength(string i_sParameterName,
				int i_nSize)
			: base(i_sParameterName, DbType.StringFixedLength, i_nSize) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_StringFixedLength(string i_sParameterName,
			string i_sParameterValue, int i_nSize) :
			base(i_sParameterName, DbType.StringFixedLength, i_nSize) {
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}

		public CSQLCommandParameter_StringFixedLength(string i_sParameterName,
				int i_nSize, string i_sSourceColumn)
			: base(i_sParameterName, DbType.StringFixedLength, i_nSize, i_sSourceColumn) {
		}

		public CSQLCommandParameter_StringFixedLength(
				CSQLCommandParameter_StringFixedLength i_oParam)
			: base(i_oParam) {
		}

		/// <summary> Ustawia wartość parametru. </summary>
		/// <param name="i_sParameterValue"> wartość parametru. </param>
		public void SetValue(string i_sParameterValue) {
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}
	}//end of class CSQLCommandParameter_StringFixedLength


	/// <summary>
	/// ANSI variable-length string parameter whose size comes from the caller.
	/// </summary>
	public class CSQLCommandParameter_AnsiString : CSQLCommandParameter {
		public CSQLCommandParameter_AnsiString(string i_sParameterName,
				int i_nSize)
			: base(i_sParameterName, DbType.AnsiString, i_nSize) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_AnsiString(string i_sParameterName,
			string i_sParameterValue, int i_nSize) :
			base(i_sParameterName, DbType.AnsiString, i_nSize) {
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}

		public CSQLCommandParameter_AnsiString(string i_sParameterName,
				int i_nSize, string i_sSourceColumn)
			: base(i_sParameterName, DbType.AnsiString, i_nSize, i_sSourceColumn) {
		}

		public CSQLCommandParameter_AnsiString(
				CSQLCommandParameter_AnsiString i_oParam)
			: base(i_oParam) {
		}

		/// <summary> Ustawia wartość parametru. </summary>
		/// <param name="i_sParameterValue"> wartość parametru. </param>
		public void SetValue(string i_sParameterValue) {
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}
	}//end of class CSQLCommandParameter_AnsiString


	/// <summary>
	/// ANSI fixed-length string parameter whose size comes from the caller.
	/// </summary>
	public class CSQLCommandParameter_AnsiStringFixedLength :
		CSQLCommandParameter {
		public CSQLCommandParameter_AnsiStringFixedLength(
				string i_sParameterName, int i_nSize)
			: base(i_sParameterName, DbType.AnsiStringFixedLength, i_nSize) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_AnsiStringFixedLength(
			string i_sParameterName, string i_sParameterValue, int i_nSize) :
			base(i_sParameterName, DbType.AnsiStringFixedLength, i_nSize) {
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}

		public CSQLCommandParameter_AnsiStringFixedLength(
				string i_sParameterName, int i_nSize, string i_sSourceColumn)
			: base(i_sParameterName, DbType.AnsiStringFixedLength, i_nSize, 
			i_sSourceColumn) {
		}

		public CSQLCommandParameter_AnsiStringFixedLength(
				CSQLCommandParameter_AnsiStringFixedLength i_oParam)
			: base(i_oParam) {
		}

		/// <summary> Ustawia wartość parametru. </summary>
		/// <param name="i_sParameterValue"> wartość parametru. </param>
		public void SetValue(string i_sParameterValue) {
			p_oValue = i_sParameterValue == null ? (object)DBNull.Value : i_sParameterValue;
		}
	}//end of class CSQLCommandParameter_AnsiStringFixedLength


	/// <summary> Klasa reprezentuje parametr instrukcji SQL </summary>
	public class CSQLCommandParameter_Date : CSQLCommandParameter {
		/// <summary>
		/// Date parameter with a fixed size of 4. The DateTime value is passed as it is, including
		/// any time part.
		/// </summary>
		public CSQLCommandParameter_Date(string i_sParameterName) :
			base(i_sParameterName, DbType.Date, 4) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_Date(string i_sParameterName,
				DateTime i_tmParameterValue)
			: base(i_sParameterName, DbType.Date, 4) {
			p_oValue = i_tmParameterValue;
		}

		public CSQLCommandParameter_Date(string i_sParameterName,
				string i_sSourceColumn)
			: base(i_sParameterName, DbType.Date, 4, i_sSourceColumn) {
		}

		public CSQLCommandParameter_Date(CSQLCommandParameter_Date i_oParam) :
			base(i_oParam) {
		}
	}//end of class CSQLCommandParameter_Date


	/// <summary> Klasa reprezentuje parametr instrukcji SQL </summary>
	public class CSQLCommandParameter_DateTime : CSQLCommandParameter {
		/// <summary>
		/// DateTime parameter with a fixed size of 8.
		/// </summary>
		public CSQLCommandParameter_DateTime(string i_sParameterName) :
			base(i_sParameterName, DbType.DateTime, 8) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_DateTime(string i_sParameterName,
				DateTime i_tmParameterValue)
			: base(i_sParameterName, DbType.DateTime, 8) {
			p_oValue = i_tmParameterValue;
		}

		public CSQLCommandParameter_DateTime(string i_sParameterName,
				string i_sSourceColumn)
			: base(i_sParameterName, DbType.DateTime, 8, i_sSourceColumn) {
		}

		public CSQLCommandParameter_DateTime(CSQLCommandParameter_DateTime i_oParam) :
			base(i_oParam) {
		}
	}//end of class CSQLCommandParameter_DateTime


	/// <summary> Klasa reprezentuje parametr instrukcji SQL </summary>
	public class CSQLCommandParameter_Decimal : CSQLCommandParameter {
		/// <summary>
		/// Decimal parameter with a fixed size of 8. Precision and scale stay 0 unless set through
		/// p_nPrecision and p_nScale.
		/// </summary>
		public CSQLCommandParameter_Decimal(string i_sParameterName) :
			base(i_sParameterName, DbType.Decimal, 8) {
			p_oValue = DBNull.Value;
		}

		public CSQLCommandParameter_Decimal(string i_sParameterName,
				decimal i_nParameterValue)
			: base(i_sParameterName, DbType.Decimal, 8) {
			p_oValue = i_nParameterValue;
		}

		public CSQLCommandParameter_Decimal(string i_sParameterName,
				string i_sSourceColumn)
			: base(i_sParameterName, DbType.Decimal, 8, i_sSourceColumn) {
		}

		public CSQLCommandParameter_Decimal(CSQLCommandParameter_Decimal i_oParam) :
			base(i_oParam) {
		}
	}//end of class CSQLCommandParameter_Decimal
}
