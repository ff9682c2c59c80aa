// Stand-in for BestHTTP: one HTTP request, sent with HttpClient on a worker thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Tls;

namespace BestHTTP
{
    /// <summary>
    /// Send() runs the request asynchronously; its callback is called from
    /// <see cref="HTTPManager.OnUpdate"/> with the response, or with null and
    /// <see cref="Exception"/> set when no answer came.
    /// </summary>
    public class HTTPRequest
    {
        private static readonly HashSet<string> s_ContentHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Allow", "Content-Disposition", "Content-Encoding", "Content-Language", "Content-Length",
            "Content-Location", "Content-MD5", "Content-Range", "Content-Type", "Expires", "Last-Modified"
        };

        private readonly object m_Lock = new object();
        private readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        private volatile HTTPRequestStates m_State = HTTPRequestStates.Initial;
        private CancellationTokenSource m_Cancellation;
        private bool m_AbortRequested;
        private bool m_ResultQueued;
        private HTTPRequestStates m_ResultState;
        private HTTPResponse m_ResultResponse;
        private Exception m_ResultException;

        public HTTPRequest(Uri uri)
            : this(uri, HTTPMethods.Get, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
            : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            ConnectTimeout = TimeSpan.FromSeconds(20);
            Timeout = TimeSpan.FromSeconds(60);
        }

        public Uri Uri { get; set; }

