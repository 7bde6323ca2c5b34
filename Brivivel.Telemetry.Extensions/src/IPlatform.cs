/*
 * Platform services: application settings, raw configuration JSON, and a debug output sink.
 */
using System.Collections.Generic;

namespace Brivivel.Telemetry.Extensions
{
    internal interface IPlatform
    {
        IDictionary<string, object> GetApplicationSettings();
        string ReadConfigurationJson();
        IDebugOutput GetDebugOutput();
    }
}
