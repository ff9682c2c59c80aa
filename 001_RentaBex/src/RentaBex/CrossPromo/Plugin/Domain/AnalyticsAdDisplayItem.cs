/*
 * Describes one ad display for analytics: its type, whether it could be skipped and was skipped,
 * and a time, sent as "ad_display" after the common headers.
 */
using System.Collections.Generic;

namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>An advertisement was shown.</summary>
    public class AnalyticsAdDisplayItem : AnalyticsItem
    {
        public enum AdTypes
        {
            banner,
            interstitial,
            video,
        }

        public AdTypes AdType;
        public bool IsSkippable;
        public bool IsSkipped;
        public float Time;

        public AnalyticsAdDisplayItem(Dictionary<string, object> headers) : base(headers)
        {
        }

        public override string MetricName
        {
            get { return "ad_display"; }
        }

        protected override void AddFields(Dictionary<string, object> values)
        {
            // The enum is sent by member name, e.g. "interstitial"; a key that matches a header
            // key replaces that header's value.
            values["ad_type"] = AdType.ToString();
            values["is_skippable"] = IsSkippable;
            values["is_skipped"] = IsSkipped;
            values["time"] = Time;
        }
    }
}
