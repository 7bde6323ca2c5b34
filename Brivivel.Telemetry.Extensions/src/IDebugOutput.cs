/*
 * Abstracts writing debug lines and checking logging and debugger attachment.
 */
namespace Brivivel.Telemetry.Extensions
{
    internal interface IDebugOutput
    {
        void WriteLine(string message);
        bool IsLogging();
        bool IsAttached();
    }
}
