/*
 * Writes log entries to System.Diagnostics.Trace. TraceEnter, TraceExit and Debug write lines
 * under a category, the first two taking the calling member's name from CallerMemberName, while
 * Info, Warn and PublishException use Trace's information, warning and error calls.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace weldaVo.Utilities
{
    public enum ExceptionType
    {
        Warning,
        Critical
    }

    /// <summary>
    /// The library's log. Every entry goes to System.Diagnostics.Trace, so the caller chooses
    /// where it ends up by adding trace listeners.
    /// </summary>
    public static class Log
    {
        public static void TraceEnter([CallerMemberName] string caller = null)
        {
            Trace.WriteLine("enter " + caller, "Trace");
        }

        /// <summary>
        /// message comes first, so TraceExit("done") leaves caller to the compiler; an empty
        /// message adds no suffix.
        /// </summary>
        public static void TraceExit(string message = null, [CallerMemberName] string caller = null)
        {
            Trace.WriteLine("exit " + caller + (String.IsNullOrEmpty(message) ? "" : ": " + message), "Trace");
        }

        public static void Debug(string message)
        {
            Trace.WriteLine(message, "Debug");
        }

        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Warn(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void PublishException(ExceptionType type, Exception exc, string message)
        {
            string text = message + ": " + exc;
            // Only Critical is logged as an error; Warning goes out as a warning. The text ends
            // with the exception's ToString.
            if (type == ExceptionType.Critical)
            {
                Trace.TraceError(text);
            }
            else
            {
                Trace.TraceWarning(text);
            }
        }
    }
}
