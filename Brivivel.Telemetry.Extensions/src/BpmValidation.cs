/*
 * Holds one business-process validation entry read from JSON by Newtonsoft.Json, each property
 * bound to the key named in its attribute.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Brivivel.Telemetry.Extensions
{
    public class BpmValidation
    {
        [JsonProperty("businessProcessName")]
        public string BusinessProcessName { get; set; }

        [JsonProperty("partBValidation")]
        public bool PartBValidation { get; set; }

        [JsonProperty("properties")]
        public Collection<string> Properties { get; set; }
    }
}
