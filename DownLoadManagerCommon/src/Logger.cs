using System;
using AppInsightsTelemetry;

namespace DownLoadManager.Diagnostics
{
    /// <summary>
    /// Writes information traces to Application Insights.
    /// </summary>
    public interface ILogger
    {
        void TraceInTelemetry(string message, string methodName);
    }

    public class Logger : ILogger
    {
        private readonly IDiagnostic diagnosticInstance;

        public Logger(IDiagnostic diagnostic)
        {
            diagnosticInstance = diagnostic;
        }

        /// <summary>
        /// A failure to trace is reported as an exception and never stops the caller.
        /// </summary>
        public void TraceInTelemetry(string message, string methodName)
        {
            try
            {
                Telemetry.TraceInformation(message, methodName, "Learning Download Manager", true);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                diagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
            }
        }
    }
}
