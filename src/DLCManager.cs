/*
 * Manages downloadable universes kept in the local "Universe" table. GetDLCList_CR fills or
 * refreshes that table from the server list. GetBundle reads one row and then does one of three
 * things: it reports the universe missing, asks the server whether it is owned (CheckDLCOwned), or
 * downloads its asset bundle. The ownership check writes "owned" back to the table and raises
 * validated or rejected events. Their handlers push the validity date two days ahead and, when the
 * universe is owned, go on to GetBundleAfterServerCheck and DownloadBundle. OpenIAB purchases and
 * inventory restores end in BuyDLC_CR, which posts the transaction and calls GetBundle again on
 * success; every outcome reaches listeners through a private raiser and a static event.
 */
using UnityEngine;
using System.Collections;
using AssetBundles;
using static SQ.API;
using SimpleJSON;
using System.Collections.Generic;
using OnePF;

public class DLCManager : MonoBehaviour
{
	/// <summary>
	/// fromCache is the value of Caching.IsVersionCached taken before the download started, so it
	/// says whether the bundle was already cached when the request began.
	/// </summary>
	public delegate void OnBundleLoadedDelegate(AssetBundle bundle, bool fromCache, string universeHash);
	public static event OnBundleLoadedDelegate OnBundleLoaded;
	public delegate void OnBundleFailLoadDelegate();
	public static event OnBundleFailLoadDelegate OnBundleFailLoaded;
	public delegate void OnBundleStartedLoadingDelegate(WWW www);
	public static event OnBundleStartedLoadingDelegate OnBundleStartedLoading;
	public delegate void OnBundleMissingDelegate();
	public static event OnBundleMissingDelegate OnBundleMissing;
	public delegate void OnDLCNotOwnedDelegate();
	public static event OnDLCNotOwnedDelegate OnDLCNotOwned;
	public delegate void OnDLCGettedDelegate(bool updated);
	public static event OnDLCGettedDelegate OnDLCGetted;
	public delegate void OnEmptyDLCDelegate();
	public static event OnEmptyDLCDelegate OnEmptyDLC;
	public delegate void OnServerValidatedDLCDelegate(string hash);
	public static event OnServerValidatedDLCDelegate OnServerValidatedDLC;
	public delegate void OnServerRejectedDLCDelegate(string hash);
	public static event OnServerRejectedDLCDelegate OnServerRejectedDLC;
	public delegate void OnServerRejectedDLCPurchaseDelegate(Purchase purchase);
	public static event OnServerRejectedDLCPurchaseDelegate OnServerRejectedDLCPurchase;
	public delegate void OnServerValidatedDLCPurchaseDelegate(Purchase purchase);
	public static event OnServerValidatedDLCPurchaseDelegate OnServerValidatedDLCPurchase;
	public delegate void OnInAppFailedDelegate();
	public static event OnInAppFailedDelegate OnInAppFailed;
	/// <summary>
	/// emptyDLC is set by EmptyDLC and cleared by DLCGetted. updatedDLC records whether the last
	/// list fetch updated the table from the server (true) or fell back to existing rows (false).
	/// </summary>
	public static bool emptyDLC = false;
	public static bool updatedDLC = false;

	/// <summary>
	/// The last bundle downloaded and its URL. DownloadBundle hands this bundle back again, without
	/// a new request, when the same URL is asked for.
	/// </summary>
	static AssetBundle currentLoadedBundle;
	static string currentLoadedBundleURL;

	/// <summary>
	/// Public static asset names; this class itself never reads them.
	/// </summary>
	public static string decorPrefabNameInBundle = "DECOR_PREFAB";
	public static string decorSoundNameInBundle = "MUSIC_DLC";
	public static string backgroundRootNameInBundle = "BACKGROUND";
	public static string colorDescriptifNameInBundle = "WALL_COLOR";

	/// <summary>
	/// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
	/// becomes it''s. A null value is returned unchanged.
	/// </summary>
	static string EscapeSql (string value)
	{
		return value == null ? value : value.Replace ("'", "''");
	}

