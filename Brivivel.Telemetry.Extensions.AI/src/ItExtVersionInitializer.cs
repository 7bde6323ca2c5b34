/*
 * Tags each telemetry item that carries an instrumentation key with this extension library's
 * version, under "ItExtVersion". The version is read once from the assembly's file-version
 * attribute, prefixed with "dotnet: ", and cached in the instance for later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Brivivel.Telemetry.Extensions.AI
{
    public class ItExtVersionInitializer : ITelemetryInitializer
    {
        private const string ItExtVersion = "ItExtVersion";
        private const string VersionPrefix = "dotnet: ";

        /// <summary>
        /// Cache for the prefixed version; empty means it has not been read yet.
        /// </summary>
        private string _assemblyVersion = string.Empty;
        public void Initialize(ITelemetry telemetry)
        {
            if (telemetry == null 
                || telemetry.Context == null 
                || string.IsNullOrEmpty(telemetry.Context.InstrumentationKey))
            {
                return;
            }

            IDictionary<string, string> properties = telemetry.Context.Properties;
           
            if (properties.ContainsKey(ItExtVersion))
            {
                //// Updating existing property data.
                properties[ItExtVersion] = GetAssemblyVersion();
            }
            else
            {
                //// Adding new property data over existing properties list.
                properties.Add(ItExtVersion, GetAssemblyVersion());
            }
        }

        private string GetAssemblyVersion()
        {
            //// Get the current code assembly version value.
            if(!string.IsNullOrEmpty(_assemblyVersion))
            {
                return _assemblyVersion;
            }

            // First throws InvalidOperationException when the assembly holding
            // EnvironmentInitializer has no AssemblyFileVersionAttribute, and that exception
            // reaches the code that tracked the item.
            string extAssemblyVersion = typeof (EnvironmentInitializer).Assembly.GetCustomAttributes(false)
                                                                       .OfType<AssemblyFileVersionAttribute>()
                                                                       .First()
                                                                       .Version;
            _assemblyVersion = VersionPrefix + extAssemblyVersion;

            return _assemblyVersion;
        }
    }
}
