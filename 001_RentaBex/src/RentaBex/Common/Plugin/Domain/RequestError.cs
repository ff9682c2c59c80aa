using BestHTTP;

namespace RentaBex.Common.Plugin.Domain
{
    /// <summary>Why a call to the account service failed: the request's end state, its exception and the server's error body.</summary>
    public class RequestError
    {
        public HTTPRequestStates requestState;
        public System.Exception exception;
        public ErrorResponse response;

        public RequestError(HTTPRequestStates requestState, System.Exception exception, ErrorResponse response)
        {
            this.requestState = requestState;
            this.exception = exception;
            this.response = response;
        }

        /// <summary>The request never got an answer (no network, timeout); a local refusal (aborted) is not one.</summary>
        public bool IsConnectivityFailure
        {
            get { return requestState != HTTPRequestStates.Finished && requestState != HTTPRequestStates.Aborted; }
        }

        /// <summary>The service refused the credentials, or they were missing (code API027).</summary>
        public bool IsCredentialFailure
        {
            get { return response != null && (response.status == 401 || response.error_code == "API027"); }
        }
    }
}
