/*
 * Keeps the game's local SQLite content in step with a server and sends player data back to it.
 * CheckDatabaseVersion is the entry point. It stores the SQLiteAPI in the shared static database
 * field and makes sure Parametres holds appID and versionDatabase rows. Then it either sets
 * updateDatabase, when the server reports a newer version, or sets databaseUpdated and calls
 * LoadThemes. Update applies a downloaded JSON payload to Themes, Questions and Levels: it inserts
 * unknown ids, rewrites rows whose stored version is older, then reloads themes. The upload
 * coroutines read Players, Levels, StatsParties and Reponses and post form fields. Games and
 * answers are marked sended = 'true' once the server answers with the expected status code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using static SQ.API;

public static class DatabaseHandler
{
	/// <summary>
	/// Members carry Description attributes holding table names. The shown code only uses
	/// Players.ToString(), which yields the member name, not the description. For Application the
	/// two differ: "Application" versus "Parametres".
	/// </summary>
	public enum DatabaseName
	{
		[System.ComponentModel.Description("Players")]
		Players,
		[System.ComponentModel.Description("Questions")]
		Questions,
		[System.ComponentModel.Description("Reponses")]
		Reponses,
		[System.ComponentModel.Description("StatsParties")]
		StatsParties,
		[System.ComponentModel.Description("Themes")]
		Themes,
		[System.ComponentModel.Description("Parametres")]
		Application
	}

	/// <summary>
	/// Shared connection, assigned by CheckDatabaseVersion. LoadThemes, LoadUserInfos,
	/// DownloadDatabaseUpdate and the upload coroutines read it. Update writes through its own
	/// parameter but then calls LoadThemes, which reads this field, so both must refer to the same
	/// database.
	/// </summary>
	public static SQLiteAPI database;
	/// <summary>
	/// Set by CheckDatabaseVersion when a fresh install is online or the server version is newer.
	/// MainDatabase.Update polls it each frame, starts DownloadDatabaseUpdate and clears it.
	/// </summary>
	public static bool updateDatabase = false ;
	/// <summary>
	/// True once local content is ready: after Update, or when CheckDatabaseVersion finds no update
	/// needed, gets a request error or runs offline.
	/// </summary>
	public static bool databaseUpdated = false;
    /// <summary>
    /// Null until LoadThemes runs; each LoadThemes call replaces it with a new list.
    /// </summary>
    public static List<Theme> themes = null;
	public static LoadingQuestionHandler loadingQuestionHandler;
	
	//Upload data datas
	public static WWW www;
    
    /// <summary>
    /// Set at the end of UpdateUniverses whether the listing request succeeded or failed.
    /// </summary>
    public static bool universesUpdated = false;
    /// <summary>
    /// Coroutine that fetches the universe listing, upserts each entry into the Universe table and
    /// loads its asset bundle through Unity's cache. Existing universes are updated at once; new
    /// ones are collected and inserted in one batch after the loop.
    /// </summary>
    public static IEnumerator UpdateUniverses()
    {
        string url = "http://192.168.1.11:8888/DLC/downloadFile.php";
       
            WWW www = new WWW(url);
            // Suspends until the request completes, so error and text are final when read.
            yield return www;
        Debug.Log("Creating bundles Dictionary");
            if (www.error == null)
            {
                JSONNode json = JSON.Parse(www.text);

                List<List<SQLiteAPIData>> universes = new List<List<SQLiteAPIData>>();

                // Expects {"datas":{"universes":[{"id","DLCName","universeGameName","version"},
                // ...]}}. A missing array gives Count 0, and nothing is written.
                for (int i = 0; i < json["datas"]["universes"].Count; i++)
                {
                    JSONNode universeNode = json["datas"]["universes"][i];
                    int id = universeNode["id"].AsInt;
                    string DLCName = universeNode["DLCName"].Value;
                    string universeName = universeNode["universeGameName"].Value;
                    float version = universeNode["version"].AsFloat;

                    SQLiteAPIData universeID = new SQLiteAPIData("universeID", id);
                    SQLiteAPIData universeDLCName = new SQLiteAPIData("universeDLCName", DLCName);
                    SQLiteAPIData universeGameName = new SQLiteAPIData("universeGameName", universeName);
                    SQLiteAPIData universeVersion = new SQLiteAPIData("version", version);
                    List<SQLiteAPIData> universe = new List<SQLiteAPIData>();

                    // A row count of zero for this id means insert. The update list leaves out
                    // universeID because the where clause already pins it.
                    if (database.CountLinesFromTable("Universe", "universeID", "universeID = " + id) == 0)
                    {
                        universe.Add(universeID);
                        universe.Add(universeDLCName);
                        universe.Add(universeGameName);
                        universe.Add(universeVersion);
                        universes.Add(universe);
                    }
                    else
                    {
                        universe.Add(universeDLCName);
                        universe.Add(universeGameName);
                        universe.Add(universeVersion);

                        database.UpdateTable("Universe", universe, "universeID = " + id);
                    }


                    // The cache version is (int)version, so the fraction is dropped. Version 2.7
                    // caches as 2, the same as 2.0, so a bundle is fetched again only when the
                    // integer part rises.
                    WWW wwwBundle = WWW.LoadFromCacheOrDownload("http://192.168.1.11:8888/DLC/iphone_" + DLCName + "x1024.unity3d",(int)version);
                    // Each bundle is awaited before the next entry is processed, so downloads run
                    // one at a time.
                    yield return wwwBundle;
                    if (wwwBundle.error == null)
                    {
                        AssetBundle bundle = wwwBundle.assetBundle;
                        Debug.Log("Bundle " + universeName + " added to manager");
                    }
                    else
                    {
                        Debug.Log(wwwBundle.error);
                    }

                }

                // The batch insert is skipped when every listed universe already existed.
                if(universes.Count > 0)
                {
					database.InsertValues("Universe", universes, 150);
				}
            }

            else
            {
                Debug.Log(www.error);
            }

        Debug.Log("Universes updated");
	universesUpdated = true;
    }
	
	/// <summary>
	/// Applies a server payload to Themes, Questions and Levels with the same rule for each table.
	/// It loads all current rows once, then matches every JSON entry by id. A stored version lower
	/// than the payload's triggers UpdateTable. An equal or higher one is only logged. An unmatched
	/// id is queued and batch-inserted after all three tables are scanned. Finally it stores the
	/// payload's top-level version in PlayerPrefs, reloads themes and sets databaseUpdated.
	/// </summary>
	public static void Update(string file, SQLiteAPI database){
		var version = JSON.Parse(file);

		Debug.Log("New Version");
		
		// This local list hides the static themes field; it holds rows waiting to be inserted, not
		// Theme objects.
		List<List<SQLiteAPIData>> themes = new List<List<SQLiteAPIData>>();
		// Rows are read once before the loop, so entries queued in this loop are not seen. A
		// payload listing the same new id twice queues it twice.
		List<SQLiteAPIRow> selectedRows = database.SelectAllFromTable("Themes");
		
		//Update table themes
		for(int i = 0; i < version["datas"]["themes"].Count; i++)
		{
			JSONNode node = version["datas"]["themes"][i];
			int id = node["id"].AsInt;
			string name = node["name"].Value;
			string choix1 = node["choix1"].Value;
			string choix2 = node["choix2"].Value;
			double v = node["version"].AsDouble;
			
			SQLiteAPIData themeID = new SQLiteAPIData("themeID", id);
			SQLiteAPIData themeName = new SQLiteAPIData("themeName", name);
			SQLiteAPIData themeChoix1 = new SQLiteAPIData("themeChoix1", choix1);
			SQLiteAPIData themeChoix2 = new SQLiteAPIData("themeChoix2", choix2);
			SQLiteAPIData themeVersion = new SQLiteAPIData("version", v);
			List<SQLiteAPIData> theme = new List<SQLiteAPIData>();
			
			theme.Add(themeID);
			theme.Add(themeName);
			theme.Add(themeChoix1);
			theme.Add(themeChoix2);
			theme.Add(themeVersion);
			
			//Check if an update is needed
			int rowIndex = -1;
			SQLiteAPIRow row;
			// Linear scan over all stored rows for each entry; rowIndex ends at the last row with
			// a matching id.
			for(int a = 0; a < selectedRows.Count; a++){
				row = selectedRows[a];
				if((int)row.FindData("themeID").dataValue == id){
					rowIndex = a;
				}
			}
			
			// Example: stored version 1.0 and payload 1.5 give an update; payload 1.0 is only
			// logged; an absent id is inserted. The casts unbox, so stored themeID must be an int
			// and version a double, or an InvalidCastException is thrown.
			if(rowIndex > -1 && (int)selectedRows[rowIndex].FindData("themeID").dataValue == id
				&& (double)selectedRows[rowIndex].FindData("version").dataValue < v){
				database.UpdateTable("Themes", theme, "themeID = " + id);
			}else if(rowIndex > -1 && (int)selectedRows[rowIndex].FindData("themeID").dataValue == id){
				Debug.Log("ThemeID : " + id + " need no update");
			}else{
				themes.Add(theme);
			}
		}
		
		List<List<SQLiteAPIData>> questions = new List<List<SQLiteAPIData>>();
		selectedRows = database.SelectAllFromTable("Questions");
		
		//Update table questions
		for(int i = 0; i < version["datas"]["questions"].Count; i++)
		{
			JSONNode node = version["datas"]["questions"][i];
			int id = node["id"].AsInt;
			// Only question text goes through AMTools.EscapeCharacters; theme names and choices
			// are stored as received.
			string text = AMTools.EscapeCharacters(node["text"].Value);
			int reponse = node["reponse"].AsInt;
			int theme = node["theme"].AsInt;
			double v = node["version"].AsDouble;
			
			SQLiteAPIData questionID = new SQLiteAPIData("questionID", id);
			SQLiteAPIData questionText = new SQLiteAPIData("questionText", text);
			SQLiteAPIData reponseQuestion = new SQLiteAPIData("reponseQuestion", reponse);
			SQLiteAPIData questionTheme = new SQLiteAPIData("questionTheme", theme);
			SQLiteAPIData questionVersion = new SQLiteAPIData("version", v);
			List<SQLiteAPIData> question = new List<SQLiteAPIData>();
			
			question.Add(questionID);
			question.Add(questionText);
			question.Add(reponseQuestion);
			question.Add(questionTheme);
			question.Add(questionVersion);
			
			//Check if an update is needed
			int rowIndex = -1;
			SQLiteAPIRow row;
			for(int a = 0; a < selectedRows.Count; a++){
				row = selectedRows[a];
				if((int)row.FindData("questionID").dataValue == id){
					rowIndex = a;
				}
			}
			
			// Same three-way choice as for themes, keyed on questionID.
			if(rowIndex > -1 && (int)selectedRows[rowIndex].FindData("questionID").dataValue == id
				&& (double)selectedRows[rowIndex].FindData("version").dataValue < v){
				database.UpdateTable("Questions", question, "questionID = " + id);
			}else if(rowIndex > -1 && (int)selectedRows[rowIndex].FindData("questionID").dataValue == id){
				Debug.Log("QuestionID : " + id + " need no update");
			}else{
				questions.Add(question);
			}
		}
		
		//Update table levels
		selectedRows = database.SelectAllFromTable("Levels");
		// Levels follow the same match-by-id rule; selectedRows was reloaded from Levels just
		// above.
		List<List<SQLiteAPIData>> levels = new List<List<SQLiteAPIData>>();
		for(int i = 0; i < version["datas"]["levels"].Count; i++)
		{
			JSONNode node = version["datas"]["levels"][i];
			int id = node["id"].AsInt;
			int theme = node["theme"].AsInt;
			int nbQuestions = node["nbQuestions"].AsInt;
			int numLevel = node["numLevel"].AsInt;
			int uneEtoile = node["uneEtoile"].AsInt;
			int deuxEtoile = node["deuxEtoile"].AsInt;
			int troisEtoile = node["troisEtoile"].AsInt;
			double v = node["version"].AsDouble;
			
			SQLiteAPIData levelID = new SQLiteAPIData("levelID", id);
			SQLiteAPIData themeID = new SQLiteAPIData("themeID", theme);
			SQLiteAPIData nbQuestion= new SQLiteAPIData("nbQuestions", nbQuestions);
			SQLiteAPIData num= new SQLiteAPIData("numLevel",numLevel);
			SQLiteAPIData uneEtoileLevel = new SQLiteAPIData("uneEtoile",uneEtoile);
			SQLiteAPIData deuxEtoileLevel = new SQLiteAPIData("deuxEtoile",deuxEtoile);
			SQLiteAPIData troisEtoileLevel = new SQLiteAPIData("troisEtoile",troisEtoile);
			SQLiteAPIData versionLevel = new SQLiteAPIData("version", v);
			
			List<SQLiteAPIData> level = new List<SQLiteAPIData>();
			
			level.Add(levelID);
			level.Add(themeID);
			level.Add(nbQuestion);
			level.Add(num);
			level.Add(uneEtoileLevel);
			level.Add(deuxEtoileLevel);
			level.Add(troisEtoileLevel);
			level.Add(versionLevel);
			// The first level of each theme is written with unlocked = 'true' on both insert and
			// update. Other levels send no unlocked value at all.
			if(numLevel == 1)
			{
				SQLiteAPIData unlocked = new SQLiteAPIData("unlocked", "true");
				level.Add(unlocked);
			}
			
			int rowIndex = -1;
			SQLiteAPIRow row;
			for(int a = 0; a < selectedRows.Count; a++){
				row = selectedRows[a];
				if((int)row.FindData("levelID").dataValue == id){
					rowIndex = a;
				}
			}
			
			if(rowIndex > -1 && (int)selectedRows[rowIndex].FindData("levelID").dataValue == id
				&& (double)selectedRows[rowIndex].FindData("version").dataValue < v){
				database.UpdateTable("Levels", level, "levelID = " + id);
			}else if(rowIndex > -1 && (int)selectedRows[rowIndex].FindData("levelID").dataValue == id){
				Debug.Log("LevelID : " + id + " need no update");
			}else{
				levels.Add(level);
			}
		}
		
		// The inserts run only after all three scans, so a failure partway through Update leaves
		// every queued row unwritten.
		database.InsertValues("Themes", themes, 150);
		database.InsertValues("Questions", questions, 150);
		database.InsertValues("Levels", levels, 150);
		// This PlayerPrefs value is separate from the versionDatabase row in Parametres that
		// CheckDatabaseVersion compares.
		PlayerPrefs.SetFloat("version", version["version"].AsFloat);
		
		// LoadThemes reads the static database field, not the parameter passed to Update.
		LoadThemes();
		
		Debug.Log("Database Has Been Updated");
		databaseUpdated = true;
	}
	
	/// <summary>
	/// Rebuilds the themes list from every Themes row. themeID must be stored as an int and the
	/// name and choice columns as strings for the casts to succeed. The version column is passed on
	/// as its ToString() text.
	/// </summary>
	public static void LoadThemes(){
		themes = new List<Theme>();
		
		List<SQLiteAPIRow> selectedThemes = database.SelectAllFromTable("Themes");
		
		for(int i = 0; i < selectedThemes.Count; i++)
		{
			SQLiteAPIRow row = selectedThemes[i];
			themes.Add(new Theme((int)row.FindData("themeID").dataValue, (string)row.FindData("themeName").dataValue, (string)row.FindData("themeChoix1").dataValue, (string)row.FindData("themeChoix2").dataValue, row.FindData("version").dataValue.ToString() ));
		}

		Debug.Log("Theme loaded");
		Debug.Log("Loading Question Handler in DatabaseHandler :" + loadingQuestionHandler);
	}
	
	/// <summary>
	/// Loads the first Players row with a non-null playerName into Infos and GameStatus and returns
	/// true; returns false when there is none. FuelHandler.LoadFuelCapacityFromBDD runs before the
	/// values are copied.
	/// </summary>
	public static bool LoadUserInfos(){
		List<SQLiteAPIRow> selectedUser = database.SelectAllFromTable(DatabaseHandler.DatabaseName.Players.ToString(), "playerName NOT NULL");
		
		if(selectedUser.Count > 0){
			// When several players qualify, only the first row returned is used.
			SQLiteAPIRow row = selectedUser[0];
			
			FuelHandler.LoadFuelCapacityFromBDD();
			
			Infos.userName = row.FindData("playerName").dataValue.ToString();
			Infos.userPassword = row.FindData("playerPassword").dataValue.ToString();
			Infos.userEmail = row.FindData("playerEmail").dataValue.ToString();
			Infos.User_hash = row.FindData("playerHash").dataValue.ToString();
			// Values go through ToString then int.Parse, so any column type works if its text is
			// an integer ("120" becomes 120). Other text throws FormatException.
			GameStatus.fuel = int.Parse(row.FindData("fuel").dataValue.ToString());
			GameStatus.gold = int.Parse(row.FindData("gold").dataValue.ToString());
			GameStatus.nbSlow = int.Parse(row.FindData("slow").dataValue.ToString());
			GameStatus.nbFreeze = int.Parse(row.FindData("freeze").dataValue.ToString());

			Debug.LogError("USER INFOS FROM LOCAL BDD : PlayerName : " + Infos.userName + " // PlayerEmail : " + Infos.userEmail);
			
			return true;
		}
		
		Debug.LogError("NO USER IN BDD");
		return false;
	}
	
	#region ServerQuery
	/// <summary>
	/// Coroutine that decides whether local content must be refreshed. A Parametres row with key
	/// 'globalURLApi' is required, since [0] on an empty result throws. The request is sent and
	/// awaited before GameStatus.haveInternetConnection is checked. Three outcomes follow: online
	/// with a response, online with an error, and offline. Every path leaves appID and
	/// versionDatabase rows in Parametres.
	/// </summary>
	public static IEnumerator CheckDatabaseVersion(SQLiteAPI database){
		DatabaseHandler.database = database;
		
		string rootURL = (string)database.SelectAllFromTable("Parametres", "key = 'globalURLApi'")[0].FindData("value").dataValue;
		
		string url = rootURL + "checkDatabaseVersion.php";
		WWW www = new WWW(url);
		yield return www;
		
		Debug.Log("Finished loading version informations");
		Debug.Log("The application have internet: " + GameStatus.haveInternetConnection);

		if(GameStatus.haveInternetConnection){
			
			if(www.error == null)
			{
				string version = www.text; 
				Debug.Log("Version ID from server:" + version);
				
				//Check appID and create it if needed
				if(database.CountLinesFromTable("Parametres", "key", "key = 'appID'") == 0){
					// First run with a reachable server: a full download is requested, appID is
					// set from a timestamp and the server's version text becomes versionDatabase.
					updateDatabase = true;
					
					List<SQLiteAPIData> datas = new List<SQLiteAPIData>();
					
					SQLiteAPIData appIDKey = new SQLiteAPIData("key", "appID");
					SQLiteAPIData appIDValue = new SQLiteAPIData("value", Utils.GetTimeStamp());
					SQLiteAPIData newVersionKey = new SQLiteAPIData("key", "versionDatabase");
					SQLiteAPIData newVersionValue = new SQLiteAPIData("value",version);
					
					datas.Add(appIDKey);
					datas.Add(appIDValue);
					
					// Two inserts of one key/value pair each. The list is cleared between them so
					// the second carries only the version pair.
					database.InsertValues("Parametres", datas);
					datas.Clear();
					
					datas.Add(newVersionKey);
					datas.Add(newVersionValue);
					database.InsertValues("Parametres", datas);
				}else{
					// InvariantCulture makes "1.5" parse the same on comma-decimal device locales.
					// A non-numeric response body throws FormatException here.
					float castedVersion = float.Parse(version, System.Globalization.CultureInfo.InvariantCulture);
					
					string localBDDVersion = (string)database.SelectItemFromTable("Parametres","value", " key = 'versionDatabase'")[0].FindData("value").dataValue;
					
					double bddVersion = double.Parse(localBDDVersion, System.Globalization.CultureInfo.InvariantCulture);
					
					// Both sides are compared as floats. Local "1.2" against server "1.5" sets
					// updateDatabase. Equal or lower falls to the else branch and uses local
					// content.
					if ((float)bddVersion < castedVersion){
						updateDatabase = true;
							
							List<SQLiteAPIData> datas = new List<SQLiteAPIData>();
							SQLiteAPIData newVersionValue = new SQLiteAPIData("value", castedVersion);
							datas.Add(newVersionValue);
							// The new version is recorded now, before any download runs, and is
							// stored as a float rather than as the server's text.
							database.UpdateTable("Parametres", datas, "key = 'versionDatabase'");
						
						
					}else{
						databaseUpdated = true;
						updateDatabase = false;
						LoadThemes();
					}
				}
			}
			else
			{
				// A failed request still lets the game start on local data; a fresh install gets
				// appID plus versionDatabase 1.
				Debug.Log("Loading version informations returned error : " + www.error);
				
				List<SQLiteAPIData> datas = new List<SQLiteAPIData>();
				
				if(database.CountLinesFromTable("Parametres", "key", "key = 'appID'") == 0){
					SQLiteAPIData appIDKey = new SQLiteAPIData("key", "appID");
					SQLiteAPIData appIDValue = new SQLiteAPIData("value", Utils.GetTimeStamp());
					
					datas.Add(appIDKey);
					datas.Add(appIDValue);
					database.InsertValues("Parametres", datas);
					datas.Clear();
					
					SQLiteAPIData newVersionKey = new SQLiteAPIData("key", "versionDatabase");
					// Stored as integer 1, so a later parse of the version text reads it as 1.0.
					SQLiteAPIData newVersionValue = new SQLiteAPIData("value",1);
					
					datas.Add(newVersionKey);
					datas.Add(newVersionValue);
					database.InsertValues("Parametres", datas);
				}
				
				
					databaseUpdated = true;
					updateDatabase = false;
					LoadThemes();
				
				
			}
		}else{
			
			// Offline handling matches the request-error branch: ensure appID and versionDatabase
			// exist, then load themes from local data.
			List<SQLiteAPIData> datas = new List<SQLiteAPIData>();
			
			if(database.CountLinesFromTable("Parametres", "key", "key = 'appID'") == 0){
				SQLiteAPIData appIDKey = new SQLiteAPIData("key", "appID");
				SQLiteAPIData appIDValue = new SQLiteAPIData("value", Utils.GetTimeStamp());
				
				datas.Add(appIDKey);
				datas.Add(appIDValue);
				database.InsertValues("Parametres", datas);
				datas.Clear();
				
				SQLiteAPIData newVersionKey = new SQLiteAPIData("key", "versionDatabase");
				SQLiteAPIData newVersionValue = new SQLiteAPIData("value",1);
				
				datas.Add(newVersionKey);
				datas.Add(newVersionValue);
				database.InsertValues("Parametres", datas);
			}
			
			
				databaseUpdated = true;
				updateDatabase = false;
				LoadThemes();
			
			
		}
	}
	
	/// <summary>
	/// Reads globalURLApi through the static database field, requests downloadFile.php under it and
	/// waits for completion. MainDatabase.Update starts this when updateDatabase is set.
	/// </summary>
	public static IEnumerator DownloadDatabaseUpdate(SQLiteAPI databaseUpdate){
		
		string rootURL = (string)database.SelectAllFromTable("Parametres", "key = 'globalURLApi'")[0].FindData("value").dataValue;
		
		string url = rootURL + "downloadFile.php";
		WWW www = new WWW(url);
		yield return www;
		
		if(www.error == null){
		}
	}
	/// <summary>
	/// Posts the first player's email with key "fuel" and the stored fuel value. It does nothing
	/// when Players is empty or the email is empty. Status 2004 is logged as success and anything
	/// else as an error. No row is flagged, so every call sends the current value again.
	/// </summary>
	public static IEnumerator UploadFuelInfo(){
		if(database.CountLinesFromTable("Players", "playerID", string.Empty) > 0){
			//Select the player with the max progress from the database
			SQLiteAPIRow row = database.SelectItemFromTable("Players", "playerEmail,fuel", string.Empty, 1)[0];
			
			
			
			//Create the post form with the request
			string email = row.FindData("playerEmail").dataValue.ToString();
			// The key/value pair lets one endpoint store different player fields;
			// UploadProgressionInfo uses the same endpoint with "progress".
			string key = "fuel";
			string value = row.FindData("fuel").dataValue.ToString();
			WWWForm form = new WWWForm();
			form.AddField("email", email);
			form.AddField("key", key);
			form.AddField("value", value);
			
			
			string url = "http://zendara.com/sqApi/index.php/player/data";

			//We don't send a request if we don't have an email address
			if(email != string.Empty)
			{
				WWW www = new WWW(url, form);
				//Wait for www to finish
				
				yield return www;
				
				//Process the return
				if (www.error == null)
	            {
					JSONNode node = JSON.Parse(www.text);
					//We have a clean response
					if(node["status"].AsInt == 2004){
						Debug.Log(node["message"].Value);
					}else{
						Debug.LogError(node["message"].Value);
					}
				}else{
					Debug.LogError(www.error);
				}
			}
		}
	}
	
	/// <summary>
	/// Waits frame by frame until database is assigned, then posts the highest unlocked numLevel
	/// for the first player. The request goes into the static www field rather than a local.
	/// </summary>
	public static IEnumerator UploadProgressionInfo(){
        while (database == null)
        {
            yield return null;
        }
        

        // Both Levels and Players must have rows before anything is selected.
        if (database.CountLinesFromTable("Levels", "levelID", string.Empty) > 0 && 
		    database.CountLinesFromTable("Players", "playerID", string.Empty) > 0){
			//Select the player with the max progress from the database
			SQLiteAPIRow rowPlayer = database.SelectItemFromTable("Players", "playerEmail", string.Empty, 1)[0];
			// MAX(numLevel) over levels with unlocked = 'true'. If no level is unlocked, MAX
			// yields NULL, no row matches, and [0] has nothing to index.
			SQLiteAPIRow rowLevels = database.SelectItemFromTable("Levels", "numLevel", "numLevel = (SELECT MAX(numLevel) FROM Levels WHERE unlocked = 'true')", 1)[0];
			
			
			
			//Create the post form with the request
			string email = rowPlayer.FindData("playerEmail").dataValue.ToString();
			string key = "progress";
			string value = rowLevels.FindData("numLevel").dataValue.ToString();
			WWWForm form = new WWWForm();
			form.AddField("email", email);
			form.AddField("key", key);
			form.AddField("value", value);
			
			
			string url = "http://zendara.com/sqApi/index.php/player/data";

			//We don't send a request if we don't have an email address
			if(email != string.Empty)
			{
				// Writing the shared field means another coroutine using it sees this request.
				www = new WWW(url, form);
				//Wait for www to finish
				
				yield return www;
				
				//Process the return
				if (www != null && www.error == null)
	            {
					JSONNode node = JSON.Parse(www.text);
					//We have a clean response
					if(node["status"].AsInt == 2004){
						Debug.Log(node["message"].Value);
					}else{
						Debug.LogError(node["message"].Value);
					}
				}else{
					if(www != null)
						Debug.LogError(www.error);
				}
			}
		}
	}
	
	//Method used to upload scores and answers 
	public static IEnumerator UploadDatabaseDatas(){
		//Wait for AppID generation
		while ((database.SelectAllFromTable("Parametres", "key = 'appID'").Count == 0))
        {
			// Polls once per frame. Every CheckDatabaseVersion path creates the appID row if it is
			// missing.
			Debug.Log("appID not generated yet");
			yield return null;
		}


		// The same appId goes with every game and answer posted in this call.
		string appId = database.SelectAllFromTable("Parametres", "key = 'appID'")[0].FindData("value").dataValue.ToString();
		
		Debug.Log("Cheking connexion and logging");
		// When offline the whole upload is skipped. Rows keep sended = 'false' for the next call.
		if(GameStatus.haveInternetConnection){
			Debug.Log("Starting upload");
			
				Debug.Log("Sending Games");
				string url = "http://zendara.com/sqApi/index.php/game/add";
				// Only games not yet acknowledged by the server are selected.
				List<SQLiteAPIRow> rows = database.SelectItemFromTable("StatsParties", "partieID,numLevel,completed,stars,datePartie", "sended = 'false'");
			for (int i = 0; i < rows.Count; i++)
				{
					SQLiteAPIRow row = rows[i];
					int gameId = (int)row.FindData("partieID").dataValue;
					int numLevel = (int)row.FindData("numLevel").dataValue;
					string completed = row.FindData("completed").dataValue.ToString();
					int stars = (int)row.FindData("stars").dataValue;
					// Score is the sum of tpsReponse over the game's answers. Answers of 1200, 800
					// and 1500 give 3500.
					int score = 0;
				
					List<SQLiteAPIRow> reponses = database.SelectAllFromTable("Reponses", "partieID = " + gameId);
					for(int j = 0; j < reponses.Count ; j++){
						score += (int)reponses[j].FindData("tpsReponse").dataValue;
					}
				
					string timeStamp = row.FindData("datePartie").dataValue.ToString();
				
				
					WWWForm form = new WWWForm();
					form.AddField("gameId", gameId);
					form.AddField("level", numLevel);
					form.AddField("score", score);
					form.AddField("playingDate", timeStamp);
					form.AddField("appId", appId);
					form.AddField("stars", stars);
				
					// Text "true" maps to 1; any other stored value, including "false", maps to 0.
					if(completed == "true"){
						form.AddField("completed", 1);
					}else{
						form.AddField("completed", 0);
					}
				
					// Fills GameStatus.email once from the first Players row; later iterations and
					// the answer loop reuse it. An empty Players table leaves nothing at [0].
					if(GameStatus.email == null || GameStatus.email == string.Empty){
						SQLiteAPIRow emailRow = database.SelectItemFromTable("Players","playerEmail",string.Empty, 1)[0];
						
						GameStatus.email = emailRow.FindData("playerEmail").dataValue.ToString();
					
					}
					
					string emailPlayer = GameStatus.email;
					
					
				// With an empty email the post is skipped and the game stays unsent.
				if(emailPlayer != string.Empty){
					form.AddField("email", emailPlayer);
					WWW www = new WWW(url, form);
					
					
					//Wait for www to finish
					yield return www;
					
					//Process the return
					if (www.error == null)
		            {
						JSONNode node = JSON.Parse(www.text);
						//We have a clean response
						if(node["status"].AsInt == 3001){
							SQLiteAPIData sended = new SQLiteAPIData("sended", "true");
						
							database.UpdateTable("StatsParties", new List<SQLiteAPIData>{sended}, "partieID = " + gameId);
							Debug.Log(node["message"].Value);
						}else{
							Debug.LogError(node["message"].Value);
						}
					}else{
						Debug.LogError(www.error);
					}
				}
			}
			
			// Answers are sent after games so that games acknowledged just above already count as
			// sent below.
			url = "http://zendara.com/sqApi/index.php/answer/add";
			rows = database.SelectItemFromTable("Reponses", "partieID,reponseID,idQuestion,success,tpsReponse,tpsMalus,timestamp", "sended = 'false'");
			
			for(int i = 0; i < rows.Count; i++)
			{
				SQLiteAPIRow row = rows[i];
				int partieID = (int)row.FindData("partieID").dataValue;

				// An answer is posted only once its game is flagged sent; otherwise it waits for a
				// later call. The game row must exist for [0] to succeed.
				SQLiteAPIRow partie = database.SelectItemFromTable("StatsParties", "sended", "partieID = " + partieID, 1)[0];
				
				if(partie.FindData("sended").dataValue.ToString() == "true"){
					int reponseID = (int)row.FindData("reponseID").dataValue;
					int idQuestion = (int)row.FindData("idQuestion").dataValue;
					string success = row.FindData("success").dataValue.ToString();
					int tpsReponse = (int)row.FindData("tpsReponse").dataValue;
					int tpsMalus = (int)row.FindData("tpsMalus").dataValue;
					partieID = (int)row.FindData("partieID").dataValue;
					// This cast requires timestamp to be stored as text.
					string timeStamp = (string)row.FindData("timestamp").dataValue;
					
					WWWForm form = new WWWForm();

					form.AddField("idQuestion", idQuestion);
					if(success == "true"){
						form.AddField("success", 1);
					}else{
						form.AddField("success", 0);
					}
					form.AddField("tpsReponse", tpsReponse);
					form.AddField("tpsMalus", tpsMalus);
					form.AddField("gameId", partieID);
					form.AddField("appId", appId);
						
				// Reuses the email cached in GameStatus by the games loop or elsewhere; it is not
				// refreshed here.
				string emailPlayer = GameStatus.email;	
				if(emailPlayer != string.Empty){
					form.AddField("email", emailPlayer);
					form.AddField("timestamp", timeStamp);
					
					WWW www = new WWW(url, form);
					
					//Wait for www to finish
					yield return www;
					
					//Process the return
					if (www.error == null)
		            {
						JSONNode node = JSON.Parse(www.text);
						//We have a clean response
						if(node["status"].AsInt == 1001){
							SQLiteAPIData sended = new SQLiteAPIData("sended", "true");
						
							database.UpdateTable("Reponses", new List<SQLiteAPIData>{sended}, "reponseID = " + reponseID);
							Debug.Log(node["message"].Value);
						}else{
							Debug.LogError(node["message"].Value);
						}
					}else{
						Debug.LogError(www.error);
					}
					}
				}
			}
			
		}
	}
	#endregion
}