        public HTTPMethods MethodType { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        public byte[] RawData { get; set; }

        public ICertificateVerifyer CustomCertificateVerifyer { get; set; }

        /// <summary>
        /// Only stored here: this stub always goes through HttpClient's own TLS, whereas in
        /// BestHTTP this flag switches the connection to its bundled BouncyCastle TLS client.
        /// </summary>
        public bool UseAlternateSSL { get; set; }

        public TimeSpan ConnectTimeout { get; set; }

        public TimeSpan Timeout { get; set; }

        public HTTPRequestStates State
        {
            get { return m_State; }
            internal set { m_State = value; }
        }

        public HTTPResponse Response { get; internal set; }

        public Exception Exception { get; internal set; }

        public void AddHeader(string name, string value)
        {
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void SetHeader(string name, string value)
        {
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public HTTPRequest Send()
        {
            HTTPUpdateDelegator.CheckInstance();
            lock (m_Lock)
            {
                if (m_State == HTTPRequestStates.Queued || m_State == HTTPRequestStates.Processing)
                {
                    return this;
                }
                m_AbortRequested = false;
                m_ResultQueued = false;
                m_Cancellation = new CancellationTokenSource();
                Response = null;
                Exception = null;
                m_State = HTTPRequestStates.Queued;
            }
            UnityEngine.EngineLoop.BeginIO();
            CancellationToken token = m_Cancellation.Token;
            Task.Run(() => RunAsync(token));
            return this;
        }

        public void Abort()
        {
            lock (m_Lock)
            {
                if (m_State >= HTTPRequestStates.Finished || m_State == HTTPRequestStates.Initial)
                {
                    return;
                }
                m_AbortRequested = true;
                if (m_ResultQueued)
                {
                    m_ResultState = HTTPRequestStates.Aborted;
                    m_ResultResponse = null;
                    m_ResultException = null;
                }
            }
            try
            {
                m_Cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            QueueResult(HTTPRequestStates.Aborted, null, null);
        }

        private async Task RunAsync(CancellationToken token)
        {
            lock (m_Lock)
            {
                if (m_ResultQueued || m_State != HTTPRequestStates.Queued)
                {
                    return;
                }
                m_State = HTTPRequestStates.Processing;
            }
            bool timedOut = false;
            using (CancellationTokenSource timeout = new CancellationTokenSource())
            using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token))
            {
                try
                {
                    SocketsHttpHandler handler = new SocketsHttpHandler();
                    handler.ConnectTimeout = ConnectTimeout > TimeSpan.Zero ? ConnectTimeout : System.Threading.Timeout.InfiniteTimeSpan;
                    // No cookies are kept or sent by this stub, unlike BestHTTP, which by default
                    // stores the cookies a server sets and adds them to later requests.
                    handler.UseCookies = false;
                    handler.AllowAutoRedirect = true;
                    handler.SslOptions.RemoteCertificateValidationCallback = ValidateServerCertificate;

                    using (HttpClient client = new HttpClient(handler, true))
                    using (HttpRequestMessage message = BuildMessage())
                    {
                        client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        if (Timeout > TimeSpan.Zero)
                        {
                            // One timer, started before sending, covers both the connect and the
                            // answer, so a slow connect eats into the time left for the response.
                            // With the defaults, 60 s plus 20 s gives 80 s in all. BestHTTP's
                            // Timeout counts only after the connection is made.
                            timeout.CancelAfter(Timeout + (ConnectTimeout > TimeSpan.Zero ? ConnectTimeout : TimeSpan.Zero));
                        }
                        using (HttpResponseMessage answer = await client.SendAsync(message, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false))
                        {
                            HTTPResponse response = new HTTPResponse();
                            response.StatusCode = (int)answer.StatusCode;
                            response.Message = answer.ReasonPhrase ?? string.Empty;
                            response.Data = await answer.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
                            CopyHeaders(answer.Headers, response);
                            CopyHeaders(answer.Content.Headers, response);
                            QueueResult(HTTPRequestStates.Finished, response, null);
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    timedOut = timeout.IsCancellationRequested;
                    if (token.IsCancellationRequested)
                    {
                        QueueResult(HTTPRequestStates.Aborted, null, null);
                    }
                    else if (timedOut)
                    {
                        QueueResult(HTTPRequestStates.TimedOut, null, new TimeoutException("The request timed out.", ex));
                    }
                    else
                    {
                        QueueResult(HTTPRequestStates.ConnectionTimedOut, null, new TimeoutException("The connection timed out.", ex));
                    }
                }
                catch (Exception ex)
                {
                    QueueResult(HTTPRequestStates.Error, null, ex);
                }
            }
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
            HttpContent content = null;
            if (RawData != null)
            {
                content = new ByteArrayContent(RawData);
            }
            else if (m_Fields.Count > 0)
            {
                content = new FormUrlEncodedContent(m_Fields);
            }

            bool hasContentHeader = false;
            foreach (KeyValuePair<string, string> header in m_Headers)
            {
                if (s_ContentHeaders.Contains(header.Key))
                {
                    hasContentHeader = true;
                }
            }
            if (content == null && hasContentHeader && MethodType != HTTPMethods.Get && MethodType != HTTPMethods.Head)
            {
                content = new ByteArrayContent(new byte[0]);
            }

            foreach (KeyValuePair<string, string> header in m_Headers)
            {
                if (s_ContentHeaders.Contains(header.Key))
                {
                    // Content headers can only ride on a body, so on a GET or HEAD without data
                    // they are dropped, and a Content-Length set here is skipped in favour of the
                    // length HttpClient works out; BestHTTP writes every header added to a
                    // request.
                    if (content != null && !string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                    {
                        content.Headers.Remove(header.Key);
                        content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            message.Content = content;
            return message;
        }

        /// <summary>
        /// A custom verifier is asked on every HTTPS request, and its answer replaces the
        /// platform's checks, so the policy errors are then ignored; in BestHTTP the verifier is
        /// used only together with UseAlternateSSL.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            ICertificateVerifyer verifier = CustomCertificateVerifyer;
            if (verifier == null)
            {
                return errors == SslPolicyErrors.None;
            }
            if (certificate == null)
            {
                return false;
            }
            try
            {
                return verifier.IsValid(Uri, ToStructures(certificate, chain));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The leaf comes first, then the chain .NET built locally, which may add a root from the
        /// local store; BouncyCastle's TLS client instead hands the verifier the certificates the
        /// server actually sent.
        /// </summary>
        private static X509CertificateStructure[] ToStructures(X509Certificate certificate, X509Chain chain)
        {
            List<X509CertificateStructure> result = new List<X509CertificateStructure>();
            byte[] leaf = certificate.GetRawCertData();
            result.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(leaf)));
            if (chain != null)
            {
                foreach (X509ChainElement element in chain.ChainElements)
                {
                    byte[] raw = element.Certificate.RawData;
                    if (raw.AsSpan().SequenceEqual(leaf))
                    {
                        continue;
                    }
                    result.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(raw)));
                }
            }
            return result.ToArray();
        }

        private static void CopyHeaders(HttpHeaders headers, HTTPResponse response)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> header in headers)
            {
                List<string> values;
                if (!response.Headers.TryGetValue(header.Key, out values))
                {
                    values = new List<string>();
                    response.Headers[header.Key] = values;
                }
                values.AddRange(header.Value);
            }
        }

        private static HttpMethod ToHttpMethod(HTTPMethods method)
        {
            switch (method)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                case HTTPMethods.Merge: return new HttpMethod("MERGE");
                case HTTPMethods.Options: return HttpMethod.Options;
                default: return HttpMethod.Get;
            }
        }

        private void QueueResult(HTTPRequestStates state, HTTPResponse response, Exception exception)
        {
            lock (m_Lock)
            {
                if (m_ResultQueued)
                {
                    return;
                }
                if (m_AbortRequested)
                {
                    state = HTTPRequestStates.Aborted;
                    response = null;
                    exception = null;
                }
                m_ResultQueued = true;
                m_ResultState = state;
                m_ResultResponse = response;
                m_ResultException = exception;
            }
            UnityEngine.EngineLoop.EndIO();
            HTTPManager.EnqueueFinished(this);
        }

        internal void DeliverResult()
        {
            lock (m_Lock)
            {
                Response = m_ResultResponse;
                Exception = m_ResultException;
                m_State = m_ResultState;
            }
            OnRequestFinishedDelegate callback = Callback;
            if (callback == null)
            {
                return;
            }
            try
            {
                callback(this, Response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("HTTPRequest callback for " + Uri + " threw: " + ex);
            }
        }
    }
}
