/*
 * Supplies the configuration JSON, taken first from a process environment variable and otherwise
 * from a file in the application base directory. The file text is then stored in that variable for
 * later calls. A missing source is reported through a debug writer that is created lazily.
 */
using System;
using System.Globalization;
using System.IO;

namespace Brivivel.Telemetry.Extensions
{
    internal partial class PlatformImplementation : IPlatform
    {
        private IDebugOutput debugOutput;

        /// <summary>
        /// Read configuration json file from execution path
        /// </summary>
        public string ReadConfigurationJson()
        {
            string executionPath = AppDomain.CurrentDomain.BaseDirectory;
            string fileName = "ItTelemetryConfiguration.json";
            string fullPath = Path.Combine(executionPath, fileName);

            // A non-empty process-level value wins, so the file is skipped entirely.
            string jsonString = Environment.GetEnvironmentVariable("JsonString", EnvironmentVariableTarget.Process);

            if (string.IsNullOrEmpty(jsonString))
            {
                if (File.Exists(fullPath))
                {
                    jsonString = File.ReadAllText(fullPath);
                    // Storing the text lets later calls return it without reading the disk again.
                    Environment.SetEnvironmentVariable("JsonString", jsonString, EnvironmentVariableTarget.Process);
                    return jsonString;
                }
            }
            else
            {
                return jsonString;
            }

            // Reached only when the variable is empty and the file is absent; the caller gets an
            // empty string, not an exception.
            this.GetDebugOutput().WriteLine(string.Format(CultureInfo.CurrentCulture, "{0} is not found. Please verify in path {1}", fileName, executionPath));
            return string.Empty;
        }

        public IDebugOutput GetDebugOutput()
        {
            // Created on first use and reused for the life of this instance.
            if (this.debugOutput == null)
            {
                this.debugOutput = new DebugWriter();
            }

            return this.debugOutput;
        }
    }
}
