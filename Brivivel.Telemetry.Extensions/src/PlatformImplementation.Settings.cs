/*
 * Copies every key and value from the running program's appSettings section into a new dictionary,
 * which callers may change freely; the values are strings, and an empty section gives an empty
 * dictionary.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Brivivel.Telemetry.Extensions
{
    internal partial class PlatformImplementation
    {
        /// <summary>
        /// The appSettings of the running program, by key.
        /// </summary>
        public IDictionary<string, object> GetApplicationSettings()
        {
            var settings = new Dictionary<string, object>();
            // AllKeys lists each key once, so no entry is overwritten here.
            foreach (string key in ConfigurationManager.AppSettings.AllKeys)
            {
                settings[key] = ConfigurationManager.AppSettings[key];
            }

            return settings;
        }
    }
}
