/*
 * Describes one screen_display analytics record: the headers go to the base class, and AddFields
 * writes each public field into the values dictionary it is given, under a fixed snake_case key.
 */
using System.Collections.Generic;

namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>A screen was shown: which, after which, and how the player got there.</summary>
    public class AnalyticsScreenDisplayItem : AnalyticsItem
    {
        public string ScreenPrevious;
        public string ScreenCurrent;
        public string ScreenPreviousNavAction;
        public uint ScreenCount;
        public Product Product;
        public string Context;
        public uint ScreenCountContext;
        public float TimeScreenPreviousSec;

        public AnalyticsScreenDisplayItem(Dictionary<string, object> headers) : base(headers)
        {
        }

        public override string MetricName
        {
            get { return "screen_display"; }
        }

        /// <summary>
        /// Every key is written on each call, so a missing string still appears as null and a count
        /// that was never set appears as 0.
        /// </summary>
        protected override void AddFields(Dictionary<string, object> values)
        {
            values["screen_previous"] = ScreenPrevious;
            values["screen_current"] = ScreenCurrent;
            values["screen_previous_nav_action"] = ScreenPreviousNavAction;
            values["screen_count"] = ScreenCount;
            // Only the product's name is sent; with no product the key holds null.
            values["product"] = Product != null ? Product.name : null;
            values["context"] = Context;
            values["screen_count_context"] = ScreenCountContext;
            values["time_screen_previous_sec"] = TimeScreenPreviousSec;
        }
    }
}
