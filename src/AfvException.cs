/*
 * The library's own exception type. CreateAndLogException logs the exception as it is built and
 * returns it unthrown, so callers throw it themselves; the inner exception is optional.
 */
using System;

using Zensaro.Core.Common;

namespace Zensaro.AFV.Lib
{
    public class AfvException : System.Exception
    {
        #region Public Constructors
        public AfvException(string Message)
            : base(Message) { }
        public AfvException(string Message, System.Exception InnerException)
            : base(Message, InnerException) { }
        #endregion Public Constructors

        #region Other Public Methods
        public static AfvException CreateAndLogException(string Message, System.Exception Ex = null)
        {
            AfvException ex = new AfvException(Message, Ex);
            AffyLogger.Write(ex);
            return ex;
        }
        #endregion Other Public Methods
    }
}
