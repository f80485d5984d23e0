/*
 * Wraps one SQL command container as data-access parameters, and forwards command text lookup,
 * parameter binding and log dumps to it. The container comes either ready-made or from raw SQL
 * text through CreateCommandContainer. It is stored in a readonly field, so it stays the same for
 * the object's life.
 */
namespace Telviro.Common.Database.DatabaseLayer {
	using System.Data;

	using Telviro.Common.Base.CoreUtils;

	using Telviro.Interfaces.Common.Database.DatabaseLayer;


	internal class CDataAccessParams_Simple : CDataAccessParamsBase {
		private readonly CSQLCommandContainer m_oSQLCommandContainer;


		public
		CDataAccessParams_Simple(string i_sSQLCommand)
		{
			m_oSQLCommandContainer = CreateCommandContainer(i_sSQLCommand);
		}

		public
		CDataAccessParams_Simple(CSQLCommandContainer i_oSQLCommandContainer)
		{
			CUfxAssert.IsNotNull(i_oSQLCommandContainer);
			m_oSQLCommandContainer = i_oSQLCommandContainer;
		}

		internal override string ParametersLogDump() {
			// If no container is set, this returns null instead of throwing, so a caller building
			// a log message just gets no parameter text.
			if(m_oSQLCommandContainer == null) {
				return null;
			}

			return m_oSQLCommandContainer.ParametersLogDump();
		}

		public CSQLCommandContainer p_oSQLCommandContainer {
			get {
				CUfxAssert.IsNotNull(m_oSQLCommandContainer);
				return m_oSQLCommandContainer;
			}
		}

		public override string
		GetSQLCommandText(CDBConnection i_dbcConnection) {

			return m_oSQLCommandContainer.GetSQLCommandText(i_dbcConnection);
		}

		///<summary> Dodaj parametr SQL do obiektu polecenia </summary>
		public void AddParams(
				EDatabaseLib i_eDatabaseLib,
				EDatabaseEngine i_eDatabaseEngine,
				IDbCommand io_cmCommand)
		{
			// AddParams and UpdateParams both pass the held container to the base overloads of the
			// same name, together with the library and engine values that decide how the command's
			// parameters are written.
			AddParams(i_eDatabaseLib, i_eDatabaseEngine, io_cmCommand,
				m_oSQLCommandContainer);
		}

		public void UpdateParams(
				EDatabaseLib i_eDatabaseLib,
				EDatabaseEngine i_eDatabaseEngine,
				IDbCommand io_cmCommand)
		{
			UpdateParams(i_eDatabaseLib, i_eDatabaseEngine, io_cmCommand,
				m_oSQLCommandContainer);
		}
	}//end of class CDataAccessParams_Simple
}
