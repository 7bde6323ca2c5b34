/*
 * Deserializable settings that switch BPM validation on or off and hold per-process validation
 * entries, which are looked up by process name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brivivel.Telemetry.Extensions
{
    public class ExtensionsConfig
    {
        [JsonProperty("enableBpmValidation")]
        public bool EnableBpmValidation { get; set; }

        [JsonProperty("bpmValidations")]
        public Collection<BpmValidation> BpmValidations { get; set; }

        /// <summary>
        /// Read BpmValidation
        /// </summary>
        public BpmValidation ReadBpmValidation(string bpmName)
        {
            if (!string.IsNullOrWhiteSpace(bpmName))
            {
                if (this.BpmValidations != null && this.BpmValidations.Count > 0)
                {
                    // Matching ignores case under the current culture; no match yields null, and
                    // two entries with the same name make SingleOrDefault throw.
                    return this.BpmValidations.SingleOrDefault(item => item.BusinessProcessName.Equals(bpmName, StringComparison.CurrentCultureIgnoreCase));
                }
            }

            return null;
        }
    }
}
