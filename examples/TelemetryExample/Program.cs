/*
 * Sends sample telemetry to a configured endpoint. First come traces and exceptions through the
 * static Telemetry class, keyed from appSettings. Then a TelemetryClient on the active
 * configuration, with both initializers, sends one business-process, one system and one
 * feature-usage event. A DownloadCourse event without CourseId is sent last; when the loaded rule
 * rejects it, the exception is printed and traced. The client is flushed before the program exits.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using AppInsightsTelemetry;
using Brivivel.Telemetry.Extensions;
using Brivivel.Telemetry.Extensions.AI;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace TelemetryExample
{
    /// <summary>
    /// Sends one item of each kind through the two telemetry libraries to the endpoint in
    /// ApplicationInsights.config; the BPM rule comes from ItTelemetryConfiguration.json.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            const string AppName = "Telemetry Example";
            // Null when appSettings has no such key.
            string key = ConfigurationManager.AppSettings["InstrumentationKey"];
            Telemetry.InstrumentationKey(key);
            Telemetry.TraceInformation("Example started", "Main", AppName);
            Telemetry.TraceInformation("Example with properties", "Main", AppName, new Dictionary<string, string> { { "Step", "2" } });
            Telemetry.TraceException("Example failure message", "Main", AppName);
            Telemetry.TraceException(new InvalidOperationException("Example failure"), "Main", AppName, new Dictionary<string, string> { { "Step", "4" } }, true);

            var configuration = TelemetryConfiguration.Active;
            // The static Telemetry class and this client are keyed separately; both get the same
            // key.
            configuration.InstrumentationKey = key;
            configuration.TelemetryInitializers.Add(new AppKeyInitializer());
            configuration.TelemetryInitializers.Add(new ItExtVersionInitializer());
            var client = new TelemetryClient(configuration);
            Console.WriteLine("BPM validation: " + ItTelemetryConfiguration.Active.EnableBpmValidation);

            client.TrackBusinessProcessEvent("DownloadCourse", ComponentType.Executable, new Dictionary<string, string> { { "CourseId", "101" } });
            client.TrackSystemEvent("ApplicationStart", ComponentType.Executable);
            client.TrackFeatureUsageEvent("ChangeDownloadPath", ComponentType.Executable);
            try
            {
                // Throws InvalidDataException only while validation is on and a rule demands
                // CourseId; otherwise the event is sent.
                client.TrackBusinessProcessEvent("DownloadCourse", ComponentType.Executable);
            }
            catch (InvalidDataException ex)
            {
                Console.WriteLine("Rejected DownloadCourse without CourseId: " + ex.FormatExceptionForLogging());
                Telemetry.TraceException(ex, "Main", AppName);
            }

            // Items still buffered in the channel are pushed out before the process ends.
            client.Flush();
            Telemetry.TraceInformation("Example finished", "Main", AppName, true);
            Console.WriteLine("Sent.");
        }
    }
}
