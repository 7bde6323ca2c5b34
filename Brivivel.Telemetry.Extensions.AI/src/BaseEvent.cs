/*
 * Abstract base for business process and system events. It holds the identifiers, times and sender
 * and receiver fields that the tracking extensions write into event properties. Subclasses set
 * EventType through the constructor and supply the event name and the validity check.
 */
using System;

namespace Brivivel.Telemetry.Extensions.AI
{
    public abstract class BaseEvent
    {
        protected BaseEvent(ItEventType eventType)
        {
            EventType = eventType;
        }

        public ItEventType EventType { get; set; }
        public ComponentType ComponentType { get; set; }
        public string Xcv { get; set; }
        public string UserRoleName { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? EndDateTime { get; set; }
        public string SenderId { get; set; }
        public string ReceiverId { get; set; }
        public string MessageId { get; set; }
        public DateTime? EventOccurrenceTime { get; set; }
        internal string TemplateType { get; set; }

        internal abstract string EventName { get; }

        /// <summary>
        /// Callers pass true to ask for the stricter check used when configured validation turns it
        /// on; the default false asks for the basic one.
        /// </summary>
        internal abstract bool IsValidEvent(bool isValid = false);
    }
}
