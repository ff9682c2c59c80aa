using System.Collections.Generic;

namespace RentaBex.CrossPromo.Plugin.Domain
{
    /// <summary>One analytics event: the common headers plus the fields of its kind.</summary>
    public abstract class AnalyticsItem
    {
        private readonly Dictionary<string, object> m_Headers;

        protected AnalyticsItem(Dictionary<string, object> headers)
        {
            m_Headers = headers != null ? new Dictionary<string, object>(headers) : new Dictionary<string, object>();
        }

        public abstract string MetricName { get; }

        /// <summary>Headers first, then the event's own fields.</summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> values = new Dictionary<string, object>(m_Headers);
            AddFields(values);
            return values;
        }

        protected abstract void AddFields(Dictionary<string, object> values);
    }
}
