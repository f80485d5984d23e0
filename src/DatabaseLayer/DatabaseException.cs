/*
 * Defines the database layer's exception. It carries an error code, the failing class and method,
 * and optionally the SQL text, its parameters and a comment. Unless told otherwise at
 * construction, each instance writes itself to a static error log shared by the type; ChangeLogDir
 * switches that log's directory. Message joins the base message with class, method, error code and
 * comment, and GetLongMessage adds the SQL. A derived class describes its own errors by using
 * eDerivedClassError and overriding GetErrorDescription.
 */
using System;
using System.Text;

using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.BasicTypes;

namespace Telviro.Common.Database.DatabaseLayer {

public class CDatabaseException : CExceptionBase
  {
  #region Definitions

  /// <summary>
  /// Codes are grouped by range: 1 to 3 for missing configuration, 100s for command execution, 200s
  /// for connection operations, and 300s for SQL Server conditions recognised by
  /// ConvertSQLServerErrorCode.
  /// </summary>
  public enum EErrorCode
    {
    eNone                                = 0,

    eUnspecifiedDatabaseEngine           = 1,
    eUnspecifiedDatabaseLib              = 2,
    eUnspecifiedConnectionParameters     = 3,
    
    eExecute_OtherException              = 100,
    eExecute_SQLException                = 101,
    eExecute_OracleException             = 102,
    eExecute_OLEDBException              = 103,
    eConnection_OtherException           = 200,
    eConnection_OpenException            = 201,
    eConnection_CloseException           = 202,
    eConnection_BeginTransException      = 203,
    eConnection_CommitTransException     = 204,
    eConnection_RollbackTransException   = 205,
    eTimeOut = 300,
    eDeadLock = 301,

    eDerivedClassError                   = 9999,
    }

  #endregion

  #region Construction / Destruction

  /// <summary>
  /// The two short constructors always log. This one logs with no inner exception; the next one
  /// logs with its inner exception.
  /// </summary>
  public CDatabaseException( string i_sClassName, string i_sMethod, EErrorCode i_eErrorCode)
  : this(i_sClassName, i_sMethod, i_eErrorCode, null, null, null, true)
    {
    }
  //-----------------------------------------------------------------------------
  public CDatabaseException( string i_sClassName, string i_sMethod, EErrorCode i_eErrorCode, Exception i_oException)
  : this(i_sClassName, i_sMethod, i_eErrorCode, null, null, null, i_oException, true)
    {
    }
  //-----------------------------------------------------------------------------
  public CDatabaseException( string i_sClassName, string i_sMethod, EErrorCode i_eErrorCode, string i_sSQLQuery, string i_sParameters, string i_sComment, bool i_bLogError )
    {
    // Public
    m_sSQLQuery = i_sSQLQuery;
    m_eErrorCode = i_eErrorCode;
    m_sComment = i_sComment;

    // Internal
    m_sClassName = i_sClassName;
    m_sMethod = i_sMethod;
    m_sParameters = i_sParameters;

    // Logging happens inside the constructor, so the entry is written when the exception is
    // created, whether or not it is later thrown or caught.
    if (i_bLogError)
      LogError(null);
    }
  //-----------------------------------------------------------------------------
  public CDatabaseException( string i_sClassName, string i_sMethod, EErrorCode i_eErrorCode, string i_sSQLQuery, string i_sParameters, string i_sComment, Exception i_oException, bool i_bLogError )
  : base(i_oException)
    {
    // Public
    m_eErrorCode = i_eErrorCode;
    m_sSQLQuery = i_sSQLQuery;
    m_sComment = i_sComment;
    m_sParameters = i_sParameters;

    // Internal
    m_sClassName = i_sClassName;
    m_sMethod = i_sMethod;

    // Here the inner exception goes to the log as well as to the base class.
    if (i_bLogError)
      LogError(i_oException);
    }
  //-----------------------------------------------------------------------------
  /// <summary> 
  /// zmieniam nazwę katalogu logu, wszyscy korzystający z logowania muszą
  /// o tym wiedzieć i muszą z tego katalogu korzystać
  /// </summary>
  public static void ChangeLogDir(string i_sDirectory)
    {
    CUfxAssert.StringNotEmpty(i_sDirectory);
    // The log object is static, so the new directory applies to every exception of this type
    // logged afterwards.
    sm_oErrorLog.ChangeLogDir(i_sDirectory);
    }
  #endregion

