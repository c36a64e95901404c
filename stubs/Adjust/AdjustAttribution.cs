// Stand-in for the Adjust SDK (com.adjust.sdk.AdjustAttribution): the attribution fields UserAcquisitionAttribution
// reads and writes, built empty, from a JSON object or from a dictionary whose keys are the field names.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string adid { get; set; }
        public string network { get; set; }
        public string adgroup { get; set; }
        public string campaign { get; set; }
        public string creative { get; set; }
        public string clickLabel { get; set; }
        public string trackerName { get; set; }
        public string trackerToken { get; set; }

        public AdjustAttribution()
        {
        }

        public AdjustAttribution(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return;
            }
            var values = new Dictionary<string, string>();
            using (JsonDocument document = JsonDocument.Parse(jsonString))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    return;
                }
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    values[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }
            Fill(values);
        }

        public AdjustAttribution(Dictionary<string, string> dicAttributionData)
        {
            if (dicAttributionData != null)
            {
                Fill(dicAttributionData);
            }
        }

        private void Fill(Dictionary<string, string> values)
        {
            // Keys match here whatever their case, so "Network" fills network; the Unity SDK's
            // AdjustAttribution looks each key up exactly as written.
            var byName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> pair in values)
            {
                byName[pair.Key] = pair.Value;
            }
            string value;
            if (byName.TryGetValue("adid", out value)) adid = value;
            if (byName.TryGetValue("network", out value)) network = value;
            if (byName.TryGetValue("adgroup", out value)) adgroup = value;
            if (byName.TryGetValue("campaign", out value)) campaign = value;
            if (byName.TryGetValue("creative", out value)) creative = value;
            if (byName.TryGetValue("clickLabel", out value)) clickLabel = value;
            if (byName.TryGetValue("trackerName", out value)) trackerName = value;
            if (byName.TryGetValue("trackerToken", out value)) trackerToken = value;
        }
    }
}
