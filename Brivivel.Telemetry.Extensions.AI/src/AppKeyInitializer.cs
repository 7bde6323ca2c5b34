/*
 * Copies each telemetry item's instrumentation key into its context properties under "AiAppKey",
 * so the key also travels as an ordinary custom property.
 */
using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Brivivel.Telemetry.Extensions.AI
{
    public class AppKeyInitializer : ITelemetryInitializer
    {
        public const string AIAppKey = "AiAppKey";

        public void Initialize(ITelemetry telemetry)
        {
            // Items without a context, or with a null or empty instrumentation key, pass through
            // unchanged and get no property.
            if (telemetry == null 
                || telemetry.Context == null 
                || string.IsNullOrEmpty(telemetry.Context.InstrumentationKey))
            {
                return;
            }

            IDictionary<string, string> properties = telemetry.Context.Properties;
           
            // Any value already stored under AiAppKey is replaced, so after this call the property
            // matches the item's current key.
            if (properties.ContainsKey(AIAppKey))
            {
                //// Updating existing property data.
                properties[AIAppKey] = telemetry.Context.InstrumentationKey;
            }
            else
            {
                //// Adding new property data over existing properties list.
                properties.Add(AIAppKey, telemetry.Context.InstrumentationKey);
            }
        }
    }
}
