using System;
using System.Text;
using System.Data;
using Telviro.Common.Base.CoreUtils;
using Telviro.Interfaces.Common.Database.DatabaseLayer;

namespace Telviro.Common.Database.DatabaseLayer
{
    /// <summary>
    /// Carries three SQL command containers, one each for UPDATE, INSERT and DELETE, all applied to
    /// the same DataTable.
    /// </summary>
    internal class CDataAccessParams_UpdateTable_Triple : CDataAccessParams_UpdateTableBase
    {
        private readonly CSQLCommandContainer m_oSQLUpdateCommandContainer;
        private readonly CSQLCommandContainer m_oSQLInsertCommandContainer;
        private readonly CSQLCommandContainer m_oSQLDeleteCommandContainer;

        public CDataAccessParams_UpdateTable_Triple(DataTable i_oDataTable, String i_sSQLUpdateCommand,
            String i_sSQLInsertCommand, string i_sSQLDeleteCommand)
            : base(i_oDataTable)
        {
            // Each command string gets its own container, kept in update, insert, delete order.
            m_oSQLUpdateCommandContainer = CreateCommandContainer(i_sSQLUpdateCommand);
            m_oSQLInsertCommandContainer = CreateCommandContainer(i_sSQLInsertCommand);
            m_oSQLDeleteCommandContainer = CreateCommandContainer(i_sSQLDeleteCommand);
        }

        public CDataAccessParams_UpdateTable_Triple(DataTable i_oDataTable, CSQLCommandContainer i_oSQLUpdateCommandContainer,
            CSQLCommandContainer i_oSQLInsertCommandContainer, CSQLCommandContainer i_oSQLDeleteCommandContainer) :
                base(i_oDataTable)
        {
            // Unlike the string overloads, these overloads assert every container before storing
            // it.
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);

            m_oSQLUpdateCommandContainer = i_oSQLUpdateCommandContainer;
            m_oSQLInsertCommandContainer = i_oSQLInsertCommandContainer;
            m_oSQLDeleteCommandContainer = i_oSQLDeleteCommandContainer;
        }