  #region Properties

  public override string Message
    {
    get
      {
      var sb = new StringBuilder(512);
      sb.Append(base.Message);
      // Class CDBConnection, method Close, code eConnection_CloseException and comment "x" give
      // the base message followed by " - CDBConnection.Close -
      // ErrorCode(eConnection_CloseException), Comment(x)". A null or empty comment is left out.
      sb.AppendFormat(" - {0}.{1}", m_sClassName, m_sMethod);
      string sErrorDescription = GetErrorDescriptionPrv();

      sb.AppendFormat(" - ErrorCode({0})", sErrorDescription);
      if (!m_sComment.IsNullOrEmpty())
        sb.AppendFormat(", Comment({0})", m_sComment);
      return sb.ToString();
      }
    }
  //-----------------------------------------------------------------------------
  public override string GetLongMessage()
    {
    string sMessage = this.Message;
    // The SQL is appended as ", SQLCommand(...)" only when present. Parameters are never included
    // in this text.
    if (m_sSQLQuery.IsNullOrEmpty())
      return sMessage;
    else
      {
      string sSQLQuery = string.Format(", SQLCommand({0})", m_sSQLQuery);
      return sMessage + sSQLQuery;
      }
    }
  //-----------------------------------------------------------------------------
  public override string GetExceptionName()
    {
    return def_sExceptionName;
    }
  //-----------------------------------------------------------------------------
  public EErrorCode p_eErrorCode
    {
    get
      {
      return m_eErrorCode;
      }
    }

  #endregion

  #region Implementation

  public void LogError(Exception i_oException)
    {
    sm_oErrorLog.Log(m_sClassName, m_sMethod, m_eErrorCode.ToString(), m_sComment, m_sSQLQuery, m_sParameters, i_oException);
    }
  //-----------------------------------------------------------------------------
  internal static EErrorCode ConvertSQLServerErrorCode(int i_nSqlExceptionNumber, EErrorCode i_eDefaultValue)
    {
    // Only SQL Server numbers -2 and 1205 are mapped. Every other number returns the caller's
    // default.
    switch (i_nSqlExceptionNumber)
    {
      case -2: return EErrorCode.eTimeOut;
      case 1205: return EErrorCode.eDeadLock;
    }
    return i_eDefaultValue;
    }
  //-----------------------------------------------------------------------------
  protected virtual string GetErrorDescription()
    {
    // Reached only for eDerivedClassError through GetErrorDescriptionPrv. A derived class that
    // uses that code must override this method; otherwise the assertion fires and the code's name
    // is used.
    CUfxAssert.Impossible("Ustawiony jest kod błędu {0} a metoda GetErrorDescription nie została zdefiniowana w klasie potomnej", m_eErrorCode.ToString());
    return m_eErrorCode.ToString();
    }
  //-----------------------------------------------------------------------------
  private string GetErrorDescriptionPrv()
    {
    if (m_eErrorCode == EErrorCode.eDerivedClassError)
      return GetErrorDescription();
    else
      return m_eErrorCode.ToString();
    }
  #endregion

  #region Fields
  
  private const string def_sExceptionName = "Database Exception";

  private static readonly CDatabaseErrorLog sm_oErrorLog = new CDatabaseErrorLog("Log", "DB", true);
  /// <summary>
  /// Initialised to eNone, but every constructor overwrites it.
  /// </summary>
  private readonly EErrorCode m_eErrorCode = EErrorCode.eNone;   
  private readonly string m_sSQLQuery;            
  private readonly string m_sComment;
  private readonly string m_sClassName;
  private readonly string m_sMethod;
  private readonly string m_sParameters;
  #endregion
  }
}
