/*
 * Relays request failures and internet timeouts to whoever subscribed; RequestFailed passes a tag
 * such as APP_VERSION plus the error text, and both raisers do nothing when no handler is
 * attached.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using SimpleJSON;

public class SQ_API_EventManager : MonoBehaviour {

    //REQUEST FAIL
    public delegate void OnRequestFailedHandler(string eventType, string message);
    public event OnRequestFailedHandler OnRequestFailed;
    public void RequestFailed(string eventType, string message) {
        if (OnRequestFailed != null) {
            OnRequestFailed(eventType, message);
        }
    }

    //INTERNET TIMEOUT
    public delegate void OnInternetTimeoutHandler();
    public event OnInternetTimeoutHandler OnInternetTimeout;
    public void InternetTimeout() {
        if (OnInternetTimeout != null) {
            OnInternetTimeout();
        }
    }
}