        public CDataAccessParams_UpdateTable_Triple(DataTable i_oDataTable, 
                                                    String i_sSQLUpdateCommand,
                                                    String i_sSQLInsertCommand, 
                                                    string i_sSQLDeleteCommand,
                                                    CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, 
                                                    CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
            : base(i_oDataTable, i_oRowUpdating, i_oRowUpdated)
        {
            m_oSQLUpdateCommandContainer = CreateCommandContainer(i_sSQLUpdateCommand);
            m_oSQLInsertCommandContainer = CreateCommandContainer(i_sSQLInsertCommand);
            m_oSQLDeleteCommandContainer = CreateCommandContainer(i_sSQLDeleteCommand);
        }

        public CDataAccessParams_UpdateTable_Triple(DataTable i_oDataTable, 
                                                    CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                                    CSQLCommandContainer i_oSQLInsertCommandContainer, 
                                                    CSQLCommandContainer i_oSQLDeleteCommandContainer,
                                                    CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                                    CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
            : base(i_oDataTable, i_oRowUpdating, i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);

            m_oSQLUpdateCommandContainer = i_oSQLUpdateCommandContainer;
            m_oSQLInsertCommandContainer = i_oSQLInsertCommandContainer;
            m_oSQLDeleteCommandContainer = i_oSQLDeleteCommandContainer;
        }

        internal override string ParametersLogDump()
        {
            // Returns null, not an empty string, when no container is set.
            if ((m_oSQLUpdateCommandContainer == null) && 
                (m_oSQLInsertCommandContainer == null) &&
                (m_oSQLDeleteCommandContainer == null))
            {
                return null;
            }
            else
            {
                StringBuilder result = new StringBuilder(200);

                // The flag records that an earlier section was written. A newline then goes only
                // between sections, never before the first. With only INSERT and DELETE set, the
                // output is "INSERT Command:\t...\nDELETE Command:\t...".
                bool bMessageLogged = false;

                if (m_oSQLUpdateCommandContainer != null)
                {
                    result.Append("UPDATE Command:\t");

                    result.Append(m_oSQLUpdateCommandContainer.ParametersLogDump());

                    bMessageLogged = true;
                }

                if (m_oSQLInsertCommandContainer != null)
                {
                    if (bMessageLogged)
                    {
                        result.Append("\n");
                    }
                    else
                    {
                        bMessageLogged = true;
                    }

                    result.Append("INSERT Command:\t");

                    result.Append(m_oSQLInsertCommandContainer.ParametersLogDump());
                }

                // DELETE is the last section, so the flag need not be updated here.
                if (m_oSQLDeleteCommandContainer != null)
                {
                    if (bMessageLogged)
                    {
                        result.Append("\n");

                    }

                    result.Append("DELETE Command:\t");

                    result.Append(m_oSQLDeleteCommandContainer.ParametersLogDump());
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// Each getter asserts its container is set before handing it out.
        /// </summary>
        public CSQLCommandContainer p_oSQLUpdateCommandContainer
        {
            get
            {
                CUfxAssert.IsNotNull(m_oSQLUpdateCommandContainer);
                return m_oSQLUpdateCommandContainer;
            }
        }

        public CSQLCommandContainer p_oSQLInsertCommandContainer
        {
            get
            {
                CUfxAssert.IsNotNull(m_oSQLInsertCommandContainer);
                return m_oSQLInsertCommandContainer;
            }
        }

        public CSQLCommandContainer p_oSQLDeleteCommandContainer
        {
            get
            {
                CUfxAssert.IsNotNull(m_oSQLDeleteCommandContainer);
                return m_oSQLDeleteCommandContainer;
            }
        }

        public override string GetSQLCommandText(CDBConnection i_dbcConnection)
        {
            // All three containers must be set, since each is used here without a null check.
            string sUpdateCommand = m_oSQLUpdateCommandContainer.GetSQLCommandText(i_dbcConnection);
            string sInsertCommand = m_oSQLInsertCommandContainer.GetSQLCommandText(i_dbcConnection);
            string sDeleteCommand = m_oSQLDeleteCommandContainer.GetSQLCommandText(i_dbcConnection);
            
            // The capacity is the three lengths plus 10, which covers the two newline separators.
            // For example, lengths 40, 50 and 30 give a capacity of 130.
            StringBuilder sCommandText = new StringBuilder(
                sUpdateCommand.Length + sInsertCommand.Length + sDeleteCommand.Length + 10);
            // The texts are joined in update, insert, delete order, with single newlines between
            // them.
            sCommandText.Append(sUpdateCommand);
            sCommandText.Append("\n");
            sCommandText.Append(sInsertCommand);
            sCommandText.Append("\n");
            sCommandText.Append(sDeleteCommand);

            return sCommandText.ToString();
        }

        public void AddParams(
            EDatabaseLib i_eDatabaseLib, 
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmUpdateCommand, 
            IDbCommand io_cmInsertCommand, 
            IDbCommand io_cmDeleteCommand)
        {
            // The commands are filled in place, so the caller's three IDbCommand objects receive
            // the parameters.
            CUfxAssert.IsNotNull(io_cmUpdateCommand);
            CUfxAssert.IsNotNull(io_cmInsertCommand);
            CUfxAssert.IsNotNull(io_cmDeleteCommand);
            CUfxAssert.IsNotNull(m_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(m_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(m_oSQLDeleteCommandContainer);

            // Each command gets parameters only from its matching container. Swapping arguments
            // would bind, for example, insert parameters to the update command.
            CDataAccessParamsBase.AddParams(i_eDatabaseLib, i_eDatabaseEngine, io_cmUpdateCommand, m_oSQLUpdateCommandContainer);
            CDataAccessParamsBase.AddParams(i_eDatabaseLib, i_eDatabaseEngine, io_cmInsertCommand, m_oSQLInsertCommandContainer);
            CDataAccessParamsBase.AddParams(i_eDatabaseLib, i_eDatabaseEngine, io_cmDeleteCommand, m_oSQLDeleteCommandContainer);
        }
    }
}
