/*
 * Base for REST API modules: it holds the shared RestAPI client, defers callbacks through the
 * application's event manager, gates requests on access tokens and writes prefixed debug logs.
 * Subclasses wrap each request in RequestWithPublicToken or RequestWithPrivateToken and report
 * results through Queue, so callers receive them from the event queue rather than inline.
 */
using RentaBex.Common.Plugin.Domain;
using RentaBex.Common.Plugin.Network;

using NordadexNet.Foundation;

using UnityEngine;

public class ARestAPIModule
{
    /// <summary>
    /// UNDEFINED is pinned to -1 so INFORMATION, WARNING and ERROR take 0, 1 and 2.
    /// </summary>
    protected enum LOG_LEVEL
    {
        UNDEFINED = -1,
        INFORMATION,
        WARNING,
        ERROR
    }

    protected ARestAPIModule(RestAPI restAPI)
    {
        RestAPI = restAPI;
    }

    protected RestAPI RestAPI { get; private set; }

    /// <summary>
    /// The action is queued rather than invoked, so it runs when the event manager processes its
    /// queue, not inside the network callback.
    /// </summary>
    protected void Queue(System.Action action)
    {
        CoreApplication.Instance.EventManager.QueueEvent(action);
    }

    protected void Queue(System.Action<RequestError> action, RequestError error)
    {
        CoreApplication.Instance.EventManager.QueueEvent(action, error);
    }

    /// <summary>
    /// When a public token exists the request runs at once; otherwise both callbacks go to
    /// ConnectToPublicAPI. A null requestAction returns silently, and tokenFailureAction is not
    /// called.
    /// </summary>
    protected void RequestWithPublicToken(System.Action requestAction, System.Action<RequestError> tokenFailureAction = null)
    {
        if (requestAction == null)
        {
            return;
        }

        if (RestAPI.HasPublicAccessToken)
        {
            requestAction();
        }
        else
        {
            CommonRestAPIModule.Instance.ConnectToPublicAPI(requestAction, tokenFailureAction);
        }
    }

    protected void RequestWithPrivateToken(System.Action requestAction, System.Action<RequestError> tokenFailureAction = null)
    {
        if (requestAction == null)
        {
            return;
        }

        // No token is fetched here; a missing private token is reported asynchronously through the
        // queued failure callback.
        if (!RestAPI.HasPrivateAccessToken)
        {
            Queue(tokenFailureAction, RestAPI.CreateMissingOAuthTokenError());
        }
        else
        {
            requestAction();
        }
    }

    protected static void Log(string methodeName, string message = "", LOG_LEVEL logLevel = LOG_LEVEL.INFORMATION)
    {
        // Nothing is written unless the application manager exists and both debug-log flags are
        // on.
        if (!ApplicationManager.IsInstantiated || !ApplicationManager.Instance.Configuration.UseDebugLog || !ApplicationManager.Instance.Configuration.UseDebugLogNordadexManager)
        {
            return;
        }

        // For example Log("Login", "ok") produces "RestAPIModule::Login - ok"; INFORMATION and
        // UNDEFINED both fall through to Debug.Log.
        string content = "RestAPIModule::" + methodeName + " - " + message;
        if (logLevel == LOG_LEVEL.ERROR)
        {
            Debug.LogError(content);
        }
        else if (logLevel == LOG_LEVEL.WARNING)
        {
            Debug.LogWarning(content);
        }
        else
        {
            Debug.Log(content);
        }
    }
}