	private void BundleLoaded (AssetBundle bundle, bool fromCache, string universeHash)
	{
		// Only a bundle from the cache starts a world build (DLCEntry.HandleOnDLCLoaded).
		if (fromCache) {
			// Removing before adding keeps a single subscription even if several cached loads
			// arrive before generation finishes. HandleOnGenerationFinished removes itself after
			// one call.
			PartialLevelBuilder.OnGenerationFinished -= HandleOnGenerationFinished;
			PartialLevelBuilder.OnGenerationFinished += HandleOnGenerationFinished;
		}
		Debug.Log ("BundleLoaded");
		if (OnBundleLoaded != null)
			OnBundleLoaded.Invoke (bundle, fromCache, universeHash);
	}

	private void BundleFailLoaded ()
	{
		if (OnBundleFailLoaded != null)
			OnBundleFailLoaded.Invoke ();
	}

	private void BundleStartedLoading (WWW www)
	{
		if (OnBundleStartedLoading != null)
			OnBundleStartedLoading.Invoke (www);
	}

	private void BundleMissing ()
	{
		if (OnBundleMissing != null)
			OnBundleMissing.Invoke ();
	}

	private void DLCNotOwned ()
	{
		if (OnDLCNotOwned != null)
			OnDLCNotOwned.Invoke ();
	}

	private void DLCGetted (bool updated)
	{
		Debug.Log ("DLCGetted");
		updatedDLC = updated;
		// Clears any earlier empty state, so emptyDLC only stays true while the last fetch found
		// nothing.
		emptyDLC = false;
		if (OnDLCGetted != null)
			OnDLCGetted.Invoke (updated);
	}

	private void EmptyDLC ()
	{
		emptyDLC = true;
		if (OnEmptyDLC != null)
			OnEmptyDLC.Invoke ();
	}

	private void ServerValidatedDLC (string hash)
	{
		if (OnServerValidatedDLC != null)
			OnServerValidatedDLC.Invoke (hash);
	}

	private void ServerRejectedDLC (string hash, bool thenBuy = false, string sku = "")
	{
		// With thenBuy, an OpenIAB purchase for sku starts before listeners hear of the rejection.
		// CheckDLCOwned asks for this only when a universe that was not owned is still not owned
		// on the server.
		if (thenBuy)
			OpenIAB.purchaseProduct (sku, string.Empty);
		if (OnServerRejectedDLC != null)
			OnServerRejectedDLC.Invoke (hash);
	}

	private void ServerRejectedDLCPurchase (Purchase purchase)
	{
		if (OnServerRejectedDLCPurchase != null)
			OnServerRejectedDLCPurchase.Invoke (purchase);
	}

	private void ServerValidatedDLCPurchase (Purchase purchase)
	{
		if (OnServerValidatedDLCPurchase != null)
			OnServerValidatedDLCPurchase.Invoke (purchase);
	}

	private void InAppFailed ()
	{
		if (OnInAppFailed != null)
			OnInAppFailed.Invoke ();
	}
	/// <summary>
	/// Loads and caches bundles.
	/// </summary>
	/// <param name="hash">Universe hash.</param>
	public void GetBundle (string hash)
	{
		// row stays null when no line matches the hash. Otherwise it takes the first matching row.
		SQLiteAPIRow row = null;
		int count = DatabaseHandler.database.CountLinesFromTable ("Universe", "universeHash", "universeHash = '" + EscapeSql (hash) + "'");
		if (count > 0)
			row = DatabaseHandler.database.SelectItemFromTable ("Universe", "universeHash,universeAndroidURL,version,validityDate,owned,SKU", "universeHash = '" + EscapeSql (hash) + "'", -1) [0];

		// Four cases follow. No row raises BundleMissing. owned "false" asks the server and may
		// start a purchase. A validityDate in the past re-checks ownership. Any other row
		// downloads at once. Example: a row with owned "true" and a validity date of yesterday
		// runs CheckDLCOwned(hash, true).
		if (count == 0 && row == null)
			BundleMissing ();
		else if (row.FindData ("owned").AsString == "false") {
			DLCNotOwned ();
			SubscribeShopEvent ();
			// Only the validated handler is attached here. A rejection therefore only raises the
			// event, plus the purchase that CheckDLCOwned requests through thenBuy.
			OnServerValidatedDLC -= HandleOnServerValidatedDLC;
			OnServerValidatedDLC += HandleOnServerValidatedDLC;
			StartCoroutine (CheckDLCOwned (row ["universeHash"].AsString, false, row ["SKU"].AsString));
		} else if (System.DateTime.Compare (row.FindData ("validityDate").AsDate, System.DateTime.Now) < 0) {
			// Both handlers are removed first so that each is attached exactly once before the
			// check runs.
			UnSubscribeDLCServerEvent ();
			OnServerValidatedDLC += HandleOnServerValidatedDLC;
			OnServerRejectedDLC += HandleOnServerRejectedDLC;
			StartCoroutine (CheckDLCOwned (hash, (row.FindData ("owned").AsString == "true") ? true : false));
			Debug.Log ("Bundle not valid anymore");
		} else
			GetBundleAfterServerCheck (row);
	}

