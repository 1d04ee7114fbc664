/*
 * Talks to the shop part of the server API: three GET requests download bonus, fuel and gold offer
 * lists, and three POST requests record bonus, fuel and gold purchases. Each public method starts
 * a coroutine that builds a URL from SQ.API.Infos.baseUrl plus "/shop" and sends the login cookie.
 * It stores the WWW in the shared SQ.API.Network.WWWsDico under a fixed key and waits on it. A
 * reply succeeds only when the transport error is null and the JSON "status" is true; success runs
 * a private handler that raises the matching event, failure logs and calls
 * SQ.API.EventManager.RequestFailed. When the internet is not reachable nothing is sent, and
 * neither an event nor a failure report follows.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// SQ/API/S hop.
/// </summary>
public class SQ_API_SHOP : MonoBehaviour {

	#region Events
	/// <summary>
	/// Occurs when Get Bonus Offer API Call has finished
	/// </summary>
	public event OnGetBonusOffersDelegate OnGetBonusOffersFinished;
	/// <summary>
	/// Receives only the "bonus" subtree of the reply, not the whole response.
	/// </summary>
	public delegate void OnGetBonusOffersDelegate(SimpleJSON.JSONNode baseNode);	

	/// <summary>
	/// Occurs when Get Fuel Offer API Call has finished
	/// </summary>
	public event OnGetFuelOffersDelegate OnGetFuelOffersFinished;
	/// <summary>
	/// Receives only the "offers" subtree of the fuel reply.
	/// </summary>
	public delegate void OnGetFuelOffersDelegate(SimpleJSON.JSONNode baseNode);

	/// <summary>
	/// Occurs when Get Gold Offer API Call has finished
	/// </summary>
	public event OnGetGoldOffersDelegate OnGetGoldOffersFinished;
	public delegate void OnGetGoldOffersDelegate(SimpleJSON.JSONNode baseNode);	

	/// <summary>
	/// Occurs when Buy Bonus API Call has finished
	/// </summary>
	public event OnBuyBonusDelegate OnBuyBonusFinished;
	/// <summary>
	/// Raised with the item and quantity the caller passed (quantity 1 for UnlockBonus); nothing
	/// from the server reply is forwarded.
	/// </summary>
	public delegate void OnBuyBonusDelegate(SQ_API_ITEM_Bonus item, int quantity);	

	/// <summary>
	/// Occurs when Buy Fuel API Call has finished
	/// </summary>
	public event OnBuyFuelDelegate OnBuyFuelFinished;
	public delegate void OnBuyFuelDelegate();

	/// <summary>
	/// Occurs when Buy Gold API Call has finished
	/// </summary>
	public event OnBuyFuelDelegate OnBuyGoldFinished;
	public delegate void OnBuyGoldDelegate(int amount);	
	#endregion

	#region PRIVATE VARIABLES
	/// <summary>
	/// Path segment inserted between baseUrl and each endpoint name, giving for example baseUrl +
	/// "/shop/fuel".
	/// </summary>
	private string subUrl 						= "/shop";
	/// <summary>
	/// Each flag is cleared when its Get...Offers call starts and set once a successful reply
	/// arrives, so callers can poll it; it stays false after a failure or when offline.
	/// </summary>
	public bool fuelDownloaded 					= false;
	public bool goldDownloaded 					= false;
	public bool bonusDownloaded 					= false;

	/// <summary>
	/// Each is set to Time.time when the matching coroutine begins.
	/// </summary>
	private float requestGetBonusOffersTime 	= 0;
	private float requestGetFuelOffersTime 		= 0;
	private float requestGetGoldOffersTime 		= 0;
	private float requestBuyBonusTime 			= 0;
	private float requestBuyFuelTime 			= 0;
	private float requestBuyGoldTime 			= 0;
	#endregion

	#region Actions depending on API Reponse
	/// <summary>
	/// The flag is set before notifying, so subscribers already see bonusDownloaded as true.
	/// Resources.UnloadUnusedAssets runs only when a subscriber exists, after the handlers have
	/// run.
	/// </summary>
	private void GetBonusOffersFinished(SimpleJSON.JSONNode baseNode) {
		bonusDownloaded = true;
		if(OnGetBonusOffersFinished != null)
		{
			OnGetBonusOffersFinished(baseNode);				
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Same order as the bonus handler: flag, event, then asset unload only if someone listened.
	/// </summary>
	private void GetFuelOffersFinished(SimpleJSON.JSONNode baseNode) {
		fuelDownloaded = true;
		if(OnGetFuelOffersFinished != null)
		{
			OnGetFuelOffersFinished(baseNode);				
			Resources.UnloadUnusedAssets();
		}
	}

	private void GetGoldOffersFinished(SimpleJSON.JSONNode baseNode) {
		goldDownloaded = true;
		if(OnGetGoldOffersFinished != null)
		{
			OnGetGoldOffersFinished(baseNode);				
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// Unlike the other success handlers, no asset unload follows the event.
	/// </summary>
	private void BuyBonusFinished(SQ_API_ITEM_Bonus item, int quantity) {

		if(OnBuyBonusFinished != null)
		{
			OnBuyBonusFinished(item, quantity);				
		}
	}

	private void BuyFuelFinished() {
		
		if(OnBuyFuelFinished != null)
		{
			OnBuyFuelFinished();				
			Resources.UnloadUnusedAssets();
		}
	}
	
	/// <summary>
	/// Public, unlike the other handlers. It re-reads the reply from WWWsDico["BuyGold"], so it
	/// depends on BuyGoldCR having stored a request under that key first.
	/// </summary>
	public void BuyGoldFinished(int amount) {
		SimpleJSON.JSONNode root 						= SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["BuyGold"].text);
		Debug.LogError("Just Buy "+amount+" Gold(s) on the API");

		// The event is invoked without arguments, so the amount reaches only the log line above.
		if (OnBuyGoldFinished != null) {
			OnBuyGoldFinished();				
			Resources.UnloadUnusedAssets();
		}
	}		
	#endregion		

	#region API CALL
	/// <summary>
	/// Clears bonusDownloaded synchronously, before the coroutine's first step, so a poll right
	/// after the call never sees a stale true. The returned Coroutine lets a caller yield until the
	/// request ends.
	/// </summary>
	public Coroutine GetBonusOffers() {
		bonusDownloaded			= false;
		return StartCoroutine(GetBonusOffersCR());
	}
	/// <summary>
	/// No connectivity check is made here; it uses whatever internetReachable already holds.
	/// </summary>
	private IEnumerator GetBonusOffersCR() {
		requestGetBonusOffersTime 			= Time.time;

		if (SQ.API.Infos.internetReachable) {					
			string Login_url						= SQ.API.Infos.baseUrl+subUrl+"/bonus";
			Debug.Log(Login_url);

			Dictionary<string, string> headers		= new Dictionary<string, string>();

			headers.Add("Cookie", SQ.API.Infos.Login_cookie);

			// The key is shared by all bonus-offer requests; a second call before this one
			// finishes replaces the entry, and this coroutine then reads the newer request after
			// its yield.
			SQ.API.Network.WWWsDico["GetBonusOffer"]		= new WWW(Login_url, null, headers);

			yield return SQ.API.Network.WWWsDico["GetBonusOffer"];
			SimpleJSON.JSONNode root = SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["GetBonusOffer"].text);

			// A reply with status false takes the else branch even though its error is null.
			if (SQ.API.Network.WWWsDico["GetBonusOffer"].error == null && root["status"].AsBool)
			{
				GetBonusOffersFinished(root["bonus"]);
			}
			else
			{
				if(SQ.API.Network.WWWsDico["GetBonusOffer"].error != null) {
					Debug.LogError(SQ.API.Network.WWWsDico["GetBonusOffer"].error);
				}
				else {
					Debug.LogError("GET BONUS ERROR:JSON");
				}

				// The error passed here is null when only the JSON status failed.
				SQ.API.EventManager.RequestFailed("GET_BONUS_OFFER", SQ.API.Network.WWWsDico["GetBonusOffer"].error);
			}


			// Runs on success and failure alike, once the request has completed.
			SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetBonusOffer"], null);
		}
	}
	
	public Coroutine GetFuelOffers() {
		fuelDownloaded			= false;
		return StartCoroutine(GetFuelOffersCR());
	}

	private IEnumerator GetFuelOffersCR() {
		requestGetFuelOffersTime 			= Time.time;

		// Starts a reachability check and then waits until it completes or times out, so
		// internetReachable reflects a fresh check before anything is sent.
		SQ.API.Network.CheckInternet();
		while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked) yield return null;

		if (SQ.API.Infos.internetReachable) {					
			string Login_url						= SQ.API.Infos.baseUrl+subUrl+"/fuel";
			Debug.Log(Login_url);

			WWWForm saveForm						= new WWWForm();
			// Starts from the headers an empty WWWForm reports, as a string dictionary, then adds
			// the cookie; the bonus and gold GETs start from an empty dictionary.
			Dictionary<string, string> headers		= saveForm.headers.Cast<DictionaryEntry>().ToDictionary(d => (string)d.Key, d => (string)d.Value);

			headers.Add("Cookie", SQ.API.Infos.Login_cookie);

			SQ.API.Network.WWWsDico["GetFuelOffer"]		= new WWW(Login_url, null, headers);

			yield return SQ.API.Network.WWWsDico["GetFuelOffer"];
			SimpleJSON.JSONNode root = SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["GetFuelOffer"].text);
					
			if (SQ.API.Network.WWWsDico["GetFuelOffer"].error == null && root["status"].AsBool) {					
				// Fuel and gold replies carry their list under "offers", while the bonus reply
				// uses "bonus".
				GetFuelOffersFinished(root["offers"]);
			} else {
				if(SQ.API.Network.WWWsDico["GetFuelOffer"].error != null) {
					Debug.LogError(SQ.API.Network.WWWsDico["GetFuelOffer"].error);
				}
				else {
					Debug.LogError("GET FUEL OFFER ERROR:JSON");
				}
				SQ.API.EventManager.RequestFailed("GET_FUEL_OFFER", SQ.API.Network.WWWsDico["GetFuelOffer"].error);
			}			
			SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetFuelOffer"], null);
		}	
	}
		
	public Coroutine GetGoldOffers() {
		goldDownloaded			= false;
		return StartCoroutine(GetGoldOffersCR());
	}

	private IEnumerator GetGoldOffersCR() {
		requestGetGoldOffersTime 			= Time.time;

		// Like the bonus request, this relies on the existing reachability state without a new
		// check.
		if (SQ.API.Infos.internetReachable) {					
			string Login_url						= SQ.API.Infos.baseUrl+subUrl+"/gold";
			Debug.Log(Login_url);

			Dictionary<string, string> headers		= new Dictionary<string, string>();

			headers.Add("Cookie", SQ.API.Infos.Login_cookie);

			SQ.API.Network.WWWsDico["GetGoldOffer"]		= new WWW(Login_url, null, headers);

			yield return SQ.API.Network.WWWsDico["GetGoldOffer"];
			SimpleJSON.JSONNode root = SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["GetGoldOffer"].text);
					
			if (SQ.API.Network.WWWsDico["GetGoldOffer"].error == null && root["status"].AsBool) {					
				GetGoldOffersFinished(root["offers"]);
			} else {
				if(SQ.API.Network.WWWsDico["GetGoldOffer"].error != null) {
					Debug.LogError(SQ.API.Network.WWWsDico["GetGoldOffer"].error);
				}
				else {
					Debug.LogError("GET GOLD OFFER ERROR:JSON");
				}
				SQ.API.EventManager.RequestFailed("GET_GOLD_OFFER", SQ.API.Network.WWWsDico["GetGoldOffer"].error);
			}			
			SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["GetGoldOffer"], null);
		}	
	}

	//BUY ITEMS REAL + FREE
	public void BuyBonus(SQ_API_ITEM_Bonus itemBonus, int quantity) {		
		// Returns nothing, so callers learn the outcome only through OnBuyBonusFinished or the
		// failure report.
		StartCoroutine(BuyBonusCR(itemBonus, false, quantity));
	}
	
	public void UnlockBonus(SQ_API_ITEM_Bonus itemBonus) {		
		// Same coroutine with unlock set, always for a quantity of 1.
		StartCoroutine(BuyBonusCR(itemBonus, true, 1));
	}

	private IEnumerator BuyBonusCR(SQ_API_ITEM_Bonus itemBonus, bool unlock, int quantity) {
	
		requestBuyBonusTime 			= Time.time;

		SQ.API.Network.CheckInternet();
		while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked) yield return null;

		if (SQ.API.Infos.internetReachable) {					
			// For example, unlock true gives baseUrl + "/shop/unlock/bonus" and false gives
			// baseUrl + "/shop/bonus".
			string Login_url						= SQ.API.Infos.baseUrl+subUrl+ (unlock?"/unlock":string.Empty)  +"/bonus";
			Debug.Log(Login_url);

			WWWForm saveForm						= new WWWForm();
			// The offer matching the requested quantity supplies offerHash; getOfferForQuantity is
			// called again for the ckey, and both calls need an offer to read .hash from.
			string hash 							= itemBonus.getOfferForQuantity(quantity).hash;
			// Current UTC time with unpadded month and day; the same string is both sent and
			// hashed, so the two must stay identical.
			string transactionDate 					= System.DateTime.Now.ToUniversalTime().ToString ("yyyy-M-d HH:mm:ss");
			// Hashes offer hash, bonus hash, bonus code, the date string and
			// SQ.API.Infos.secretKey in that order; changing the order or any field changes the
			// ckey the server receives.
			string ckey								= AMTools.HashStringArray(new [] {itemBonus.getOfferForQuantity(quantity).hash, itemBonus.hash, itemBonus.code, transactionDate, SQ.API.Infos.secretKey});
			saveForm.AddField("offerHash", hash);
			saveForm.AddField("transactionDate", transactionDate);
			saveForm.AddField("ckey", ckey);
			Debug.LogWarning("offerHash "+ hash);

			Dictionary<string, string> headers		= new Dictionary<string, string>();	
			headers.Add("Cookie", SQ.API.Infos.Login_cookie);

			// Passing form data makes this a POST, unlike the offer requests that pass null.
			SQ.API.Network.WWWsDico["BuyBonus"]		= new WWW(Login_url, saveForm.data, headers);

			yield return SQ.API.Network.WWWsDico["BuyBonus"];
			if (SQ.API.Network.WWWsDico["BuyBonus"].error == null && SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["BuyBonus"].text)["status"].AsBool) {				
				BuyBonusFinished(itemBonus, quantity);
			} else {
				if(SQ.API.Network.WWWsDico["BuyBonus"].error != null) {
					Debug.LogError(SQ.API.Network.WWWsDico["BuyBonus"].error);
				}
				else {
					Debug.LogError("ERROR BUY BONUS : JSON");
				}
				SQ.API.EventManager.RequestFailed("BUY_BONUS", SQ.API.Network.WWWsDico["BuyBonus"].error);
			}			
			SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["BuyBonus"], null);		
		}	
	}

	//BUY ITEMS REAL MONEY
	public Coroutine BuyFuel(SQ_API_ITEM_Fuel itemFuel) {		
		// Returns the Coroutine so callers can yield until the purchase request ends.
		return StartCoroutine(BuyFuelCR(itemFuel));
	}

	private IEnumerator BuyFuelCR(SQ_API_ITEM_Fuel itemFuel) {
	
		requestBuyFuelTime 				= Time.time;

		SQ.API.Network.CheckInternet();
		while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked) yield return null;

		if (SQ.API.Infos.internetReachable) {					
			string Login_url				= SQ.API.Infos.baseUrl+subUrl+"/fuel";
			Debug.Log(Login_url);

			string hash 					= itemFuel.hashOffer;
			string transactionDate 			= System.DateTime.Now.ToUniversalTime().ToString ("yyyy-M-d HH:mm:ss");
			// Hashes the offer hash, capacityBonus as text, the date and the secret key; only the
			// offer hash and date are also sent as plain fields.
			string ckey						= AMTools.HashStringArray(new [] {itemFuel.hashOffer, itemFuel.capacityBonus.ToString(), transactionDate, SQ.API.Infos.secretKey});

			WWWForm saveForm				= new WWWForm();
			saveForm.AddField("offerHash", hash);
			saveForm.AddField("transactionDate", transactionDate);
			saveForm.AddField("ckey", ckey);

			Dictionary<string, string> headers	= new Dictionary<string, string>();
			headers.Add("Cookie", SQ.API.Infos.Login_cookie);

			SQ.API.Network.WWWsDico["BuyFuel"]			= new WWW(Login_url, saveForm.data, headers);

			yield return SQ.API.Network.WWWsDico["BuyFuel"];
			if (SQ.API.Network.WWWsDico["BuyFuel"].error == null && SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["BuyFuel"].text)["status"].AsBool) {				
				// The fuel success event carries no data about which item was bought.
				BuyFuelFinished();
			} else {
				if(SQ.API.Network.WWWsDico["BuyFuel"].error != null) {
					Debug.LogError(SQ.API.Network.WWWsDico["BuyFuel"].error);
				}
				else {
					Debug.LogError("ERROR BUY FUEL JSON");
				}
				SQ.API.EventManager.RequestFailed("BUY_FUEL", SQ.API.Network.WWWsDico["BuyFuel"].error);
			}			
			SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["BuyFuel"], null);	
		
		}	
	}

	public void BuyGold(string offerHash, string transactionDate, string transactionID, string sku, int amount) {		
		StartCoroutine(BuyGoldCR(offerHash, transactionDate, transactionID, sku, amount));
	}
	
	private IEnumerator BuyGoldCR(string offerHash, string transactionDate, string _transactionID, string sku, int amount) {		
		// A null or empty transaction id is replaced by the fixed string "0000000001" before
		// sending.
		string transactionID			= string.IsNullOrEmpty(_transactionID) ? "0000000001" : _transactionID;
		requestBuyGoldTime 				= Time.time;		

		SQ.API.Network.CheckInternet();
		while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked) yield return null;

		if (SQ.API.Infos.internetReachable) {					
			string Login_url						= SQ.API.Infos.baseUrl+subUrl+"/gold";
			Debug.Log(Login_url);

			// Unlike bonus and fuel, the date comes from the caller rather than the clock; the
			// hash covers offerHash, amount as text, that date and the secret key, while
			// transactionId and sku are sent but not hashed.
			string ckey									= AMTools.HashStringArray(
							new [] {
								offerHash, 
								amount.ToString(), 
								transactionDate, 
								SQ.API.Infos.secretKey
							}
							);

			WWWForm saveForm							= new WWWForm();
			saveForm.AddField("offerHash", offerHash);
			saveForm.AddField("transactionDate", transactionDate);
			saveForm.AddField("transactionId", transactionID);
			saveForm.AddField("transactionSku", sku);
			saveForm.AddField("ckey", ckey);

			Dictionary<string, string> headers			= new Dictionary<string, string>();
			headers.Add("Cookie", SQ.API.Infos.Login_cookie);

			SQ.API.Network.WWWsDico["BuyGold"]		= new WWW(Login_url, saveForm.data, headers);

			yield return SQ.API.Network.WWWsDico["BuyGold"];
			if (SQ.API.Network.WWWsDico["BuyGold"].error == null && SimpleJSON.JSON.Parse(SQ.API.Network.WWWsDico["BuyGold"].text)["status"].AsBool) {				
				// The amount passed on is the caller's value, not one read from the server reply.
				BuyGoldFinished(amount);
			} else {
				if(SQ.API.Network.WWWsDico["BuyGold"].error != null) {
					Debug.LogError(SQ.API.Network.WWWsDico["BuyGold"].error);
				}
				else {
					Debug.LogError("ERROR BUY GOLD : JSON");
				}
				SQ.API.EventManager.RequestFailed("BUY_GOLD", SQ.API.Network.WWWsDico["BuyGold"].error);
			}			
			SQ.API.Network.ValidateAPIResult(SQ.API.Network.WWWsDico["BuyGold"], null);		
		}	
	}
	#endregion    
}
