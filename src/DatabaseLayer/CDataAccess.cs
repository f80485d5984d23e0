/*
 * Runs SQL against SQL Server, Oracle or OLE DB connections through ADO.NET. It can return a
 * DataTable, an affected-row count, a scalar or an open reader, or it can write a DataTable's
 * changes back through a data adapter. Each public overload wraps its input in a parameter object
 * and calls one of five *_Internal methods; these call Execute_ExceptionFilter, then
 * Execute_AutoConnection, then Execute_HandleParams, where the action type picks the simple path
 * or one of two update-table paths. When no connection is passed, a new one is opened, a
 * transaction is begun at the chosen isolation level, and it is committed only if the work
 * returns. With a passed connection, its p_trTransaction is attached to the commands and nothing
 * is committed here. Failures are rethrown as CDatabaseException or CDatabaseConnectionException,
 * chosen by running a connection check query, and update calls keep the caller's row handlers in
 * instance fields that the adapter event handlers forward to.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Text;
using Telviro.Common.Base.BasicTypes;
using Telviro.Common.Base.CoreUtils;
using Telviro.Interfaces.Common.Database.DatabaseLayer;

namespace Telviro.Common.Database.DatabaseLayer
{
	/// <summary>
	/// Each instance holds state: the two row-update handler fields and the three option flags.
	/// Each UpdateTable call reads the flags as they are at that moment and overwrites the stored
	/// handlers with those of its own params object.
	/// </summary>
	public class CDataAccess
	{
        /// <summary>
        /// Selects the branch taken in Execute_HandleParams and Execute_Simple. With the leading
        /// 'e' trimmed, the name also becomes the operation label in the thrown CDatabaseException;
        /// for example, eExecuteScalar yields ExecuteScalar.
        /// </summary>
        private enum EActionType
        {
            eExecuteDataTable
            ,eUpdateTable
            ,eExecuteNonQuery
            ,eExecuteScalar
            ,eExecuteReader
        }

        /// <summary>
        /// Read only in Execute_DataTable on OracleClient connections, where each entry taken from
        /// it is removed here and added to the command before Fill. It is created here and is
        /// readonly, so the reference is never null.
        /// </summary>
        private readonly OracleParameterCollection m_oOracleCmdParams = new OracleParameterCollection();

        /// <summary>
        /// Isolation level used by every overload that takes neither an isolation level nor a
        /// connection. It is static and writable, so changing it affects all instances. It matters
        /// only when Execute_AutoConnection opens its own connection and transaction.
        /// </summary>
        public static IsolationLevel sm_eDefaultIsolationLevel = IsolationLevel.ReadCommitted;

        /// <summary>
        /// Caller's RowUpdating handler for the UpdateTable call in progress.
        /// Execute_UpdateTable_Simple and _Triple assign it from the params object before Update,
        /// and the provider-specific RowUpdating methods below forward to it only when it is
        /// non-null.
        /// </summary>
        private event CDatabaseLayerDefs.RowUpdatingEventHandler m_delRowUpdating;
        /// <summary>
        /// Caller's RowUpdated handler, assigned the same way. The RowUpdated methods call it after
        /// their own AcceptChanges step, so a row accepted there already shows RowState Unchanged
        /// to the caller.
        /// </summary>
        private event CDatabaseLayerDefs.RowUpdatedEventHandler m_delRowUpdated;
        /// <summary>
        /// Starts true, so rows that updated successfully are accepted by the RowUpdated methods
        /// unless a caller turns this off through p_bAcceptSuccessfulUpdate.
        /// </summary>
        private bool m_bAcceptSuccessfulUpdate = true;
        /// <summary>
        /// Copied onto each adapter's ContinueUpdateOnError just before Update. At false, the bool
        /// default, the first failing row stops Update with an exception, and that exception then
        /// passes through DBExceptionFilter.
        /// </summary>
        protected bool m_bContinueUpdateOnError;
        /// <summary>
        /// Passed as the last argument when DBExceptionFilter builds a CDatabaseException. The
        /// connection-failure branch passes false instead, whatever this flag holds.
        /// </summary>
        private bool m_bLogException = true;

#region PROPERTIES

		/// <summary>
		/// When true, rows that fail during UpdateTable have the error recorded on the row instead
		/// of aborting the update. The caller must then inspect the rows, for example through
		/// HasErrors or RowError, after the call returns.
		/// </summary>
		public bool p_bContinueUpdateOnError
		{
			get
			{
				return m_bContinueUpdateOnError;
			}
			set
			{
				m_bContinueUpdateOnError = value;
			}
		}

        /// <summary>
        /// Affects only the CDatabaseException branch of DBExceptionFilter. The raw exception is
        /// still handed to CDBConnection.LogException on every failure regardless of this value.
        /// </summary>
        public bool p_bLogException
        {
            get
            {
                return m_bLogException;
            }
            set
            {
                m_bLogException = value;
            }
        }

        /// <summary>
        /// Czy poprawnie wysterowane obiekty DataRow mają być akceptowane w
        /// DataAdapter, najlepiej robić z tej wartością false i zajmować się
        /// aktualizacją wierszy w biznesie
        /// </summary>
		public bool p_bAcceptSuccessfulUpdate
		{
			// Each RowUpdated method tests three things: status not ErrorsOccurred,
			// RecordsAffected above zero, and this flag true. An UPDATE that matched 0 rows
			// therefore keeps its pending changes even with the flag on.
			get
			{
				return m_bAcceptSuccessfulUpdate;
			}
			set
			{
				m_bAcceptSuccessfulUpdate = value;
			}
		}

#endregion

#region EXECUTE FUNCTIONS

        /// <summary>
        /// Parametry:
        ///   i_sSQLSelectCmd - komenda SQL
        /// 
        /// Funkcja ExecuteDataTable wykonuje zapytanie SQL i zwraca wyniki w obiekcie
        /// DataTable zgodnie z odpowiednio przygotowanym przez połączenie protokołem
        /// dla 4ego jezyka baz danych.
        /// </summary>
        public DataTable ExecuteDataTable(string i_sSQLSelectCmd)
        {
            // Text-only form with no caller connection. A fresh connection and a transaction at
            // sm_eDefaultIsolationLevel are opened and committed around this one query, and the
            // connection is disposed afterwards.
            CUfxAssert.StringNotEmpty(i_sSQLSelectCmd);
            return ExecuteDataTable_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), null, sm_eDefaultIsolationLevel);
        }
        /// <summary>
        /// The level passed here takes effect only because no connection is passed. It applies to
        /// the transaction that Execute_AutoConnection begins on its own connection.
        /// </summary>
        public DataTable ExecuteDataTable(string i_sSQLSelectCmd, IsolationLevel i_eIsolationLevel)
        {
            return ExecuteDataTable_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), null, i_eIsolationLevel);
        }
        /// <summary>
        /// With a caller connection, nothing is opened, begun or committed here. The command uses
        /// whatever the connection exposes as p_trTransaction, so the caller decides when the work
        /// is committed.
        /// </summary>
        public DataTable ExecuteDataTable(string i_sSQLSelectCmd, CDBConnection i_dbcConnection)
        {
            CUfxAssert.StringNotEmpty(i_sSQLSelectCmd);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteDataTable_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// The container forms pass the container to CDataAccessParams_Simple, whose AddParams puts
        /// its text and parameters on the command. The three container overloads mirror the string
        /// ones in connection and isolation handling.
        /// </summary>
        public DataTable ExecuteDataTable(CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            return ExecuteDataTable_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), null, sm_eDefaultIsolationLevel);
        }
        public DataTable ExecuteDataTable(CSQLCommandContainer i_oSQLCommandContainer, IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            return ExecuteDataTable_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), null, i_eIsolationLevel);
        }
        public DataTable ExecuteDataTable(CSQLCommandContainer i_oSQLCommandContainer, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteDataTable_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// Parametry:
        ///   i_sSQLSelectCmd - komenda SQL
        /// 
        /// Funkcja ExecuteNonQuery wykonuje zapytanie SQL i zwraca wynik typu
        /// int zgodnie z odpowiednio przygotowanym przez połączenie protokołem
        /// dla 4ego jezyka baz danych.
        /// </summary>
        public int ExecuteNonQuery(string i_sSQLSelectCmd)
        {
            // Returns the count reported by IDbCommand.ExecuteNonQuery. ExecuteNonQuery_Internal
            // asserts that the boxed result is an int before unboxing it.
            CUfxAssert.StringNotEmpty(i_sSQLSelectCmd);
            return ExecuteNonQuery_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), null, sm_eDefaultIsolationLevel);
        }
        public int ExecuteNonQuery(string i_sSQLSelectCmd, IsolationLevel i_eIsolationLevel)
        {
            return ExecuteNonQuery_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), null, i_eIsolationLevel);
        }
        /// <summary>
        /// Runs on the caller's connection. The returned count describes work that is committed
        /// only when the caller commits its transaction.
        /// </summary>
        public int ExecuteNonQuery(string i_sSQLSelectCmd, CDBConnection i_dbcConnection)
        {
            CUfxAssert.StringNotEmpty(i_sSQLSelectCmd);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteNonQuery_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        public int ExecuteNonQuery(CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            return ExecuteNonQuery_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), null, sm_eDefaultIsolationLevel);
        }
        public int ExecuteNonQuery(CSQLCommandContainer i_oSQLCommandContainer, IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            return ExecuteNonQuery_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), null, i_eIsolationLevel);
        }
        /// <summary>
        /// Same flow as the other connection overloads. The container's parameters are added to a
        /// command bound to the connection's p_trTransaction.
        /// </summary>
        public int ExecuteNonQuery(CSQLCommandContainer i_oSQLCommandContainer, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteNonQuery_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// Parametry:
        ///   i_sSQLSelectCmd - komenda SQL
        /// 
        /// Funkcja ExecuteScalar wykonuje zapytanie SQL i zwraca wynik typu
        /// object (wartosc null lub numeryczna zgodna z protokołem dla 4ego
        /// jezyka baz danych) zgodnie z odpowiednio przygotowanym przez
        /// połączenie protokołem.
        /// </summary>
        public object ExecuteScalar(string i_sSQLSelectCmd)
        {
            // Returns whatever IDbCommand.ExecuteScalar gives: the first column of the first row,
            // a null reference when there are no rows, or DBNull.Value when that cell is NULL.
            CUfxAssert.StringNotEmpty(i_sSQLSelectCmd);
            return ExecuteScalar_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), null, sm_eDefaultIsolationLevel);
        }
        public object ExecuteScalar(string i_sSQLSelectCmd, IsolationLevel i_eIsolationLevel)
        {
            return ExecuteScalar_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), null, i_eIsolationLevel);
        }
        public object ExecuteScalar(string i_sSQLSelectCmd, CDBConnection i_dbcConnection)
        {
            CUfxAssert.StringNotEmpty(i_sSQLSelectCmd);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteScalar_Internal(new CDataAccessParams_Simple(i_sSQLSelectCmd), i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// No type assertion follows for scalars, unlike the DataTable and non-query paths. Callers
        /// must cast the result and test for both null and DBNull themselves.
        /// </summary>
        public object ExecuteScalar(CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            return ExecuteScalar_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), null, sm_eDefaultIsolationLevel);
        }
        public object ExecuteScalar(CSQLCommandContainer i_oSQLCommandContainer, IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            return ExecuteScalar_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), null, i_eIsolationLevel);
        }
        public object ExecuteScalar(CSQLCommandContainer i_oSQLCommandContainer, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteScalar_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// Parametry:
        ///   i_sSQLCommand - komenda SQL
        ///   i_dbcConnection - połączenie z bazą danych
        /// 
        /// Funkcja ExecuteReader wykonuje zapytanie SQL i zwraca wynik
        /// w postaci obiektu implementującego interfejs IDataReader.
        /// </summary>
        public IDataReader ExecuteReader(string i_sSQLCommand, CDBConnection i_dbcConnection)
        {
            // Reader overloads require a connection. Execute_AutoConnection ends its using block
            // on a connection it opened itself as soon as it returns, which would leave a reader
            // with no live connection to read from.
            CUfxAssert.StringNotEmpty(i_sSQLCommand);
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteReader_Internal(new CDataAccessParams_Simple(i_sSQLCommand), i_dbcConnection);
        }

        /// <summary>
        /// The caller owns the returned reader and should dispose it. The command that produced the
        /// reader has already been disposed by Execute_HandleParams_Simple by the time this
        /// returns.
        /// </summary>
        public IDataReader ExecuteReader(CSQLCommandContainer i_oSQLCommandContainer, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);            
            CUfxAssert.IsNotNull(i_dbcConnection);
            return ExecuteReader_Internal(new CDataAccessParams_Simple(i_oSQLCommandContainer), i_dbcConnection);
        }
#endregion

#region UPDATE FUNCTIONS

        /// <summary>
        /// Parametry:
        ///   i_dtDataTable - DataTable z wynikami i potencjalnie zmienionymi danymi
        ///   i_sSQLSelectCommand - zbudowane sposobem dla 4ego języka baz danych
        ///         komendy SQL select na których to działamy (w szczególności więc
        ///         same polecenia select)
        /// 
        /// Metoda, w której wykorzystuje się obiekt DataAdapter dopasowany do
        /// komunikacji z 4124. Wcześniej automatycznie tworzone i wykonywane są
        /// komendy UpdateCommand, InsertCommand oraz DeleteCommand, na podstawie
        /// zapytania SQL Select. 
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable, string i_sSQLSelectCommand)
        {
            // Command-builder form: the SELECT text becomes the adapter's SelectCommand, and a
            // provider command builder derives the UPDATE, INSERT and DELETE statements from it.
            // The SELECT must therefore return the table's key columns for those statements to be
            // generated.
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLSelectCommand);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_sSQLSelectCommand);
            // Runs on a new connection inside a transaction at the default level. The commit is
            // reached only if Update returns without throwing.
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, string i_sSQLSelectCommand, IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLSelectCommand);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_sSQLSelectCommand);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        /// <summary>
        /// Runs the adapter on the caller's connection and its p_trTransaction, so the written rows
        /// are committed only when the caller commits.
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable, string i_sSQLSelectCommand, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLSelectCommand);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_sSQLSelectCommand);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }
        
        /// <summary>
        /// Overloads that take handlers assert both are non-null. The handlers are kept on the
        /// instance for the call and reached through the provider's RowUpdating and RowUpdated
        /// events, once per changed row.
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable, string i_sSQLSelectCommand, CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLSelectCommand);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_sSQLSelectCommand, i_oRowUpdating, i_oRowUpdated);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, string i_sSQLSelectCommand, IsolationLevel i_eIsolationLevel, CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLSelectCommand);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_sSQLSelectCommand, i_oRowUpdating, i_oRowUpdated);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, string i_sSQLSelectCommand, CDBConnection i_dbcConnection, CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLSelectCommand);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_sSQLSelectCommand, i_oRowUpdating, i_oRowUpdated);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// Container variant of the command-builder form. The container supplies the SELECT text
        /// and its parameters to the single command.
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable, CSQLCommandContainer i_oSQLCommandContainer)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_oSQLCommandContainer);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, CSQLCommandContainer i_oSQLCommandContainer, IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_oSQLCommandContainer);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, CSQLCommandContainer i_oSQLCommandContainer, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_oSQLCommandContainer);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        public void UpdateTable(DataTable i_dtDataTable, CSQLCommandContainer i_oSQLCommandContainer, CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_oSQLCommandContainer, i_oRowUpdating, i_oRowUpdated);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, CSQLCommandContainer i_oSQLCommandContainer, IsolationLevel i_eIsolationLevel, CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_oSQLCommandContainer, i_oRowUpdating, i_oRowUpdated);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable, CSQLCommandContainer i_oSQLCommandContainer, CDBConnection i_dbcConnection, CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating, CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Simple(i_dtDataTable, i_oSQLCommandContainer, i_oRowUpdating, i_oRowUpdated);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// Parametry:
        ///   i_dtDataTable - DataTable z wynikami i potencjalnie zmienionymi danymi
        ///   i_sSQLUpdateCommand - zbudowane sposobem dla 4ego języka baz danych
        ///         komendy SQL update na których to działamy
        ///   i_sSQLInsertCommand - zbudowane sposobem dla 4ego języka baz danych
        ///         komendy SQL insert na których to działamy
        ///   i_sSQLDeleteCommand - zbudowane sposobem dla 4ego języka baz danych
        ///         komendy SQL delete na których to działamy
        /// 
        /// Metoda, w której wykorzystuje się obiekt DataAdapter dopasowany do
        /// komunikacji z 4124. i określa się ręcznie użyte komendy. 
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable,
                                string i_sSQLUpdateCommand,
                                string i_sSQLInsertCommand,
                                string i_sSQLDeleteCommand)
        {
            // Explicit-command form: the three statements are used as given, with no SELECT and no
            // command builder. Any parameter setup the statements need must come from
            // CDataAccessParams_UpdateTable_Triple.AddParams.
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLUpdateCommand);
            CUfxAssert.StringNotEmpty(i_sSQLInsertCommand);
            CUfxAssert.StringNotEmpty(i_sSQLDeleteCommand);
            // All three statements are required even if the table holds only one kind of change,
            // because each one is asserted non-empty above.
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable,
                                                                                                 i_sSQLUpdateCommand,
                                                                                                 i_sSQLInsertCommand,
                                                                                                 i_sSQLDeleteCommand);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                string i_sSQLUpdateCommand,
                                string i_sSQLInsertCommand,
                                string i_sSQLDeleteCommand,
                                IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLUpdateCommand);
            CUfxAssert.StringNotEmpty(i_sSQLInsertCommand);
            CUfxAssert.StringNotEmpty(i_sSQLDeleteCommand);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable,
                                                                                                 i_sSQLUpdateCommand,
                                                                                                 i_sSQLInsertCommand,
                                                                                                 i_sSQLDeleteCommand);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                string i_sSQLUpdateCommand,
                                string i_sSQLInsertCommand,
                                string i_sSQLDeleteCommand,
                                CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLUpdateCommand);
            CUfxAssert.StringNotEmpty(i_sSQLInsertCommand);
            CUfxAssert.StringNotEmpty(i_sSQLDeleteCommand);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable,
                                                                                                 i_sSQLUpdateCommand,
                                                                                                 i_sSQLInsertCommand,
                                                                                                 i_sSQLDeleteCommand);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }
        
        public void UpdateTable(DataTable i_dtDataTable,
                                string i_sSQLUpdateCommand,
                                string i_sSQLInsertCommand,
                                string i_sSQLDeleteCommand,
                                CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLUpdateCommand);
            CUfxAssert.StringNotEmpty(i_sSQLInsertCommand);
            CUfxAssert.StringNotEmpty(i_sSQLDeleteCommand);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable, 
                                                                                                 i_sSQLUpdateCommand, 
                                                                                                 i_sSQLInsertCommand,
                                                                                                 i_sSQLDeleteCommand, 
                                                                                                 i_oRowUpdating,
                                                                                                 i_oRowUpdated);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                string i_sSQLUpdateCommand,
                                string i_sSQLInsertCommand,
                                string i_sSQLDeleteCommand,
                                IsolationLevel i_eIsolationLevel,
                                CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLUpdateCommand);
            CUfxAssert.StringNotEmpty(i_sSQLInsertCommand);
            CUfxAssert.StringNotEmpty(i_sSQLDeleteCommand);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable, 
                                                                                                 i_sSQLUpdateCommand, 
                                                                                                 i_sSQLInsertCommand,
                                                                                                 i_sSQLDeleteCommand, 
                                                                                                 i_oRowUpdating,
                                                                                                 i_oRowUpdated);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        /// <summary>
        /// On a caller connection all three commands run under its p_trTransaction. Rows written
        /// before a failure stay within that transaction, and the caller decides whether to commit
        /// it.
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable,
                                string i_sSQLUpdateCommand,
                                string i_sSQLInsertCommand,
                                string i_sSQLDeleteCommand,
                                CDBConnection i_dbcConnection,
                                CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.StringNotEmpty(i_sSQLUpdateCommand);
            CUfxAssert.StringNotEmpty(i_sSQLInsertCommand);
            CUfxAssert.StringNotEmpty(i_sSQLDeleteCommand);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(i_oRowUpdating);
            CUfxAssert.IsNotNull(i_oRowUpdated);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable, 
                                                                                                 i_sSQLUpdateCommand, 
                                                                                                 i_sSQLInsertCommand,
                                                                                                 i_sSQLDeleteCommand, 
                                                                                                 i_oRowUpdating,
                                                                                                 i_oRowUpdated);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }

        /// <summary>
        /// Container counterpart of the explicit-command form. Each container supplies one of the
        /// three commands through the Triple params object's AddParams.
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable,
                                CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                CSQLCommandContainer i_oSQLInsertCommandContainer,
                                CSQLCommandContainer i_oSQLDeleteCommandContainer)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable,
                                                                                                 i_oSQLUpdateCommandContainer,
                                                                                                 i_oSQLInsertCommandContainer,
                                                                                                 i_oSQLDeleteCommandContainer);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                CSQLCommandContainer i_oSQLInsertCommandContainer,
                                CSQLCommandContainer i_oSQLDeleteCommandContainer,
                                IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable,
                                                                                                 i_oSQLUpdateCommandContainer,
                                                                                                 i_oSQLInsertCommandContainer,
                                                                                                 i_oSQLDeleteCommandContainer);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                CSQLCommandContainer i_oSQLInsertCommandContainer,
                                CSQLCommandContainer i_oSQLDeleteCommandContainer,
                                CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable,
                                                                                                 i_oSQLUpdateCommandContainer,
                                                                                                 i_oSQLInsertCommandContainer,
                                                                                                 i_oSQLDeleteCommandContainer);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }
        
        /// <summary>
        /// A null handler is tolerated here, because the forwarding methods below test each stored
        /// handler before calling it.
        /// </summary>
        public void UpdateTable(DataTable i_dtDataTable,
                                CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                CSQLCommandContainer i_oSQLInsertCommandContainer,
                                CSQLCommandContainer i_oSQLDeleteCommandContainer,
                                CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable, 
                                                                                                 i_oSQLUpdateCommandContainer, 
                                                                                                 i_oSQLInsertCommandContainer,
                                                                                                 i_oSQLDeleteCommandContainer, 
                                                                                                 i_oRowUpdating,
                                                                                                 i_oRowUpdated);
            UpdateTable_Internal(oParams, null, sm_eDefaultIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                CSQLCommandContainer i_oSQLInsertCommandContainer,
                                CSQLCommandContainer i_oSQLDeleteCommandContainer,
                                IsolationLevel i_eIsolationLevel,
                                CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable, 
                                                                                                 i_oSQLUpdateCommandContainer, 
                                                                                                 i_oSQLInsertCommandContainer,
                                                                                                 i_oSQLDeleteCommandContainer, 
                                                                                                 i_oRowUpdating,
                                                                                                 i_oRowUpdated);
            UpdateTable_Internal(oParams, null, i_eIsolationLevel);
        }
        public void UpdateTable(DataTable i_dtDataTable,
                                CSQLCommandContainer i_oSQLUpdateCommandContainer,
                                CSQLCommandContainer i_oSQLInsertCommandContainer,
                                CSQLCommandContainer i_oSQLDeleteCommandContainer,
                                CDBConnection i_dbcConnection,
                                CDatabaseLayerDefs.RowUpdatingEventHandler i_oRowUpdating,
                                CDatabaseLayerDefs.RowUpdatedEventHandler i_oRowUpdated)
        {
            CUfxAssert.IsNotNull(i_dtDataTable);
            CUfxAssert.IsNotNull(i_oSQLUpdateCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLInsertCommandContainer);
            CUfxAssert.IsNotNull(i_oSQLDeleteCommandContainer);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CDataAccessParams_UpdateTableBase oParams = new CDataAccessParams_UpdateTable_Triple(i_dtDataTable, 
                                                                                                 i_oSQLUpdateCommandContainer, 
                                                                                                 i_oSQLInsertCommandContainer,
                                                                                                 i_oSQLDeleteCommandContainer, 
                                                                                                 i_oRowUpdating,
                                                                                                 i_oRowUpdated);
            UpdateTable_Internal(oParams, i_dbcConnection, sm_eDefaultIsolationLevel);
        }
#endregion

#region INTERNAL EXECUTE FUNCTIONS

        private DataTable ExecuteDataTable_Internal(CDataAccessParams_Simple i_oParams,
                                                    CDBConnection i_dbcConnection,
                                                    IsolationLevel i_eIsolationLevel)
        {
            // Sends the request into the shared pipeline. The assertion after the call catches any
            // path that returns something other than the DataTable built in Execute_DataTable.
            CUfxAssert.IsNotNull(i_oParams);
            object oResult = Execute_ExceptionFilter(i_oParams, i_dbcConnection, i_eIsolationLevel, EActionType.eExecuteDataTable);
            CUfxAssert.Assert(oResult is DataTable, "Wynik ExecuteDataTable nie jest typu DataTable");
            return (DataTable)oResult;
        }

        private int ExecuteNonQuery_Internal(CDataAccessParams_Simple i_oParams,
                                             CDBConnection i_dbcConnection,
                                             IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_oParams);
            object oResult = Execute_ExceptionFilter(i_oParams, i_dbcConnection, i_eIsolationLevel, EActionType.eExecuteNonQuery);
            // Execute_NonQuery boxes the int, and this assertion and cast unbox it. For example, 3
            // updated rows come back as (object)3 and leave as 3.
            CUfxAssert.Assert(oResult is int, "Wynik ExecuteNonQuery nie jest typu int");
            return (int)oResult;
        }

        private object ExecuteScalar_Internal(CDataAccessParams_Simple i_oParams,
                                              CDBConnection i_dbcConnection,
                                              IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_oParams);
            // Returned as is: null, DBNull.Value and any provider value are all accepted here.
            object oResult = Execute_ExceptionFilter(i_oParams, i_dbcConnection, i_eIsolationLevel, EActionType.eExecuteScalar);
            return oResult;
        }

        private IDataReader ExecuteReader_Internal(CDataAccessParams_Simple i_oParams,
                                                   CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);
            // The isolation level is passed only to fill the parameter. With a non-null
            // connection, Execute_AutoConnection never reads it.
            object oResult = Execute_ExceptionFilter(i_oParams, i_dbcConnection, sm_eDefaultIsolationLevel, EActionType.eExecuteReader);
            CUfxAssert.Assert(oResult is IDataReader, "Wynik ExecuteReader nie jest typem implementującym interfejs IDataReader");
            return (IDataReader)oResult;
        }

        private void UpdateTable_Internal(CDataAccessParams_UpdateTableBase i_oParams,
                                          CDBConnection i_dbcConnection,
                                          IsolationLevel i_eIsolationLevel)
        {
            CUfxAssert.IsNotNull(i_oParams);
            object oResult = Execute_ExceptionFilter(i_oParams, i_dbcConnection, i_eIsolationLevel, EActionType.eUpdateTable);
            // Update paths return null from Execute_HandleParams. The result lives in the caller's
            // DataTable, whose rows the adapter and the RowUpdated methods change in place.
            CUfxAssert.IsNull(oResult, "Wynik UpdateTable nie jest null");
        }
        
        /// <summary>
        /// Single catch point for every operation. Exceptions from opening, transaction handling,
        /// parameter setup or execution all go to DBExceptionFilter. For a caught exception, that
        /// method throws on every path it can take, so the return after it is not reached.
        /// </summary>
        private object Execute_ExceptionFilter(CDataAccessParamsBase i_oParams, CDBConnection i_dbcConnection,
                                               IsolationLevel i_eIsolationLevel, EActionType i_eActionType)
        {
            CUfxAssert.IsNotNull(i_oParams);

            try
            {
                return Execute_AutoConnection(i_oParams, i_dbcConnection, i_eIsolationLevel, i_eActionType);
            }
            catch (Exception oException)
            {
                // The connection check runs before the filter so the filter can tell a broken
                // connection from a failing statement. It runs its own query, which costs an extra
                // round trip after every failure when a check query is configured.
                bool bConnectionOK = CheckConnection(i_dbcConnection);
                DBExceptionFilter(oException, i_oParams, i_dbcConnection, i_eActionType, bConnectionOK);
                CUfxAssert.Impossible("Powyżej miał lecieć wyjątek");
                return null;
            }
        }

        /// <summary>
        /// Chooses who owns the connection, then delegates the actual work to Execute_HandleParams.
        /// </summary>
        private object Execute_AutoConnection(CDataAccessParamsBase i_oParams,
                                              CDBConnection i_dbcConnection,
                                              IsolationLevel i_eIsolationLevel,
                                              EActionType i_eActionType)
        {
            CUfxAssert.IsNotNull(i_oParams);

            // A caller connection is used as is, with no Open, BeginTransaction or
            // CommitTransaction. The caller must have it open and must manage its transaction.
            if (i_dbcConnection != null)
            {
                return Execute_HandleParams(i_oParams, i_dbcConnection, i_eActionType);
            }
            
            // Self-managed path: this connection lives only for the call, so no reader or pending
            // work outlives it.
            using (CDBConnection dbcConnection = new CDBConnection())
            {
                dbcConnection.Open();
                // BeginTransaction must follow Open. The level comes from the overload, or is
                // IsolationLevel.Unspecified when CheckConnection runs its probe.
                dbcConnection.BeginTransaction(i_eIsolationLevel);
                object oResult = Execute_HandleParams(i_oParams, dbcConnection, i_eActionType);
                // Reached only if execution returned normally. An exception skips this line, and
                // the using block then disposes the connection without CommitTransaction having
                // been called.
                dbcConnection.CommitTransaction();
                return oResult;
            }
        }

        private object Execute_HandleParams(CDataAccessParamsBase i_oParams, CDBConnection i_dbcConnection,
                                            EActionType i_eActionType)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);
            
            switch (i_eActionType)
            {
            // All four read-type actions need the simple params type, and a mismatched params
            // object fails the assertion below.
            case EActionType.eExecuteDataTable:
            case EActionType.eExecuteNonQuery:
            case EActionType.eExecuteScalar:
            case EActionType.eExecuteReader:
                {
                    CDataAccessParams_Simple oParamsSimple = i_oParams as CDataAccessParams_Simple;
                    CUfxAssert.IsNotNull(oParamsSimple);
                    return Execute_HandleParams_Simple(oParamsSimple, i_dbcConnection, i_eActionType);
                }
            case EActionType.eUpdateTable:
                {
                    // Update params come in two shapes. The command-builder shape is tried first,
                    // and the three-command shape is the fallback, asserted non-null.
                    CDataAccessParams_UpdateTable_Simple oParamsUpdateSimple = i_oParams as CDataAccessParams_UpdateTable_Simple;
                    if (oParamsUpdateSimple != null)
                    {
                        Execute_HandleParams_UpdateTable_Simple(oParamsUpdateSimple, i_dbcConnection);
                        return null;
                    }

                    CDataAccessParams_UpdateTable_Triple oParamsUpdateTriple = i_oParams as CDataAccessParams_UpdateTable_Triple;
                    CUfxAssert.IsNotNull(oParamsUpdateTriple);
                    Execute_HandleParams_UpdateTable_Triple(oParamsUpdateTriple, i_dbcConnection);
                    return null;
                }
            default:
                CUfxAssert.Impossible("Niemożliwy warunek switch(i_eActionType) z wartością({0})", i_eActionType.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds one provider command for a read-type action, fills it, executes it and lets the
        /// params object see the command afterwards.
        /// </summary>
        private object Execute_HandleParams_Simple(CDataAccessParams_Simple i_oParams, CDBConnection i_dbcConnection, EActionType i_eActionType)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.Assert((i_eActionType != EActionType.eUpdateTable), "UpdateTable niemożliwy w tym miejscu");

            // Disposing the command here is why the reader path hands back only the reader itself.
            using (IDbCommand oCommand = i_dbcConnection.CreateCommand())
            {
                // SqlClient refuses to run a command on a connection with a pending transaction
                // unless the command's Transaction is set. Setting it for every provider keeps the
                // command inside the connection's transaction.
                oCommand.Transaction = i_dbcConnection.p_trTransaction;
                EDatabaseLib eDatabaseLib = i_dbcConnection.p_eDatabaseLib;
                EDatabaseEngine eDatabaseEngine = i_dbcConnection.p_eDatabaseEngine;
                
                // AddParams fills the text and parameters for the specific library and engine
                // before execution. UpdateParams runs afterwards on the same command, so it sees
                // the command's post-execution state; if execution throws, it is skipped.
                i_oParams.AddParams(eDatabaseLib, eDatabaseEngine, oCommand);
                object oResult = Execute_Simple(i_dbcConnection, oCommand, i_eActionType);
                i_oParams.UpdateParams(eDatabaseLib, eDatabaseEngine, oCommand);
                return oResult;
            }
        }

        private void Execute_HandleParams_UpdateTable_Simple(CDataAccessParams_UpdateTable_Simple i_oParams, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);

            // A single command carries the SELECT. The adapter and command builder in
            // Execute_UpdateTable_Simple generate the other three commands from it.
            using (IDbCommand oCommand = i_dbcConnection.CreateCommand())
            {
                oCommand.Transaction = i_dbcConnection.p_trTransaction;
                EDatabaseLib eDatabaseLib = i_dbcConnection.p_eDatabaseLib;
                EDatabaseEngine eDatabaseEngine = i_dbcConnection.p_eDatabaseEngine;
                    
                i_oParams.AddParams(eDatabaseLib, eDatabaseEngine, oCommand);
                Execute_UpdateTable_Simple(i_oParams, i_dbcConnection, oCommand);
            }
        }

        private void Execute_HandleParams_UpdateTable_Triple(CDataAccessParams_UpdateTable_Triple i_oParams, CDBConnection i_dbcConnection)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);

            // Three commands, each bound to the same connection transaction, so every row change
            // runs in that one transaction. The nested usings dispose all three only after Update
            // has finished.
            using (IDbCommand oUpdateCommand = i_dbcConnection.CreateCommand())
            {
                oUpdateCommand.Transaction = i_dbcConnection.p_trTransaction;
                using (IDbCommand oInsertCommand = i_dbcConnection.CreateCommand())
                {
                    oInsertCommand.Transaction = i_dbcConnection.p_trTransaction;
                    using (IDbCommand oDeleteCommand = i_dbcConnection.CreateCommand())
                    {
                        oDeleteCommand.Transaction = i_dbcConnection.p_trTransaction;
                        EDatabaseLib eDatabaseLib = i_dbcConnection.p_eDatabaseLib;
                        EDatabaseEngine eDatabaseEngine = i_dbcConnection.p_eDatabaseEngine;

                        // Library and engine are read once and shared, so all three commands are
                        // filled for the same provider.
                        i_oParams.AddParams(eDatabaseLib, eDatabaseEngine, oUpdateCommand, oInsertCommand, oDeleteCommand);
                        Execute_UpdateTable_Triple(i_oParams, i_dbcConnection, oUpdateCommand, oInsertCommand, oDeleteCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches read-type actions to the matching executor. eUpdateTable and unknown values
        /// end at the assertion and return null, which the typed *_Internal callers then reject.
        /// </summary>
        private object Execute_Simple(CDBConnection i_dbcConnection, IDbCommand io_cmCommand, EActionType i_eActionType)
        {
            CUfxAssert.IsNotNull(io_cmCommand);
            CUfxAssert.IsNotNull(i_dbcConnection);

            switch (i_eActionType)
            {
            case EActionType.eExecuteDataTable:
                return Execute_DataTable(i_dbcConnection, io_cmCommand);
            case EActionType.eExecuteNonQuery:
                return Execute_NonQuery(i_dbcConnection, io_cmCommand);
            case EActionType.eExecuteScalar:
                return Execute_Scalar(i_dbcConnection, io_cmCommand);
            case EActionType.eExecuteReader:
                return Execute_Reader(i_dbcConnection, io_cmCommand);
            case EActionType.eUpdateTable:
                CUfxAssert.Impossible("UpdateTable niemożliwy w tym miejscu");
                break; //tylko by skompilowało
            default:
                CUfxAssert.Impossible("Niemożliwy warunek switch(i_eActionType) z wartością({0})", i_eActionType.ToString());
                break;
            }

            return null;
        }
    
        /// <summary>
        /// Fills a new DataTable through a provider adapter whose SelectCommand is the prepared
        /// command. The adapter is disposed afterwards, but the filled table goes back to the
        /// caller.
        /// </summary>
        private object Execute_DataTable(CDBConnection i_dbcConnection, IDbCommand io_cmCommand)
        {
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(io_cmCommand);
            DevTraceLog(10, "ExecuteDataTable()", io_cmCommand);
            EDatabaseLib eDatabaseLib = i_dbcConnection.p_eDatabaseLib;
            using (DbDataAdapter oDataAdapter = CreateDataAdapter(eDatabaseLib, io_cmCommand))
            {
                CUfxAssert.IsNotNull(oDataAdapter);
                
                // For OracleClient only, parameters held in m_oOracleCmdParams are moved onto the
                // command before Fill.
                if (eDatabaseLib == EDatabaseLib.OracleClient)
                {
                    if (m_oOracleCmdParams != null)
                    {
                        for (int i = 0; i < m_oOracleCmdParams.Count; i++)
                        {
                            OracleParameter oOraclePar = (OracleParameter)m_oOracleCmdParams[i];
                            m_oOracleCmdParams.RemoveAt(i);

                            io_cmCommand.Parameters.Add(oOraclePar);
                        }
                    }
                }
                DataTable oDataTable = new DataTable();
                // Because the table is new and empty, Fill creates its columns from the result
                // schema. An empty result gives a table with columns and zero rows.
                oDataAdapter.Fill(oDataTable);
                return oDataTable;
            }
        }

        private static object Execute_NonQuery(CDBConnection i_dbcConnection, IDbCommand io_cmCommand)
        {
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(io_cmCommand);
            DevTraceLog(10, "ExecuteNonQuery()", io_cmCommand);
            // The count is reported by the provider. For SqlClient, statements other than INSERT,
            // UPDATE and DELETE give -1.
            int iResult = io_cmCommand.ExecuteNonQuery();
            return iResult;
        }

        private static object Execute_Reader(CDBConnection i_dbcConnection, IDbCommand io_cmCommand)
        {
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(io_cmCommand);
            DevTraceLog(10, "ExecuteReader", io_cmCommand);
            // The reader is returned open, so the caller's connection must stay open until the
            // reader is closed.
            IDataReader oDataReader = io_cmCommand.ExecuteReader();
            return oDataReader;
        }

        private static object Execute_Scalar(CDBConnection i_dbcConnection, IDbCommand io_cmCommand)
        {
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(io_cmCommand);
            DevTraceLog(10, "ExecuteScalar", io_cmCommand);
            object oResult = io_cmCommand.ExecuteScalar();
            return oResult;
        }

        /// <summary>
        /// Runs Update through an adapter whose change commands come from a command builder over
        /// the single SELECT command.
        /// </summary>
        private void Execute_UpdateTable_Simple(CDataAccessParams_UpdateTable_Simple i_oParams, CDBConnection i_dbcConnection, IDbCommand io_cmCommand)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(io_cmCommand);

            // The handlers are stored before the adapter exists, because the methods subscribed in
            // UpdateTable_AddEvents read these fields while Update runs.
            m_delRowUpdating = i_oParams.p_oRowUpdating;
            m_delRowUpdated = i_oParams.p_oRowUpdated;

            EDatabaseLib eDatabaseLib = i_dbcConnection.p_eDatabaseLib;
            DevTraceLog(10, "UpdateTable", io_cmCommand);
            // The command builder must stay alive until Update has run, since it supplies the
            // UPDATE, INSERT and DELETE commands. Both objects are disposed together right after
            // Update, the builder first.
            using (DbDataAdapter oDataAdapter = CreateDataAdapter(eDatabaseLib, io_cmCommand))
            using (CreateCommandBuilder(eDatabaseLib, oDataAdapter))
            {
                UpdateTable_AddEvents(eDatabaseLib, oDataAdapter);
                // Set per call from the current flag, so a change to p_bContinueUpdateOnError
                // takes effect on the next update.
                oDataAdapter.ContinueUpdateOnError = m_bContinueUpdateOnError;
                // Update walks every Added, Modified and Deleted row and runs the matching
                // command, raising RowUpdating before and RowUpdated after each row.
                oDataAdapter.Update(i_oParams.p_oDataTable);
            }
        }

        private void Execute_UpdateTable_Triple(CDataAccessParams_UpdateTable_Triple i_oParams, CDBConnection i_dbcConnection,
                                                IDbCommand io_cmUpdateCommand, IDbCommand io_cmInsertCommand, IDbCommand io_cmDeleteCommand)
        {
            CUfxAssert.IsNotNull(i_oParams);
            CUfxAssert.IsNotNull(i_dbcConnection);
            CUfxAssert.IsNotNull(io_cmUpdateCommand);
            CUfxAssert.IsNotNull(io_cmInsertCommand);
            CUfxAssert.IsNotNull(io_cmDeleteCommand);

            // This path logs no command text, since three commands are involved rather than one.
            DevTraceLog(10, "UpdateTable()");
            m_delRowUpdating = i_oParams.p_oRowUpdating;
            m_delRowUpdated = i_oParams.p_oRowUpdated;

            EDatabaseLib eDatabaseLib = i_dbcConnection.p_eDatabaseLib;
            // No SelectCommand is set on this adapter. Update needs only the change commands, and
            // all three are always supplied.
            using (DbDataAdapter oDataAdapter = CreateDataAdapter(eDatabaseLib, io_cmUpdateCommand, io_cmInsertCommand, io_cmDeleteCommand))
            {
                UpdateTable_AddEvents(eDatabaseLib, oDataAdapter);
                oDataAdapter.ContinueUpdateOnError = m_bContinueUpdateOnError;
                oDataAdapter.Update(i_oParams.p_oDataTable);
            }
        }

        /// <summary>
        /// Forwards the provider's args unchanged, so the caller can inspect or alter the command,
        /// or set Status to skip the current row.
        /// </summary>
        private void DataAdapter_SqlRowUpdating(object i_oSender, SqlRowUpdatingEventArgs i_oEventArgs)
        {
            if (m_delRowUpdating != null)
            {
                m_delRowUpdating(i_oEventArgs);
            }
        }
        
        /// <summary>
        /// Accept step first, caller second. For example, an UPDATE affecting 1 row with
        /// p_bAcceptSuccessfulUpdate true calls AcceptChanges. With 0 rows affected, or
        /// ErrorsOccurred, the row keeps its Modified state and its RowError information for the
        /// caller's handler.
        /// </summary>
        private void DataAdapter_SqlRowUpdated(object i_oSender, SqlRowUpdatedEventArgs i_oEventArgs)
        {
            CUfxAssert.IsNotNull(i_oEventArgs);
            if (i_oEventArgs.Status != UpdateStatus.ErrorsOccurred && i_oEventArgs.RecordsAffected > 0 && m_bAcceptSuccessfulUpdate)
            {
                i_oEventArgs.Row.AcceptChanges();
            }
            
            if (m_delRowUpdated != null)
            {
                m_delRowUpdated(i_oEventArgs);
            }
        }

        /// <summary>
        /// OLE DB counterpart of the SqlClient RowUpdating forwarder.
        /// </summary>
        private void DataAdapter_OleDbRowUpdating(object i_oSender, OleDbRowUpdatingEventArgs i_oEventArgs)
        {
            if (m_delRowUpdating != null)
            {
                m_delRowUpdating(i_oEventArgs);
            }
        }

        /// <summary>
        /// Same accept-then-forward order and the same three-part test as the SqlClient version,
        /// for OLE DB adapters.
        /// </summary>
        private void DataAdapter_OleDbRowUpdated(object i_oSender, OleDbRowUpdatedEventArgs i_oEventArgs)
        {
            if (i_oEventArgs.Status != UpdateStatus.ErrorsOccurred && i_oEventArgs.RecordsAffected > 0 && m_bAcceptSuccessfulUpdate)
            {
                i_oEventArgs.Row.AcceptChanges();
            }
            
            if (m_delRowUpdated != null)
            {
                m_delRowUpdated(i_oEventArgs);
            }
        }

        /// <summary>
        /// Oracle counterpart of the RowUpdating forwarder; the event args type differs per
        /// provider, which is why each library has its own method.
        /// </summary>
        private void DataAdapter_OracleRowUpdating(object i_oSender, OracleRowUpdatingEventArgs i_oEventArgs)
        {
            if (m_delRowUpdating != null)
            {
                m_delRowUpdating(i_oEventArgs);
            }   
        }

        /// <summary>
        /// Same accept-then-forward order as the other RowUpdated methods, for Oracle adapters.
        /// </summary>
        private void DataAdapter_OracleRowUpdated(object i_oSender, OracleRowUpdatedEventArgs i_oEventArgs)
        {
            if (i_oEventArgs.Status != UpdateStatus.ErrorsOccurred && i_oEventArgs.RecordsAffected > 0 && m_bAcceptSuccessfulUpdate)
            {
                i_oEventArgs.Row.AcceptChanges();
            }
            
            if (m_delRowUpdated != null)
            {
                m_delRowUpdated(i_oEventArgs);
            }
        }

#endregion

#region INTERNALS

        /// <summary>
        /// Converts a caught exception into a CDatabaseException and throws it. Building the
        /// wrapper runs in its own try, so a failure while describing the error is logged rather
        /// than hiding the original problem. If building fails entirely, the original exception is
        /// thrown instead.
        /// </summary>
        private void DBExceptionFilter(Exception i_oException, CDataAccessParamsBase i_oParams, 
                                       CDBConnection i_dbcConnection, EActionType i_eActionType, bool i_bConnectionOK)
        {
            CUfxAssert.IsNotNull(i_oException);
            if (i_oException == null) {
                return;
            }

            CDatabaseException oDbException = null;
            try
            {
                // Logged on every failure before any classification, independent of
                // p_bLogException.
                CDBConnection.LogException(i_oException);

                // Command text and parameter dump are best-effort: if either getter fails, that
                // failure is logged and the field stays null in the thrown exception.
                string sCommandText = null;
                try
                {
                    sCommandText = i_oParams.GetSQLCommandText(i_dbcConnection);
                }
                catch (Exception oEx)
                {
                    CExceptionSink.LogException(oEx);
                }

                string sParamsDump = null;
                try
                {
                    sParamsDump = i_oParams.ParametersLogDump();
                }
                catch (Exception oEx)
                {
                    CExceptionSink.LogException(oEx);
                }

                // Trims leading 'e' characters to get the operation label. eUpdateTable becomes
                // UpdateTable and eExecuteReader becomes ExecuteReader, because the capital E
                // after the prefix is not trimmed.
                string sExecuteType = i_eActionType.ToString().TrimStart('e');
                // Default for exceptions from outside the three providers, such as an
                // InvalidCastException from a command of the wrong provider type.
                CDatabaseException.EErrorCode eErrorCode = CDatabaseException.EErrorCode.eExecute_OtherException;
                SqlException oDbSqlException = i_oException as SqlException;
                if (oDbSqlException != null)
                {
                    // Only SQL Server errors are mapped by their Number, with
                    // eExecute_SQLException as the fallback for numbers the converter does not
                    // match. This is the only branch here that can produce eTimeOut or eDeadLock.
                    eErrorCode = CDatabaseException.ConvertSQLServerErrorCode(oDbSqlException.Number, CDatabaseException.EErrorCode.eExecute_SQLException);
                }
                else if (i_oException is OracleException)
                {
                    eErrorCode = CDatabaseException.EErrorCode.eExecute_OracleException;
                }
                else if (i_oException is OleDbException)
                {
                    eErrorCode = CDatabaseException.EErrorCode.eExecute_OLEDBException;
                }

                // Timeouts and deadlocks stay ordinary database errors even when the probe failed.
                // All other failures with a failed probe become CDatabaseConnectionException, with
                // logging turned off.
                if (i_bConnectionOK || eErrorCode == CDatabaseException.EErrorCode.eTimeOut || eErrorCode == CDatabaseException.EErrorCode.eDeadLock)
                {
                    // GetType().Name is the runtime class name, so a subclass reports its own name
                    // as the source.
                    oDbException = new CDatabaseException(GetType().Name, sExecuteType, eErrorCode, sCommandText, sParamsDump, "", i_oException, m_bLogException);
                }
                else
                {
                    oDbException = new CDatabaseConnectionException(GetType().Name, sExecuteType, sCommandText, sParamsDump, "", i_oException, false);
                }
            }
            catch (Exception oEx)
            {
                CExceptionSink.LogException(oEx);
            }

            // oDbException is null only if building it threw; in that case the original exception
            // is thrown as it was caught.
            if (oDbException != null)
            {
                throw oDbException;
            }
            
            // w razie wypadku
            throw i_oException;
        }

        /// <summary>
        /// Plain-message trace at the given level, used where no single command describes the
        /// operation.
        /// </summary>
        private static void DevTraceLog(int i_nLevel, string i_sMessage)
        {
            CDBConnection.DevTraceLog(i_nLevel, i_sMessage);
        }

        /// <summary>
        /// Builds one line and sends it to CDBConnection.DevTraceLog, for example
        /// "ExecuteNonQuery(), Command type: Text, Command: DELETE FROM T, Timeout: 30". A null
        /// message or command drops that part of the line, and parameter values are not included.
        /// </summary>
        private static void DevTraceLog(int i_nLevel, string i_sMessage, IDbCommand io_cmCommand)
        {
            // Initial capacity only; longer command text simply grows the builder.
            const int cInitialStringBuilderCapacity = 1024;
            StringBuilder sbLog = new StringBuilder(cInitialStringBuilderCapacity);
            
            if (i_sMessage != null)
            {
                sbLog.Append(i_sMessage);
            }

            if (io_cmCommand != null)
            {
                sbLog.Append(", Command type: ");
                sbLog.Append(io_cmCommand.CommandType);
                sbLog.Append(", Command: ");
                sbLog.Append(io_cmCommand.CommandText);
                sbLog.Append(", Timeout: ");
                sbLog.Append(io_cmCommand.CommandTimeout);
            }

            CDBConnection.DevTraceLog(i_nLevel, sbLog.ToString());
        }

        /// <summary>
        /// Maps the library to its adapter type, with the command as SelectCommand. The cast throws
        /// InvalidCastException if the command was created for a different provider.
        /// </summary>
        private static DbDataAdapter CreateDataAdapter(EDatabaseLib i_eDatabaseLib, IDbCommand i_cmCommand)
        {
            CUfxAssert.IsNotNull(i_cmCommand);
            switch (i_eDatabaseLib)
            {
            case EDatabaseLib.SqlClient:
                return new SqlDataAdapter((SqlCommand)i_cmCommand);
            case EDatabaseLib.OracleClient:
                return new OracleDataAdapter((OracleCommand)i_cmCommand);
            case EDatabaseLib.OleDb:
                return new OleDbDataAdapter((OleDbCommand)i_cmCommand);
            case EDatabaseLib.Unspecified:
                CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
                break;
            default:
                CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})", i_eDatabaseLib.ToString());
                break;
            }
            // Reached only if CUfxAssert.Impossible returns; it ensures that no null adapter is
            // handed back.
            throw new CDatabaseException("CDatabaseLayerDefs", "CreateDataAdapter", CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
        }

        /// <summary>
        /// Tworzy command builder generujący komendy UpdateCommand, InsertCommand
        /// i DeleteCommand adaptera na podstawie jego zapytania SQL Select.
        /// </summary>
        private static DbCommandBuilder CreateCommandBuilder(EDatabaseLib i_eDatabaseLib, DbDataAdapter i_oDataAdapter)
        {
            // The builder attaches itself to the adapter, so callers need only keep it alive and
            // dispose it around Update, without reading any of its members.
            CUfxAssert.IsNotNull(i_oDataAdapter);
            switch (i_eDatabaseLib)
            {
            case EDatabaseLib.SqlClient:
                return new SqlCommandBuilder((SqlDataAdapter)i_oDataAdapter);
            case EDatabaseLib.OracleClient:
                return new OracleCommandBuilder((OracleDataAdapter)i_oDataAdapter);
            case EDatabaseLib.OleDb:
                return new OleDbCommandBuilder((OleDbDataAdapter)i_oDataAdapter);
            case EDatabaseLib.Unspecified:
                CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
                break;
            default:
                CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})", i_eDatabaseLib.ToString());
                break;
            }
            // Same guard as in CreateDataAdapter: an unspecified or unknown library ends in a
            // CDatabaseException rather than a null builder.
            throw new CDatabaseException("CDatabaseLayerDefs", "CreateCommandBuilder", CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
        }

        /// <summary>
        /// Explicit-command counterpart: a fresh adapter with no SelectCommand gets the three
        /// commands cast to the provider type. All three must come from a connection of the library
        /// in i_eDatabaseLib.
        /// </summary>
        private static DbDataAdapter CreateDataAdapter(
            EDatabaseLib i_eDatabaseLib,
            IDbCommand i_cmUpdateCommand, IDbCommand i_cmInsertCommand, IDbCommand i_cmDeleteCommand)
        {
            CUfxAssert.IsNotNull(i_cmUpdateCommand);
            CUfxAssert.IsNotNull(i_cmInsertCommand);
            CUfxAssert.IsNotNull(i_cmDeleteCommand);
            switch (i_eDatabaseLib)
            {
            case EDatabaseLib.SqlClient:
            {
                SqlDataAdapter oSQLDataAdapter = new SqlDataAdapter();
                oSQLDataAdapter.UpdateCommand = (SqlCommand)i_cmUpdateCommand;
                oSQLDataAdapter.InsertCommand = (SqlCommand)i_cmInsertCommand;
                oSQLDataAdapter.DeleteCommand = (SqlCommand)i_cmDeleteCommand;
                return oSQLDataAdapter;
            }
            case EDatabaseLib.OracleClient:
            {
                OracleDataAdapter oSQLDataAdapter = new OracleDataAdapter();
                oSQLDataAdapter.UpdateCommand = (OracleCommand)i_cmUpdateCommand;
                oSQLDataAdapter.InsertCommand = (OracleCommand)i_cmInsertCommand;
                oSQLDataAdapter.DeleteCommand = (OracleCommand)i_cmDeleteCommand;
                return oSQLDataAdapter;
            }
            case EDatabaseLib.OleDb:
            {
                OleDbDataAdapter oSQLDataAdapter = new OleDbDataAdapter();
                oSQLDataAdapter.UpdateCommand = (OleDbCommand)i_cmUpdateCommand;
                oSQLDataAdapter.InsertCommand = (OleDbCommand)i_cmInsertCommand;
                oSQLDataAdapter.DeleteCommand = (OleDbCommand)i_cmDeleteCommand;
                return oSQLDataAdapter;
            }
            case EDatabaseLib.Unspecified:
                CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
                break;
            default:
                CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})", i_eDatabaseLib.ToString());
                break;
            }
            throw new CDatabaseException("CDatabaseLayerDefs", "CreateDataAdapter", CDatabaseException.EErrorCode.eUnspecifiedDatabaseLib);
        }

        /// <summary>
        /// Subscribes this instance's forwarding methods to the adapter's provider-specific row
        /// events. These events are typed per provider, hence one pair of methods per library. The
        /// subscriptions last as long as the adapter, which both callers dispose right after
        /// Update.
        /// </summary>
        private void UpdateTable_AddEvents(EDatabaseLib i_eDatabaseLib, DbDataAdapter io_oDataAdapter)
        {
            CUfxAssert.IsNotNull(io_oDataAdapter);
            switch (i_eDatabaseLib)
            {
            case EDatabaseLib.SqlClient:
                ((SqlDataAdapter)io_oDataAdapter).RowUpdating += DataAdapter_SqlRowUpdating;
                ((SqlDataAdapter)io_oDataAdapter).RowUpdated += DataAdapter_SqlRowUpdated;
                break;
            case EDatabaseLib.OleDb:
                ((OleDbDataAdapter)io_oDataAdapter).RowUpdating += DataAdapter_OleDbRowUpdating;
                ((OleDbDataAdapter)io_oDataAdapter).RowUpdated += DataAdapter_OleDbRowUpdated;
                break;
            case EDatabaseLib.OracleClient:
                ((OracleDataAdapter)io_oDataAdapter).RowUpdating += DataAdapter_OracleRowUpdating;
                ((OracleDataAdapter)io_oDataAdapter).RowUpdated += DataAdapter_OracleRowUpdated;
                break;
            case EDatabaseLib.Unspecified:
                CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
                break;
            default:
                CUfxAssert.Impossible("Niemożliwy warunek switch(i_eDatabaseLib) z wartością({0})", i_eDatabaseLib.ToString());
                break;
            }
        }
        
        /// <summary>
        /// Decides whether a failure looks like a lost connection by running the configured check
        /// query. It uses the caller connection's parameters, or the default ones when no
        /// connection was given; missing parameters count as a failed check.
        /// </summary>
        private bool CheckConnection(CDBConnection i_dbcConnection)
        {
            CDBConnectionParams oConnectionParams;
            if (i_dbcConnection != null)
            {
                oConnectionParams = i_dbcConnection.p_oConnectionParams;
            }
            else
            {
                oConnectionParams = CDBConnection.p_oDefaultConnectionParams;
            }
            CUfxAssert.IsNotNull(oConnectionParams, "CheckConnection - Brak parametrów połączenia do bazy danych");
            if (oConnectionParams == null)
            {
                return false;
            }

            string sQueryCheckConnection = oConnectionParams.p_sConnectionCheckQuery;
            // No check query configured means the connection is presumed fine, so every failure is
            // then reported as a CDatabaseException rather than a connection exception.
            if (sQueryCheckConnection.IsNullOrEmpty())
            {
                return true;
            }

            CDataAccessParams_Simple oParams = new CDataAccessParams_Simple(sQueryCheckConnection);
            CUfxAssert.IsNotNull(oParams);
            try
            {
                // The probe calls Execute_AutoConnection directly rather than going through
                // Execute_ExceptionFilter, so its own failure never re-enters DBExceptionFilter.
                // With a caller connection it runs on that connection and its transaction;
                // otherwise it runs on a new connection with IsolationLevel.Unspecified.
                Execute_AutoConnection(oParams, i_dbcConnection, IsolationLevel.Unspecified, EActionType.eExecuteNonQuery);
                return true;
            }
            catch (Exception)
            {
                // Any exception from the probe, including a failure to open a new connection,
                // marks the connection as broken for the caller's error report.
                return false;
            }
        }

#endregion //INTERNALS

	} //CDataAccess
}