	void UnSubscribeDLCServerEvent ()
	{
		OnServerValidatedDLC -= HandleOnServerValidatedDLC;
		OnServerRejectedDLC -= HandleOnServerRejectedDLC;
	}

	void HandleOnServerRejectedDLC (string hash)
	{
		DLCNotOwned ();
		// Re-reads the row so that the "owned" value CheckDLCOwned may just have written decides
		// the next step. Anything other than "true" clears the cache instead of downloading.
		SQLiteAPIRow row = DatabaseHandler.database.SelectAllFromTable ("Universe", "universeHash = '" + EscapeSql (hash) + "'", 1) [0];
		UpdateValidityDate (row, row.FindData ("owned").AsString);

		UnSubscribeDLCServerEvent ();
	}

	void HandleOnServerValidatedDLC (string hash)
	{
		// Closes the purchase summary window, then continues exactly as the rejection handler
		// does.
		DLCWindow.CloseSyntheAchat ();
		SQLiteAPIRow row = DatabaseHandler.database.SelectAllFromTable ("Universe", "universeHash = '" + EscapeSql (hash) + "'", 1) [0];
		UpdateValidityDate (row, row.FindData ("owned").AsString);
		
		UnSubscribeDLCServerEvent ();
	}

	#region metal

	static string currentUniverseHashReallyLoaded = string.Empty;

	#endregion

	/// <summary>
	/// A request error falls back to the caller's prior knowledge: wasOwned raises validated,
	/// otherwise rejected without a purchase. A reply writes "status" into "owned". Example:
	/// wasOwned false and status false calls ServerRejectedDLC(hash, true, sku), which starts a
	/// purchase.
	/// </summary>
	IEnumerator CheckDLCOwned (string hash, bool wasOwned, string sku = "")
	{
		string url = Infos.baseUrl + "/dlc/check/" + hash;
		Debug.LogWarning ("Getting DLC owned:" + url);
		Dictionary <string, string> headers = new Dictionary <string, string> ();
		headers.Add ("Cookie", Infos.Login_cookie);

		if (Infos.internetReachable) {
		
			using (WWW www = new WWW(url, null, headers)) {
				// The request is registered in the shared Network.WWWsDico under "CheckDLC", and
				// the code after the yield reads it back through that entry.
				Network.WWWsDico ["CheckDLC"] = www;
				yield return Network.WWWsDico ["CheckDLC"];
				if (Network.WWWsDico ["CheckDLC"].error != null) {
					if (wasOwned)
						ServerValidatedDLC (hash);
					else
						ServerRejectedDLC (hash);
				} else {
					JSONNode node = JSON.Parse (Network.WWWsDico ["CheckDLC"].text);
					bool status = node ["status"].AsBool;
					List<SQLiteAPIData> datas = new List<SQLiteAPIData> ();
					datas.Add (new SQLiteAPIData ("owned", (status) ? "true" : "false"));
					DatabaseHandler.database.UpdateTable ("Universe", datas, "universeHash = '" + EscapeSql (hash) + "'");
					if (!status) {
						if (!wasOwned)
							ServerRejectedDLC (hash, true, sku);
						else
							ServerRejectedDLC (hash);
					} else
						ServerValidatedDLC (hash);
				}
			}
		} else {
			// Offline counts as validated, so the handler goes on with whatever "owned" value the
			// table already holds.
			ServerValidatedDLC (hash);
		}
	}

	void UpdateValidityDate (SQLiteAPIRow row, string owned)
	{
		string hash = row.FindData ("universeHash").AsString;
		List<SQLiteAPIData> datas = new List<SQLiteAPIData> ();
		// The new validity is two days from now, stored as a string. GetBundle skips the server
		// check until that date has passed.
		datas.Add (new SQLiteAPIData ("validityDate", System.DateTime.Now.AddDays (2).ToString ()));
		DatabaseHandler.database.UpdateTable ("Universe", datas, "universeHash = '" + EscapeSql (hash) + "'");
		if (owned == "true")
			GetBundleAfterServerCheck (row);
		else
			Caching.CleanCache ();
	}

