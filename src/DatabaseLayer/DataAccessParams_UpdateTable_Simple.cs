/*
 * Describes a table update done with one SQL command. The base class keeps the DataTable and the
 * optional row-updating and row-updated handlers. This class keeps one command container, built
 * from SQL text or taken as given. The command text, the parameters added to a command and the
 * parameter log dump all come from that container.
 */
using System.Data;

using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Telviro.Common.Base.CoreUtils;

namespace Telviro.Common.Database.DatabaseLayer
{
  /// <summary>
  /// Parametry wywołania uaktualnienia tabeli jedną komendą
  /// </summary>
  internal class CDataAccessParams_UpdateTable_Simple : CDataAccessParams_UpdateTableBase
    {
    #region Construction
    public CDataAccessParams_UpdateTable_Simple(DataTable i_oDataTable, string i_sSQLCommand) : base(i_oDataTable)
      {
      // SQL text is turned into a container by CDataAccessParamsBase. The container overloads keep
      // the caller's object as it is.
      m_oSQLCommandContainer = CDataAccessParamsBase.CreateCommandContainer(i_sSQLCommand);
      }
    //-----------------------------------------------------------------------------
    public CDataAccessParams_UpdateTable_Simple(DataTable i_oDataTable, CSQLCommandContainer i_oSQLCommandContainer) : base(i_oDataTable)
      {
      CUfxAssert.IsNotNull(i_oSQLCommandContainer);
      m_oSQLCommandContainer = i_oSQLCommandContainer;
      }
    //-----------------------------------------------------------------------------
    public CDataAccessParams_UpdateTable_Simple(
      DataTable i_oDataTable
      , string i_sSQLCommand
      , CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating
      , CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated
      )
    : base(i_oDataTable, i_oRowUpdating, i_oRowUpdated)
      {
      m_oSQLCommandContainer = CDataAccessParamsBase.CreateCommandContainer(i_sSQLCommand);
      }
    //-----------------------------------------------------------------------------
    public CDataAccessParams_UpdateTable_Simple(
      DataTable i_oDataTable
      , CSQLCommandContainer i_oSQLCommandContainer
      , CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating
      , CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated
      )
    : base(i_oDataTable, i_oRowUpdating, i_oRowUpdated)
      {
      CUfxAssert.IsNotNull(i_oSQLCommandContainer);
      m_oSQLCommandContainer = i_oSQLCommandContainer;
      }
    #endregion Construction

    #region Implementation
    internal override string ParametersLogDump()
      {
      // Returns null instead of asserting when no container is held.
      if (m_oSQLCommandContainer == null)
        return null;
      else
        return m_oSQLCommandContainer.ParametersLogDump();
      }
    #endregion Implementation

    #region Interface
    public CSQLCommandContainer p_oSQLCommandContainer
      {
      get
        {
        // Asserts before returning, whereas GetSQLCommandText and ParametersLogDump use the field
        // directly.
        CUfxAssert.IsNotNull(m_oSQLCommandContainer);
        return m_oSQLCommandContainer;
        }
      }
    //-----------------------------------------------------------------------------
    public override string GetSQLCommandText(CDBConnection i_dbcConnection)
      {
      // The connection is handed to the container, and the container produces the text.
      return m_oSQLCommandContainer.GetSQLCommandText(i_dbcConnection);
      }
    //-----------------------------------------------------------------------------
    public void AddParams(EDatabaseLib i_eDatabaseLib, EDatabaseEngine i_eDatabaseEngine, IDbCommand io_cmCommand)
      {
      CUfxAssert.IsNotNull(io_cmCommand);
      CUfxAssert.IsNotNull(m_oSQLCommandContainer);
      // The container's parameters are added to the passed command for the given library and
      // engine.
      CDataAccessParamsBase.AddParams(i_eDatabaseLib, i_eDatabaseEngine, io_cmCommand, m_oSQLCommandContainer);
      }
    #endregion Interface
    #region Fields
    /// <summary>
    /// Each constructor sets this once, so an instance always describes the same command.
    /// </summary>
    readonly CSQLCommandContainer m_oSQLCommandContainer;
    #endregion Fields
    }
}
