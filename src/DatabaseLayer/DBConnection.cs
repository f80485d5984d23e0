/*
 * Wraps one ADO.NET connection and at most one transaction, building a SqlClient, OleDb or
 * OracleClient connection from a connection-parameters object. The parameters come from the
 * caller, or from a static dictionary that every instance shares and that the static setters fill.
 * A typical caller constructs, calls Open, optionally BeginTransaction, then CreateCommand for
 * each statement, then CommitTransaction or RollbackTransaction, then Close or Dispose. A wrapper
 * built around an already open connection skips Open, and this class never closes or disposes that
 * connection. Failures in the constructors, Open, Close, CreateCommand and the transaction methods
 * are logged and rethrown through ProcessException with a per-operation error code.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Text;
using System.Threading;

using Telviro.Interfaces.Common.Database.DatabaseLayer;
using Telviro.Common.Base.CoreUtils;

namespace Telviro.Common.Database.DatabaseLayer {
/// <summary>
/// Reprezentuje połączenie do bazy danych.
/// Odpowiedzialność: Obsługa połączenia (otwórz, zamknij), transakcje
/// </summary>
public class CDBConnection : CDisposableCore
  {
  #region Construction / Destruction

  /// <param name="i_oConnectionParams">Parametry połączenia tworzonego połączenia</param>
  public CDBConnection( CDBConnectionParams i_oConnectionParams )
    {
    // The caller's params object itself is kept, not copied, so SetConnectionTimeout changes it
    // for the caller too. A null argument raises a CDatabaseException with
    // eUnspecifiedConnectionParameters, and the catch below wraps it.
    try
      {
      CUfxAssert.IsNotNull( i_oConnectionParams );
      m_oConnectionParams = i_oConnectionParams;
      if (m_oConnectionParams == null)
        throw new CDatabaseException("CDBConnection", "CDBConnection", CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
      }
    catch( Exception exc )
      {
      // ProcessException always throws here. For eConstruction the error code stays
      // eConnection_OtherException, and the caught exception, such as the
      // eUnspecifiedConnectionParameters one, becomes its inner exception.
      ProcessException(exc, EFunction.eConstruction);
      }
 
    }
  //-----------------------------------------------------------------------------
  /// <summary>
  /// Ustawia parametry połączenia na domyślne
  /// </summary>
  public CDBConnection()
    {
    try
      {
      // Passing null asks the shared dictionary for the default database's parameters. A null
      // result fails construction as in the constructor above.
      m_oConnectionParams = sm_oConnectionParamsDictionary.CloneConnectionParams(null);
      if (m_oConnectionParams == null)
        throw new CDatabaseException("CDBConnection", "CDBConnection", CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
      }
    catch (Exception exc)
      {
      ProcessException(exc, EFunction.eConstruction);
      }
    }
  //-----------------------------------------------------------------------------
  /// <summary>
  /// Tworzy połączenie z kopią parametrów połączenia wskazanej bazy danych.
  /// </summary>
  public CDBConnection( string i_sDatabaseId )
    {
    try
      {
      // If the shared dictionary returns null for this database id, construction fails the same
      // way.
      m_oConnectionParams = sm_oConnectionParamsDictionary.CloneConnectionParams(i_sDatabaseId);
      if (m_oConnectionParams == null)
        throw new CDatabaseException("CDBConnection", "CDBConnection", CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
      }
    catch (Exception exc)
      {
      ProcessException(exc, EFunction.eConstruction);
      }
    }
  //-----------------------------------------------------------------------------
  /// <summary>
  /// Tworzy nowe połączenie obudowując istniejące połączenie transakcją. Wszelkie połączenia wychodzące
  /// z obiektu zoostają przypisane do tej transakcji. To konstruktor powinien być używany
  /// gdy połączenie jest tworzone przez ADOManagera
  /// </summary>
  public CDBConnection( IDbConnection i_cnConn, IDbTransaction i_trTrans )
    {
    try
      {
      // The instance is marked as a wrapper before any check. So even when the checks below fail,
      // Dispose leaves the passed connection and transaction alone, and Close asserts against
      // being called.
      m_bConnectionWrapper = true;
      // The default parameters only describe the wrapped connection through p_eDatabaseLib,
      // p_eDatabaseEngine and p_oConnectionParams. The passed connection is not rebuilt from them.
      m_oConnectionParams = sm_oConnectionParamsDictionary.p_oDefaultConnectionParams;
      if (m_oConnectionParams == null)
        throw new CDatabaseException("CDBConnection", "CDBConnection", CDatabaseException.EErrorCode.eUnspecifiedConnectionParameters);
      CUfxAssert.IsNotNull(i_cnConn);
      // The connection must already be open. i_trTrans may be null, and BeginTransaction can then
      // start a transaction on the wrapped connection later.
      CUfxAssert.Assert(i_cnConn.State == ConnectionState.Open, "public CDBConnection(IDbConnection i_cnConn): i_cnConn.State != ConnectionState.Open!");
      m_cnConnection = i_cnConn;
      m_trTransaction = i_trTrans;
      }
    catch( Exception exc )
      {
      ProcessException(exc, EFunction.eConstruction);
      };
    }
  
  #endregion

  #region Interface

  /// <summary>
  /// These static setters write to the dictionary that all instances share, so they affect later
  /// constructions that read from it.
  /// </summary>
  public static void SetDefaultConnectionParams(CDBConnectionParams i_oConnectionParams)
    {
    sm_oConnectionParamsDictionary.SetDefaultConnectionParams(i_oConnectionParams);
    }
  //-----------------------------------------------------------------------------
  public static void SetInstanceConnectionParams(CDBConnectionParams i_oConnectionParams)
    {
    sm_oConnectionParamsDictionary.SetInstanceConnectionParams(i_oConnectionParams);
    }
  //-----------------------------------------------------------------------------
  public static CDBConnectionParams p_oDefaultConnectionParams
    {
    get
      {
      return sm_oConnectionParamsDictionary.p_oDefaultConnectionParams;
      }
    }
  //-----------------------------------------------------------------------------
  public void SetConnectionTimeout(int i_nConnectionTimeout)
    {
    CUfxAssert.IsNotNull(m_oConnectionParams);
    // The connection string is built from these params only in Init during Open. So a new timeout
    // can only affect a connection created by a later Open, not one that already exists.
    m_oConnectionParams.p_nTimeOut = i_nConnectionTimeout;
    }
  //-----------------------------------------------------------------------------
  public static int p_nDevTraceLogLevel
    {
    get
      {
      // Both log levels are static and act for every instance. This class logs trace messages at
      // level 10 and exceptions at level 1.
      return sm_oDevTraceLog.p_nMaxTraceLevel;
      }
    set
      {
      sm_oDevTraceLog.p_nMaxTraceLevel = value;
      }
    }
  //-----------------------------------------------------------------------------
  public static int p_nDtrDBLogLevel
    {
    get
      {
      return sm_oDtrDbLog.p_nMaxTraceLevel;
      }
    set
      {
      sm_oDtrDbLog.p_nMaxTraceLevel = value;
      }
    }
  //-----------------------------------------------------------------------------
  public void BeginTransaction( IsolationLevel i_eIsolationLevel )
    {
    try
      {
      // If a transaction is already open, no new one is started and the existing one stays in use.
      CUfxAssert.IsNull(m_trTransaction, "Istnieje już otwarta transakcja");
      if( m_trTransaction == null )
        {
        DevTraceLog(10, "Begining transaction: " + i_eIsolationLevel);
        // This needs an opened connection. Before Open or after Close, m_cnConnection is null, and
        // the resulting exception is reported as eConnection_BeginTransException.
        m_trTransaction = m_cnConnection.BeginTransaction( i_eIsolationLevel );
        };
      }
    catch( Exception exc )
      {
      ProcessException(exc, EFunction.eBeginTransaction);
      };
    }
  //-----------------------------------------------------------------------------
  public void BeginTransaction()
    {
    // Uses the public static sm_eDefaultIsolationLevel, which is ReadCommitted unless changed and
    // is read at call time.
    BeginTransaction( sm_eDefaultIsolationLevel );
    }
  //-----------------------------------------------------------------------------
  public void CommitTransaction()
    {
    try
      {
      CUfxAssert.IsNotNull(m_trTransaction, "Brak otwartej transakcji");
      if( m_trTransaction != null )
        {
        DevTraceLog(10, "Commiting transaction...");
        // If Commit throws, the Dispose and reset below are skipped. m_trTransaction then still
        // holds the transaction, so RollbackTransaction or Dispose can clean it up.
        m_trTransaction.Commit();
        m_trTransaction.Dispose();
        m_trTransaction = null;
        };
      }
    catch( Exception exc )
      {
      // A SqlException is mapped through ConvertSQLServerErrorCode. Number 1205 reaches the caller
      // as eDeadLock, -2 as eTimeOut, and any other number as eConnection_CommitTransException.
      ProcessException(exc, EFunction.eCommitTransaction);
      };

    }
  //-----------------------------------------------------------------------------
  public void RollbackTransaction()
    {
    try
      {
      // With no transaction this does nothing, so cleanup code can call it unconditionally.
      if( m_trTransaction != null )
        {
        DevTraceLog(10, "Rollbacking transaction...");
        // A transaction whose Connection is null can no longer be rolled back, so only Dispose is
        // called on it.
        if( m_trTransaction.Connection != null )
          m_trTransaction.Rollback();
        // These steps are skipped when Rollback throws. Dispose of this class catches that case
        // and drops the transaction itself.
        m_trTransaction.Dispose();
        m_trTransaction = null;
        };
      }
    catch( Exception exc )
      {
      ProcessException(exc, EFunction.eRollbackTransaction);
      };
    }
  //-----------------------------------------------------------------------------
  public void Close()
    {
    CUfxAssert.Assert( !m_bConnectionWrapper, "Nie wywołuje się Close na obiekcie opakowującym połączenie" );
    // Close expects an owned connection with no open transaction. Only the first exception is
    // kept, and it is reported after the cleanup below, so a failing Close still clears
    // m_cnConnection.
    Exception exc_DBException = null;

    CUfxAssert.IsNotNull(m_cnConnection);
    CUfxAssert.IsNull(m_trTransaction, "Istnieje jeszcze otwarta transakcja");
    DevTraceLog(10, "Closing connection...");

    try
      {
      m_cnConnection.Close();
      }
    catch( Exception exc )
      {
      exc_DBException = exc;
      };

    try
      {
      // Only for a SqlConnection are the handlers attached in Init removed here.
      SqlConnection cnSqlConnection = m_cnConnection as SqlConnection;
      if (cnSqlConnection != null) 
        {
        cnSqlConnection.StateChange -= OnStateChange;
        cnSqlConnection.InfoMessage -= SqlOnInfoMessage;
        }
      }
    catch (Exception exc_StateChange)
      {
      if (exc_DBException == null)
        exc_DBException = exc_StateChange;
      }

    // After this the instance holds no connection. Open can then create a fresh one from the same
    // params, and Dispose finds nothing to close.
    m_cnConnection = null;

    if (exc_DBException != null)
      ProcessException(exc_DBException, EFunction.eClose);
    }
  //-----------------------------------------------------------------------------
  public IDbCommand CreateCommand()
    {
    return CreateCommand( true );
    }
  //-----------------------------------------------------------------------------
  public IDbCommand CreateCommand( bool i_bCopyTransaction )
    {
    try
      {
      IDbCommand cmCommand;
      CUfxAssert.IsNotNull(m_cnConnection);
      DevTraceLog(10, "Creating command...");
      cmCommand = m_cnConnection.CreateCommand();
      // With true, which the parameterless overload passes, the command joins the current
      // transaction, or gets null when none is open. With false, Transaction keeps the provider's
      // default.
      if (i_bCopyTransaction)
        cmCommand.Transaction = m_trTransaction;
      return( cmCommand );
      }
    catch( Exception exc )
      {
      ProcessException(exc, EFunction.eCreateCommand);
      return(null);
      };
    }
  //-----------------------------------------------------------------------------
  public virtual void Open()
    {
    try
      {
      DevTraceLog( 10, "Opening connection..." );
      // m_cnConnection must be null here, so an instance opens again only after Close.
      CUfxAssert.IsNull( m_cnConnection, "Połączenie jest już otwarte" );
      // Init creates a new provider connection and attaches the event handlers, so the Open below
      // already raises OnStateChange.
      Init( m_oConnectionParams );
      CUfxAssert.IsNotNull( m_cnConnection );
      m_cnConnection.Open();
      // The shared dictionary is told the outcome for these params: false after a successful Open,
      // and true in the catch below after a failure.
      sm_oConnectionParamsDictionary.SetTempPoolingOff(m_oConnectionParams, false);
      }
    catch( Exception exc )
      {
      // If Init succeeded but Open failed, m_cnConnection still holds the unopened connection.
      // Dispose later closes it only if its state is not Closed, and disposes it either way.
      // ProcessException throws a CDatabaseConnectionException for eOpen.
      sm_oConnectionParamsDictionary.SetTempPoolingOff(m_oConnectionParams, true);
      ProcessException(exc, EFunction.eOpen);
      };
    }
  //-----------------------------------------------------------------------------
  public string p_sConnectionString
    {
    get
      {
      // This property and the two below read the live connection. They throw
      // NullReferenceException before Open and after Close, when m_cnConnection is null.
      return( m_cnConnection.ConnectionString );
      }
    }
  //-----------------------------------------------------------------------------
  public int p_nConnectionTimeout
    {
    get
      {
      return( m_cnConnection.ConnectionTimeout );
      }
    }
  //-----------------------------------------------------------------------------
  public ConnectionState p_oState
    {
    get
      {
      return( m_cnConnection.State );
      }
    }
  //-----------------------------------------------------------------------------
  public IDbConnection p_cnConnection
    {
    get
      {
      return (m_cnConnection);
      }
    }
  //-----------------------------------------------------------------------------
  public IDbTransaction p_trTransaction
    {
    get
      {
      return (m_trTransaction);
      }
    }
  //-----------------------------------------------------------------------------
  public static string ExtractCommandText(CDBConnection i_dbcConnection, CSQLCommandContainer i_oCommand)
    {
    CUfxAssert.IsNotNull(i_oCommand);
    // Only the command is asserted. The connection is passed to the container unchanged and may be
    // null.
    return i_oCommand.GetSQLCommandText(i_dbcConnection);
    }
  //-----------------------------------------------------------------------------
  internal static void DevTraceLog(int i_nLevel, string i_sMessage)
    {
    if (sm_oDevTraceLog != null)
      sm_oDevTraceLog.Log(i_nLevel, i_sMessage);
    }
  //-----------------------------------------------------------------------------
  internal static void DevTraceLog(int i_nLevel, string i_sMessage, params string[] i_sarrParams)
    {
    if (sm_oDevTraceLog == null)
      return;
    // The parameters are joined after the message with ", ". For example, ("Exec", "a", "b") logs
    // "Exec, a, b". The text is built only when the log object exists.
    var sb = new StringBuilder(512);
    sb.Append(i_sMessage);
    if (i_sarrParams != null)
      for (int i = 0; i < i_sarrParams.Length; i++)
        {
        sb.Append(", ");
        sb.Append(i_sarrParams[i]);
        }
    sm_oDevTraceLog.Log(i_nLevel, sb.ToString());
    }
  //-----------------------------------------------------------------------------
  internal static void LogException(Exception i_oException)
    {
    if (sm_oDtrDbLog == null)
      return;
    var sb = new StringBuilder(2048);
    if (i_oException is SqlException)
      {
      SqlException oSqlException = (SqlException) i_oException;
      sb.AppendFormat("Class: {0}\n", oSqlException.Class);
      sb.AppendFormat("{0}Error: {1}: ", LOG_SPACER, oSqlException.Number);
      sb.AppendFormat("{0}on line ", oSqlException.Message);
      sb.AppendFormat("{0}.\n", oSqlException.LineNumber);

      // Each entry of Errors is appended in the same Class/Error/line format, indented by
      // LOG_SPACER. Source and server follow.
      SqlErrorCollection colSqlErrorCollection = oSqlException.Errors;
      if (colSqlErrorCollection != null)
        {
        sb.AppendFormat("{0}Errors collection contains:\n", LOG_SPACER);
        for (int i = 0; i < colSqlErrorCollection.Count; i++)
          {
          sb.AppendFormat("{0}Class: {1}\n", LOG_SPACER, colSqlErrorCollection[i].Class);
          sb.AppendFormat("{0}Error: {1}: ", LOG_SPACER, colSqlErrorCollection[i].Number);
          sb.AppendFormat("{0}on line ", colSqlErrorCollection[i].Message);
          sb.AppendFormat("{0}.\n", colSqlErrorCollection[i].LineNumber);
          }
        }
      sb.AppendFormat("{0}Data Source: {1}\n", LOG_SPACER, oSqlException.Source);
      sb.AppendFormat("{0}Server: {1}", LOG_SPACER, oSqlException.Server);
      }
    else if (i_oException is OleDbException)
      {
      OleDbException oOleDbException = (OleDbException) i_oException;
      sb.AppendFormat("Error: {0}.\n", oOleDbException.Message);

      OleDbErrorCollection colOleDbErrorCollection = oOleDbException.Errors;
      if (colOleDbErrorCollection != null)
        {
        sb.AppendFormat("{0}Errors collection contains:\n", LOG_SPACER);
        for (int i = 0; i < colOleDbErrorCollection.Count; i++)
          {
          // Null entries in the OleDb collection are skipped. Each other entry contributes its
          // native error number and message.
          if (colOleDbErrorCollection[i] != null)
            {
            sb.AppendFormat("{0}Error: {1}: ", LOG_SPACER, colOleDbErrorCollection[i].NativeError);
            sb.AppendFormat("{0}\n", colOleDbErrorCollection[i].Message);
            }
          }
        }
      sb.AppendFormat("{0}Data Source: {1}\n", LOG_SPACER, oOleDbException.Source);
      }
    else if (i_oException is OracleException)
      {
      }
    else
      {
      // Other exception types contribute only their Message.
      sb.Append("Error: " + i_oException.Message + ".\n");
      }
    // Written at level 1, so the p_nDtrDBLogLevel setting decides whether it is kept.
    sm_oDtrDbLog.Log(1, sb.ToString());
    }
  #endregion

  #region Properties

  internal EDatabaseLib p_eDatabaseLib
    {
    get
      {
      // When no params are held, both properties return Unspecified.
      if (m_oConnectionParams != null)
        return m_oConnectionParams.p_eDatabaseLib;
      else
        return EDatabaseLib.Unspecified;
      }
    }
  //-----------------------------------------------------------------------------
  internal EDatabaseEngine p_eDatabaseEngine
    {
    get
      {
      if (m_oConnectionParams != null)
        return m_oConnectionParams.p_eDatabaseEngine;
      else
        return EDatabaseEngine.Unspecified;
      }
    }
  //-----------------------------------------------------------------------------
  public CDBConnectionParams p_oConnectionParams
    {
    get
      {
      return m_oConnectionParams;
      }
    }

  #endregion

  #region Definitions

  /// <summary>
  /// ProcessException turns a member into a method name by trimming the leading 'e'; for example,
  /// eCommitTransaction gives "CommitTransaction". eConstruction, eCreateCommand and eOnStateChange
  /// fall to eConnection_OtherException.
  /// </summary>
  private enum EFunction
    {
    eConstruction,
    eOpen,
    eClose,
    eBeginTransaction,
    eCommitTransaction,
    eRollbackTransaction,
    eCreateCommand,
    eOnStateChange
    }

  #endregion

  #region Implementation

  protected override void Dispose(bool i_bDisposing)
    {
    // A wrapper does not own the connection or transaction it was given, so disposing it leaves
    // both untouched.
    if (m_bConnectionWrapper)
      return;
    try
      {
      DevTraceLog(10, String.Format("Dispose({0})", i_bDisposing));
      if (m_trTransaction != null)
        {
        DevTraceLog(10, String.Format("Dispose({0}): sm_bRollbackOrphantTransaction = {1}", i_bDisposing, sm_bRollbackOrphantTransaction));
        // When sm_bRollbackOrphantTransaction is false, the open transaction is neither rolled
        // back nor disposed. Only the connection below is closed and disposed, and m_trTransaction
        // stays set.
        if (sm_bRollbackOrphantTransaction)    // Rollback Orphant Transaction
          try
            {
            // RollbackTransaction reports failure by throwing through ProcessException. The catch
            // logs the failure so the connection cleanup below still runs.
            RollbackTransaction();
            }
          catch (Exception exc)
            {
            LogException(exc);    // blad rollbacku nie moze zatrzymac zamkniecia polaczenia
            }
          finally
            {
            // This is still set only when Rollback threw before its reset. On the finalizer path,
            // where i_bDisposing is false, the managed transaction is not disposed; only the
            // reference is dropped.
            if (m_trTransaction != null)
              {
              if (i_bDisposing)
                m_trTransaction.Dispose(); // mimo rollbaku transakcja moze nie byc w stanie finalniem, wiec sprobujmy ją zdisposowac
              m_trTransaction = null;
              }
            }
        }
      if (m_cnConnection != null)
        {
        DevTraceLog(10, String.Format("Dispose({0}): Closing connection[state] = {1}", i_bDisposing, m_cnConnection.State));
        // A close error is logged and does not stop the dispose and reset that follow.
        if (m_cnConnection.State != ConnectionState.Closed) 
          try
            {
            m_cnConnection.Close();
            }
          catch (Exception exc)
            {
            CExceptionSink.LogException(exc);
            }
        // The connection is disposed only on the explicit Dispose path. The finalizer path just
        // drops the reference.
        if (i_bDisposing)
          m_cnConnection.Dispose();
        m_cnConnection = null;
        }
      }
    catch (Exception exc)
      {
      LogException(exc);    // Moze SAssert zawieszac interface, używamy LogException
      }
    }
  //-----------------------------------------------------------------------------
  protected void OnStateChange( object i_oSender, StateChangeEventArgs i_oEventArgs )
    {
    try
      {
      CUfxAssert.IsNotNull(i_oEventArgs);
      // The counters are static and shared by every instance, so they are updated with
      // Interlocked. They are only ever incremented.
      if( i_oEventArgs.CurrentState == ConnectionState.Open )
        Interlocked.Increment(ref sm_nOpenedConnections);
      if( i_oEventArgs.CurrentState == ConnectionState.Closed )
        Interlocked.Increment(ref sm_nClosedConnections);
      // This reads the instance's own connection, which is still set while Close and Dispose are
      // closing it. An exception here goes through ProcessException, so it is thrown out of the
      // call that changed the state.
      DevTraceLog( 10, String.Format("OnStateChange: \t{0}", m_cnConnection.State) );
      DevTraceLog( 10, String.Format("Opened connections: \t{0}", sm_nOpenedConnections) );
      DevTraceLog( 10, String.Format("Closed connections: \t{0}", sm_nClosedConnections) );
      }
    catch( Exception exc )
      {
      ProcessException(exc, EFunction.eOnStateChange);
      }
    }
  //-----------------------------------------------------------------------------
  protected static void SqlOnInfoMessage( Object i_oSender, SqlInfoMessageEventArgs i_oEventArgs )
    {
    }
  //-----------------------------------------------------------------------------
  protected static void OleDbOnInfoMessage(Object i_oSender, OleDbInfoMessageEventArgs i_oEventArgs)
    {
    }
  //-----------------------------------------------------------------------------
  protected static void OracleOnInfoMessage(Object i_oSender, OracleInfoMessageEventArgs i_oEventArgs)
    {
    }
  //-----------------------------------------------------------------------------
  protected void Init( CDBConnectionParams i_oConnectionParams )
    {
    CUfxAssert.IsNotNull(i_oConnectionParams);
    EDatabaseLib eDatabaseLib = i_oConnectionParams.p_eDatabaseLib;
    // Each supported library gets its own connection class built from the params' connection
    // string, with OnStateChange and that library's info-message handler attached. The method
    // returns from inside the case.
    switch(eDatabaseLib)
      {
      case EDatabaseLib.SqlClient:
        m_cnConnection = new SqlConnection(i_oConnectionParams.GetConnectionString());
        SqlConnection oSqlConnection = m_cnConnection as SqlConnection;
        oSqlConnection.StateChange += OnStateChange;
        oSqlConnection.InfoMessage += SqlOnInfoMessage;
        DevTraceLog(10, "CDBConnection(): CSqlConnectionParams");
        return;
      case EDatabaseLib.OleDb:
        m_cnConnection = new OleDbConnection(i_oConnectionParams.GetConnectionString());
        OleDbConnection oOleDbConnection = m_cnConnection as OleDbConnection;
        oOleDbConnection.StateChange += OnStateChange;
        oOleDbConnection.InfoMessage += OleDbOnInfoMessage;
        DevTraceLog(10, "CDBConnection(): COleDbConnectionParams");
        return;
       case EDatabaseLib.OracleClient:
          m_cnConnection = new OracleConnection(i_oConnectionParams.GetConnectionString());
          OracleConnection oOracleConnection = m_cnConnection as OracleConnection;
          oOracleConnection.StateChange += OnStateChange;
          oOracleConnection.InfoMessage += OracleOnInfoMessage;
          DevTraceLog(10, "CDBConnection(): COracleConnectionParams");
       return;
       // Unspecified or any unknown value leaves the switch, so the exception below is thrown even
       // if the assertion does not stop execution.
       case EDatabaseLib.Unspecified:
          CUfxAssert.Impossible("Niezdefioniowany DatabaseLib");
       break;
       default:
          CUfxAssert.Impossible("Niemożliwy warunek switch(eDatabaseLib) z wartością({0})", eDatabaseLib.ToString());
       break;
      }
    throw new CDatabaseException("CDatabaseLayerDefs", "GetCommandParameterPrefix", CDatabaseException.EErrorCode.eUnspecifiedDatabaseEngine);
    }
  //-----------------------------------------------------------------------------
  private static void ProcessException(Exception i_oException, EFunction i_eFunction)
    {
    CUfxAssert.IsNotNull(i_oException);
    // Only a null exception returns. Every other path ends in a throw, so callers use this as a
    // rethrow.
    if (i_oException == null)
      return;

    LogException(i_oException);
    SqlException oSqlException = i_oException as SqlException;
    string sFunctionName = i_eFunction.ToString();
    string sMethodName = sFunctionName.TrimStart('e');
    var eErrorCode = CDatabaseException.EErrorCode.eConnection_OtherException;
    switch (i_eFunction)
      {
      case EFunction.eOpen:
        // An Open failure becomes a CDatabaseConnectionException built with false as its last
        // argument. Every other function gets a CDatabaseException with i_bLogError true, which
        // also writes to that class's error log.
        throw new CDatabaseConnectionException("CDBConnection", sMethodName, "", "", "", i_oException, false);

      case EFunction.eClose:
        eErrorCode = CDatabaseException.EErrorCode.eConnection_CloseException;
        break;

      case EFunction.eBeginTransaction:
        eErrorCode = CDatabaseException.EErrorCode.eConnection_BeginTransException;
        break;

      case EFunction.eCommitTransaction:
        // Only commit errors are refined by SQL Server number. The other functions use a fixed
        // code per operation.
        if (oSqlException == null)
          eErrorCode = CDatabaseException.EErrorCode.eConnection_CommitTransException;
        else
          eErrorCode = CDatabaseException.ConvertSQLServerErrorCode(oSqlException.Number, CDatabaseException.EErrorCode.eConnection_CommitTransException);
        break;
        
      case EFunction.eRollbackTransaction:
        eErrorCode = CDatabaseException.EErrorCode.eConnection_RollbackTransException;
        break;
      }
    throw new CDatabaseException("CDBConnection", sMethodName, eErrorCode, "", "", "", i_oException, true);
    }

  #endregion

  #region Fields

  /// <summary>
  /// Six tabs that indent the continuation lines in LogException output.
  /// </summary>
  private const string LOG_SPACER = "\t\t\t\t\t\t";
  private static readonly CExDevelopTraceLog sm_oDevTraceLog = new CExDevelopTraceLog("DatabaseLog", true, 10);
  private static readonly CExDevelopTraceLog sm_oDtrDbLog = new CExDevelopTraceLog("DB", true, 20);
  /// <summary>
  /// Public and mutable, and read by the parameterless BeginTransaction on each call.
  /// </summary>
  public static IsolationLevel sm_eDefaultIsolationLevel = IsolationLevel.ReadCommitted;
  /// <summary>
  /// Read by Dispose to decide whether a still open transaction is rolled back before the
  /// connection closes.
  /// </summary>
  public static bool sm_bRollbackOrphantTransaction = true;
  /// <summary>
  /// Shared by all instances and by the static setters. It supplies the constructors' parameters
  /// and is told the outcome of each Open.
  /// </summary>
  private static readonly CDBConnectionParamsDictionary sm_oConnectionParamsDictionary = new CDBConnectionParamsDictionary();
  private static int sm_nOpenedConnections = 0;
  private static int sm_nClosedConnections = 0;
  /// <summary>
  /// Null before Open and after Close. For a wrapper it is the connection passed in.
  /// </summary>
  protected IDbConnection m_cnConnection;
  protected IDbTransaction m_trTransaction;
  /// <summary>
  /// The reference is fixed at construction, but the object it points to can change, for example
  /// through SetConnectionTimeout.
  /// </summary>
  private readonly CDBConnectionParams m_oConnectionParams; 
  private readonly bool m_bConnectionWrapper = false;
  #endregion
  }
}