	void GetBundleAfterServerCheck (SQLiteAPIRow row)
	{
		string DLC_URL = string.Empty;

		DLC_URL = row.FindData ("universeAndroidURL").AsString;

		// The full URL is DLCWindow.BASE_DLC_URL followed by the row's universeAndroidURL. The
		// version column is read as a double and cast, so 3.0 becomes 3.
		DLC_URL = DLCWindow.BASE_DLC_URL + DLC_URL;
		Debug.Log (DLC_URL);
		int neededVersion = (int)row.FindData ("version").AsDouble;
		
		StartCoroutine (DownloadBundle (DLC_URL, neededVersion, row.FindData ("universeHash").AsString));
	}

	/// <summary>
	/// Coroutine for downloading the bundle.
	/// </summary>
	/// <returns>The bundle.</returns>
	/// <param name="DLC_URL">Bundle URL.</param>
	/// <param name="neededVersion">Needed version.</param>
	IEnumerator DownloadBundle (string DLC_URL, int neededVersion, string universeHash)
	{
		// cached is read before any download, so BundleLoaded reports the cache state from before
		// this load. The reuse check compares URLs only, not versions.
		bool cached = Caching.IsVersionCached (DLC_URL, neededVersion);
		if (!string.IsNullOrEmpty (currentLoadedBundleURL) && DLC_URL == currentLoadedBundleURL)
			BundleLoaded (currentLoadedBundle, cached, universeHash);
		else {
			using (WWW www = WWW.LoadFromCacheOrDownload(DLC_URL, neededVersion)) {
				// BundleStartedLoading fires only for a real download, so listeners get the WWW
				// only when a transfer actually happens.
				if (!Caching.IsVersionCached (DLC_URL, neededVersion))
					BundleStartedLoading (www);
				
				yield return www;
				// When no row in Levels has this DLC hash, the coroutine also yields on
				// GAME.GetDLCUpdate before it handles the bundle result.
				if (DatabaseHandler.database.CountLinesFromTable ("Levels", "DLCHash", "DLCHash = '" + EscapeSql (universeHash) + "'") == 0)
					yield return GAME.GetDLCUpdate (universeHash);
				if (www.error != null) {
					Debug.Log (www.error);
					BundleFailLoaded ();
				} else {
				
					// The previous bundle is unloaded, together with objects loaded from it,
					// unless PartialLevelBuilder still holds it as currentLoadedAssetBundle.
					if (currentLoadedBundle != null) {
						if (PartialLevelBuilder.currentLoadedAssetBundle == null)
							currentLoadedBundle.Unload (true);
						else if (!PartialLevelBuilder.currentLoadedAssetBundle.Equals (currentLoadedBundle))
							currentLoadedBundle.Unload (true);
					}
				
					// The bundle and its URL are stored here, while still inside the using block,
					// so the next request for the same URL can reuse them.
					currentLoadedBundle = www.assetBundle;
					currentLoadedBundleURL = DLC_URL;
					BundleLoaded (www.assetBundle, cached, universeHash);
				}
			}
		}
	}

	void HandleOnGenerationFinished (string decorName, int decorID)
	{
		Debug.LogError ("DLCManager : HandleOnGenerationFinished");
		// A one-shot handler: it unsubscribes itself, then toggles the DLCWindow found in the
		// scene.
		PartialLevelBuilder.OnGenerationFinished -= HandleOnGenerationFinished;

		FindObjectOfType<DLCWindow> ().ToggleWindow ();
	}

	public Coroutine GetDLCList ()
	{
		// Returns the Coroutine so callers can yield until the list has been processed.
		return StartCoroutine (GetDLCList_CR ());
	}

