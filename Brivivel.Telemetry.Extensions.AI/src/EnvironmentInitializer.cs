/*
 * Stamps each telemetry item that has a context with seven fixed descriptors of where the code
 * runs, taken from this initializer's settable properties. Each call first checks that all seven
 * are non-empty and throws ArgumentNullException named after the missing property key, so every
 * setting must be assigned before the first item is tracked. Values are trimmed and replace any
 * property already stored under the same key.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;

namespace Brivivel.Telemetry.Extensions.AI
{
    public class EnvironmentInitializer : ITelemetryInitializer
    {
        /// <summary>
        /// Property keys written on each item; some differ from the matching setting names, e.g.
        /// ServiceOffering is written under ServiceLine1Key and IctoId under MyAppId.
        /// </summary>
        public const string EnvironmentKey = "EnvironmentName";
        public const string ServiceLine1Key = "ServiceOffering";
        public const string ServiceLine2Key = "ServiceLine";
        public const string ServiceLine3Key = "Program";
        public const string ServiceLine4Key = "Capability";
        public const string ComponentKey = "ComponentName";
        public const string MyAppId = "IctoId";

        public string EnvironmentName { get; set; }
        public string ServiceOffering { get; set; }
        public string ServiceLine { get; set; }
        public string Program { get; set; }
        public string Capability { get; set; }
        public string ComponentName { get; set; }
        public string IctoId { get; set; }

        public void Initialize(ITelemetry telemetry)
        {
            if (telemetry?.Context == null)
            {
                return;
            }

            IDictionary<string, string> properties = telemetry.Context.Properties;
            // Validation runs before any write, so a missing setting throws with none of this
            // item's properties changed.
            ValidateEnvironmentData();
            AddPropertySafely(EnvironmentKey, EnvironmentName, properties);
            AddPropertySafely(ServiceLine1Key, ServiceOffering, properties);
            AddPropertySafely(ServiceLine2Key, ServiceLine, properties);
            AddPropertySafely(ServiceLine3Key, Program, properties);
            AddPropertySafely(ServiceLine4Key, Capability, properties);

            if (properties.ContainsKey(ServiceLine4Key))
            {
                properties[ServiceLine4Key] = Capability.Trim();
                
            }
            else
            {
                properties.Add(ServiceLine4Key, Capability.Trim());
            }

            AddPropertySafely(ComponentKey, ComponentName, properties);
            AddPropertySafely(MyAppId, IctoId, properties);
        }

        #region Private Methods

        private void ValidateEnvironmentData()
        {
            ThrowExceptionIfNull(EnvironmentName, EnvironmentKey);
            ThrowExceptionIfNull(ServiceOffering, ServiceLine1Key);
            ThrowExceptionIfNull(ServiceLine, ServiceLine2Key);
            ThrowExceptionIfNull(Program, ServiceLine3Key);
            ThrowExceptionIfNull(Capability, ServiceLine4Key);
            ThrowExceptionIfNull(ComponentName, ComponentKey);
            ThrowExceptionIfNull(IctoId, MyAppId);
        }

        /// <summary>
        /// A null dictionary is ignored. propertyValue must not be null because Trim is called on
        /// it; Initialize ensures this by validating first.
        /// </summary>
        private static void AddPropertySafely(string propertyName, string propertyValue, IDictionary<string, string> properties)
        {
            if (properties == null) return;
            if (properties.ContainsKey(propertyName))
            {
                properties[propertyName] = propertyValue.Trim();
                
            }
            else
            {
                properties.Add(propertyName, propertyValue.Trim());
            }
        }

        /// <summary>
        /// An empty string counts as missing too; the exception's parameter name is the property
        /// key, e.g. "ComponentName" for ComponentName.
        /// </summary>
        private static void ThrowExceptionIfNull(string value, string paramName)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(paramName);
            }
        }

        #endregion
    }
}
