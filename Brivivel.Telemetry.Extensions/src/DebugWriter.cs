using System;
using System.Diagnostics;

namespace Brivivel.Telemetry.Extensions
{
    /// <summary>
    /// Helper class that wraps debugger configurations and debug messages.
    /// </summary>
    public class DebugWriter : IDebugOutput
    {
        /// <summary>
        /// Sets whether debugger logging is reported as disabled.
        /// Set true: Application tracing is disable
        /// Default False.
        /// </summary>
        public static bool IsTracingDisabled { get; set; }

        /// <summary>
        /// Writes text to the configured debug output targets.
        /// </summary>
        void IDebugOutput.WriteLine(string message)
        {
            // Level 0 and the fixed category are passed on every message; output appears only
            // where a debugger or listener collects Debugger.Log.
            Debugger.Log(0, "category", message + Environment.NewLine);
        }

        /// <summary>
        /// Checks the debugger is logging
        /// </summary>
        bool IDebugOutput.IsLogging()
        {
            // The static flag overrides the debugger state for every instance.
            if (IsTracingDisabled)
            {
                return false;
            }

            return Debugger.IsLogging();
        }

        /// <summary>
        /// Checks whether a debugger is attached.
        /// </summary>
        bool IDebugOutput.IsAttached()
        {
            // Unlike IsLogging, this ignores IsTracingDisabled.
            return Debugger.IsAttached;
        }
    }
}
