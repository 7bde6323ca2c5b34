/*
 * Extension methods on TelemetryClient that turn system, business process and feature usage events
 * into EventTelemetry items and send them with TrackEvent. Each family has a convenience overload
 * that builds the event from a name, plus object overloads with or without a TelemetryContext, and
 * all of them end in one private Local method per family. That method checks validity, writes the
 * event's fields into the properties dictionary through ForceAdd, then PopulateEvent copies
 * properties, metrics and any given context onto a new item. Invalid events throw
 * InvalidDataException, except that the feature usage overload taking a name skips an invalid one.
 * Business and system validation can be tightened by the active ItTelemetryConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;

namespace Brivivel.Telemetry.Extensions.AI
{
    public static class TelemetryClientExtensions
    {
        #region Track System  Event

        public static void TrackSystemEvent(this TelemetryClient telemetryClient, string businessProcessName,
                                            ComponentType componentType,
                                            IDictionary<string, string> properties = null,
                                            IDictionary<string, double> metrics = null)
        {
            // Only a null client is checked here; an empty process name goes on to the Local
            // method, which throws InvalidDataException.
            if (telemetryClient == null)
            {
                return;
            }

            var telemetryEvent = new SystemEvent(businessProcessName, componentType);
            TrackSystemEvent(telemetryClient, telemetryEvent, properties, metrics);
        }


        /// <summary>
        /// Same as the overload without a context, but the given context's cloud, device, user,
        /// operation, location and property values are also copied onto the tracked item.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackSystemEvent(this TelemetryClient telemetryClient, SystemEvent telemetry, TelemetryContext context, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TrackSystemEventLocal(telemetryClient, telemetry, context, properties, metrics);
        }

        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        private static void TrackSystemEventLocal(this TelemetryClient telemetryClient, SystemEvent telemetry, TelemetryContext context, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            // A null event is dropped silently rather than treated as invalid.
            if (telemetryClient == null || telemetry == null)
            {
                return;
            }
           
            // Validation sees the caller's properties exactly as passed, before any event fields
            // are added, so properties required by configuration must come from the caller. A
            // dictionary the caller passes is then written into and keeps the added keys after the
            // call.
            if (IsValidEvent(telemetry, properties))
            {
                // A null dictionary is replaced only after validation; if configured validation
                // requires properties, a null dictionary has already failed.
                properties = properties ?? new Dictionary<string, string>();
                PopulateSystemEventProperties(telemetry, properties);

                // The item is named after the business process, not the system message.
                var eventData = new EventTelemetry(telemetry.BusinessProcessName);
                PopulateEvent(eventData, context, properties, metrics);
                telemetryClient.TrackEvent(eventData);
            }
            else
            {
                throw new InvalidDataException("One more attributes in the BPM event are not valid.");
            }
        }

        /// <summary>
        /// Passes a null context, so PopulateEvent sets only properties and metrics on the item.
        /// </summary>
        public static void TrackSystemEvent(this TelemetryClient telemetryClient, SystemEvent telemetry, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TrackSystemEventLocal(telemetryClient, telemetry, null, properties, metrics);
        }

        #endregion

        #region Track Business Process Event

        /// <summary>
        /// Track application benchmark related to business process.
        /// This will maintain a cross team contract to track business process event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="businessProcessName"> Business Process name.</param>
        /// <param name="componentType"> Application UI type.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackBusinessProcessEvent(this TelemetryClient telemetryClient, string businessProcessName, ComponentType componentType, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            // Only a null client is checked here; an empty process name reaches the Local method,
            // which throws InvalidDataException.
            if (telemetryClient == null)
            {
                return;
            }

            var telemetryEvent = new BusinessProcessEvent(businessProcessName, componentType);
            TrackBusinessProcessEvent(telemetryClient, telemetryEvent, properties, metrics);
        }

        /// <summary>
        /// Track application benchmark related to business process.
        /// This will maintain a cross team contract to track business process event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="telemetry"> Telemetry Event Dto.</param>
        /// <param name="context"> Telemetry contextual data.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackBusinessProcessEvent(this TelemetryClient telemetryClient, BusinessProcessEvent telemetry, TelemetryContext context, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TrackBusinessProcessEventLocal(telemetryClient, telemetry, context, properties, metrics);
        }

        /// <summary>
        /// Track application benchmark related to business process.
        /// This will maintain a cross team contract to track business process event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="telemetry"> Telemetry Event Dto.</param>
        /// <param name="context"> Telemetry contextual data.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        private static void TrackBusinessProcessEventLocal(this TelemetryClient telemetryClient, BusinessProcessEvent telemetry, TelemetryContext context, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (telemetryClient == null || telemetry == null)
            {
                return;
            }
            
            // Same flow as the system event path, but only the business process fields are written
            // before sending.
            if (IsValidEvent(telemetry, properties))
            {
                properties = properties ?? new Dictionary<string, string>();
                PopulateBusinessEventProperties(telemetry, properties);

                var eventData = new EventTelemetry(telemetry.BusinessProcessName);
                PopulateEvent(eventData, context, properties, metrics);
                telemetryClient.TrackEvent(eventData);
            }
            else
            {
                throw new InvalidDataException("One more attributes in the BPM event are not valid.");
            }
        }

        /// <summary>
        /// Track application benchmark related to business process.
        /// This will maintain a cross team contract to track business process event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="telemetry"> Telemetry Event Dto.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackBusinessProcessEvent(this TelemetryClient telemetryClient, BusinessProcessEvent telemetry, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TrackBusinessProcessEventLocal(telemetryClient, telemetry, null, properties, metrics);
        }
        #endregion


        #region Track Feature Usage Event
        /// <summary>
        /// Track iT Application feature usage.
        /// This will maintain a cross team contract to track iT Application feature usage event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="eventName"> Feature name.</param>
        /// <param name="componentType"> iT Application UI type.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackFeatureUsageEvent(this TelemetryClient telemetryClient, string eventName,
                                                  ComponentType componentType,
                                                  IDictionary<string, string> properties = null,
                                                  IDictionary<string, double> metrics = null)
        {
            // A null client returns before any event is built.
            if (telemetryClient == null)
            {
                return;
            }

            var telemetryEvent = new FeatureUsageEvent(eventName, componentType);

            // A null or empty name makes this overload return without tracking or throwing,
            // whereas the overloads that take a FeatureUsageEvent throw InvalidDataException in
            // the same case.
            if (telemetryEvent.IsValidEvent())
            {
                TrackFeatureUsageEvent(telemetryClient, telemetryEvent, properties ?? new Dictionary<string, string>(), metrics);
            }
        }


        /// <summary>
        /// Track iT Application feature usage.
        /// This will maintain a cross team contract to track iT Application feature usage event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="telemetry"> Application's feature usage  event data.</param>
        /// <param name="context"> Telemetry contextual data.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackFeatureUsageEvent(this TelemetryClient telemetryClient, FeatureUsageEvent telemetry, TelemetryContext context, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TrackFeatureUsageEventLocal(telemetryClient, telemetry, context, properties, metrics);
        }

        /// <summary>
        /// Track iT Application feature usage.
        /// This will maintain a cross team contract to track iT Application feature usage event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="telemetry"> Application's feature usage  event data.</param>
        /// <param name="context"> Telemetry contextual data.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        private static void TrackFeatureUsageEventLocal(this TelemetryClient telemetryClient, FeatureUsageEvent telemetry, TelemetryContext context, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            if (telemetryClient == null || telemetry == null)
            {
                return;
            }

            // Feature usage validity never consults configuration; only a non-empty EventName is
            // required.
            if (telemetry.IsValidEvent())
            {
                properties = properties ?? new Dictionary<string, string>();
                // Event fields overwrite caller properties with the same key in any letter case,
                // as in the other two paths.
                PopulateFeatureUsageEventProperties(telemetry, properties);

                var eventData = new EventTelemetry(telemetry.EventName);
                PopulateEvent(eventData, context, properties, metrics);
                telemetryClient.TrackEvent(eventData);
            }
            else
            {
                throw new InvalidDataException("One more attributes in the Feature usage event are not valid.");
            }
        }

        /// <summary>
        /// Track iT Application feature usage.
        /// This will maintain a cross team contract to track iT Application feature usage event.
        /// </summary>
        /// <param name="telemetryClient"> Azure analytics telemetry client.</param>
        /// <param name="telemetry"> Application's feature usage  event data.</param>
        /// <param name="properties"> Custom properties.</param>
        /// <param name="metrics"> Custom metrics.</param>
        [SuppressMessage("Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed", Justification = "Optional parameters added instead of overriding to reduce the number of overloads.")]
        public static void TrackFeatureUsageEvent(this TelemetryClient telemetryClient, FeatureUsageEvent telemetry, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            TrackFeatureUsageEventLocal(telemetryClient, telemetry, null, properties, metrics);
        }
        #endregion

        /// <summary>
        /// Adds or replaces one entry, matching existing keys case-insensitively and ignoring
        /// surrounding whitespace; the new entry keeps the spelling of key. Example: with {" xcv ":
        /// "a"}, ForceAdd("XCV", "b") removes " xcv " and leaves {"XCV": "b"}. A null dictionary is
        /// left alone.
        /// </summary>
        public static void ForceAdd(this IDictionary<string, string> dictionaryData,
                                     string key, string value)
        {
            if (dictionaryData != null)
            {
                // The key found is removed, so a case-only match is replaced too.
                var matchedKey = dictionaryData.Keys.FirstOrDefault(keyName => keyName.ToUpperInvariant().Trim().Equals(key.ToUpperInvariant().Trim()));
                if (matchedKey != null)
                {
                    dictionaryData.Remove(matchedKey);
                }
                dictionaryData.Add(key, value);
            }
        }

        #region Private Methods
        /// <summary>
        /// Properties are copied through ForceAdd, so caller keys differing only in case collapse
        /// into the last one copied.
        /// </summary>
        private static void PopulateEvent(EventTelemetry eventData,
                                          TelemetryContext context,
                                          IDictionary<string, string> properties,
                                          IDictionary<string, double> metrics)
        {
            if (properties != null && properties.Count > 0)
            {
                foreach (var property in properties)
                {
                    eventData.Properties.ForceAdd(property.Key, property.Value);
                }
            }

            if (metrics != null && metrics.Count > 0)
            {                
                foreach (var metric in metrics)
                {
                    // The new item's metrics start empty and the input is a dictionary, so each
                    // metric key is added once as given.
                    eventData.Metrics.Add(metric.Key, metric.Value);
                }
            }

            // Without a context only properties and metrics are set; with one, each listed field
            // is copied as is, including null or empty values.
            if (context == null) return;

            eventData.Context.Cloud.RoleInstance = context.Cloud.RoleInstance;
            eventData.Context.Cloud.RoleName = context.Cloud.RoleName;
            eventData.Context.InstrumentationKey = context.InstrumentationKey;
            eventData.Context.Component.Version = context.Component.Version;
            eventData.Context.Device.Id = context.Device.Id;
            eventData.Context.Device.Model = context.Device.Model;
            eventData.Context.Device.OemName = context.Device.OemName;
            eventData.Context.Device.OperatingSystem = context.Device.OperatingSystem;
            eventData.Context.Device.Type = context.Device.Type;
            eventData.Context.InstrumentationKey = context.InstrumentationKey;
            eventData.Context.Location.Ip = context.Location.Ip;
            eventData.Context.Operation.Id = context.Operation.Id;
            eventData.Context.Operation.Name = context.Operation.Name;
            eventData.Context.Operation.ParentId = context.Operation.ParentId;
            eventData.Context.Operation.SyntheticSource = context.Operation.SyntheticSource;
            eventData.Context.User.AccountId = context.User.AccountId;
            eventData.Context.User.AuthenticatedUserId = context.User.AuthenticatedUserId;
            eventData.Context.User.Id = context.User.Id;
            eventData.Context.User.UserAgent = context.User.UserAgent;
            // Context properties go into the item's context properties, which are kept apart from
            // the event properties filled above.
            if (context.Properties != null && context.Properties.Count > 0)
            {
                foreach (var property in context.Properties)
                {
                    eventData.Context.Properties.ForceAdd(property.Key, property.Value);
                }
            }
        }
        /// <summary>
        /// Writes the event's fields under fixed key names, overwriting caller entries with the
        /// same key in any case; null fields are stored as null values. Enums are written by name
        /// through Convert.ToString. Example: a caller entry "xcv"="a" with Xcv set to "b" ends as
        /// "XCV"="b". BrivivelPartB is always "true".
        /// </summary>
        private static void PopulateBusinessEventProperties(BusinessProcessEvent telemetry, IDictionary<string, string> eventProperties)
        {
            eventProperties.ForceAdd("ActionUri", telemetry.ActionUri);
            eventProperties.ForceAdd("EventType", Convert.ToString(telemetry.EventType, System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("ComponentType", Convert.ToString(telemetry.ComponentType, System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("XCV", telemetry.Xcv);
            eventProperties.ForceAdd("UserRoleName", telemetry.UserRoleName);
            // Start and end times are converted to UTC before invariant formatting, and
            // ToUniversalTime treats a DateTime of Kind Unspecified as local time. Unset times
            // become empty strings.
            eventProperties.ForceAdd("StartDateTime", telemetry.StartDateTime == null ? string.Empty : telemetry.StartDateTime.Value.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("EndDateTime", telemetry.EndDateTime == null ? string.Empty : telemetry.EndDateTime.Value.ToUniversalTime().ToString(System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("SenderID", telemetry.SenderId);
            eventProperties.ForceAdd("RecieverID", telemetry.ReceiverId);
            eventProperties.ForceAdd("MessageID", telemetry.MessageId);
            // The occurrence time uses entry 20 of the invariant-culture format list and is not
            // converted to UTC.
            eventProperties.ForceAdd("EventOccurrenceTime", telemetry.EventOccurrenceTime == null ? string.Empty : telemetry.EventOccurrenceTime.Value.GetDateTimeFormats(System.Globalization.CultureInfo.InvariantCulture)[20]);
            eventProperties.ForceAdd("BusinessProcessName", telemetry.BusinessProcessName);
            eventProperties.ForceAdd("TargetEntityKey", telemetry.TargetEntityKey);
            eventProperties.ForceAdd("AppAction", telemetry.AppAction);
            eventProperties.ForceAdd("TemplateType", telemetry.TemplateType);
            eventProperties.ForceAdd("BrivivelPartB", "true");
        }

        /// <summary>
        /// Unlike the business mapping, EventType here carries the TemplateType string, times are
        /// written without UTC conversion, and ComponentType uses the enum's ToString. Duration is
        /// formatted invariantly, e.g. 1.5 gives "1.5" in any culture.
        /// </summary>
        private static void PopulateFeatureUsageEventProperties(FeatureUsageEvent telemetry, IDictionary<string, string> eventProperties)
        {
            eventProperties.ForceAdd("ComponentUri", telemetry.ComponentUri);
            eventProperties.ForceAdd("Duration", telemetry.Duration.ToString(System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("ComponentType", telemetry.ComponentType.ToString());
            eventProperties.ForceAdd("UserRoleName", telemetry.UserRoleName);
            eventProperties.ForceAdd("XCV", telemetry.Xcv);
            eventProperties.ForceAdd("EventType", telemetry.TemplateType);
            eventProperties.ForceAdd("StartDateTime", telemetry.StartDateTime == null ? string.Empty : telemetry.StartDateTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("EndDateTime", telemetry.EndDateTime == null ? string.Empty : telemetry.EndDateTime.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            eventProperties.ForceAdd("TemplateType", telemetry.TemplateType);
            eventProperties.ForceAdd("BrivivelPartB", "true");
        }

        /// <summary>
        /// Business fields are written first, so SystemMessage is added on top of them.
        /// </summary>
        private static void PopulateSystemEventProperties(SystemEvent telemetry, IDictionary<string, string> eventProperties)
        {
            //// Populate BaseEvent
            PopulateBusinessEventProperties(telemetry, eventProperties);
            
            eventProperties.ForceAdd("SystemMessage",telemetry.SystemMessage);
            eventProperties.ForceAdd("TemplateType", telemetry.TemplateType);
        }

        /// <summary>
        /// Starts from the event's basic check and returns it unchanged unless BPM validation is
        /// enabled and the active configuration holds an entry for this event's name.
        /// </summary>
        private static bool IsValidEvent(BaseEvent telemetryEvent, IDictionary<string, string> properties)
        {
            ExtensionsConfig config = ItTelemetryConfiguration.Active;
            // Called without an argument, so this is the basic check.
            bool isValidEvent = telemetryEvent.IsValidEvent();

            if (!config.EnableBpmValidation)
            {
                return isValidEvent;
            }

            // The lookup key is EventName, which for business and system events is the business
            // process name.
            BpmValidation bpmValidation = config.ReadBpmValidation(telemetryEvent.EventName);

            if (bpmValidation == null)
            {
                return isValidEvent;
            }

            // PartBValidation replaces the basic result with the strict one, e.g. a business event
            // without SenderId becomes invalid.
            if (bpmValidation.PartBValidation)
            {
                isValidEvent = telemetryEvent.IsValidEvent(bpmValidation.PartBValidation);
            }

            // With no property list, the basic or strict check alone decides.
            if (bpmValidation.Properties == null) return isValidEvent;

            // Each configured property must be in the caller's properties with a non-empty value,
            // and the first missing or empty one ends the loop with false. A false result from the
            // earlier checks stays false. Example: a required list of [OrderId] with properties
            // {OrderId: ""} returns false. Key lookup follows the caller dictionary's own
            // comparer.
            foreach (var requiredProperty in bpmValidation.Properties)
            {
                string value;
                if (properties != null && properties.TryGetValue(requiredProperty, out value))
                {
                    // Found, check value
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Custom propety value found, just update validation status.
                        continue;
                    }
                    // Value is missing for a required property.
                    isValidEvent = false;
                    break;
                }
                // Missing required property name from validation config.
                isValidEvent = false;
                break;
            }

            return isValidEvent;
        }

        #endregion
    }
}
