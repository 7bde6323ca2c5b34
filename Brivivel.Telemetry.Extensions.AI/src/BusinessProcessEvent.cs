/*
 * Event for a named business process, with the action, target key and action URI that the tracking
 * extensions write as properties. Its event name is the business process name, and the boolean
 * flag chooses between two levels of validity check.
 */
using System;
using System.Globalization;

namespace Brivivel.Telemetry.Extensions.AI
{
    public class BusinessProcessEvent : BaseEvent
    {
        public BusinessProcessEvent(string businessProcessName, ComponentType componentType)
            : this(businessProcessName, componentType, null, null) { }

        public BusinessProcessEvent(string businessProcessName, ComponentType componentType, DateTime? startDateTime, DateTime? endDateTime)
            : base(ItEventType.BusinessProcessEvent)
        {
            BusinessProcessName = businessProcessName;
            ComponentType = componentType;
            StartDateTime = startDateTime;
            EndDateTime = endDateTime;
            TemplateType = "Internal.BusinessProcessEvent";
        }

        public string BusinessProcessName { get; set; }
        public string TargetEntityKey { get; set; }
        public string AppAction { get; set; }
        public string ActionUri { get; set; }

        internal override bool IsValidEvent(bool isValid = false)
        {
            // Basic level: only a non-empty business process name is required.
            if (!isValid)
            {
                return !string.IsNullOrEmpty(BusinessProcessName);
            }

            // Strict level also needs AppAction, SenderId and ReceiverId non-empty and
            // EventOccurrenceTime set; Convert.ToString of a null nullable date gives an empty
            // string, so an unset time fails.
            return !string.IsNullOrEmpty(AppAction) && !string.IsNullOrEmpty(BusinessProcessName) &&
                   !string.IsNullOrEmpty(SenderId) && !string.IsNullOrEmpty(ReceiverId) &&
                   !string.IsNullOrEmpty(Convert.ToString(EventOccurrenceTime, CultureInfo.InvariantCulture));
        }

        internal override string EventName
        {
            get { return BusinessProcessName; }
        }
    }
}
