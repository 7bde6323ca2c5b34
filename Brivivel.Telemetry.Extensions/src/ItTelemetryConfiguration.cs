namespace Brivivel.Telemetry.Extensions
{
    /// <summary>
    /// Global configuration class for telemetry extensions library. 
    /// </summary>
    public static class ItTelemetryConfiguration
    {
        private static object syncRoot = new object();

        private static ExtensionsConfig active;

        /// <summary>
        /// Gets the currently active telemetry extension configuration
        /// </summary>
        /// <value>The active configuration.</value>
        public static ExtensionsConfig Active
        {
            get
            {
                // Double-checked lock: the outer test skips locking once loaded, the inner one
                // stops two threads from both initializing.
                if (active == null)
                {
                    lock (syncRoot)
                    {
                        if (active == null)
                        {
                            active = ItTelemetryConfigurationFactory.Instance.Initialize();
                        }
                    }
                }

                return active;
            }
        }

        public static void BuildConfig(string configJson)
        {
            lock (syncRoot)
            {
                // One assignment, so a reader outside the lock never sees an empty config in
                // between.
                active = ItTelemetryConfigurationFactory.Instance.Initialize(configJson);
            }
        }
        /// <summary>
        /// Reloads from path.
        /// </summary>
        public static void ReloadFromPath()
        {
            lock (syncRoot)
            {
                // Rebuilds from the factory default source; if the JsonString process variable is
                // set, that cached text is used before the file.
                active = ItTelemetryConfigurationFactory.Instance.Initialize();
            }
        }
    }
}
