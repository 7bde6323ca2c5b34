/*
 * Pairs a header name with a schema attribute name, once for the correlation id and once for the
 * sub-correlation id.
 */
namespace Brivivel.Telemetry.Extensions
{
    public static class CorrelationConstants
    {
        public const string CorrelationHeaderName = "X-CorrelationId";
        public const string CorrelationSchemaAttribute = "XCV";
        public const string SubCorrelationHeaderName = "Sub-CorrelationId";
        public const string SubCorrelationSchemaAttribute = "SubXCV";
    }
}
