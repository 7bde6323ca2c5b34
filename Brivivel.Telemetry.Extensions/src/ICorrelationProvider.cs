/*
 * Contract for reading, renewing and setting a correlation id and a sub-correlation id, each
 * paired with a settable key.
 */
namespace Brivivel.Telemetry.Extensions
{
    public interface ICorrelationProvider
    {
        string CorrelationKey { get; set; }
        string SubCorrelationKey { get; set; }

        string RetrieveCorrelationId();
        string RetrieveSubCorrelationId();
        string RenewCorrelationId();
        string RenewSubCorrelationId();

        void SetCorrelationId(string correlationId);
        void SetSubCorrelationId(string subCorrelationId);
    }
}
