/*
 * Tests the telemetry extensions. Client builds a private configuration whose channel is Capture,
 * so sent items collect in memory and assertions read the last one. Capture also works as an
 * initializer: added to the active configuration, it records what the static Telemetry class
 * emits. ItTelemetryConfiguration is process-wide state, so each test first sets it with
 * BuildConfig or a reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppInsightsTelemetry;
using Brivivel.Telemetry.Extensions;
using Brivivel.Telemetry.Extensions.AI;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because these change the
    /// global configuration, an environment variable and a file.
    /// </summary>
    [Collection("form")]
    public class TelemetryTests
    {
        /// <summary>
        /// Validation is on. A DownloadCourse event needs a non-empty CourseId but not the strict
        /// fields; a Checkout event needs the strict fields.
        /// </summary>
        private const string Rules = "{\"enableBpmValidation\": true, \"bpmValidations\": [" +
            "{\"businessProcessName\": \"DownloadCourse\", \"partBValidation\": false, \"properties\": [\"CourseId\"]}," +
            "{\"businessProcessName\": \"Checkout\", \"partBValidation\": true}]}";

        /// <summary>
        /// Flush and Dispose do nothing because Capture buffers nothing; every item is already in
        /// Items.
        /// </summary>
        private sealed class Capture : ITelemetryChannel, ITelemetryInitializer
        {
            public readonly List<ITelemetry> Items = new List<ITelemetry>();

            public bool? DeveloperMode { get; set; }

            public string EndpointAddress { get; set; }

            public void Send(ITelemetry item) => Items.Add(item);

            public void Initialize(ITelemetry telemetry) => Items.Add(telemetry);

            public void Flush()
            {
            }

            public void Dispose()
            {
            }
        }

        private static (TelemetryClient, Capture) Client()
        {
            var capture = new Capture();
            // "ikey" becomes the instrumentation key, and the initializers below copy it onto
            // items as AiAppKey.
            var configuration = new TelemetryConfiguration("ikey", capture);
            configuration.TelemetryInitializers.Add(new AppKeyInitializer());
            configuration.TelemetryInitializers.Add(new ItExtVersionInitializer());
            return (new TelemetryClient(configuration), capture);
        }

        /// <summary>
        /// Throws InvalidOperationException when nothing has been captured yet.
        /// </summary>
        private static IDictionary<string, string> Properties(Capture capture) => ((ISupportProperties)capture.Items.Last()).Properties;

        // A configured rule demands its properties and, with partBValidation, the strict
        // fields; with validation off or no rule only the name is needed.
        [Fact]
        public void BpmValidationFollowsTheConfiguredRules()
        {
            var (client, capture) = Client();
            ItTelemetryConfiguration.BuildConfig(Rules);
            // An empty value counts as a missing property, so the call throws and nothing is
            // captured.
            Assert.Throws<InvalidDataException>(() => client.TrackBusinessProcessEvent("DownloadCourse", ComponentType.Executable, new Dictionary<string, string> { { "CourseId", "" } }));
            client.TrackBusinessProcessEvent("DownloadCourse", ComponentType.Executable, new Dictionary<string, string> { { "CourseId", "101" } });
            Assert.Equal("101", Properties(capture)["CourseId"]);
            // The rule for Checkout applies to system events as well, and this one lacks the
            // strict fields.
            Assert.Throws<InvalidDataException>(() => client.TrackSystemEvent("Checkout", ComponentType.Web));
            client.TrackBusinessProcessEvent(new BusinessProcessEvent("Checkout", ComponentType.Web) { AppAction = "Pay", SenderId = "a", ReceiverId = "b", EventOccurrenceTime = DateTime.Now });
            // A name with no rule needs only the name.
            client.TrackBusinessProcessEvent("Unruled", ComponentType.Web);
            Assert.Throws<InvalidDataException>(() => client.TrackBusinessProcessEvent(new BusinessProcessEvent(null, ComponentType.Web)));

            // With validation off, the rule listed here is ignored.
            ItTelemetryConfiguration.BuildConfig("{\"enableBpmValidation\": false, \"bpmValidations\": [{\"businessProcessName\": \"DownloadCourse\", \"properties\": [\"CourseId\"]}]}");
            client.TrackBusinessProcessEvent("DownloadCourse", ComponentType.Executable);
            // Captured: the valid DownloadCourse, the full Checkout, "Unruled" and this last call,
            // which is 4. Every call that threw added nothing.
            Assert.Equal(4, capture.Items.Count);
        }

        // Each event kind carries its standard properties and the initializers' stamps.
        [Fact]
        public void EventsCarryTheirStandardProperties()
        {
            var (client, capture) = Client();
            // An empty configuration wipes the rules that an earlier test left in the global
            // state.
            ItTelemetryConfiguration.BuildConfig("{}");
            client.TrackBusinessProcessEvent("Enrol", ComponentType.Web, new Dictionary<string, string> { { "TemplateType", "mine" } });
            var properties = Properties(capture);
            Assert.Equal("BusinessProcessEvent", properties["EventType"]);
            // The caller's "mine" is overwritten by the fixed template type.
            Assert.Equal("Internal.BusinessProcessEvent", properties["TemplateType"]);
            Assert.Equal("true", properties["BrivivelPartB"]);
            Assert.Equal("ikey", properties["AiAppKey"]);
            Assert.StartsWith("dotnet: ", properties["ItExtVersion"]);

            client.TrackSystemEvent(new SystemEvent("Start", ComponentType.BackgroundProcess, "booted"));
            Assert.Equal("Internal.SystemEvent", Properties(capture)["TemplateType"]);
            Assert.Equal("booted", Properties(capture)["SystemMessage"]);

            client.TrackFeatureUsageEvent("Search", ComponentType.SmartApp);
            // The feature-usage event type carries the "Internal." prefix, while the
            // business-process type above does not.
            Assert.Equal("Internal.FeatureUsageEvent", Properties(capture)["EventType"]);
            Assert.Equal("SmartApp", Properties(capture)["ComponentType"]);
            Assert.Equal("Search", ((EventTelemetry)capture.Items.Last()).Name);
        }

        // The environment initializer demands every field and trims them; the key
        // initializers skip items without a key.
        [Fact]
        public void InitializersStampOrRefuse()
        {
            // The leading and trailing spaces in " Test " and "c " are there to check trimming.
            var environment = new EnvironmentInitializer { EnvironmentName = " Test ", ServiceOffering = "o", ServiceLine = "l", Program = "p", Capability = "c ", ComponentName = "n", IctoId = "i" };
            var trace = new TraceTelemetry("x");
            environment.Initialize(trace);
            Assert.Equal("Test", trace.Properties["EnvironmentName"]);
            Assert.Equal("c", trace.Properties["Capability"]);
            // An empty string counts as missing, and ParamName names the property that is missing.
            environment.IctoId = "";
            Assert.Equal("IctoId", Assert.Throws<ArgumentNullException>(() => environment.Initialize(new TraceTelemetry("y"))).ParamName);

            var keyless = new TraceTelemetry("z");
            new AppKeyInitializer().Initialize(keyless);
            new ItExtVersionInitializer().Initialize(keyless);
            // No instrumentation key was set on these items, so neither initializer adds anything.
            Assert.Empty(keyless.Properties);
        }

        // Telemetry's own properties win over a caller's keys of the same name; the
        // program's environment fields are stamped on each item.
        [Fact]
        public void TelemetryKeepsItsFixedProperties()
        {
            var capture = new Capture();
            // Capture is appended last, so it records each item as the static Telemetry class
            // sends it through the active configuration.
            TelemetryConfiguration.Active.TelemetryInitializers.Add(capture);
            try
            {
                // The caller's "AppName" loses to the fixed value "App", while its "Extra" key is
                // kept.
                Telemetry.TraceException(new InvalidOperationException("boom"), "Method", "App", new Dictionary<string, string> { { "AppName", "caller" }, { "Extra", "x" } });
                var properties = Properties(capture);
                Assert.Equal("App", properties["AppName"]);
                Assert.Equal("Method", properties["ExceptionMethodname"]);
                Assert.Equal("x", properties["Extra"]);
                Assert.Equal("Local", properties["EnvironmentName"]);

                Telemetry.TraceInformation("hello", "Method", "App", new Dictionary<string, string> { { "MethodName", "caller" } });
                Assert.Equal("Method", Properties(capture)["MethodName"]);
                Assert.Equal("hello", ((TraceTelemetry)capture.Items.Last()).Message);
            }
            finally
            {
                // Removed so that later tests do not keep filling a capture nobody reads.
                TelemetryConfiguration.Active.TelemetryInitializers.Remove(capture);
            }
        }

        // The configuration is read from the JsonString variable before the file beside
        // the program, and BuildConfig replaces it.
        [Fact]
        public void ConfigurationComesFromVariableFileOrText()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ItTelemetryConfiguration.json");
            try
            {
                // With the variable cleared, the reload has to fall back to the file.
                Environment.SetEnvironmentVariable("JsonString", null);
                File.WriteAllText(file, Rules);
                ItTelemetryConfiguration.ReloadFromPath();
                // The rule is named "Checkout", so the lowercase lookup shows that names match
                // regardless of case.
                Assert.True(ItTelemetryConfiguration.Active.ReadBpmValidation("checkout").PartBValidation);

                Environment.SetEnvironmentVariable("JsonString", "{\"enableBpmValidation\": false}");
                // The file still says validation is on, so the false value proves the variable
                // takes precedence.
                ItTelemetryConfiguration.ReloadFromPath();
                Assert.False(ItTelemetryConfiguration.Active.EnableBpmValidation);

                ItTelemetryConfiguration.BuildConfig(Rules);
                // BuildConfig replaces the active configuration with Rules' two entries.
                Assert.Equal(2, ItTelemetryConfiguration.Active.BpmValidations.Count);
            }
            finally
            {
                // The variable and the file are cleaned up, but Active still holds Rules after
                // this test.
                Environment.SetEnvironmentVariable("JsonString", null);
                File.Delete(file);
            }
        }
    }
}
