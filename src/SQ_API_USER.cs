using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// A MonoBehaviour, because every request runs through StartCoroutine, so the component must stay
/// active until its requests finish. Callers can yield on the returned Coroutine or subscribe to
/// the events. Shared state lives in SQ.API.Infos (connectivity, cookie, hashes, flags) and
/// SQ.API.Network (timers, requests, isDownloading), not in this component.
/// </summary>
public class SQ_API_USER : MonoBehaviour
{

    /// <summary>
    /// One delegate per request. Fuel gain and loss hand back the timestamp and amount that were
    /// sent. The transaction-fail delegate hands back the caller's pending local row, and most of
    /// the others pass the parsed reply node or nothing.
    /// </summary>
    public delegate void OnGetUserDatasDelegate(JSONNode node);
    public delegate void OnSetFacebookIDDelegate();
    public delegate void OnCheckFacebookIDDelegate(bool alreadyExist);
    public delegate void OnRegisterDelegate(JSONNode node);
    public delegate void OnUpdateAnonymousDelegate(JSONNode node);
    public delegate void OnSetFBAccesTokenDelegate();
    public delegate void OnSetFBFriendsDelegate();
    public delegate void OnGetFBFriendsDelegate(JSONNode node);
    public delegate void OnGetDailyRewardDelegate(JSONNode node);
    public delegate void OnLoginDelegate();
    public delegate void OnLooseFuelDelegate(string timestamp, int amount);
    public delegate void OnFuelTransactionFailDelegate(List<SQLiteAPIData> lastRequest);
    public delegate void OnWinFuelDelegate(string timestamp, int amount);
    public delegate void OnReplenishFuelDelegate(JSONNode node);
    public delegate void OnReplenishFuelVIDEODelegate(JSONNode node);
    public delegate void OnGetHashDelegate(string hash);
    public delegate void OnGetGarageDelegate(JSONNode node);
    public delegate void OnGetGarageFailDelegate();
    public delegate void OnSetCarDelegate();
       
    /// <summary>
    /// Only the private ...Finished methods below raise these events. When an event has no
    /// subscriber, its request still clears its timer, but no callback runs and
    /// Resources.UnloadUnusedAssets is skipped.
    /// </summary>
    public event OnGetUserDatasDelegate OnGetUserDatasFinished;
    public event OnSetFacebookIDDelegate OnSetFacebookIDFinished;
    public event OnCheckFacebookIDDelegate OnCheckFacebookIDFinished;
    public event OnRegisterDelegate OnRegisterFinished;
    public event OnUpdateAnonymousDelegate OnUpdateAnonymousFinished;
    public event OnSetFBAccesTokenDelegate OnSetFBAccesTokenFinished;
    public event OnSetFBFriendsDelegate OnSetFBFriendsFinished;
    public event OnGetFBFriendsDelegate OnGetFBFriendsFinished;
    public event OnGetDailyRewardDelegate OnGetDailyRewardFinished;
    public event OnLoginDelegate OnLoginFinished;
    public event OnLooseFuelDelegate OnLooseFuelFinished;
    public event OnFuelTransactionFailDelegate OnFuelTransactionFail;
    public event OnWinFuelDelegate OnWinFuelFinished;
    public event OnReplenishFuelDelegate OnReplenishFuelFinished;
    public event OnReplenishFuelVIDEODelegate OnReplenishFuelVIDEOFinished;
    public event OnGetHashDelegate OnGetHashFinished;
    public event OnGetGarageDelegate OnGetGarageFinished;
    public event OnGetGarageFailDelegate OnGetGarageFailFinished;
    public event OnSetCarDelegate OnSetCarFinished;

    /// <summary>
    /// Holds the payload of the last successful GetUserDatas reply: the "datas" object for key
    /// "all", the "data" object for any other key. The same node is passed to
    /// OnGetUserDatasFinished.
    /// </summary>
    private JSONNode lastUserDatas;

    /// <summary>
    /// Path prefix for every endpoint in this class except login, which posts to a fixed absolute
    /// URL.
    /// </summary>
    private string subUrl = "/user";

    private string cookie = string.Empty;
    

    #region GET USER DATAS
    #region CALLBACK

