// Stand-in for BestHTTP: delivers finished requests' callbacks on the caller's (main) thread.
using System;
using System.Collections.Concurrent;

namespace BestHTTP
{
    /// <summary>
    /// Requests run on worker threads; their endings wait here until HTTPUpdateDelegator calls
    /// <see cref="OnUpdate"/> once per frame, which sets the final state and calls the callback.
    /// </summary>
    public static class HTTPManager
    {
        private static readonly ConcurrentQueue<HTTPRequest> s_Finished = new ConcurrentQueue<HTTPRequest>();

        internal static void EnqueueFinished(HTTPRequest request)
        {
            s_Finished.Enqueue(request);
        }

        /// <summary>Number of finished requests waiting for <see cref="OnUpdate"/>.</summary>
        public static int PendingCallbacks
        {
            get { return s_Finished.Count; }
        }

        public static void OnUpdate()
        {
            int count = s_Finished.Count;
            for (int i = 0; i < count; i++)
            {
                HTTPRequest request;
                if (!s_Finished.TryDequeue(out request))
                {
                    break;
                }
                request.DeliverResult();
            }
        }
    }
}
