/*
 * Business process event that also carries a free-text system message. It keeps the business
 * process EventType but sets a template type of its own, and tracking writes the message as the
 * SystemMessage property.
 */
namespace Brivivel.Telemetry.Extensions.AI
{
    public class SystemEvent : BusinessProcessEvent
    {
        public SystemEvent(string businessProcessName, ComponentType componentType)
            : this(businessProcessName, componentType, null) { }

        public SystemEvent(string businessProcessName, ComponentType componentType, string systemMessage)
            : base(businessProcessName, componentType)
        {
            EventType = ItEventType.BusinessProcessEvent;
            SystemMessage = systemMessage;
            TemplateType = "Internal.SystemEvent";
        }

        public string SystemMessage { get; set; }
    }
}
