// Stand-in for BestHTTP: the answer to a request, read whole.
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string m_DataAsText;

        public int StatusCode { get; internal set; }

        public string Message { get; internal set; }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public byte[] Data { get; internal set; }

        public Dictionary<string, List<string>> Headers { get; internal set; }

        public string DataAsText
        {
            get
            {
                if (Data == null)
                {
                    return string.Empty;
                }
                if (m_DataAsText == null)
                {
                    m_DataAsText = Encoding.UTF8.GetString(Data, 0, Data.Length);
                }
                return m_DataAsText;
            }
        }

        internal HTTPResponse()
        {
            Headers = new Dictionary<string, List<string>>(System.StringComparer.OrdinalIgnoreCase);
        }

        public List<string> GetHeaderValues(string name)
        {
            List<string> values;
            return Headers.TryGetValue(name, out values) ? values : null;
        }

        public string GetFirstHeaderValue(string name)
        {
            List<string> values = GetHeaderValues(name);
            return values != null && values.Count > 0 ? values[0] : null;
        }
    }
}
