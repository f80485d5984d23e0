/*
 * Builds ADO.NET commands from a CSQLCommandContainer and reads results back into it for the
 * SqlClient, OracleClient and OleDb providers. AddParams first copies command text, type and
 * timeout onto the command. It then clears the command's parameters and adds one provider-specific
 * parameter per container entry, each named through GetPrefixedName. After execution, UpdateParams
 * looks up those same prefixed names on the command and copies their values back into the
 * container's parameter objects, so both calls need the same lib, engine and container. Derived
 * classes supply the SQL text and a log dump through the abstract members.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Telviro.Common.Base.CoreUtils;
using System.Data.OracleClient;
using Telviro.Common.Base.Utils;
using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Telviro.Common.Base.BasicTypes;

namespace Telviro.Common.Database.DatabaseLayer
{
    /// <summary>
    /// Base for objects that describe one database operation; the base itself holds no fields, and
    /// every command-building helper is static and takes the command and container as arguments.
    /// </summary>
    internal abstract class CDataAccessParamsBase
    {
        #region Abstract methods members

        /// <summary>
        /// Each derived class returns the SQL text it wants run on the given connection.
        /// </summary>
        public abstract string GetSQLCommandText(CDBConnection i_dbcConnection);

        #endregion

        #region Internal methods members

        /// <summary>
        /// Produces a text form of the operation's parameters for logging; each subclass decides
        /// the format.
        /// </summary>
        internal abstract string ParametersLogDump();

        #endregion Internal methods members

        #region Protected static methods members


        /// <summary>
        /// Wraps a single SQL string into a container stored under EDatabaseEngine.Default, which
        /// is the engine AddSQLCommandText falls back to when a lookup for the actual engine yields
        /// no text.
        /// </summary>
        protected static CSQLCommandContainer CreateCommandContainer(string i_sSQLCommand)
        {
            // A null or empty command text is rejected here, before any container is created.
            CUfxAssert.StringNotEmpty(i_sSQLCommand);
            CSQLCommandContainer sqlCommandContainer = new CSQLCommandContainer();
            sqlCommandContainer.AddSQLCommandText(EDatabaseEngine.Default, i_sSQLCommand);

            return sqlCommandContainer;
        }

        #endregion

        #region Protected methods members

        protected CDataAccessParamsBase()
        {
            // nothing
        }

        #endregion Protected methods members

        #region Protected static methods members

        /// <summary>
        /// Pokud je i_i_oSQLCommandContainer prazdny není doleitý agument i_eDatabaseEngine
        /// </summary>
        protected static void AddParams(
            EDatabaseLib i_eDatabaseLib, 
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);

            // Text, type and timeout are set first, then the parameter list is rebuilt; both steps
            // read the same container, so the command type used for naming parameters matches the
            // one set on the command.
            AddSQLCommandText(i_eDatabaseLib, i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer);
            AddSQLCommandParameters(i_eDatabaseLib, i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer);
        }

        /// <summary>
        /// Pokud je i_i_oSQLCommandContainer prazdny není doleitý agument i_eDatabaseEngine
        /// </summary>
        protected static void UpdateParams(
            EDatabaseLib i_eDatabaseLib, 
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);

            //2004.03.23 zmena CSQLCommandParameterCollection na ArrayList
            ArrayList arrSQLCommandParameterCollection = i_oSQLCommandContainer.GetSQLCommandParameterCollection();
            // Stays true only when the switch reaches one of the three known providers; otherwise,
            // if the assert returns, the method ends by throwing a CDatabaseException with
            // eUnspecifiedDatabaseLib.
            bool bLibIsOk = true;

            // The lib decides which concrete parameter type each lookup result is cast to, so it
            // must be the same lib that was passed to AddParams for this command.
            switch (i_eDatabaseLib)
            {
                case EDatabaseLib.SqlClient:
                    UpdateSQLCommandParametersContainer_MsSQL(i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer.p_eCommandType, arrSQLCommandParameterCollection);
                    break;
                case EDatabaseLib.OracleClient:
                    UpdateSQLCommandParametersContainer_Oracle(i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer.p_eCommandType, arrSQLCommandParameterCollection);
                    break;
                case EDatabaseLib.OleDb:
                    UpdateSQLCommandParametersContainer_OLEDB(i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer.p_eCommandType, arrSQLCommandParameterCollection);
                    break;
                case EDatabaseLib.Unspecified:
                    bLibIsOk = false;
                    CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
                    break;
                default:
                    bLibIsOk = false;
                    CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})",
                        i_eDatabaseLib.ToString());
                    break;
            }//switch(i_eDatabaseLib)

            if (!bLibIsOk)
            {
                throw new CDatabaseException(
                    "CExecutionParamsBase",
                    "UpdateSQLCommandParametersContainer",
                    CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
            }
        }
        #endregion Protected methods members

        #region Private static methods members

        private static void AddSQLCommandText(
            EDatabaseLib i_eDatabaseLib, 
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CSQLCommandContainer i_oSQLCommandContainer)
        {
            // Any failure is logged through CDBConnection and rethrown with throw; so the caller
            // still gets the original exception and stack trace.
            try
            {
                CUfxAssert.IsNotNull(io_cmCommand);
                CUfxAssert.IsNotNull(i_oSQLCommandContainer);

                // The text stored for this specific engine is tried first; if that lookup yields
                // null or empty, the Default-engine text is used, which is where
                // CreateCommandContainer puts its single string.
                string sCommandText = i_oSQLCommandContainer.GetSQLCommandText(i_eDatabaseLib, i_eDatabaseEngine);
                if(CStringExt.IsNullOrEmpty(sCommandText))
                {
                    sCommandText = i_oSQLCommandContainer.GetSQLCommandText(i_eDatabaseLib, EDatabaseEngine.Default, i_eDatabaseEngine);
                }
                io_cmCommand.CommandText = sCommandText;
                // The same command type is also passed to GetPrefixedName when parameters are
                // named, so text and parameter names follow one command type.
                io_cmCommand.CommandType = i_oSQLCommandContainer.p_eCommandType;
                io_cmCommand.CommandTimeout = i_oSQLCommandContainer.p_nSQLCommandTimeout;
            }
            catch (Exception ex)
            {
                CDBConnection.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Existing parameters on the command are cleared before new ones are added, so calling
        /// this again on a reused command replaces its parameter list instead of stacking a second
        /// copy of every parameter.
        /// </summary>
        private static void AddSQLCommandParameters(
            EDatabaseLib i_eDatabaseLib, 
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);

            //2004.04.02 Začal error při crashování testu NsMain10_TEST, protože se tam paraetry nepřidávaly, stávalo se jenom že se dobavovaly, proto je neúspěšný update
            io_cmCommand.Parameters.Clear();

            ArrayList arrSQLCommandParameterCollection = i_oSQLCommandContainer.GetSQLCommandParameterCollection();
            bool bLibIsOk = true;
            // Same provider dispatch as UpdateParams; an Unspecified or unknown lib leaves the
            // command with text but no parameters and leads to a CDatabaseException.
            switch (i_eDatabaseLib)
            {
                case EDatabaseLib.SqlClient:
                    AddSQLCommandParameters_Params_MsSQL(i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer.p_eCommandType, arrSQLCommandParameterCollection);
                    break;
                case EDatabaseLib.OracleClient:
                    AddSQLCommandParameters_Params_Oracle(i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer.p_eCommandType, arrSQLCommandParameterCollection);
                    break;
                case EDatabaseLib.OleDb:
                    AddSQLCommandParameters_Params_OLEDB(i_eDatabaseEngine, io_cmCommand, i_oSQLCommandContainer.p_eCommandType, arrSQLCommandParameterCollection);
                    break;
                case EDatabaseLib.Unspecified:
                    bLibIsOk = false;
                    CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
                    break;
                default:
                    bLibIsOk = false;
                    CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})",
                        i_eDatabaseLib.ToString());
                    break;
            }//switch(i_eDatabaseLib)

            if (!bLibIsOk)
            {
                throw new CDatabaseException(
                    "CExecutionParamsBase",
                    "AddSQLCommandParameters",
                    CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
            }
        }

        /// <summary>
        /// Creates one OracleParameter per container entry, copying type, size, value, direction
        /// and source column; the name comes from GetPrefixedName, so
        /// UpdateSQLCommandParametersContainer_Oracle can find the parameter again by that same
        /// name. An empty collection leaves the command with no parameters.
        /// </summary>
        private static void AddSQLCommandParameters_Params_Oracle(
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CommandType i_eCommandType, 
            ArrayList i_oParameterCollection)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oParameterCollection);

            foreach(CSQLCommandParameter sqlCommandParameter in i_oParameterCollection)
            {
                OracleParameter parameter = new OracleParameter();

                parameter.ParameterName = sqlCommandParameter.GetPrefixedName(i_eDatabaseEngine, i_eCommandType);
                parameter.DbType = sqlCommandParameter.p_eDBType;
                parameter.Size = sqlCommandParameter.p_nSize;
                parameter.Value = sqlCommandParameter.p_oValue;
                parameter.Direction = sqlCommandParameter.p_eDirection;
                parameter.SourceColumn = sqlCommandParameter.p_sSourceColumn;

                io_cmCommand.Parameters.Add(parameter);
            }//foreach(CSQLCommandParameter sqlCommandParameter in i_oSQLCommandContainer)
        }
        /// <summary>
        /// SqlClient counterpart of the Oracle version: one SqlParameter per entry, with the same
        /// copied fields and the same prefixed name that UpdateSQLCommandParametersContainer_MsSQL
        /// later looks up.
        /// </summary>
        private static void AddSQLCommandParameters_Params_MsSQL(
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CommandType i_eCommandType, 
            ArrayList i_oParameterCollection)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oParameterCollection);

            foreach(CSQLCommandParameter sqlCommandParameter in i_oParameterCollection)
            {
                SqlParameter parameter = new SqlParameter();

                parameter.ParameterName = sqlCommandParameter.GetPrefixedName(i_eDatabaseEngine, i_eCommandType);
                parameter.DbType = sqlCommandParameter.p_eDBType;
                parameter.Size = sqlCommandParameter.p_nSize;
                parameter.Value = sqlCommandParameter.p_oValue;
                parameter.Direction = sqlCommandParameter.p_eDirection;
                parameter.SourceColumn = sqlCommandParameter.p_sSourceColumn;

                io_cmCommand.Parameters.Add(parameter);
            }//foreach(CSQLCommandParameter sqlCommandParameter in i_oSQLCommandContainer)
        }
        /// <summary>
        /// OleDb counterpart: one OleDbParameter per entry, named with GetPrefixedName so that
        /// UpdateSQLCommandParametersContainer_OLEDB can match it after execution.
        /// </summary>
        private static void AddSQLCommandParameters_Params_OLEDB(
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CommandType i_eCommandType, 
            ArrayList i_oParameterCollection)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oParameterCollection);

            foreach (CSQLCommandParameter sqlCommandParameter in i_oParameterCollection)
            {
                OleDbParameter parameter = new OleDbParameter();

                parameter.ParameterName = sqlCommandParameter.GetPrefixedName(i_eDatabaseEngine, i_eCommandType);
                parameter.DbType = sqlCommandParameter.p_eDBType;
                parameter.Size = sqlCommandParameter.p_nSize;
                parameter.Value = sqlCommandParameter.p_oValue;
                parameter.Direction = sqlCommandParameter.p_eDirection;
                parameter.SourceColumn = sqlCommandParameter.p_sSourceColumn;

                io_cmCommand.Parameters.Add(parameter);
            }//foreach(CSQLCommandParameter sqlCommandParameter in i_oSQLCommandContainer)
        }

        /// <summary>
        /// Copies each named command parameter's current Value back into the matching container
        /// entry, which is how output and return values reach the caller after execution; an entry
        /// whose lookup yields null keeps its previous value.
        /// </summary>
        private static void UpdateSQLCommandParametersContainer_MsSQL(
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CommandType i_eCommandType, 
            ArrayList i_oParameterCollection)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oParameterCollection);

            foreach(CSQLCommandParameter sqlCommandParameter in i_oParameterCollection)
            {
                string sPrefixedParameterName = sqlCommandParameter.GetPrefixedName(i_eDatabaseEngine, i_eCommandType);
                // The cast expects parameters created by AddSQLCommandParameters_Params_MsSQL; a
                // parameter of another provider type found under this name would raise
                // InvalidCastException.
                SqlParameter parameter = (SqlParameter)io_cmCommand.Parameters[sPrefixedParameterName];

                if(parameter != null)
                {
                    sqlCommandParameter.p_oValue = parameter.Value;
                }
            }//foreach(CSQLCommandParameter sqlCommandParameter in i_arrSQLCommandParameterCollection)
        }
        /// <summary>
        /// Oracle counterpart of the value copy-back; it relies on the names produced by
        /// AddSQLCommandParameters_Params_Oracle for the same engine and command type.
        /// </summary>
        private static void UpdateSQLCommandParametersContainer_Oracle(
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CommandType i_eCommandType, 
            ArrayList i_oParameterCollection)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oParameterCollection);

            foreach(CSQLCommandParameter sqlCommandParameter in i_oParameterCollection)
            {
                string sPrefixedParameterName = sqlCommandParameter.GetPrefixedName(i_eDatabaseEngine, i_eCommandType);

                // A lookup result must be an OracleParameter for this cast to succeed, so the
                // command has to have been filled with the Oracle lib.
                OracleParameter parameter = (OracleParameter)io_cmCommand.Parameters[sPrefixedParameterName];

                if(parameter != null)
                {
                    sqlCommandParameter.p_oValue = parameter.Value;
                }
            }//foreach(CSQLCommandParameter sqlCommandParameter in i_arrSQLCommandParameterCollection)
        }
        /// <summary>
        /// OleDb counterpart of the value copy-back; entries whose lookup yields null are left
        /// unchanged.
        /// </summary>
        private static void UpdateSQLCommandParametersContainer_OLEDB(
            EDatabaseEngine i_eDatabaseEngine, 
            IDbCommand io_cmCommand, 
            CommandType i_eCommandType, 
            ArrayList i_oParameterCollection)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_oParameterCollection);

            foreach (CSQLCommandParameter sqlCommandParameter in i_oParameterCollection)
            {
                string sPrefixedParameterName = sqlCommandParameter.GetPrefixedName(i_eDatabaseEngine, i_eCommandType);

                OleDbParameter parameter = (OleDbParameter)io_cmCommand.Parameters[sPrefixedParameterName];

                if (parameter != null)
                {
                    sqlCommandParameter.p_oValue = parameter.Value;
                }
            }//foreach(CSQLCommandParameter sqlCommandParameter in i_arrSQLCommandParameterCollection)
        }

        #endregion Private static methods members
    }
}
