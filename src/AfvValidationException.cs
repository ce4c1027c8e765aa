/*
 * Exception for failed hash or completeness checks, derived directly from System.Exception, so
 * catch (AfvException) does not catch it; CreateAndLogException logs it on creation and returns it
 * unthrown.
 */
using System;

using Zensaro.Core.Common;

namespace Zensaro.AFV.Lib
{
    public class AfvValidationException : System.Exception
    {
        #region Public Constructors
        public AfvValidationException(string Message)
            : base(Message) { }
        public AfvValidationException(string Message, System.Exception InnerException)
            : base(Message, InnerException) { }
        #endregion Public Constructors

        #region Other Public Methods
        public static AfvValidationException CreateAndLogException(string Message)
        {
            AfvValidationException ex = new AfvValidationException(Message);
            AffyLogger.Write(ex);
            return ex;
        }
        #endregion Other Public Methods
    }
}
