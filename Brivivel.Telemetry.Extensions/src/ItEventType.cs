/*
 * Classifies telemetry events; explicit numbers keep each member's underlying integer fixed.
 */
namespace Brivivel.Telemetry.Extensions
{
    public enum ItEventType
    {
        FeatureUsageEvent = 0,
        BusinessProcessEvent = 1,
        BusinessEventMessageExchange = 2,
        BusinessEventEntityUpdate = 3,
        BusinessEventDatabaseRecord = 4,
        SystemEvent = 5,
        Other = 6
    }
}
