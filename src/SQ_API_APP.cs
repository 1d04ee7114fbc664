/*
 * Fetches the app version and the latest alert from the server, each through a coroutine that
 * stores the parsed fields and then raises its event. Requests run only when Infos reports
 * internet reachable; offline they end silently, and HTTP errors go to EventManager.RequestFailed
 * with a tag instead of the event.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

public class SQ_API_APP : MonoBehaviour {

    private string subUrl = "/app";

    float requestVersionTime = 0;

    public delegate void OnGetVersionDelegate(JSONNode node);
    public event OnGetVersionDelegate OnGetVersionFinished;

    string _version = null;
    public string version {
        get {
            // GetVersion only starts a coroutine, so the first read returns null; _version is
            // filled once the reply arrives.
            if (_version == null) {
                GetVersion();
            }
            return _version;
        }
        set { }
    }
    string _appHash = "-2";
    public string appHash {
        get {
            // -2 marks a hash not yet fetched; offline, the local database version is returned in
            // its place without being cached.
            if (_appHash == "-2") {
                if (JALRERA.API.Infos.internetReachable) {
                    GetVersion();
                } else {
                    return JALRERA.API.Infos.localBDDVersion;
                }
            }
            return _appHash;
        }
        set { }
    }

    void GetVersionFinished(JSONNode node) {

        // Assets are unloaded only when someone listens, since the unload sits inside this check.
        if (OnGetVersionFinished != null) {
            OnGetVersionFinished(node);

            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetVersion() {
        return StartCoroutine(GetVersionCR());
    }

    IEnumerator GetVersionCR() {
        requestVersionTime = Time.time;

        if (JALRERA.API.Infos.internetReachable) {

            string url = JALRERA.API.Infos.baseUrl + subUrl + "/version";
            Debug.Log(url);

            WWW www = new WWW(url);
            yield return www;
            if (www.error == null) {
                Debug.Log(www.text);

                // Expects the reply to hold a version object with label and hash; listeners
                // receive only that inner object.
                JSONNode baseNode = JSON.Parse(www.text)["version"];

                _version = baseNode["label"].Value;
                _appHash = baseNode["hash"].Value;
                GetVersionFinished(baseNode);

            } else {
                Debug.LogError(www.error);
                JALRERA.API.EventManager.RequestFailed("APP_VERSION", www.error);
            }

        }
    }

    float requestLastAlertTime = 0;

    public delegate void OnGetLastAlertDelegate(JSONNode node);
    public event OnGetLastAlertDelegate OnGetLastAlertFinished;

    public string alertText;
    public string alertTitle;
    public string alertUrl;
    public int alertLevel;

    void GetLastAlertFinished(JSONNode node) {

        if (OnGetLastAlertFinished != null) {
            OnGetLastAlertFinished(node);

            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetLastAlert() {
        return StartCoroutine(GetLastAlertCR());
    }

    public IEnumerator GetLastAlertCR() {
        requestLastAlertTime = Time.time;

        if (JALRERA.API.Infos.internetReachable) {
            string url = JALRERA.API.Infos.baseUrl + subUrl + "/alert/" + JALRERA.API.Infos.myAppHash;
            Debug.Log(url);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The login cookie goes in the header, so the alert request relies on a prior login
            // having set Login_cookie.
            headers.Add("Cookie", JALRERA.API.Infos.Login_cookie);

            WWW www = new WWW(url, null, headers);
            yield return www;
            if (www.error == null) {
                JSONNode baseNode = JSON.Parse(www.text);
                // When status is false the alert fields keep their previous values, yet listeners
                // are still notified with the full reply.
                if (baseNode["status"].AsBool) {
                    alertText = baseNode["alert"]["content"].Value;
                    alertTitle = baseNode["alert"]["title"].Value;
                    alertUrl = baseNode["alert"]["link"].Value;
                    alertLevel = baseNode["alert"]["level"].AsInt;
                }
                GetLastAlertFinished(baseNode);

            } else {
                Debug.LogError(www.error);
                JALRERA.API.EventManager.RequestFailed("APP_LASTALERT", www.error);
            }

        }
    }

}
