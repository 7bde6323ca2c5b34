using Newtonsoft.Json;

namespace Brivivel.Telemetry.Extensions
{
    /// <summary>
    /// Builds the extensions configuration from ItTelemetryConfiguration.json (as the platform
    /// reads it) or from given JSON text; no text gives an empty configuration.
    /// </summary>
    public class ItTelemetryConfigurationFactory
    {
        private static readonly ItTelemetryConfigurationFactory instance = new ItTelemetryConfigurationFactory();

        private readonly IPlatform platform = new PlatformImplementation();

        public static ItTelemetryConfigurationFactory Instance
        {
            get { return instance; }
        }

        public ExtensionsConfig Initialize()
        {
            return Initialize(platform.ReadConfigurationJson());
        }

        public ExtensionsConfig Initialize(string configJson)
        {
            if (string.IsNullOrWhiteSpace(configJson))
            {
                return new ExtensionsConfig();
            }

            return JsonConvert.DeserializeObject<ExtensionsConfig>(configJson) ?? new ExtensionsConfig();
        }
    }
}
