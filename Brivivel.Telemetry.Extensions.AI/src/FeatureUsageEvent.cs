/*
 * Standalone event describing use of a named feature, with a duration, a component URI and
 * optional start and end times. It does not derive from BaseEvent and has a single validity check.
 * Its TemplateType is fixed by the constructor and later written as both the EventType and
 * TemplateType properties.
 */
using System;

namespace Brivivel.Telemetry.Extensions.AI
{
    public class FeatureUsageEvent
    {
        public FeatureUsageEvent(string eventName, ComponentType componentType)
            : this(eventName, componentType, null, null) { }

        public FeatureUsageEvent(string eventName, ComponentType componentType, DateTime? startDateTime, DateTime? endDateTime)
        {
            EventName = eventName;
            ComponentType = componentType;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            TemplateType = "Internal.FeatureUsageEvent";
        }

        public string EventName { get; set; }
        public double Duration { get; set; }
        public string ComponentUri { get; set; }
        internal string TemplateType { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public string UserRoleName { get; set; }
        public string Xcv { get; set; }
        public ComponentType ComponentType { get; set; }

        internal bool IsValidEvent()
        {
            return !string.IsNullOrEmpty(EventName);
        }
    }
}