    /// <summary>
    /// Runs only on the success path of GetUserDatasCR. Setting the timer to 0 marks the request as
    /// finished; on failure the timer keeps its start time.
    /// </summary>
    private void GetUserDatasFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["GetUserDatas"] = 0;
        if (OnGetUserDatasFinished != null)
        {
            OnGetUserDatasFinished(node);
            // The asset unload runs only after a subscriber has handled the data, inside the same
            // null check.
            Resources.UnloadUnusedAssets();
        }
    }
    #endregion

    #region GET ALL
    /// <summary>
    /// The key sets both the URL segment and which reply field is read. For example, GetFuel passes
    /// "fuel", which requests baseUrl + "/user/data/fuel" and reads the reply's "data" object,
    /// while the default "all" requests "/user/data/all" and reads "datas".
    /// </summary>
    public Coroutine GetUserDatas(string key = "all")
    {
        SQ.API.Network.TimersDico["GetUserDatas"] = Time.time;
        return StartCoroutine(GetUserDatasCR(key));
    }

    private float requestUpdateAnonymousTime;

    private float requestSetFBAccesTokenTime;

    private float requestSetFBFriendsTime;

    private float requestGetFBFriendsTime;

    private float requestGetDailyRewardTime;



    private float requestHashTime;

    private float requestGarageTime;

    private float requestSetCarTime;

    /// <summary>
    /// The only request here that refreshes connectivity before sending. The others read
    /// SQ.API.Infos.internetReachable as it already stands.
    /// </summary>
    IEnumerator GetUserDatasCR(string key)
    {
        // Starts a connectivity check, then waits one frame per loop until either the ping times
        // out or the check completes. Only after that is internetReachable read.
        SQ.API.Network.CheckInternet();
        while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked)
        {
            yield return null;
        }
        // When internet is unreachable, the coroutine ends with no event and no RequestFailed
        // call, and TimersDico["GetUserDatas"] keeps its start time.
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/data/" + key;

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The session cookie captured by LoginCR authenticates the request. Requests sent
            // before a successful login carry whatever value Login_cookie held at that point.
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            // Requests are stored by name, so starting the same request again replaces the stored
            // one. Each coroutine reads and validates its own request.
            WWW www = SQ.API.Network.WWWsDico["GetUserDatas"] = new WWW(url, null, headers);
            // Shared flag set by every coroutine while its request is in flight and cleared when
            // it finishes.
            SQ.API.Network.isDownloading = true;
            yield return www;
                   
            // The body is parsed before the error check, so the status test below reads whatever
            // text came back, even on a transport error.
            JSONNode node = JSONNode.Parse(www.text);
            // Success needs both a transport-level success and a true "status" in the JSON. A
            // reply with status false goes to the failure branch even though HTTP succeeded.
            if (www.error == null && node["status"].AsBool)
            {
                // A full fetch nests the values under "datas"; a single-key fetch nests them under
                // "data".
                if (key == "all")
                {
                    lastUserDatas = node["datas"];
                }
                else
                {
                    lastUserDatas = node["data"];
                }


                // SimpleJSON's node for a missing key compares equal to null, so each value is
                // applied only when the reply contains it. A "gold" fetch therefore updates gold
                // and leaves fuel and capacity alone.
                if (lastUserDatas["gold"] != null)
                {
                    GoldHandler.SetGold(lastUserDatas["gold"].AsInt);
                }
                if (lastUserDatas["fuel"] != null)
                {
                    FuelHandler.SetFuel(lastUserDatas["fuel"].AsInt, false);
                }
                if (lastUserDatas["fuelCapacity"] != null)
                {
                    FuelHandler.SetFuelCapacity(lastUserDatas["fuelCapacity"].AsInt, false);
                }

                // The car is applied only when a "car" object exists and its hash is not the
                // literal text "null". The label has its diacritics removed and is upper-cased
                // before use; for example, "Élan" becomes "ELAN". The same normalized label is
                // used for both the CarDatas entry and the sprite.
                if (lastUserDatas["car"] != null && lastUserDatas["car"]["hash"].Value != "null")
                {
                    CarGarageHandler.currentCar = new CarDatas(AMTools.RemoveDiacritics(lastUserDatas["car"]["label"].Value).ToUpper(), lastUserDatas["car"]["code"].Value, lastUserDatas["car"]["hash"].Value, true);

                    // The sprite is changed only if a car handler currently exists; otherwise only
                    // CarGarageHandler.currentCar is updated.
                    if (GameStatus.carHandler != null)
                    {
                        GameStatus.carHandler.changeCarSprite(AMTools.RemoveDiacritics(lastUserDatas["car"]["label"].Value).ToUpper(), false);
                    }
                }

                // Listeners get the inner data node, not the whole reply. For the "all" key this
                // is the same node as lastUserDatas.
                GetUserDatasFinished(lastUserDatas);
            }
            else
            {
                if (www.error != null)
                    Debug.LogError(www.error);
                SQ.API.EventManager.RequestFailed("USERDATAS", www.error);
            }
            // Runs on both branches, after the event or failure report, and before isDownloading
            // is cleared.
            SQ.API.Network.ValidateAPIResult(www);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region GET SPECIFIC
    /// <summary>
    /// These wrappers differ only in the key. All of them share the "GetUserDatas" timer and
    /// WWWsDico slot and report through OnGetUserDatasFinished, so a listener tells them apart only
    /// by which fields the node holds.
    /// </summary>
    public Coroutine GetFacebookID()
    {
        return GetUserDatas("facebook_id");
    }

    public Coroutine GetFuel()
    {
        return GetUserDatas("fuel");
    }

    public Coroutine GetFuelCapacity()
    {
        return GetUserDatas("fuel_capacity");
    }

    public Coroutine GetGold()
    {
        return GetUserDatas("gold");
    }

    public Coroutine GetFBAccessToken()
    {
        return GetUserDatas("facebook_access_token");
    }
    #endregion
    #endregion

    #region SET FB ID


    private void SetFacebookIDFinished()
    {
        SQ.API.Network.TimersDico["SetFacebookID"] = 0;
        if (OnSetFacebookIDFinished != null)
        {
            OnSetFacebookIDFinished();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// The caller supplies timestamp and ckey. Unlike the fuel methods, this method computes no
    /// signature itself.
    /// </summary>
    public Coroutine SetFacebookID(string facebookId, string timestamp, string ckey)
    {
        SQ.API.Network.TimersDico["SetFacebookID"] = Time.time;
        return StartCoroutine(SetFacebookIDCR(facebookId, timestamp, ckey));
    }
    IEnumerator SetFacebookIDCR(string facebookId, string timestamp, string ckey)
    {
        // No connectivity check is started here. If internetReachable is false, the coroutine ends
        // with no event and no failure report.
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/data/facebookId";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            saveForm.AddField("facebookId", facebookId);
            saveForm.AddField("timestamp", timestamp);
            saveForm.AddField("ckey", ckey);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["SetFacebookID"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["SetFacebookID"];
            

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["SetFacebookID"].text);            
            // The ...Finished call needs both WWW success and status true. Within that, the
            // message decides the flag.
            if (SQ.API.Network.WWWsDico["SetFacebookID"].error == null && baseNode["status"].AsBool)
            {
                // A successful reply with the message "user.facebookId.alreadyUsed" still raises
                // OnSetFacebookIDFinished but leaves FBIDhasBeenSet false. Listeners have to read
                // the flag to know whether the ID was attached.
                if (baseNode["message"].Value == "user.facebookId.alreadyUsed")
                    SQ.API.Infos.FBIDhasBeenSet = false;
                else
                    SQ.API.Infos.FBIDhasBeenSet = true;
                
                SetFacebookIDFinished();
            }
            else
            {
                if (SQ.API.Network.WWWsDico["SetFacebookID"].error != null)
                    Debug.LogError(SQ.API.Network.WWWsDico["SetFacebookID"].error);

                // On failure the flag is forced to false and no finish event is raised;
                // RequestFailed is the only notification.
                SQ.API.Infos.FBIDhasBeenSet = false;
                SQ.API.EventManager.RequestFailed("SET_FACEBOOK_ID", SQ.API.Network.WWWsDico["SetFacebookID"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["SetFacebookID"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region CHECK FB ID
    private void CheckFacebookIDFinished(bool alreadyExist)
    {
        SQ.API.Network.TimersDico["CheckFacebookID"] = 0;
        if (OnCheckFacebookIDFinished != null)
        {
            OnCheckFacebookIDFinished(alreadyExist);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine CheckFacebookID(string facebookId)
    {
        SQ.API.Network.TimersDico["CheckFacebookID"] = Time.time;
        return StartCoroutine(CheckFacebookIDCR(facebookId));
    }
    IEnumerator CheckFacebookIDCR(string facebookId)
    {
        if (SQ.API.Infos.internetReachable)
        {
            // The Facebook ID goes into the URL path unescaped, and the request is a GET with a
            // null body.
            string currentSubUrl = subUrl + "/check/facebookId/" + facebookId;

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["CheckFacebookID"] = new WWW(url, null, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["CheckFacebookID"];
           
            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["CheckFacebookID"].text);
            
            // Only the transport error is checked here; the JSON status field is not read. Any
            // reply that arrives without a WWW error reaches the message test below.
            if (SQ.API.Network.WWWsDico["CheckFacebookID"].error == null)
            {
                
                // Only the exact message "user.facebookId.available" counts as available. Any
                // other message, including none, is treated as taken.
                bool available = (baseNode["message"].Value == "user.facebookId.available") ? true : false;

                if (!available)
                {
                    // When the ID is taken, the owning account's hash is kept as
                    // temporary_user_hash. On the available path the previous value stays and is
                    // still logged below.
                    SQ.API.Infos.temporary_user_hash = baseNode["user"]["hash"];
				}
                Debug.LogWarning("Temp Hash : " + SQ.API.Infos.temporary_user_hash);
				// The bool passed is true when the ID is free, and it arrives in the delegate
				// parameter named alreadyExist.
				CheckFacebookIDFinished(available);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["CheckFacebookID"].error != null)
                    Debug.LogError(SQ.API.Network.WWWsDico["CheckFacebookID"].error);
                SQ.API.EventManager.RequestFailed("CHECK_FACEBOOK_ID", SQ.API.Network.WWWsDico["CheckFacebookID"].error);
            }

            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["CheckFacebookID"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region REGISTER
    private void RegisterFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["Register"] = 0;
        if (OnRegisterFinished != null)
        {
            OnRegisterFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Email defaults to an empty string, so a form field named "email" is always posted.
    /// </summary>
    public Coroutine Register(string username, string password, string email = "")
    {
        SQ.API.Network.TimersDico["Register"] = Time.time;
        return StartCoroutine(RegisterCR(username, password, email));
    }

    /// <summary>
    /// Public as well, but calling it directly skips the TimersDico start time that Register
    /// records.
    /// </summary>
    public IEnumerator RegisterCR(string username, string password, string email)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/register";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            saveForm.AddField("username", username);
            saveForm.AddField("password", password);
            saveForm.AddField("email", email);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["Register"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["Register"];
            

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["Register"].text);
            Debug.Log(baseNode);
            // Success is judged by the transport error alone. A reply without a "user" object
            // still takes this branch and assigns whatever the missing nodes convert to.
            if (SQ.API.Network.WWWsDico["Register"].error == null)
            {
                // The user name, email and hash are stored in SQ.API.Infos before the event fires,
                // so OnRegisterFinished handlers can already read them.
                SQ.API.Infos.userName = baseNode["user"]["username"];
                SQ.API.Infos.userEmail = baseNode["user"]["email"];
                SQ.API.Infos.User_hash = baseNode["user"]["hash"];
                RegisterFinished(baseNode);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["Register"].error != null)
                    Debug.LogError(SQ.API.Network.WWWsDico["Register"].error);
                SQ.API.EventManager.RequestFailed("REGISTER", SQ.API.Network.WWWsDico["Register"].error);
            }
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region UPDATE TO ANONYMOUS
    /// <summary>
    /// Resets the UpdateAnonymous timer and passes the full reply node on to subscribers.
    /// </summary>
    private void UpdateAnonymousFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["UpdateAnonymous"] = 0;
        if (OnUpdateAnonymousFinished != null)
        {
            OnUpdateAnonymousFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine UpdateAnonymous(string username, string password, string email)
    {
        SQ.API.Network.TimersDico["UpdateAnonymous"] = Time.time;
        return StartCoroutine(UpdateAnonymousCR(username, password, email));
    }

    /// <summary>
    /// Posts the new username, password and email to "/user/updateAnonymous" with the current
    /// session cookie. The reply must have status true for the finish event.
    /// </summary>
    IEnumerator UpdateAnonymousCR(string username, string password, string email)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/updateAnonymous";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            saveForm.AddField("username", username);
            saveForm.AddField("password", password);
            saveForm.AddField("email", email);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["UpdateAnonymous"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["UpdateAnonymous"];
            

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["UpdateAnonymous"].text);

            if (SQ.API.Network.WWWsDico["UpdateAnonymous"].error == null && baseNode["status"].AsBool)
            {
                UpdateAnonymousFinished(baseNode);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["UpdateAnonymous"].error != null)
                    Debug.LogError(SQ.API.Network.WWWsDico["UpdateAnonymous"].error);
                SQ.API.EventManager.RequestFailed("UPDATE_ANONYMOUS", SQ.API.Network.WWWsDico["UpdateAnonymous"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["UpdateAnonymous"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region SET FB ACCESS TOKEN
    private void SetFBAccesTokenFinished()
    {
        SQ.API.Network.TimersDico["SetFBAccesToken"] = 0;
        if (OnSetFBAccesTokenFinished != null)
        {
            OnSetFBAccesTokenFinished();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// The first parameter is posted as the "username" field; timestamp and ckey come from the
    /// caller unchanged.
    /// </summary>
    public Coroutine SetFBAccesToken(string username, string timestamp, string ckey)
    {
        SQ.API.Network.TimersDico["SetFBAccesToken"] = Time.time;
        return StartCoroutine(SetFBAccesTokenCR(username, timestamp, ckey));
    }

    IEnumerator SetFBAccesTokenCR(string username, string timestamp, string ckey)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/facebook/accessToken";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            saveForm.AddField("username", username);
            saveForm.AddField("timestamp", timestamp);
            saveForm.AddField("ckey", ckey);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["SetFBAccesToken"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["SetFBAccesToken"];
            
            // The reply body is never parsed, so any reply without a transport error counts as
            // success.
            if (SQ.API.Network.WWWsDico["SetFBAccesToken"].error == null)
            {
                SetFBAccesTokenFinished();
            }
            else
            {
                if (SQ.API.Network.WWWsDico["SetFBAccesToken"].error != null)
                    Debug.LogError(SQ.API.Network.WWWsDico["SetFBAccesToken"].error);
                SQ.API.EventManager.RequestFailed("SETFBACCESTOKEN", SQ.API.Network.WWWsDico["SetFBAccesToken"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["SetFBAccesToken"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region SET FB FRIENDS
    private void SetFBFriendsFinished()
    {
        SQ.API.Network.TimersDico["SetFBFriends"] = 0;
        if (OnSetFBFriendsFinished != null)
        {
            OnSetFBFriendsFinished();
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine SetFBFriends(List<FacebookFriend> list)
    {
        SQ.API.Network.TimersDico["SetFBFriends"] = Time.time;
        return StartCoroutine(SetFBFriendsCR(list));
    }

    IEnumerator SetFBFriendsCR(List<FacebookFriend> list)
    {
        // An empty friend list sends nothing and raises no event, and the timer keeps its start
        // time, the same as the offline case.
        if (SQ.API.Infos.internetReachable && list.Count > 0)
        {
            string currentSubUrl = subUrl + "/friends";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();

            for (int i = 0; i < list.Count; i++)
            {
                // Every ID is added under the same field name "ids[]". Three friends, for example,
                // produce three "ids[]" fields in one form body.
                saveForm.AddField("ids[]", list[i].id);   
            }
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);

            SQ.API.Network.WWWsDico["SetFBFriends"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["SetFBFriends"];
            
            // The && short-circuits, so the body is parsed only when the transport succeeded.
            if (SQ.API.Network.WWWsDico["SetFBFriends"].error == null && JSONNode.Parse(SQ.API.Network.WWWsDico["SetFBFriends"].text)["status"].AsBool)
            {
                SetFBFriendsFinished();
            }
            else
            {
                if (SQ.API.Network.WWWsDico["SetFBFriends"].error != null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["SetFBFriends"].error);
                }

                SQ.API.EventManager.RequestFailed("UPDATE_FBFRIENDS", SQ.API.Network.WWWsDico["SetFBFriends"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["SetFBFriends"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region GET FB FRIENDS
    private void GetFBFriendsFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["GetFBFriends"] = 0;
        if (OnGetFBFriendsFinished != null)
        {
            OnGetFBFriendsFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetFBFriends()
    {
        SQ.API.Network.TimersDico["GetFBFriends"] = Time.time;
        return StartCoroutine(GetFBFriendsCR());
    }

    IEnumerator GetFBFriendsCR()
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/friends";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["GetFBFriends"] = new WWW(url, null, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["GetFBFriends"];
           

            // The body is parsed once for the status test and again for the event. Listeners
            // receive the whole reply, not an inner node.
            if (SQ.API.Network.WWWsDico["GetFBFriends"].error == null && JSONNode.Parse(SQ.API.Network.WWWsDico["GetFBFriends"].text)["status"].AsBool)
            {
                GetFBFriendsFinished(JSONNode.Parse(SQ.API.Network.WWWsDico["GetFBFriends"].text));
            }
            else
            {
                if (SQ.API.Network.WWWsDico["GetFBFriends"].error != null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["GetFBFriends"].error);
                }

                SQ.API.EventManager.RequestFailed("GET_FBFRIENDS", SQ.API.Network.WWWsDico["GetFBFriends"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetFBFriends"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region GET DAILY REWARD
    private void GetDailyRewardFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["GetDailyReward"] = 0;
        if (OnGetDailyRewardFinished != null)
        {
            OnGetDailyRewardFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetDailyReward()
    {
        SQ.API.Network.TimersDico["GetDailyReward"] = Time.time;
        return StartCoroutine(GetDailyRewardCR());
    }

    IEnumerator GetDailyRewardCR()
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/dailyReward";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            
            SQ.API.Network.WWWsDico["GetDailyReward"] = new WWW(url, null, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["GetDailyReward"];
            
            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["GetDailyReward"].text);
            if (SQ.API.Network.WWWsDico["GetDailyReward"].error == null && baseNode["status"].AsBool)
            {
                GetDailyRewardFinished(baseNode);
            }
            else
            {
                // On failure the raw reply text is logged only when there was no transport error,
                // meaning the server answered with status false. A transport error is passed on
                // only through RequestFailed.
                if (SQ.API.Network.WWWsDico["GetDailyReward"].error == null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["GetDailyReward"].text);
                }
                SQ.API.EventManager.RequestFailed("GET_DAILYREWARD", SQ.API.Network.WWWsDico["GetDailyReward"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetDailyReward"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region LOGIN
    private void LoginFinished()
    {
		
        SQ.API.Network.TimersDico["Login"] = 0;
        if (OnLoginFinished != null)
        {
            OnLoginFinished();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// When fbConnection is true, a successful login also resets the local fuel timer from the
    /// server's last reward date.
    /// </summary>
    public Coroutine Login(string _username, string _password, bool fbConnection = false)
    {
        SQ.API.Network.TimersDico["Login"] = Time.time;
        return StartCoroutine(LoginCR(_username, _password, fbConnection));
    }

    IEnumerator LoginCR(string _username, string _password, bool fbConnection)
    {
        Debug.Log("Tentative de connection, is internet reachable? " + SQ.API.Infos.internetReachable);
        // The request also runs when internet is flagged unreachable but an earlier login failed,
        // so a retry is not blocked by a stale connectivity flag.
        if (SQ.API.Infos.internetReachable || SQ.API.Infos.failLogin)
        {
            // Login uses its own fixed endpoint instead of baseUrl plus subUrl.
            string url = "https://api.quiz-server.example/index.php/loginCheck";
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            saveForm.AddField("_username", _username);
            saveForm.AddField("_password", _password);
            // The device model and operating system are sent alongside the credentials.
            saveForm.AddField("model", SystemInfo.deviceModel);
            saveForm.AddField("os", SystemInfo.operatingSystem);

            Debug.LogWarning("Login attempt with params // Username : " + _username);	
            // This request sends no Cookie header, because the session cookie is what it obtains.
            // The WWW(url, WWWForm) overload posts the form with the form's own headers.
            SQ.API.Network.WWWsDico["Login"] = new WWW(url, saveForm);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["Login"];
            
            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["Login"].text);


            if (SQ.API.Network.WWWsDico["Login"].error == null && baseNode["status"].AsBool)
            {
                // The stored value is lastRewardDate parsed and converted to UTC, then written as
                // the lastUpdateFuel parameter. If the field is missing or not a date,
                // DateTime.Parse throws and the coroutine stops before the hash and cookie are
                // stored.
                if (fbConnection)
                {
                    //set the update fuel to the last reward fuel date, this way we can compensate the gameplay time the user lost if he was switching account
                    DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>() {
                                new SQLiteAPIData("key", "lastUpdateFuel"),
                                new SQLiteAPIData("value", System.DateTime.Parse(((string)baseNode["user"]["data"]["lastRewardDate"])).ToUniversalTime().ToString())
                            }, "key = 'lastUpdateFuel'");
                    // The fuel timer is recomputed only after the new parameter is written, so the
                    // calculation reads the server date.
                    FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
                }

                // User_hash and secretKey are later hashed together into every fuel and car ckey,
                // so those requests depend on this value.
                SQ.API.Infos.User_hash = (string)baseNode["user"]["hash"];
                // Only the part of the Set-Cookie header before the first ';' is kept. For
                // example, "sid=abc; path=/; HttpOnly" becomes "sid=abc", which is then sent as
                // the Cookie header. If the header is absent, the dictionary lookup throws.
                SQ.API.Infos.Login_cookie = SQ.API.Network.WWWsDico["Login"].responseHeaders["SET-COOKIE"].Split(new char[] { ';' })[0];
                JSONNode adsNode = baseNode["user"]["data"]["ads"];
                // Ads are required only for a non-empty "ads" value other than 0. For example, "1"
                // gives true, while "0" or a missing field gives false.
                SQ.API.Infos.needToSeeAds = (adsNode.AsInt == 0 || string.IsNullOrEmpty(adsNode.Value)) ? false : true;
                Debug.Log("NEEDS ADS:" + SQ.API.Infos.needToSeeAds);
                // Both failure flags are cleared only here, so a successful login ends the offline
                // retry allowance used by LoginCR and GetHashCR.
                SQ.API.Infos.failLoginWithoutInternet = false;
                SQ.API.Infos.failLogin = false;
                LoginFinished();
                Debug.LogWarning("Logged in");
            }
            else
            {
                // failLoginWithoutInternet is set only for a transport error, while failLogin is
                // set for any failure, including status false. That makes the next Login or
                // GetHash run even when offline.
                if (SQ.API.Network.WWWsDico["Login"].error != null)
                    SQ.API.Infos.failLoginWithoutInternet = true;
                SQ.API.Infos.failLogin = true;
                SQ.API.EventManager.RequestFailed("LOGIN", SQ.API.Network.WWWsDico["Login"].error);
            }
            SQ.API.Network.isDownloading = false;
        }
        // Unlike the other requests, the login timer is reset on every path, including failure and
        // the skipped offline case.
        SQ.API.Network.TimersDico["Login"] = 0;
    }
    #endregion

    #region LOOSE FUEL
    private void LooseFuelFinished(string timestamp, int amount)
    {
        SQ.API.Network.TimersDico["LooseFuel"] = 0;
        if (OnLooseFuelFinished != null)
        {
            OnLooseFuelFinished(timestamp, amount);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Clears the "LooseFuel" timer even when WinFuelCR is the caller. The WinFuel timer stays at
    /// its start time on that failure path.
    /// </summary>
    private void FuelTransactionFailFinished(List<SQLiteAPIData> lastRequest)
    {
        SQ.API.Network.TimersDico["LooseFuel"] = 0;
        if (OnFuelTransactionFail != null)
        {
            OnFuelTransactionFail(lastRequest);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// lastRequest is the caller's local transaction row, handed back on failure. delayed set to
    /// true keeps the failure branch from inserting that row into "Transactions".
    /// </summary>
    public Coroutine LooseFuel(int amount, string questionHash, string timestamp, List<SQLiteAPIData> lastRequest = null, bool delayed = false)
    {
        SQ.API.Network.TimersDico["LooseFuel"] = Time.time;
        return StartCoroutine(LooseFuelCR(amount, questionHash, timestamp, lastRequest, delayed));
    }

    IEnumerator LooseFuelCR(int amount, string questionHash, string timestamp, List<SQLiteAPIData> lastRequest = null, bool delayed = false)
    {
        // Offline, a fuel loss is neither sent nor queued and no event fires. WinFuelCR queues its
        // row in the same situation.
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/data/fuel";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            saveForm.AddField("amount", amount);
            saveForm.AddField("transactionDate", timestamp);
            // The question hash is sent as the label but is not part of the ckey.
            saveForm.AddField("label", questionHash);
            saveForm.AddField("code", "201");
            // The ckey hashes amount, the code "201", User_hash, timestamp and secretKey in that
            // order. A changed amount or timestamp therefore changes the signature, and it depends
            // on User_hash having been set by login or GetHash.
            saveForm.AddField("ckey", AMTools.HashStringArray(new string[] { amount.ToString(), "201", SQ.API.Infos.User_hash, timestamp, SQ.API.Infos.secretKey }));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            SQ.API.Network.WWWsDico["LooseFuel"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["LooseFuel"];


            if (SQ.API.Network.WWWsDico["LooseFuel"].error == null && JSONNode.Parse(SQ.API.Network.WWWsDico["LooseFuel"].text)["status"].AsBool)
            {
                LooseFuelFinished(timestamp, amount);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["LooseFuel"].error != null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["LooseFuel"].error);
                }


                SQ.API.EventManager.RequestFailed("LooseFuel", SQ.API.Network.WWWsDico["LooseFuel"].error);

                // The fail event fires only if the caller passed a row to hand back.
                if (
                lastRequest != null)
                    FuelTransactionFailFinished(lastRequest);

                // A non-delayed failure inserts the row into "Transactions"; a delayed call relies
                // on the caller for that.
                if (!delayed)
                    DatabaseHandler.database.InsertValues("Transactions", lastRequest);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["LooseFuel"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion

    #region WIN FUEL
    private void WinFuelFinished(string timestamp, int amount)
    {
        SQ.API.Network.TimersDico["WinFuel"] = 0;
        if (OnWinFuelFinished != null)
        {
            OnWinFuelFinished(timestamp, amount);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine WinFuel(int amount, string timestamp, List<SQLiteAPIData> lastRequest = null, bool delayed = false)
    {
        SQ.API.Network.TimersDico["WinFuel"] = Time.time;
        return StartCoroutine(WinFuelCR(amount, timestamp, lastRequest, delayed));
    }

    IEnumerator WinFuelCR(int amount, string timestamp, List<SQLiteAPIData> lastRequest = null, bool delayed = false)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/data/fuel";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);

            WWWForm saveForm = new WWWForm();
            string now = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");

            saveForm.AddField("amount", amount);
            saveForm.AddField("transactionDate", timestamp);
            // The label is the amount multiplied by FuelBackgroundCalculator.addingInterval, as
            // text. For example, an amount of 2 with an interval of 300 gives "600". The ckey does
            // not include it.
            saveForm.AddField("label", (amount * FuelBackgroundCalculator.addingInterval).ToString());
            saveForm.AddField("code", "299");
            // Signed like LooseFuel, but with the code "299" in both the form and the hash.
            saveForm.AddField("ckey", AMTools.HashStringArray(new string[] { amount.ToString(), "299", SQ.API.Infos.User_hash, timestamp, SQ.API.Infos.secretKey }));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);

            // Waits for a WinFuel request still stored from an earlier call before replacing it,
            // so two fuel gains don't race. The end of this coroutine sets the entry to null, so the
            // next call doesn't wait on a request that has already finished.
            if (SQ.API.Network.WWWsDico.ContainsKey("WinFuel") && SQ.API.Network.WWWsDico["WinFuel"] != null)
                yield return SQ.API.Network.WWWsDico["WinFuel"];

            SQ.API.Network.WWWsDico["WinFuel"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["WinFuel"];

            if (SQ.API.Network.WWWsDico["WinFuel"].error == null && JSONNode.Parse(SQ.API.Network.WWWsDico["WinFuel"].text)["status"].AsBool)
            {
                // The background fuel timer is recomputed before listeners hear of the gain.
                FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
                WinFuelFinished(timestamp, amount);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["WinFuel"].error != null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["WinFuel"].error);
                }
                SQ.API.EventManager.RequestFailed("WinFuel", SQ.API.Network.WWWsDico["WinFuel"].error);
                if (lastRequest != null)
                    FuelTransactionFailFinished(lastRequest);

                if (!delayed)
                    DatabaseHandler.database.InsertValues("Transactions", lastRequest);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["WinFuel"]);
            SQ.API.Network.isDownloading = false;
            // Clearing the slot after the result is handled keeps the next call's wait check from
            // yielding on a finished request.
            SQ.API.Network.WWWsDico["WinFuel"] = null;
        }
        else
        {
            // Offline, the row is queued in "Transactions" without any event. That happens
            // regardless of the delayed flag.
            DatabaseHandler.database.InsertValues("Transactions", lastRequest);
        }
    }
    #endregion

    #region REPLENISH FUEL
    private void ReplenishFuelFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["ReplenishFuel"] = 0;
        if (OnReplenishFuelFinished != null)
        {
            OnReplenishFuelFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// JSONids is posted unchanged as the "facebook_ids" field, and fbRequestId is posted as the
    /// label.
    /// </summary>
    public Coroutine ReplenishFuel(string timestamp, string JSONids, string fbRequestId)
    {
        SQ.API.Network.TimersDico["ReplenishFuel"] = Time.time;
        return StartCoroutine(ReplenishFuel_CR(timestamp, JSONids, fbRequestId));
    }

    IEnumerator ReplenishFuel_CR(string timestamp, string JSONids, string fbRequestId)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/data/fuel";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            string now = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");

            // This transaction always sends amount 0, and the ckey below hashes the matching text
            // "0" with the code "204".
            saveForm.AddField("amount", 0);
            saveForm.AddField("transactionDate", timestamp);
            saveForm.AddField("label", fbRequestId);
            saveForm.AddField("code", "204");
            saveForm.AddField("facebook_ids", JSONids);
            saveForm.AddField("ckey", AMTools.HashStringArray(new string[] { "0", "204", SQ.API.Infos.User_hash, timestamp, SQ.API.Infos.secretKey }));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);

            // Waits for an earlier ReplenishFuel request still held in the slot, the same way
            // WinFuelCR does. The slot is set to null at the end.
            if (SQ.API.Network.WWWsDico.ContainsKey("ReplenishFuel") && SQ.API.Network.WWWsDico["ReplenishFuel"] != null)
                yield return SQ.API.Network.WWWsDico["ReplenishFuel"];

            SQ.API.Network.WWWsDico["ReplenishFuel"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["ReplenishFuel"];

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["ReplenishFuel"].text);
            if (SQ.API.Network.WWWsDico["ReplenishFuel"].error == null && baseNode["status"].AsBool)
            {
                Debug.LogError("ReplenishFuel : ");
                // On success, lastUpdateFuel is set to the current UTC time and the fuel timer is
                // recomputed from it. No local row is queued on failure.
                DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>() {
                            new SQLiteAPIData("key", "lastUpdateFuel"),
                            new SQLiteAPIData("value", System.DateTime.Now.ToUniversalTime().ToString())
                        }, "key = 'lastUpdateFuel'");

                FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
            }
            else
            {
                if (SQ.API.Network.WWWsDico["ReplenishFuel"].error != null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["ReplenishFuel"].error);
                }


                SQ.API.EventManager.RequestFailed("ReplenishFuel", SQ.API.Network.WWWsDico["ReplenishFuel"].error);
            }

            // The event fires on both success and failure with the parsed reply, so listeners must
            // check "status" themselves.
            ReplenishFuelFinished(baseNode);
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["ReplenishFuel"]);
            SQ.API.Network.isDownloading = false;
            SQ.API.Network.WWWsDico["ReplenishFuel"] = null;
        }

    }
    #endregion

    #region REPLENISH FUEL VIDEO
    private void ReplenishFuelVIDEOFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["ReplenishFuelVIDEO"] = 0;
        if (OnReplenishFuelVIDEOFinished != null)
        {
            OnReplenishFuelVIDEOFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// Sends a fuel gain with the label "fuel.reward.video" and the code "205". The amount is
    /// included in both the form and the ckey.
    /// </summary>
    public Coroutine ReplenishFuelVIDEO(string timestamp, int amount)
    {
        SQ.API.Network.TimersDico["ReplenishFuelVIDEO"] = Time.time;
        return StartCoroutine(ReplenishFuelVIDEO_CR(timestamp, amount));
    }

    IEnumerator ReplenishFuelVIDEO_CR(string timestamp, int amount)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/data/fuel";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            string now = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");

            Debug.Log("Amount fuel win => " + amount);
            saveForm.AddField("amount", amount);
            saveForm.AddField("transactionDate", timestamp);
            saveForm.AddField("label", "fuel.reward.video");
            saveForm.AddField("code", "205");
            saveForm.AddField("ckey", AMTools.HashStringArray(new string[] { amount.ToString(), "205", SQ.API.Infos.User_hash, timestamp, SQ.API.Infos.secretKey }));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);

            // Waits for a still-pending earlier request in this slot before replacing it. The slot
            // is cleared at the end.
            if (SQ.API.Network.WWWsDico.ContainsKey("ReplenishFuelVIDEO") && SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"] != null)
                yield return SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"];

            SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"];

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"].text);
            if (SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"].error == null && baseNode["status"].AsBool)
            {
                // A successful gain resets lastUpdateFuel to the current UTC time, as
                // ReplenishFuel does, and restarts the fuel timer.
                DatabaseHandler.database.UpdateTable("Parametres", new List<SQLiteAPIData>() {
                            new SQLiteAPIData("key", "lastUpdateFuel"),
                            new SQLiteAPIData("value", System.DateTime.Now.ToUniversalTime().ToString())
                        }, "key = 'lastUpdateFuel'");

                FuelBackgroundCalculator.ComputeAndStartRenderTimeSTATIC();
            }
            else
            {
                if (SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"].error == null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"].text);
                }
                else
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"].error);
                }

                // On failure, the gain is kept as a local "Transactions" row with four columns:
                // type "video_earning", the amount, the timestamp, and sended "false". The offline
                // branch below builds the same row.
                SQLiteAPIData type = new SQLiteAPIData("type", "video_earning");
                SQLiteAPIData valueGain = new SQLiteAPIData("value", amount);
                SQLiteAPIData timestampData = new SQLiteAPIData("timestamp", timestamp);
                SQLiteAPIData sended = new SQLiteAPIData("sended", "false");

                List<SQLiteAPIData> lastRequest = new List<SQLiteAPIData>();

                lastRequest.Add(type);
                lastRequest.Add(valueGain);
                lastRequest.Add(timestampData);
                lastRequest.Add(sended);

                DatabaseHandler.database.InsertValues("Transactions", lastRequest);

                SQ.API.EventManager.RequestFailed("ReplenishFuelVIDEO", SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"].error);
            }

            // Like ReplenishFuel, the event fires whether or not the server accepted the gain. The
            // parsed node tells listeners which case occurred.
            ReplenishFuelVIDEOFinished(baseNode);
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"]);
            SQ.API.Network.isDownloading = false;
            SQ.API.Network.WWWsDico["ReplenishFuelVIDEO"] = null;
        }
        else {

            // With no connection, the same pending row is stored right away and no event or
            // failure report is raised.
            SQLiteAPIData type = new SQLiteAPIData("type", "video_earning");
            SQLiteAPIData valueGain = new SQLiteAPIData("value", amount);
            SQLiteAPIData timestampData = new SQLiteAPIData("timestamp", timestamp);
            SQLiteAPIData sended = new SQLiteAPIData("sended", "false");

            List<SQLiteAPIData> lastRequest = new List<SQLiteAPIData>();

            lastRequest.Add(type);
            lastRequest.Add(valueGain);
            lastRequest.Add(timestampData);
            lastRequest.Add(sended);

            DatabaseHandler.database.InsertValues("Transactions", lastRequest);
        }
    }
    #endregion

    #region GET HASH
    private void GetHashFinished(string hash)
    {
        SQ.API.Network.TimersDico["GetHash"] = 0;
        if (OnGetHashFinished != null)
        {
            OnGetHashFinished(hash);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetHash(string username)
    {
        SQ.API.Network.TimersDico["GetHash"] = Time.time;
        return StartCoroutine(GetHashCR(username));
    }

    IEnumerator GetHashCR(string username)
    {
        // Like login, this request also runs while offline after a failed login.
        if (SQ.API.Infos.internetReachable || SQ.API.Infos.failLogin)
        {
            
            // The username is URL-escaped the same way for the hash and for the path, so the
            // signed value equals the path segment. The ckey here is only the escaped name
            // followed by secretKey.
            string ckey = AMTools.HashStringArray(new string[] { WWW.EscapeURL(username), SQ.API.Infos.secretKey });
            string currentSubUrl = subUrl + "/hash/"+ckey+"/"+WWW.EscapeURL(username);

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            
            // The cookie header is sent even though this request is the one that identifies the
            // user by name.
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);
            SQ.API.Network.WWWsDico["GetHash"] = new WWW(url, null, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["GetHash"];

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["GetHash"].text);
            if (SQ.API.Network.WWWsDico["GetHash"].error == null && baseNode["status"].AsBool)
            {
                Debug.LogError("GetHash BRUT // " + SQ.API.Network.WWWsDico["GetHash"].text);
                // The received hash replaces User_hash before the Players table update and the
                // event, so later fuel ckeys use it.
                SQ.API.Infos.User_hash = baseNode["user"]["hash"].Value;
                // Writes the hash into the playerHash column of "Players", with an empty condition
                // string.
                DatabaseHandler.database.UpdateTable("Players", new List<SQLiteAPIData> {new SQLiteAPIData("playerHash", SQ.API.Infos.User_hash) }, string.Empty);
                GetHashFinished(baseNode["user"]["hash"].Value);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["GetHash"].error != null)
                {
                    Debug.LogError("ERROR : " + SQ.API.Network.WWWsDico["GetHash"].error);
                }

                SQ.API.EventManager.RequestFailed("GET_Hash", SQ.API.Network.WWWsDico["GetHash"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetHash"]);
            SQ.API.Network.isDownloading = false;
        }
    }

    #endregion

    #region GET GARAGE
    private void GetGarageFinished(JSONNode node)
    {
        SQ.API.Network.TimersDico["GetGarage"] = 0;
        if (OnGetGarageFinished != null)
        {
            OnGetGarageFinished(node);
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// A failure has its own event. Both the success and failure paths clear the shared "GetGarage"
    /// timer.
    /// </summary>
    private void GetGarageFailFinished()
    {
        SQ.API.Network.TimersDico["GetGarage"] = 0;
        if (OnGetGarageFailFinished != null)
        {
            OnGetGarageFailFinished();
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetGarage()
    {
        SQ.API.Network.TimersDico["GetGarage"] = Time.time;
        return StartCoroutine(GetGarageCR());
    }

    IEnumerator GetGarageCR()
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/car/garage";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log("LOAD GARAGE");
            Debug.Log(url);
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);

            SQ.API.Network.WWWsDico["GetGarage"] = new WWW(url, null, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["GetGarage"];

            JSONNode baseNode = JSONNode.Parse(SQ.API.Network.WWWsDico["GetGarage"].text);
            Debug.Log(baseNode.ToString());
            // On success, listeners get the whole reply node; the garage contents are not stored
            // here.
            if (SQ.API.Network.WWWsDico["GetGarage"].error == null && baseNode["status"].AsBool)
            {
                GetGarageFinished(baseNode);
            }
            else
            {
                if (SQ.API.Network.WWWsDico["GetGarage"].error != null)
                {
                    Debug.LogError("ERROR : " + SQ.API.Network.WWWsDico["GetGarage"].error);
                }

                // Failure is reported twice: through the shared RequestFailed channel and through
                // OnGetGarageFailFinished.
                SQ.API.EventManager.RequestFailed("GET_Garage", SQ.API.Network.WWWsDico["GetGarage"].error);
                GetGarageFailFinished();
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetGarage"]);
            SQ.API.Network.isDownloading = false;
        }
    }

    #endregion

    #region SET CAR
    private void SetCarFinished()
    {
        SQ.API.Network.TimersDico["SetCar"] = 0;
        if (OnSetCarFinished != null)
        {
            OnSetCarFinished();
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine SetCar(string hash)
    {
        SQ.API.Network.TimersDico["SetCar"] = Time.time;
        return StartCoroutine(SetCarCR(hash));
    }

    IEnumerator SetCarCR(string hash)
    {
        if (SQ.API.Infos.internetReachable)
        {
            string currentSubUrl = subUrl + "/car/enable";

            string url = SQ.API.Infos.baseUrl + currentSubUrl;
            Debug.Log(url);
            WWWForm saveForm = new WWWForm();
            // The current UTC time, with month and day written without leading zeros, is both
            // posted as transactionDate and hashed. The two therefore carry identical text.
            string now = System.DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");

            saveForm.AddField("hash", hash);
            saveForm.AddField("transactionDate", now);
            // The ckey hashes the car hash, the car's code from GetCarsByHash, User_hash, the time
            // and secretKey. The hash must belong to a car that lookup can find, or reading .code
            // throws before anything is sent.
            saveForm.AddField("ckey", AMTools.HashStringArray(new string[] { hash, CarGarageHandler.GetCarsByHash(hash).code, SQ.API.Infos.User_hash, now, SQ.API.Infos.secretKey }));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", SQ.API.Infos.Login_cookie);

            SQ.API.Network.WWWsDico["SetCar"] = new WWW(url, saveForm.data, headers);
            SQ.API.Network.isDownloading = true;
            yield return SQ.API.Network.WWWsDico["SetCar"];

            // Success needs status true as well as a transport success. The reply content is not
            // otherwise used, and the event carries no data.
            if (SQ.API.Network.WWWsDico["SetCar"].error == null && JSONNode.Parse(SQ.API.Network.WWWsDico["SetCar"].text)["status"].AsBool)
            {
                SetCarFinished();
            }
            else
            {
                if (SQ.API.Network.WWWsDico["SetCar"].error != null)
                {
                    Debug.LogError(SQ.API.Network.WWWsDico["SetCar"].error);
                }
                SQ.API.EventManager.RequestFailed("SetCar", SQ.API.Network.WWWsDico["SetCar"].error);
            }
            SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["SetCar"]);
            SQ.API.Network.isDownloading = false;
        }
    }
    #endregion
}
