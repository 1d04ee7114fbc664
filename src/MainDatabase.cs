/*
 * Starts the app and upgrades the local SQLite schema from bundled scripts. Start sets the frame
 * rate and sleep timeout, sends a platform request and resets then schedules notifications.
 * UpdateDB opens the database named in databaseName and shares it with DatabaseHandler. It then
 * runs Resources scripts actions(local+1) through actions(bundled version) and records the bundled
 * version as localversion. SQLiteAPI.databaseCreated stays false from the start of UpdateDB until
 * its last step. Update polls DatabaseHandler.updateDatabase each frame and starts the download
 * coroutine.
 */
using UnityEngine;
using System.Collections;
using static SQ.API;
using System;

public class MainDatabase : MonoBehaviour {
    /// <summary>
    /// Static so DatabaseHandler and other classes reach the same connection that UpdateDB opens.
    /// </summary>
    public static SQLiteAPI mainDatabase;
    public string databaseName;
    
    private TextAsset databaseVersion;
    private TextAsset databaseActions;

    private int hackPause = 0;

    private void Start()
    {
        GameStatus.launchTime = Time.time;

        Application.targetFrameRate = 30;
        if (Application.platform == RuntimePlatform.Android)
        {
            // A GET request per platform; its response is not read.
            new WWW("http://www.evmeria.fr/mdmdt/speedquizz/android");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            new WWW("http://www.evmeria.fr/mdmdt/speedquizz/ios");
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        Xitti.CancelLocalNotification(1);
        Xitti.CancelLocalNotification(2);
	    Xitti.CancelLocalNotification(3);
	    Xitti.ResetBadgeNumber();

        // The delay is in milliseconds, matching TotalMilliseconds in the second call:
        // 48*60*60*1000 = 172,800,000 ms, which is 48 hours.
        Xitti.ScheduleLocalNotification(48 * 60 * 60 * 1000, 1, "Vous nous manquez !!!", "Nous avons un petit quizz délirant rien que pour vous :)", false);

        DateTime now = DateTime.Now;
        DateTime tomorrow = now.AddDays(1);
        // Tomorrow at 18:00 plus a random minute from 0 to 20, since the integer Random.Range
        // excludes its upper bound. At 10:00 today the delay comes to about 32 hours.
        DateTime dailyGold = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day,18,UnityEngine.Random.Range(0,21),0);
        Xitti.ScheduleLocalNotification((int)(dailyGold-DateTime.Now).TotalMilliseconds, 3, "Vite vite vite !!!!", "Il ne vous reste plus beaucoup de temps pour récupérer vos pièces d'or.", true);
    }

    public void UpdateDB()
    {
        DatabaseHandler.databaseUpdated = false;
        SQLiteAPI.databaseCreated = false;

        Debug.Log("Creating Database");

        MainDatabase.mainDatabase = new SQLiteAPI(this.databaseName);
        DatabaseHandler.database = MainDatabase.mainDatabase;

        this.databaseVersion = Resources.Load<TextAsset>("Database/version");

      
        bool hasBeenModification = false;

        //Check if we have a database version
        //Get Key localversion in Parametres
        var foundVersionLine = new System.Collections.Generic.List<SQLiteAPIRow>();
        foundVersionLine = mainDatabase.SelectItemFromTable("Parametres", "value", "key = 'localversion'");
       
        // The bundled version file must hold a plain integer such as "3". Without a localversion
        // row, localVer stays 0.
        int foundVer = int.Parse(databaseVersion.text.ToString());      
        int localVer = 0;
        if(foundVersionLine.Count > 0){
            localVer = int.Parse((foundVersionLine[0]).FindData("value").dataValue.ToString());
        }
        
        // Example: local 1 and bundled 3 run actions2 then actions3, and each must exist under
        // Resources/Database. On a fresh database every script from actions1 runs.
        if(foundVer > localVer){
            localVer++;
            for(int i = localVer; i <= foundVer; i++)
            {
                databaseActions = Resources.Load<TextAsset>("Database/actions" + (i));
                Debug.LogError("Executing script : "+ "actions" + (i));
                Debug.LogError(databaseActions.text);
                mainDatabase.ExecuteScript(databaseActions.text);
            }
            hasBeenModification = true;
        }
        else
        {
            Debug.LogWarning("foundVer" + foundVer + " // localVer : " + localVer);
        }

        // Runs even when no script ran, so the next launch only executes scripts newer than the
        // bundled version.
        mainDatabase.UpdateTable("Parametres", new System.Collections.Generic.List<SQLiteAPIData> { new SQLiteAPIData("key","localversion"),new SQLiteAPIData("value", foundVer) }, "key = 'localversion'");

        SQLiteAPI.databaseCreated = true;
    }

    private void Update()
    {
        //Check if we need to update the in app database
        if (DatabaseHandler.updateDatabase)
        {
            Debug.Log("Downloading Database Update");
            StartCoroutine(DatabaseHandler.DownloadDatabaseUpdate(mainDatabase));
            // Cleared right after starting so each request starts exactly one download.
            DatabaseHandler.updateDatabase = false;
        }
    }

    private IEnumerator WaitForInternetCheck()
    {
        // Checks once per frame and starts the version check only after Infos.internetReachable
        // turns true.
        while (!Infos.internetReachable)
            yield return null;
        
        StartCoroutine(DatabaseHandler.CheckDatabaseVersion(mainDatabase));
    }
    public void Wait(float time = 1.0f)
    {
        StartCoroutine(WaitCR(time));
    }
    private IEnumerator WaitCR(float time = 1.0f){
        yield return new WaitForSeconds(time);
    }
}
