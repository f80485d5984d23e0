using System;
using System.Text;
using Telviro.Common.Base.CoreUtils;
using Telviro.Common.Base.Utils;

namespace Telviro.Common.Database.DatabaseLayer
{
    /// <remarks>
    ///     Special extension of CDevelopTrace to easily redirect log message to CDBConnection class
    /// </remarks>
    /// <exception cref="CAssertException">
    ///     On any unexpected error.
    /// </exception>
    internal class CExDevelopTraceLog : CDevelopTrace
    {
        /// <summary>
        /// Output always prefers a file. The log level is passed through to CDevelopTrace
        /// unchanged.
        /// </summary>
        public CExDevelopTraceLog(string i_sLogName, bool i_bAppendLog, int i_nLevelLog) :
            base(i_sLogName, i_bAppendLog, CDevelopTrace.EPreferedDebugOutput.ePreferFile, i_nLevelLog)
        {
        }

        #region SpecialLogMessage methods

        /// <summary>
        /// Logs the source followed by all parameters separated by commas
        /// </summary>
        /// <param name="i_nLevel">Which log level uses this message. If less than CDevelopTrace.p_nDefaultLogLevel then this message will be logged</param>
        /// <param name="i_sSource">Source message which will be logged</param>
        /// <param name="i_sarrParams">Next messages to be logged</param>
        public void LogMessage(int i_nLevel, string i_sSource, params string[] i_sarrParams)
        {
            // The result is the source, ": \t", then each parameter followed by ", ". For example,
            // source "Open" with "a" and "b" gives "Open: \ta, b, ", with a trailing separator. A
            // null array logs only the source.
            StringBuilder oStringBuilder = new StringBuilder(1024);

            oStringBuilder.Append(i_sSource);
            oStringBuilder.Append(": \t");

            if (i_sarrParams != null)
            {
                for (int i = 0; i < i_sarrParams.Length; i++)
                {
                    oStringBuilder.Append(i_sarrParams[i]);
                    oStringBuilder.Append(", ");
                }
            }

            this.Log(i_nLevel, oStringBuilder.ToString());
        }


        public void LogException(string i_sSource, Exception i_oException, params string[] i_sParams)
        {
            CUfxAssert.IsNotNull(i_oException);

            StringBuilder oStringBuilder = new StringBuilder(1024);

            oStringBuilder.Append("Exception: \t");
            oStringBuilder.Append(i_sSource);
            oStringBuilder.Append(": \t");
            oStringBuilder.Append(i_oException.Source);
            oStringBuilder.Append(": \t");
            oStringBuilder.Append(i_oException.Message);
            // Each parameter is preceded by ", ", so unlike LogMessage the text has no trailing
            // separator.
            if (i_sParams != null)
            {
                for (int i = 0; i < i_sParams.Length; i++)
                {
                    oStringBuilder.Append(", ");
                    oStringBuilder.Append(i_sParams[i]);
                }
            }

            // Always logged at level 1, whatever level the caller uses for other messages.
            base.Log(1, oStringBuilder.ToString());

        }
        #endregion SpecialLogMessage methods
    }
}
