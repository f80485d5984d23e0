namespace Telviro.Common.Database.DatabaseLayer {
	using System.Collections;

	using Telviro.Common.Base.CoreUtils;


	/// <summary>
	/// Holds one default set of connection params (null id) plus extra sets keyed by p_sDatabaseId.
	/// Entries are only ever added; none is replaced or removed.
	/// </summary>
	internal class CDBConnectionParamsDictionary {
		/// <summary> Słownik parametrów połączeń do różnych baz danych posiadających
		/// instancje na tej samej maszynie (serwerze) co bieżąca instancja
		/// bazy danych. </summary>
		/// <remarks> Wartość tej zmiennej jest obiektu klasy CDBConnectionParams. Kluczem
		/// jest p_sDatabaseId tego obiektu. </remarks>
		private readonly Hashtable m_htConnectionParams = new Hashtable(2);

		/// <summary> Parametry połączenia do domyślnej instancji bazy danych,
		/// domyślnej to takiej, która została ustawiona za pomocą metod CDBConnection
		/// o parametrze p_sDatabaseId o wartości Nothing, bądź metod bez tego
		/// parametru. Parametry połączeń do pozostałych instancji bazy danych
		/// znajdują się w zmiennej m_htConnectionParams. </summary>
		private CDBConnectionParams m_oDefaultConnectionParams;

		internal void
		SetDefaultConnectionParams(CDBConnectionParams i_oDefaultConnectionParams)
		{
			CUfxAssert.IsNotNull(i_oDefaultConnectionParams);

			string sDatabaseId = i_oDefaultConnectionParams.p_sDatabaseId;
			CUfxAssert.IsNull(sDatabaseId,
				"Domyślne parametry połączenia do bazy danych mają podany identyfikator instancji ({0})",
				sDatabaseId);
			// Domyślne parametry połączenie trzeba ustawić wyłacznie raz
			if(m_oDefaultConnectionParams != null || sDatabaseId != null) {
				return;
			}
			m_oDefaultConnectionParams = i_oDefaultConnectionParams;
		}//end of method SetDefaultConnectionParams

		internal void
		SetInstanceConnectionParams(CDBConnectionParams i_oConnectionParams) {
			CUfxAssert.IsNotNull(i_oConnectionParams);

			string sDatabaseId = i_oConnectionParams.p_sDatabaseId;
			CUfxAssert.StringNotEmpty(sDatabaseId,
				"Dodatkowe parametry połączenia do bazy danych nie mają podanego identyfikatora instancji");
			// A null id is never used as a key, so the call has no effect.
			if(sDatabaseId == null) {
				return;
			}
			// Dodajemy parametry do kolekcji wyłącznie raz
			bool bContainsKey = m_htConnectionParams.ContainsKey(sDatabaseId);
			// A duplicate id keeps the first params. Hashtable.Add throws on an existing key, so
			// this check has to come before Add.
			if(bContainsKey) {
				return;
			}

			m_htConnectionParams.Add(sDatabaseId, i_oConnectionParams);
		}//end of method SetInstanceConnectionParams


		internal CDBConnectionParams p_oDefaultConnectionParams {
			get {
				CUfxAssert.IsNotNull(m_oDefaultConnectionParams,
					"Parametry domyślnego połączenia do bazy danych nie zostały ustawione");
				return m_oDefaultConnectionParams;
			}
		}//end of property p_oDefaultConnectionParams


		/// <summary> Stworz kopie glebokie obiektu CDBConnectionParam
		///	ktory jest identyfikowany przez parametr i_sDatabaseId. </summary>
		internal CDBConnectionParams
		CloneConnectionParams(string i_sDatabaseId) {
			CDBConnectionParams oConnectionParams =
				FindConnectionParams(i_sDatabaseId,
					"CloneConnectionParams");
			// Callers get the result of Clone, not the stored instance.
			return oConnectionParams.Clone();
		}//end of method CloneConnectionParams

		internal void
		SetTempPoolingOff(
				CDBConnectionParams i_oConnectionParams,
				bool i_bSetTempPoolingOff)
		{
			CUfxAssert.IsNotNull(i_oConnectionParams);

			string sDatabaseId = i_oConnectionParams.p_sDatabaseId;
			// The flag is set on the stored entry found by the passed params' id, not on
			// i_oConnectionParams itself. A null id targets the default set.
			CDBConnectionParams oConnExisting =
				FindConnectionParams(sDatabaseId, "SetTempPoolingOff");
			oConnExisting.p_bTempPoolingOff = i_bSetTempPoolingOff;

			return;
		}//end of method SetTempPoolingOff

		/// <summary> Zwraca obiekt klasy CDBConnectionParams identyfikowany przez
		///           parametr i_sDatabaseId. </summary>
		internal CDBConnectionParams
		FindConnectionParams(string i_sDatabaseId, string i_sMethodName) {
			// Pobierz parametry połączenia do bazy danych
			if(i_sDatabaseId == null) { // Domyślne parametry połączenia
				// A null id means the default set. If the default set or the id is missing, this
				// throws eUnspecifiedConnectionParameters, naming i_sMethodName as the failing
				// method.
				if(m_oDefaultConnectionParams == null) {
					throw new CDatabaseException("CDBConnectionParamsDictionary",
						i_sMethodName,
						CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
				}
				return m_oDefaultConnectionParams;
			}
			// Parametry połączenia do danej instancji bazy danych
			bool bInDic = m_htConnectionParams.ContainsKey(i_sDatabaseId);
			if(!bInDic) {
				throw new CDatabaseException("CDBConnectionParamsDictionary",
					i_sMethodName,
					CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
			}
			CDBConnectionParams oConnectionParams =
				(CDBConnectionParams)m_htConnectionParams[i_sDatabaseId];
			CUfxAssert.IsNotNull(oConnectionParams);
			// A null stored value is reported the same way as a missing id.
			if(oConnectionParams == null) {
				throw new CDatabaseException("CDBConnectionParamsDictionary",
					i_sMethodName,
					CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
			}
			return oConnectionParams;
		}//end of method FindConnectionParams
	}
}
