/*
 * Formats an exception as multi-line log text and sends that text, prefixed by a caller message,
 * to a debug output.
 */
using System;
using System.Globalization;

namespace Brivivel.Telemetry.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Placeholder 0 is the line break, and 1 to 3 are the message, the stack trace and the
        /// inner-exception text.
        /// </summary>
        private const string ExceptionDetailsFormat = "Message:{1}{0}StackTrace:{2}{0}InnerException:{3}";

        public static string FormatExceptionForLogging(this Exception exception)
        {
            string innerException = string.Empty;

            if (exception != null)
            {
                // Get the Inner Exception 
                if (exception.InnerException != null)
                {
                    // Only the immediate inner exception is included; any deeper ones are dropped.
                    innerException = exception.InnerException.Message + "\r\n" + exception.InnerException.StackTrace;
                }

                return string.Format(
                        CultureInfo.CurrentCulture,
                        ExceptionDetailsFormat,
                        Environment.NewLine,
                        exception.Message,
                        exception.StackTrace,
                        innerException);
            }

            // A null exception gives empty text, so the debug output still receives the caller's
            // message.
            return string.Empty;
        }

        internal static void WriteExceptionToDebugOutput(this Exception exception, IDebugOutput output, string message)
        {
            if (output != null)
            {
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} Exception details: {1}", message, exception.FormatExceptionForLogging()));
            }
        }
    }
}