	/// <summary>
	/// A server error, an offline device or a false "status" leads to EmptyDLC when the Universe
	/// table is empty, and to DLCGetted(false) otherwise. A successful reply upserts every DLC in
	/// the list and then raises DLCGetted(true).
	/// </summary>
	IEnumerator GetDLCList_CR ()
	{
		if (Infos.internetReachable) {
			string url = Infos.baseUrl + "/dlc/list";
			Debug.LogWarning ("Getting DLC List:" + url);
			Dictionary <string, string> headers = new Dictionary <string, string> ();
			headers.Add ("Cookie", Infos.Login_cookie);

		
			using (WWW www = new WWW(url, null, headers)) {
				Network.WWWsDico ["GetDLCList"] = www;
				yield return Network.WWWsDico ["GetDLCList"];
				// These rows are read only to pick between the EmptyDLC and DLCGetted(false)
				// fallbacks.
				List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectAllFromTable ("Universe", string.Empty);
				if (Network.WWWsDico ["GetDLCList"].error != null) {
					if (rows.Count == 0) {
						Debug.Log ("Server Error, Cannot fill DLC Database");
						Debug.Log ("Error code : " + Network.WWWsDico ["GetDLCList"].error);
						EmptyDLC ();
					} else {
						Debug.Log ("Server Error, cannot update DLC database");
						Debug.Log ("Error code : " + Network.WWWsDico ["GetDLCList"].error);
						DLCGetted (false);
					}
				} else {
					JSONNode node = JSON.Parse (Network.WWWsDico ["GetDLCList"].text);
					if (!node ["status"].AsBool) {
						if (rows.Count == 0) {
							Debug.Log ("Cannot fill DLC Database, API error:" + node ["code"].Value);
							EmptyDLC ();
						} else {
							Debug.Log ("API error:" + node ["code"].Value + ", cannot update DLC database");
							DLCGetted (false);
						}
					} else {
						JSONNode dlcNodes = node ["dlcs"];
						for (int i = 0; i < dlcNodes.Count; i++) {
							JSONNode dlcNode = dlcNodes [i];
							string hash = dlcNode ["hash"].Value;
							string label = dlcNode ["label"].Value.EscapeCharacters ();
							string sku = dlcNode ["sku"].Value;
							string description = dlcNode ["description"].Value.EscapeCharacters ();
							double price = dlcNode ["price"].AsDouble;
							// An "enabled" value of 0 means not owned; any other integer, e.g. 2,
							// means owned.
							bool owned = (dlcNode ["enabled"].AsInt == 0) ? false : true;
							string name_android = dlcNode ["package"] ["name_android"].Value;
							string name_ios = dlcNode ["package"] ["name_ios"].Value;
							int version = dlcNode ["package"] ["version"].AsInt;
							
							// Matches on hash: existing rows get every field except the hash, and
							// new hashes are inserted. Either way validity is set two days ahead.
							// Rows the server no longer lists are left as they are.
							int count = DatabaseHandler.database.CountLinesFromTable ("Universe", "universeHash", "universeHash = '" + EscapeSql (hash) + "'");
							if (count > 0) {
								List<SQLiteAPIData> datas = new List<SQLiteAPIData> ();
								datas.Add (new SQLiteAPIData ("label", label));
								datas.Add (new SQLiteAPIData ("description", description));
								datas.Add (new SQLiteAPIData ("SKU", sku));
								datas.Add (new SQLiteAPIData ("price", price));
								datas.Add (new SQLiteAPIData ("universeAndroidURL", name_android));
								datas.Add (new SQLiteAPIData ("universeIphoneURL", name_ios));
								datas.Add (new SQLiteAPIData ("version", version));
								datas.Add (new SQLiteAPIData ("owned", (owned) ? "true" : "false"));
								datas.Add (new SQLiteAPIData ("validityDate", System.DateTime.Now.AddDays (2).ToString ()));
								DatabaseHandler.database.UpdateTable ("Universe", datas, "universeHash = '" + EscapeSql (hash) + "'");
							} else {
								List<SQLiteAPIData> datas = new List<SQLiteAPIData> ();
								datas.Add (new SQLiteAPIData ("universeHash", hash));
								datas.Add (new SQLiteAPIData ("label", label));
								datas.Add (new SQLiteAPIData ("description", description));
								datas.Add (new SQLiteAPIData ("SKU", sku));
								datas.Add (new SQLiteAPIData ("price", price));
								datas.Add (new SQLiteAPIData ("universeAndroidURL", name_android));
								datas.Add (new SQLiteAPIData ("universeIphoneURL", name_ios));
								datas.Add (new SQLiteAPIData ("version", version));
								datas.Add (new SQLiteAPIData ("owned", (owned) ? "true" : "false"));
								datas.Add (new SQLiteAPIData ("validityDate", System.DateTime.Now.AddDays (2).ToString ()));
								
								DatabaseHandler.database.InsertValues ("Universe", datas);
							}
						}
				
						DLCGetted (true);
					}
				}
				// Runs for every reply, whether the request failed, the API refused or the list
				// was stored.
				Network.ValidateAPIResult (Network.WWWsDico ["GetDLCList"]);
			}
		} else {
			int count = DatabaseHandler.database.CountLinesFromTable ("Universe", "universeHash");
			if (count == 0) {
				Debug.Log ("No Internet, Cannot fill DLC Database");
				EmptyDLC ();
			} else {
				Debug.Log ("No Internet, cannot update DLC database");
				DLCGetted (false);
			}
		}
	}

