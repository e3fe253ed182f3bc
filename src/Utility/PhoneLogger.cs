using System;
using System.Diagnostics;
using System.Globalization;

namespace TalmeTra.Utility
{
    /// <summary>
    /// Writes log lines to the debug output; errors also go to standard error. Safe on any thread.
    /// The text is formatted only when arguments are given, so a message with braces and no
    /// arguments is written as it is.
    /// </summary>
    public static class PhoneLogger
    {
        public static void LogInfo(string format, params object[] args)
        {
            Debug.WriteLine("[INFO] " + Format(format, args));
        }

        public static void LogError(string format, params object[] args)
        {
            string line = "[ERROR] " + Format(format, args);
            Debug.WriteLine(line);
            Console.Error.WriteLine(line);
        }

        private static string Format(string format, object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }

            if (args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
