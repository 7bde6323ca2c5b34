/*
 * Sends exception and informational trace records to Application Insights through one shared
 * TelemetryClient. The static constructor builds that client once, reads the instrumentation key
 * and several environment labels, and registers an initializer carrying those labels on the active
 * telemetry configuration. Every public method funnels into one of two workers. The exception
 * worker wraps the error in an ExceptionTelemetry with fixed context properties, and the
 * information worker sends a trace at Information severity. Both merge caller-supplied properties
 * without overwriting their own keys, report their own failures as a plain trace, and flush only
 * when asked.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.DataContracts;
using Brivivel.Telemetry.Extensions.AI;
using System.Configuration;
using Microsoft.Azure;

namespace AppInsightsTelemetry
{
    /// <summary>
    /// Static-only facade; instances carry no state, and all calls share the one client held in
    /// _telemetryClient.
    /// </summary>
    public class Telemetry
    {
        /// <summary>
        /// Runs once before the first use of any member, so the client and initializer exist before
        /// any trace call touches them.
        /// </summary>
        static Telemetry()
        {
            {
                _telemetryClient = null;
                // Writes a separator to the System.Diagnostics trace listeners, marking where
                // telemetry setup starts in their output.
                Trace.WriteLine("=================================================");
                // Azure ApplicationInsights Config Section

                if (_telemetryClient == null)
                {
                    _telemetryClient = new TelemetryClient();
                    // The setting is looked up in cloud configuration first, and the application's
                    // appSettings value is used when that lookup is null, empty or whitespace. For
                    // example, a blank cloud "InstrumentationKey" with an appSettings entry of
                    // "abc" yields "abc".
                    var instrumentationKey = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("InstrumentationKey")) == true ? ConfigurationManager.AppSettings.Get("InstrumentationKey") : CloudConfigurationManager.GetSetting("InstrumentationKey");
                    // When neither source has the setting the lookup gives null, which is replaced
                    // by an empty string so the client's key is never null.
                    _telemetryClient.InstrumentationKey = (string.IsNullOrEmpty(instrumentationKey)) ? "" : instrumentationKey;

                    // Environment details attached to every telemetry item
                    EnvironmentInitializer environmentInitializer = new EnvironmentInitializer();
                    // Same two-source lookup as the key; each of the six labels below ends up with
                    // a value or an empty string, never null.
                    var envName = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("EnvironmentName")) == true ? ConfigurationManager.AppSettings.Get("EnvironmentName") : CloudConfigurationManager.GetSetting("EnvironmentName");
                    environmentInitializer.EnvironmentName = (string.IsNullOrEmpty(envName)) ? "" : envName;

                    var serviceOffering = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("ServiceOffering")) == true ? ConfigurationManager.AppSettings.Get("ServiceOffering") : CloudConfigurationManager.GetSetting("ServiceOffering");
                    environmentInitializer.ServiceOffering = (string.IsNullOrEmpty(serviceOffering)) ? "" : serviceOffering;

                    var serviceLine = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("ServiceLine")) == true ? ConfigurationManager.AppSettings.Get("ServiceLine") : CloudConfigurationManager.GetSetting("ServiceLine");
                    environmentInitializer.ServiceLine = (string.IsNullOrEmpty(serviceLine)) ? "" : serviceLine;

                    var program = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("Program")) == true ? ConfigurationManager.AppSettings.Get("Program") : CloudConfigurationManager.GetSetting("Program");
                    environmentInitializer.Program = (string.IsNullOrEmpty(program)) ? "" : program;

                    var capability = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("Capability")) == true ? ConfigurationManager.AppSettings.Get("Capability") : CloudConfigurationManager.GetSetting("Capability");
                    environmentInitializer.Capability = (string.IsNullOrEmpty(capability)) ? "" : capability;

                    var componentName = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("ComponentName")) == true ? ConfigurationManager.AppSettings.Get("ComponentName") : CloudConfigurationManager.GetSetting("ComponentName");
                    environmentInitializer.ComponentName = (string.IsNullOrEmpty(componentName)) ? "" : componentName;

                    var ictoId = string.IsNullOrWhiteSpace(CloudConfigurationManager.GetSetting("IctoId")) == true ? ConfigurationManager.AppSettings.Get("IctoId") : CloudConfigurationManager.GetSetting("IctoId");
                    environmentInitializer.IctoId = (string.IsNullOrEmpty(ictoId)) ? "" : ictoId;

                    // Adding to the active configuration applies the initializer to telemetry sent
                    // by clients bound to that configuration, including the parameterless client
                    // created above. It is added once because the static constructor runs once.
                    TelemetryConfiguration.Active.TelemetryInitializers.Add(environmentInitializer);
                }
            }
        }

        /// <summary>
        /// Assigned only in the static constructor; every method below reads it without a null
        /// check.
        /// </summary>
        private static TelemetryClient _telemetryClient;

        // Overrides the instrumentation key read from the configuration
        public static void InstrumentationKey(string key)
        {
            // Replaces the key on the shared client, so it affects every later call from any
            // thread. The initializer's labels are left as they were.
            _telemetryClient.InstrumentationKey = key;
        }

        /// <summary>
        /// Trace Exceptions to the telemetry portal
        /// </summary>
        /// <param name="ExceptionMessage"></param>
        /// <param name="MethodName"></param>
        public static void TraceException(string ExceptionMessage, string MethodName, string AppName, Dictionary<string, string> AdditionalProperties, bool flush = false)
        {

            // Wraps the message in a new Exception that was never thrown, so its StackTrace is
            // null and the "Exception Stacktrace" property added below gets a null value.
            TraceException(new Exception(ExceptionMessage), MethodName, AppName, AdditionalProperties, flush);
        }


        /// <summary>
        /// Trace Exceptions to the telemetry portal
        /// </summary>
        /// <param name="ExceptionMessage"></param>
        /// <param name="MethodName"></param>
        public static void TraceException(string ExceptionMessage, string MethodName, string AppName, bool flush = false)
        {

            // Goes through the Exception overload below, which supplies no additional properties.
            TraceException(new Exception(ExceptionMessage), MethodName, AppName, flush);
        }

        public static void TraceException(Exception exception, string MethodName, string AppName,  bool flush = false)
        {

            // A null dictionary is accepted because the worker skips the merge in that case.
            TraceException(exception, MethodName, AppName, null, flush);
        }
        /// <summary>
        /// Trace Exceptions to the telemetry portal
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="MethodName"></param>
        public static void TraceException(Exception exception, string MethodName, string AppName, IDictionary<string, string> AdditionalProperties, bool flush = false)
        {
            // Any failure while building or sending the record is caught, so logging does not
            // throw into the caller. Flushing still happens after the catch.
            try
            {
                // Set up some properties and metrics:
                var telemetry = new ExceptionTelemetry(exception);

                // The fixed keys added here are all distinct, so these Add calls cannot hit a
                // duplicate. Caller properties are merged only after them.
                telemetry.Properties.Add("Message", exception.Message);
                // add custom properties to the event:
                telemetry.Properties.Add("DateTime", DateTime.Now.ToString());
                telemetry.Properties.Add("ExceptionMethodname", MethodName);
                telemetry.Properties.Add("AppName", AppName);
                // Machine and account name are joined into one property value in the form
                // "MachineName: <machine>User Name: <account>".
                string machineNameAndUserName = "MachineName: " + Environment.MachineName + "User Name: " + WindowsIdentity.GetCurrent().Name;
                telemetry.Properties.Add("MachineName Details", machineNameAndUserName);
                telemetry.Properties.Add("Exception Stacktrace", exception.StackTrace);

                // Combine with any provided dictionary
                if (AdditionalProperties != null && AdditionalProperties.Count > 0)
                {
                    foreach (KeyValuePair<string, string> entry in AdditionalProperties)
                    {
                        // Keys already present win, so a caller passing "AppName" or "Message"
                        // cannot override them, and skipping keeps Add from throwing on a
                        // duplicate. A null key in the caller's dictionary makes ContainsKey
                        // throw, which lands in the catch and the exception record is not sent.
                        if (!telemetry.Properties.ContainsKey(entry.Key))
                        {
                            telemetry.Properties.Add(entry.Key, entry.Value);
                        }
                    }
                }

                _telemetryClient.TrackException(telemetry);

            }
            catch (Exception ex)
            {
                // Only the stack trace of the failure is sent, as a trace item with no severity or
                // properties.
                _telemetryClient.TrackTrace(ex.StackTrace);
            }

            // Flush pushes buffered items out immediately; pass true when the process may end soon
            // after the call.
            if (flush)
                _telemetryClient.Flush();

        }

        /// <summary>
        /// Instead of using System.Debug.Writeline we can use this method
        /// </summary>
        /// <param name="Information"></param>
        /// <param name="MethodName"></param>
        public static void TraceInformation(string Information, string MethodName, string AppName, bool flush = false)
        {

            // Passes null for additional properties, so only MethodName and AppName are attached.
            TraceInformation(Information, MethodName, AppName, null,flush);
        }

        /// <summary>
        /// Instead of using System.Debug.Writeline we can use this method
        /// </summary>
        /// <param name="Information"></param>
        /// <param name="MethodName"></param>
        public static void TraceInformation(string Information, string MethodName, string AppName, IDictionary<string, string> AdditionalProperties, bool flush = false)
        {

            try
            {
                // Set up some properties and metrics:
                var telemetryProperties = new Dictionary<string, string> { { "MethodName", MethodName }, { "AppName", AppName } };

                // Combine with any provided dictionary
                if (AdditionalProperties != null && AdditionalProperties.Count > 0)
                {
                    foreach (KeyValuePair<string, string> entry in AdditionalProperties)
                    {
                        // Same precedence as in TraceException: MethodName and AppName cannot be
                        // overridden, and duplicate keys are skipped rather than thrown.
                        if (!telemetryProperties.ContainsKey(entry.Key))
                        {
                            telemetryProperties.Add(entry.Key, entry.Value);
                        }
                    }
                }

                // Unlike the exception path, no machine, user, time or stack trace properties are
                // added here.
                _telemetryClient.TrackTrace(Information, SeverityLevel.Information, telemetryProperties);

            }
            catch (Exception ex)
            {
                // Failure handling mirrors TraceException, and the original message is not sent.
                _telemetryClient.TrackTrace(ex.StackTrace);
            }

            
            // The flush sits outside the try, so it runs even when tracking failed.
            if (flush)
                _telemetryClient.Flush();

        }
    }
}