	public string[] GetDLCSkus ()
	{
		// One SKU for each Universe row, in the order the table returns them.
		List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectItemFromTable ("Universe", "SKU");
		string[] returnArray = new string[rows.Count];
		for (int i = 0; i < rows.Count; i++) {
			returnArray [i] = rows [i].FindData ("SKU").AsString;
		}
		
		return returnArray;
	}

	private void SubscribeShopEvent ()
	{
		// Remove-then-add keeps a single subscription per event. This class never removes these
		// handlers later.
		OpenIABEventManager.purchaseSucceededEvent -= HandlepurchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= HandlepurchaseFailedEvent;
		OpenIABEventManager.purchaseSucceededEvent += HandlepurchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += HandlepurchaseFailedEvent;
	}

	private static void RestoreSucceeded ()
	{
		Debug.Log ("Restore Succeeded");
		OpenIABEventManager.restoreSucceededEvent -= RestoreSucceeded;
		DLCWindow.CloseSyntheAchat ();
	}

	private void HandlepurchaseFailedEvent (int errorCode, string message)
	{
		Debug.Log ("Code:" + errorCode + " " + message);
		InAppFailed ();
	}

	private void HandlepurchaseSucceededEvent (Purchase purchase)
	{
		// Every row with this SKU is marked owned, with validity two days ahead, before the server
		// confirms the purchase. The hash comes from the last matching DLCWindow.inAppDLCS entry;
		// with no match, an empty hash goes to BuyDLC.
		List<SQLiteAPIData> datas = new List<SQLiteAPIData> ();
		datas.Add (new SQLiteAPIData ("owned", "true"));
		datas.Add (new SQLiteAPIData ("validityDate", System.DateTime.Now.AddDays (2).ToString ()));
		DatabaseHandler.database.UpdateTable ("Universe", datas, "SKU = '" + EscapeSql (purchase.Sku) + "'");
		string currentHash = string.Empty;
		for (int i = 0; i < DLCWindow.inAppDLCS.Count; i++) {
			if (DLCWindow.inAppDLCS [i].sku == purchase.Sku)
				currentHash = DLCWindow.inAppDLCS [i].hash;
		}
		BuyDLC (currentHash, purchase);
	}

	public void BuyDLC (string hash, Purchase purchase)
	{
		StartCoroutine (BuyDLC_CR (hash, purchase));
	}

	IEnumerator BuyDLC_CR (string hash, Purchase purchase)
	{
		// Without internet nothing is sent and no event is raised.
		if (Infos.internetReachable) {
			string url = Infos.baseUrl + "/dlc/buy";
			Debug.Log (url);
			Dictionary <string, string> headers = new Dictionary <string, string> ();
			headers.Add ("Cookie", Infos.Login_cookie);
		
			System.DateTime time = System.DateTime.Now;
			System.DateTime universalTime = time.ToUniversalTime ();
			string date = universalTime.ToString ("yyyy-M-d HH:mm:ss");
			// ckey hashes the hash, the form's date, the user hash, an empty string matching the
			// empty transactionSku field, and a key from Infos, in that order.
			string ckey = AMTools.HashStringArray (new string[] { hash, date, Infos.User_hash, string.Empty, Infos.secretKey });
			WWWForm saveForm = new WWWForm ();
			
			Debug.Log ("Hash:" + hash);
			Debug.Log ("transactionDate:" + date);
			Debug.Log ("transactionId:" + purchase.OrderId);
			
			saveForm.AddField ("dlcHash", hash);
			saveForm.AddField ("transactionDate", date);
			saveForm.AddField ("transactionId", purchase.OrderId);
			saveForm.AddField ("transactionSku", string.Empty);
			saveForm.AddField ("ckey", ckey);
			Debug.LogWarning ("dlcHash : " + hash + " // transactionDate : " + date + " // transactionId : " + purchase.OrderId + " // transactionSku :  // ckey : " + ckey);

			using (WWW www = new WWW(url, saveForm.data, headers)) {
				Network.WWWsDico ["BuyDLC"] = www;
				yield return Network.WWWsDico ["BuyDLC"];
				Debug.Log ("BOUGHT DLC");
				if (Network.WWWsDico ["BuyDLC"].error == null) {
					Debug.Log ("Server respond for Buy DLC");
					JSONNode node = JSON.Parse (Network.WWWsDico ["BuyDLC"].text);
					if (node ["status"].AsBool) {
						Debug.Log ("Server is OK with the DLC transaction");
						// An accepted transaction starts the bundle path through GetBundle, then
						// raises the validated-purchase event.
						GetBundle (hash);
						ServerValidatedDLCPurchase (purchase);
					} else {
						Debug.Log ("Server rejected with the DLC transaction:" + node ["message"].Value);
						
						ServerRejectedDLCPurchase (purchase);
					}
				} else {
					Debug.Log ("Server rejected with the DLC transaction");
					ServerRejectedDLCPurchase (purchase);
				}
			}
		}
	}

