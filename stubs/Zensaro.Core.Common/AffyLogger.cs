// Stand-in for the maker's logging library Zensaro.Core.Common, which no registry serves: it holds
// only the members that Zensaro.AFV.Lib calls and writes each entry through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Zensaro.Core.Common
{
    #region Public Enums
    public enum Category { FileIO };
    public enum Severity { Informational };
    #endregion Public Enums

    public static class AffyLogger
    {
        #region Public Methods (Static)
        public static void Write(string Message, Category Category, Severity Severity)
        {
            WriteEntry(Severity.ToString(), Category.ToString(), Message);
        }

        public static void Write(System.Exception Ex)
        {
            WriteEntry("Error", string.Empty, Ex.ToString());
        }

        public static void Write(System.Exception Ex, Severity Severity, string Message)
        {
            WriteEntry(Severity.ToString(), string.Empty, Message + Environment.NewLine + Ex.ToString());
        }
        #endregion Public Methods (Static)

        #region Private Methods
        private static void WriteEntry(string Severity, string Category, string Text)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, Severity, Category, Text));
        }
        #endregion Private Methods
    }
}
