// Stand-in for Microsoft.Azure.CloudConfigurationManager (Microsoft.WindowsAzure.ConfigurationManager,
// not served by NuGet here). Outside a cloud role the cloud settings come from the process
// environment; an unset setting gives null, so callers fall back to their app.config value.
using System;

namespace Microsoft.Azure
{
    public static class CloudConfigurationManager
    {
        public static string GetSetting(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }
}