	public static void RestoreDLCS ()
	{
		// HandlequeryInventorySucceededEvent removes this subscription once it has run.
		OpenIABEventManager.queryInventorySucceededEvent += HandlequeryInventorySucceededEvent;
		OpenIAB.queryInventory ();
	}

	private static void HandlerestoreFailedEvent (string error)
	{
		OpenIABEventManager.restoreFailedEvent -= HandlerestoreFailedEvent;
		DLCWindow.CloseSyntheAchat ();
	}

	private static void TransactionRestoredEvent (string sku)
	{
		Debug.Log ("Transaction Restored:" + sku);
		for (int i = 0; i < DLCWindow.inAppDLCS.Count; i++) {
			if (DLCWindow.inAppDLCS [i].sku == sku) {
				// For a matching in-app DLC the table still marks as not owned, the click event is
				// re-attached and the server is sent a Purchase built from the SKU alone.
				SQLiteAPIRow row = DatabaseHandler.database.SelectItemFromTable ("Universe", "owned,sku,universeHash", "sku = '" + EscapeSql (sku) + "'", 1) [0];
				if (!row ["owned"].AsBool) {
					DLCWindow.inAppDLCS [i].entry.SubscribeClickEvent ();
					FindObjectOfType<DLCManager> ().BuyDLC (row ["universeHash"].AsString, Purchase.CreateFromSku (sku));
				}
			}
		}
	}

	private static void HandlequeryInventorySucceededEvent (Inventory inventory)
	{
		Debug.LogWarning ("HandlequeryInventorySucceededEvent");
		int buyCount = 0;
		List<string> ownedSkus = inventory.GetAllOwnedSkus ();
		string[] dlcSkus = FindObjectOfType<DLCManager> ().GetDLCSkus ();
		// Each in-app DLC that the store inventory owns but the table marks as not owned sends
		// every matching inventory purchase to BuyDLC. Each one sent is counted in buyCount.
		for (int i = 0; i < DLCWindow.inAppDLCS.Count; i++) {
			if (ownedSkus.Contains (DLCWindow.inAppDLCS [i].sku)) {
				SQLiteAPIRow row = DatabaseHandler.database.SelectItemFromTable ("Universe", "owned,sku,universeHash", "sku = '" + EscapeSql (DLCWindow.inAppDLCS [i].sku) + "'", 1) [0];
				if (!row ["owned"].AsBool) {
					DLCWindow.inAppDLCS [i].entry.SubscribeClickEvent ();
					for (int d = 0; d < inventory.GetAllPurchases().Count; d++) {
						if (inventory.GetAllPurchases () [d].Sku == DLCWindow.inAppDLCS [i].sku) {
							Debug.LogWarning ("Go BuyDLC . SKU :"+DLCWindow.inAppDLCS [i].sku);
							buyCount += 1;
							FindObjectOfType<DLCManager> ().BuyDLC (row ["universeHash"].AsString, inventory.GetAllPurchases () [d]);
						}
					}
				}
			}
		}
		
		// When nothing was sent, the summary window closes here. Otherwise it stays open for the
		// purchase flow that follows.
		if (buyCount == 0) {
			DLCWindow.CloseSyntheAchat ();
		}
		OpenIABEventManager.queryInventorySucceededEvent -= HandlequeryInventorySucceededEvent;
	}
}
