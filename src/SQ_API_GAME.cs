/*
 * Game-side HTTP calls against Infos.baseUrl plus "/game": bonus counts, level data and updates,
 * saves, friends' progress and ranking, player progress, step unlocks, rewards and DLC data. Each
 * public method starts a coroutine that stamps its request time field, sends a WWW request
 * carrying the login cookie, parses the reply with SimpleJSON or LitJson, and on success calls a
 * private helper that raises the matching event. Most coroutines first call Network.CheckInternet
 * and yield until the ping times out or the check finishes. Failures are logged and reported to
 * EventManager.RequestFailed. Saves, rewards and step unlocks are queued in local SQLite tables
 * when offline or rejected, unless the call is a delayed resend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using SimpleJSON;
using static SQ.API;

public class SQ_API_GAME : MonoBehaviour
{
	/// <summary>
	/// Each holds Time.time from when its coroutine last started. The save, ranking, progress,
	/// step-unlock, reward, levels-update and DLC helpers reset theirs to 0 on completion; the
	/// bonus, levels and friends-progress times are set here but never reset.
	/// </summary>
	private float	requestBonusTime			= 0;
	private float	requestLevelsTime			= 0;
	private float	requestSaveTime				= 0;
	private float	requestFriendsProgressTime	= 0;
	private float	requestFriendsRankingTime	= 0;
    private float	requestProgressTime         = 0;
	private float	requestStepUnlockTime		= 0;
	private float	requestSaveRewardTime		= 0;
	private float	requestDataUpdateTime		= 0;
    private float	requestDLCUpdateTime		= 0;
	private float	requestDLCProgressTime		= 0;


	/// <summary>
	/// Every endpoint URL is built as Infos.baseUrl + this prefix + the endpoint path.
	/// </summary>
	private string subUrl = "/game";

	/// <summary>
	/// Events are raised only from the success paths below. Resources.UnloadUnusedAssets runs only
	/// when an event has at least one subscriber.
	/// </summary>
	public event OnGetBonusDelegate						OnGetBonusFinished;
	public event OnGetLevelsDelegate					OnGetLevelsFinished;
	public event OnSaveDelegate							OnSaveFinished;
	public event OnSaveDelegateNode						OnSaveFinishedNode;
	public event OnSaveFailedDelegate					OnSaveFailed;
	public event OnGetFriendsProgressDelegate			OnGetFriendsProgressFinished;
	public event OnGetFriendsRankingDelegate			OnGetFriendsRankingFinished;
    public event OnGetProgressDelegate                  OnGetProgressFinished;
    
	public event OnStepUnlockDelegate					OnStepUnlockFinished;
	/// <summary>
	/// Uses the ranking delegate signature and receives the whole step-unlock reply node.
	/// </summary>
	public event OnGetFriendsRankingDelegate			OnStepFBUnlockFinished;

	public event OnSaveRewardDelegate					OnSaveRewardFinished;
	public event OnSaveRewardSimpleDelegate				OnSaveRewardSimpleFinished;

	public event OnGetLevelsUpdateDelegate				OnGetLevelsUpdateFinished;

    public event OnGetDLCUpdateDelegate					OnGetDLCUpdateFinished;
    public event OnGetDLCProgressDelegate				OnGetDLCProgressFinished;

	/// <summary>
	/// Bonus codes are matched by substring against this identifier, which falls back to "bonus_2"
	/// when ShopHandler has none.
	/// </summary>
	private string slowLabelIdentifier
	{
		get {return ShopHandler.slowLabelIdentifier == null ? "bonus_2":ShopHandler.slowLabelIdentifier;}
	}
	private string freezeLabelIdentifier
	{
		get {return ShopHandler.freezeLabelIdentifier == null ? "bonus_1":ShopHandler.freezeLabelIdentifier;}
	}

	/*
	 * GET BONUS
	 * */
	private void GetBonusFinished(ref JSONNode node)
	{
		// With no subscriber nothing happens here, including no asset unload.
		if(OnGetBonusFinished != null)
		{
			OnGetBonusFinished(ref node);
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Returning the Coroutine lets a caller yield on it until the request has completed.
	/// </summary>
	public Coroutine GetBonus()
	{
		return StartCoroutine(GetBonusCR());
	}

	/// <summary>
	/// Unlike most requests, this one does not call CheckInternet first. When
	/// Infos.internetReachable is already false, the coroutine ends without an event, a
	/// RequestFailed call or a ValidateAPIResult call.
	/// </summary>
	IEnumerator GetBonusCR()
	{
		requestBonusTime = Time.time;

		if(Infos.internetReachable)
		{
			string url = Infos.baseUrl + subUrl + "/bonus";
			Debug.Log (url);

			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,null,headers);
			yield return www;

			// The body is parsed even on a transport error. The && below short-circuits, so the
			// parsed status is not read in that case.
			JSONNode baseNode = SimpleJSON.JSON.Parse(www.text);

			if(www.error == null && baseNode["status"].AsBool)
			{
				// The freeze identifier is tested before the slow one, so a code containing both
				// sets only nbFreeze. With the defaults, a code "bonus_1_pack" sets nbFreeze from
				// its quantity.
				for(int i = 0; i < baseNode.Count;i++)
				{
					if(baseNode["bonus"][i]["code"].Value.Contains(freezeLabelIdentifier))	GameStatus.nbFreeze = baseNode["bonus"][i]["quantity"].AsInt;
					else if(baseNode["bonus"][i]["code"].Value.Contains(slowLabelIdentifier))	GameStatus.nbSlow = baseNode["bonus"][i]["quantity"].AsInt;
				}

				GetBonusFinished(ref baseNode);
			}
			else
			{
				// A rejected reply has no transport error, so the raw body is logged instead.
				if(www.error != null) Debug.LogError(www.error);
				else Debug.LogError (www.text);
				EventManager.RequestFailed("BONUS",www.error);
			}
            
            // Runs on both outcomes. It passes the reply's code when the transport succeeded and
            // an empty string otherwise.
            Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].Value : string.Empty);
		}
	}

	/*
	 * GET LEVELS
	 * */
	private void GetLevelsFinished(JsonData node)
	{
		if(OnGetLevelsFinished != null)
		{
			OnGetLevelsFinished(node);
			Resources.UnloadUnusedAssets();
		}
	}

	public Coroutine GetLevels()
	{
		return StartCoroutine(GetLevelsCR());
	}

	private IEnumerator GetLevelsCR()
	{
		Debug.LogWarning("GetLevels ... ");

		requestLevelsTime = Time.time;

		// Starts a connectivity check; the loop below yields each frame until the ping times out
		// or the check completes, and internetReachable is read only after that.
		Network.CheckInternet();
		
		while((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

		if(Infos.internetReachable)
		{
			// Double quotes are stripped from the app hash before it goes into the path, so
			// "\"abc\"" becomes abc.
			string url = Infos.baseUrl + subUrl + "/datas/" + Infos.App_hash.Replace("\"",string.Empty);
			Debug.Log (url);

			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,null,headers);
			yield return www;


			JsonReader reader = new JsonReader(www.text);

			// Only a reply without a transport error is parsed, so an error body reaches
			// RequestFailed and ValidateAPIResult.
			JsonData baseNode = (www.error == null) ? JsonMapper.ToObject(reader) : null;
			if(www.error == null)
			{
				// A reply whose status is false raises nothing and calls no RequestFailed; it only
				// reaches ValidateAPIResult.
				if((bool)baseNode["status"])
				{
					GetLevelsFinished(baseNode);
				}
			}
			else
			{
				if(www.error != null) Debug.LogError(www.error);
				EventManager.RequestFailed("LEVELS",www.error);
			}
			
			System.GC.Collect();

			// baseNode is null after a transport error, so the conditional keeps it from being
			// indexed.
			Network.ValidateAPIResult(www,(www.error == null) ? (string)baseNode ["code"] : string.Empty);
		}
	}


	/*
	 * SAVE
	 * */
	private void SaveFinished(string timestamp, float stat)
	{
		// Both SaveFinished and SaveFailed clear the save time; SaveFinishedNode does not.
		requestSaveTime = 0;
		if(OnSaveFinished != null)
		{
			OnSaveFinished(timestamp, stat);
			Resources.UnloadUnusedAssets();
		}
	}


	private void SaveFinishedNode(JSONNode node, string levelHash)
	{
		if(OnSaveFinishedNode != null)
		{
			OnSaveFinishedNode(node, levelHash);
			Resources.UnloadUnusedAssets();
		}
	}

		
	private void SaveFailed(string timestamp)
	{
		requestSaveTime = 0;
		if(OnSaveFailed != null)
		{
			OnSaveFailed(timestamp);
		}
	}
	
	/// <summary>
	/// Pass delayed as true when resending a queued save, so that a failure does not insert a
	/// second row into DatasParties.
	/// </summary>
	public Coroutine Save(JSONNode dataJson, bool delayed = false)
	{
		return StartCoroutine(SaveCR(dataJson, delayed));
	}

	private IEnumerator SaveCR(JSONNode dataJson, bool delayed = false)
	{
		requestSaveTime = Time.time;

		Network.CheckInternet();

		while((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

		if(Infos.internetReachable)
		{
			string url = Infos.baseUrl + subUrl +"/save";
			Debug.Log (url);
			
			WWWForm saveForm = new WWWForm();
			// The whole save document is serialized into the single "datas" form field.
			saveForm.AddField("datas",dataJson.ToString());
			
			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			// Passing form data makes this a POST, unlike the GET requests elsewhere in the class.
			WWW www = new WWW(url,saveForm.data,headers);
            yield return www;
			
			JSONNode baseNode = SimpleJSON.JSON.Parse(www.text);
			if(www.error == null && baseNode["status"].AsBool)
			{
				// The play's playDate is the timestamp listeners receive, and stats.percent from
				// the reply is the float. This event fires before the node event below.
				SaveFinished(dataJson["playDate"].Value, baseNode["stats"]["percent"].AsFloat);                
                SaveFinishedNode(baseNode,dataJson["levelHash"].Value);
			}
			else
			{
				if(www.error != null)Debug.LogError(www.error);
				EventManager.RequestFailed("SAVE",www.error);

				// The queued row stores the escaped JSON with sended "false" and jsonType
				// "gameplayDatas", keyed by the same playDate.
				if(!delayed)
				{
					DatabaseHandler.database.InsertValues("DatasParties",new List<SQLiteAPIData>{
						new SQLiteAPIData("json",AMTools.EscapeCharacters(dataJson.ToString())),
						new SQLiteAPIData("sended","false"),
						new SQLiteAPIData("playDate",dataJson["playDate"].Value),
						new SQLiteAPIData("jsonType","gameplayDatas")
					});
				}

				// OnSaveFailed fires on every online failure, whether or not a row was queued.
				SaveFailed(dataJson["playDate"].Value);
			}
            
			Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].Value : string.Empty);

		}
		else
		{
			// Offline, the save is only queued. No save event, no RequestFailed call and no
			// ValidateAPIResult call happen.
			if(!delayed)
			{
				DatabaseHandler.database.InsertValues("DatasParties",new List<SQLiteAPIData>{
					new SQLiteAPIData("json",AMTools.EscapeCharacters(dataJson.ToString())),
					new SQLiteAPIData("sended","false"),
					new SQLiteAPIData("playDate",dataJson["playDate"].Value),
					new SQLiteAPIData("jsonType","gameplayDatas")
				});
			}
		}
	}


	/*
	 * GET FRIENDS PROGRESS
	 * */

	private void GetFriendsProgressFinished(ref JSONNode node)
	{
		if(OnGetFriendsProgressFinished != null)
		{
			OnGetFriendsProgressFinished(ref node);
			Resources.UnloadUnusedAssets();
		}
	}

	public Coroutine GetFriendsProgress()
	{
		return StartCoroutine(GetFriendsProgressCR());
	}

	private IEnumerator GetFriendsProgressCR()
	{
		requestFriendsProgressTime = Time.time;

		Network.CheckInternet();

		while((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

		if(Infos.internetReachable)
		{
			string url = Infos.baseUrl + subUrl + "/friends/progress";
			Debug.Log (url);
			
			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,null,headers);
			yield return www;

			JSONNode baseNode = SimpleJSON.JSON.Parse (www.text);
			if(www.error == null && baseNode["status"].AsBool)
			{
				// An empty friend list still counts as success, and listeners receive the node.
				if(baseNode["message"].Value == "user.friends.empty") Debug.LogError("No Facebook Friends");
				
				Debug.LogWarning("GetFriendsProgress // Raw JSON : " + www.text);

				GetFriendsProgressFinished(ref baseNode);
			}
			else
			{
				if(www.error != null) Debug.LogError(www.error);
				EventManager.RequestFailed("FRIENDSPROGRESS",www.error);
			}
			Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].Value : string.Empty);
		}
	}

	/*
	 * GET FRIENDS RANKING
	 * */
	private void GetFriendsRankingFinished(JSONNode node)
	{
		requestFriendsRankingTime = 0;
		if(OnGetFriendsRankingFinished != null)
		{
			OnGetFriendsRankingFinished(node);
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Returns void, so unlike the other getters this request cannot be yielded on.
	/// </summary>
	public void GetFriendsRanking(string levelHash)
	{
		StartCoroutine(GetFriendsRankingCR(levelHash));
	}

	private IEnumerator GetFriendsRankingCR(string levelHash)
	{
		requestFriendsRankingTime = Time.time;

		Debug.LogWarning("GetFriendsRanking Incoming");

		Network.CheckInternet();

		while((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

		if(Infos.internetReachable)
		{
			string url = Infos.baseUrl + subUrl +"/friends/ranking/" + levelHash;
			Debug.Log (url);
			
			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,null,headers);
			yield return www;

			JSONNode baseNode = SimpleJSON.JSON.Parse (www.text);
			Debug.Log (baseNode.ToString());
			if(www.error == null && baseNode["status"].AsBool)
			{
				if(baseNode["message"].Value == "user.friends.empty") Debug.LogError("No Facebook Friends");
				
				// Listeners get only the "ranking" child, not the whole reply.
				JSONNode rankingNode = baseNode["ranking"];

				GetFriendsRankingFinished(rankingNode);
			}
			else
			{
				if(www.error != null) Debug.LogError(www.error);
				EventManager.RequestFailed("FRIENDSRANKING",www.error);
			}
			Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].Value : string.Empty);
		}
	}

    /*
     * GET PROGRESS
     * */
    private void GetProgressFinished(JSONNode node, string lastStepUnlockHash)
    {
        requestProgressTime = 0;
        if (OnGetProgressFinished != null)
        {
            OnGetProgressFinished(node, lastStepUnlockHash);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetProgress()
    {
        return StartCoroutine(GetProgressCR());
    }

    private IEnumerator GetProgressCR()
    {
        requestProgressTime = Time.time;

        Network.CheckInternet();

        while ((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

        if (Infos.internetReachable)
        {
            string url = Infos.baseUrl + subUrl + "/progress";
            Debug.Log(url);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", Infos.Login_cookie);
            WWW www = new WWW(url, null, headers);
            yield return www;

            JSONNode baseNode = SimpleJSON.JSON.Parse(www.text);
            if (www.error == null && baseNode["status"].AsBool)
            {
                Debug.LogWarning("GetProgress // Raw JSON : " + www.text);
                string lastStepHash = string.Empty;

                // A non-empty "step" object supplies the last unlocked step's hash; otherwise
                // listeners receive an empty string.
                if(baseNode["step"].Count > 0)
                {
                    lastStepHash = baseNode["step"]["hash"].Value;
                }
                else{
                    lastStepHash = string.Empty;
                }
                // Only the "progress" child is handed on, together with that hash.
                GetProgressFinished(baseNode["progress"],lastStepHash);
            }
            else
            {
                if (www.error != null) Debug.LogError(www.error);
                else Debug.LogError(www.text);
                EventManager.RequestFailed("Progress", www.error);
            }
            Network.ValidateAPIResult(www, (www.error == null) ? baseNode["code"].Value : string.Empty);
        }
    }
	/*
	 * STEP UNLOCK
	 * */
	private void StepUnlockFinished(string stepHash)
	{
		requestStepUnlockTime = 0;
		if(OnStepUnlockFinished != null)
		{
			OnStepUnlockFinished(stepHash);
			Resources.UnloadUnusedAssets();
		}
	}
	
	private void StepFBUnlockFinished(JSONNode node)
	{
		requestStepUnlockTime = 0;
		if(OnStepFBUnlockFinished != null)
		{
			OnStepFBUnlockFinished(node);
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Gold and star unlocks send "{}" as the value.
	/// </summary>
	public void StepUnlockGold(string stepHash)
	{
		StartCoroutine(StepUnlockCR(stepHash, "gold", "{}"));
	}

	public void StepUnlockStar(string stepHash)
	{
		StartCoroutine(StepUnlockCR(stepHash, "star", "{}"));
	}

	public void StepUnlockFacebook(string stepHash, string value, string requestID)
	{
		StartCoroutine(StepUnlockCR(stepHash, "facebook", value, requestID));
	}

	/// <summary>
	/// Unlike the coroutine's "{}", the default value here is "[]". Pass delayed as true when
	/// resending a queued unlock, so no new row is inserted.
	/// </summary>
	public Coroutine StepUnlockRaw(string stepHash, string source, string value = "[]", string requestID = "", bool delayed = false)
	{
		return StartCoroutine(StepUnlockCR(stepHash,source,value,requestID,delayed));
	}
	
	private IEnumerator StepUnlockCR(string stepHash, string source, string value = "{}", string requestID = "", bool delayed = false)
	{
		// Like GetBonus, this does not call CheckInternet and relies on the current reachability
		// flag.
		requestStepUnlockTime = Time.time;

		// The row is built before the request so every failure branch can queue it. Double quotes
		// in the receiver become single quotes, so {"id":"1"} is stored as {'id':'1'}.
		List<SQLiteAPIData> stepUnlockDatas = new List<SQLiteAPIData>{
						new SQLiteAPIData("hash",stepHash),
						new SQLiteAPIData("source",source),
						new SQLiteAPIData("receiver",value.Replace("\"","'")),
						new SQLiteAPIData("sended","false")
		};

		if(Infos.internetReachable)
		{

			string url 					= Infos.baseUrl + subUrl + "/step/unlock";
			Debug.Log (url);

			WWWForm saveForm 			= new WWWForm();
			// The UTC time has unpadded month and day. The same string is sent as unlockDate and
			// hashed into ckey.
			string now = DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");

			saveForm.AddField("stepHash",	stepHash);
			// Converts single quotes back to double quotes, so a value in the stored receiver form
			// is sent as JSON again.
			saveForm.AddField("value",		value.Replace("'","\""));
			saveForm.AddField("unlockDate",	now);
			saveForm.AddField("source",		source);
			saveForm.AddField("hash",		Infos.User_hash);

			// The hash covers stepHash, the unlock time, the user hash, the source and
			// Infos.secretKey, in that order.
			string ckey = AMTools.HashStringArray(new string[]{stepHash,now,Infos.User_hash,source,Infos.secretKey});
			saveForm.AddField("ckey",ckey);

			Dictionary<string,string> headers = new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,saveForm.data,headers);
			yield return www;

			JSONNode node = SimpleJSON.JSON.Parse(www.text);
			
			// Success here is a string comparison of status with "true", whereas other requests
			// use AsBool.
			if(www.error == null && node["status"].Value == "true")
			{
				StepUnlockFinished(stepHash);
			}
			else
			{
				if(!string.IsNullOrEmpty(www.error)) Debug.LogError(www.error);

				EventManager.RequestFailed("StepUnlock",www.error);

				// A rejected row is queued here so that the branch below marks it sent; on a
				// transport error the branch below queues it.
				if(!delayed && string.IsNullOrEmpty(www.error))
				{
					DatabaseHandler.database.InsertValues("StepUnlock",stepUnlockDatas);
				}

				// Rejected case: every StepUnlock row with this hash is marked sent, including the
				// one just queued. On a delayed resend, that marks the row that was queued before.
				if(string.IsNullOrEmpty(www.error) && (!node["status"].AsBool))
				{
					//Clean failed datas
					DatabaseHandler.database.UpdateTable("StepUnlock",new List<SQLiteAPIData>{new SQLiteAPIData("sended","true")},"hash = '" + (stepHash ?? string.Empty).Replace("'","''") + "'");
				}
				else
				{
					if(!delayed)
					{
						DatabaseHandler.database.InsertValues("StepUnlock",stepUnlockDatas);
					}
				}
			}
			// Facebook listeners receive the whole reply whenever the transport succeeded, even if
			// the server rejected the unlock.
			if(www.error == null && source == "facebook")
			{
				StepFBUnlockFinished(node);
			}
			Network.ValidateAPIResult(www,(www.error == null) ? node["code"].Value : string.Empty);
		}
		else
		{
			// Offline, the unlock is only queued and no event fires.
			if(!delayed)
			{
				DatabaseHandler.database.InsertValues("StepUnlock",stepUnlockDatas);
			}
		}
	}
	
	/*
	 * SAVE REWARD
	 * */
	private void SaveRewardFinished(JSONNode node)
	{
		requestSaveRewardTime = 0;
		if(OnSaveRewardFinished != null)
		{
			OnSaveRewardFinished(node);
			Resources.UnloadUnusedAssets();
		}
	}
	
	private void SaveRewardSimpleFinished(string timestamp)
	{
		requestSaveRewardTime = 0;
		if(OnSaveRewardSimpleFinished != null)
		{
			OnSaveRewardSimpleFinished(timestamp);
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// A null playDate makes the coroutine use the current UTC time. Pass the stored playDate when
	/// resending a queued reward.
	/// </summary>
	public Coroutine SaveReward(string json, bool delayed = false, string playDate = null)
	{
		return StartCoroutine(SaveReward_CR(json, delayed, playDate));
	}
	
	private IEnumerator SaveReward_CR(string json, bool delayed, string playDate)
	{
		requestSaveRewardTime = Time.time;

		// Captured before the network wait so the queued row and the success callback share the
		// time the reward was submitted; a resent row keeps the date it was queued under.
		string now = playDate ?? DateTime.UtcNow.ToString("yyyy-M-d HH:mm:ss");

		Network.CheckInternet();
		
		while((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

		if(Infos.internetReachable)
		{
			string url = Infos.baseUrl + subUrl + "/save/reward";
			Debug.Log (url);

			WWWForm saveForm = new WWWForm();
			// The reward JSON string is sent as-is, without re-serialization.
			saveForm.AddField("datas",json);
			
			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,saveForm.data,headers);
			
			yield return www;


			JSONNode result = SimpleJSON.JSON.Parse(www.text);
			if(www.error == null && result["status"].AsBool)
			{
				// The node event fires first, then the simple event with the play date.
				SaveRewardFinished(result);
				SaveRewardSimpleFinished(now);
			}
			else
			{
				if(www.error != null) Debug.LogError(www.error);
				else Debug.LogError(www.text);
				EventManager.RequestFailed("SaveReward",www.error);

				// Rewards are queued in the same DatasParties table as game saves, distinguished
				// by jsonType "rewardDatas".
				if(!delayed)
				{
					DatabaseHandler.database.InsertValues("DatasParties",new List<SQLiteAPIData>{
						new SQLiteAPIData("json",AMTools.EscapeCharacters(json)),
						new SQLiteAPIData("sended","false"),
						new SQLiteAPIData("playDate",now),
						new SQLiteAPIData("jsonType","rewardDatas")
					});
				}
			}
			Network.ValidateAPIResult(www,(www.error == null) ? result["code"].Value : string.Empty);
		}
		else
		{
			// Offline, the reward is only queued and no event fires.
			if(!delayed)
			{
				DatabaseHandler.database.InsertValues("DatasParties",new List<SQLiteAPIData>{
					new SQLiteAPIData("json",AMTools.EscapeCharacters(json)),
					new SQLiteAPIData("sended","false"),
					new SQLiteAPIData("playDate",now),
					new SQLiteAPIData("jsonType","rewardDatas")
				});
			}
		}
	}
	
	/*
	 * UPDATE CONTENTS (LEVELS)
	 * */
	private void GetLevelsUpdateFinished(JsonData node)
	{
		// Infos.AfterUpdate runs on every successful update, even with no listeners, and before
		// they are notified.
		requestDataUpdateTime = 0;
		Infos.AfterUpdate ();
		if(OnGetLevelsUpdateFinished != null)
		{
			OnGetLevelsUpdateFinished(node);
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// The "0" default makes the coroutine request changes since Infos.localBDDVersion.
	/// </summary>
	public Coroutine GetLevelsUpdate(string hash = "0")
	{
		return StartCoroutine(GetLevelsUpdateCR(hash));
	}
	
	private IEnumerator GetLevelsUpdateCR(string hash)
	{
		requestDataUpdateTime = Time.time;
		
		Network.CheckInternet();
		
		while((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

		if(Infos.internetReachable)
		{
			string BDDVersion = hash;

			// Any other value is used as the version in the URL unchanged.
			if(BDDVersion == "0") BDDVersion = Infos.localBDDVersion;

			string url = Infos.baseUrl + subUrl + "/datas/update/" + BDDVersion;
			Debug.Log (url);
			
			Dictionary<string,string> headers	= new Dictionary<string,string>();
			headers.Add("Cookie",Infos.Login_cookie);
			WWW www = new WWW(url,null,headers);
			yield return www;

			JsonReader reader = new JsonReader(www.text);

			JsonData baseNode = (www.error == null) ? JsonMapper.ToObject(reader) : null;
			// Anything other than false (LitJson prints a boolean as "False") counts as success,
			// so a non-boolean status still reaches the listeners.
			if(www.error == null && baseNode["status"].ToString().ToLower() != "false")
			{
				GetLevelsUpdateFinished(baseNode);
			}
			else
			{
				if(www.error != null) Debug.LogError(www.error);
				EventManager.RequestFailed("LevelsUpdate",www.error);
			}
            // The code is read through ToString, because LitJson data is not cast to string here.
            Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].ToString() : string.Empty);
        }

	}
    
    /*
     * UPDATE CONTENTS (DLC)
     * */
    private void GetDLCUpdateFinished(JsonData node, string DLCHash)
    {
        requestDLCUpdateTime = 0;
        if (OnGetDLCUpdateFinished != null)
        {
            OnGetDLCUpdateFinished(node, DLCHash);
            Resources.UnloadUnusedAssets();
        }
    }
    
    public Coroutine GetDLCUpdate(string DLCHash)
    {
        return StartCoroutine(GetDLCUpdateCR(DLCHash));
    }
    
    private IEnumerator GetDLCUpdateCR(string DLCHash)
    {
        requestDLCUpdateTime = Time.time;
        
        Network.CheckInternet();
        
        while ((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;
        
        if (Infos.internetReachable)
        {
            string url = Infos.baseUrl + subUrl + "/datas/dlc/" + DLCHash;
            Debug.Log(url);
            
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", Infos.Login_cookie);
            WWW www = new WWW(url, null, headers);
            yield return www;
            
            JsonReader reader = new JsonReader(www.text);
            
            JsonData baseNode = (www.error == null) ? JsonMapper.ToObject(reader) : null;
            // Uses the same not-"false" status test as the levels update.
            if (www.error == null && baseNode["status"].ToString().ToLower() != "false")
            {
                // The DLC hash is passed along so listeners can tell which DLC the data belongs
                // to.
                GetDLCUpdateFinished(baseNode, DLCHash);
            }
            else
            {
                if (www.error != null) Debug.LogError(www.error);
                else Debug.LogError(www.text);
                EventManager.RequestFailed("DLCUpdate", www.error);
            }
            Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].ToString() : string.Empty);
        }
        
    }

    /*
     * GET PROGRESS ON DLC
     * */
    private void GetDLCProgressFinished(JsonData node, string DLCHash)
    {
        requestDLCProgressTime = 0;
        if (OnGetDLCProgressFinished != null)
        {
            OnGetDLCProgressFinished(node, DLCHash);
            Resources.UnloadUnusedAssets();
        }
    }

    public Coroutine GetDLCProgress(string DLCHash)
    {
        return StartCoroutine(GetDLCProgressCR(DLCHash));
    }

    private IEnumerator GetDLCProgressCR(string DLCHash)
    {
        requestDLCProgressTime = Time.time;

        Network.CheckInternet();

        while ((!Infos.pingHasTimeOut) && (!Infos.connectionHasBeenChecked)) yield return null;

        if (Infos.internetReachable)
        {
            // Note the path is "/dlc/progress/" rather than under "/datas/".
            string url = Infos.baseUrl + subUrl + "/dlc/progress/" + DLCHash;
            Debug.Log(url);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Cookie", Infos.Login_cookie);
            WWW www = new WWW(url, null, headers);
            yield return www;

            JsonReader reader = new JsonReader(www.text);

            JsonData baseNode = (www.error == null) ? JsonMapper.ToObject(reader) : null;
            if (www.error == null && baseNode["status"].ToString().ToLower() != "false")
            {
                GetDLCProgressFinished(baseNode, DLCHash);
            }
            else
            {
                if (www.error != null) Debug.LogError(www.error);
                else Debug.LogError(www.text);
                EventManager.RequestFailed("DLCProgress", www.error);
            }
            Network.ValidateAPIResult(www,(www.error == null) ? baseNode["code"].ToString() : string.Empty);
        }
    }

	


	/*
	 * EVENT DELEGATE
	 * */
	public delegate void OnGetBonusDelegate(ref JSONNode node);
	public delegate void OnGetLevelsDelegate(JsonData node);
	public delegate void OnSaveDelegate(string timestamp, float stat);
	public delegate void OnSaveDelegateNode(JSONNode node, string levelHash);
	public delegate void OnSaveFailedDelegate(string timestamp);
	/// <summary>
	/// Like the bonus delegate, this takes the node by ref, so a handler that reassigns it changes
	/// what later handlers in the invocation list see.
	/// </summary>
	public delegate void OnGetFriendsProgressDelegate(ref JSONNode node);
	/// <summary>
	/// Also used for OnStepFBUnlockFinished.
	/// </summary>
	public delegate void OnGetFriendsRankingDelegate(JSONNode node);
    public delegate void OnGetProgressDelegate(JSONNode node, string lastStepUnlockHash);
    
	public delegate void OnStepUnlockDelegate(string stepHash);

	public delegate void OnSaveRewardDelegate(JSONNode node);
	/// <summary>
	/// The timestamp is the passed playDate, or the UTC time captured when the reward was
	/// submitted.
	/// </summary>
	public delegate void OnSaveRewardSimpleDelegate(string timestamp);

	public delegate void OnGetLevelsUpdateDelegate(JsonData node);

	public delegate void OnGetDLCUpdateDelegate(JsonData node, string DLCHash);
    public delegate void OnGetDLCProgressDelegate(JsonData node, string DLCHash);
}
