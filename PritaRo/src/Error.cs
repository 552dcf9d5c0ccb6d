using System;

namespace PritaRo
{
    /// <summary>
    /// Shows errors to the user through WarningBox, so WarningBox.Suppress silences them too.
    /// </summary>
    public static class Error
    {
        public static void Show(Exception ex)
        {
            Show(ex, String.Empty);
        }

        public static void Show(Exception ex, string context)
        {
            System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", context, ex));
            WarningBox.Show(ex, context);
        }

        /// <summary>
        /// Writes an error to the log and gives the log's dotted source ("" without a log).
        /// </summary>
        internal static string Trace(TitleLog log, string message)
        {
            if (log == null)
            {
                return String.Empty;
            }
            log.TraceError(message);
            return log.Source;
        }
    }
}
