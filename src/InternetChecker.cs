using UnityEngine;
using System.Collections;
using SimpleJSON;

// Script attaché à 2DToolKitManager dans la scène Start
public class InternetChecker : MonoBehaviour
{

    private string appID;
    /// <summary>
    /// The builder is static; each Start clears it before building the URL again.
    /// </summary>
    private static System.Text.StringBuilder urlInternet = new System.Text.StringBuilder();

    private void Start()
    {
        GameStatus.internetChecked = false;
        StartCoroutine(InternetCheckUrlUpdater());

    }

    /// <summary>
    /// Update l'url check internet avec le parametre, et fait la requete qui verifie la connection a internet
    /// </summary>
    /// <returns></returns>
    IEnumerator InternetCheckUrlUpdater()
    {
        // The URL comes from the local database, so the coroutine waits until that database
        // exists.
        while (!SQLiteAPI.databaseCreated)
        {
            yield return null;
        }

        // Takes the first matching Parametres row and throws if the key is missing.
        urlInternet.Length = 0;
        urlInternet.Append((string)DatabaseHandler.database.SelectItemFromTable("Parametres", "value", "key = 'internetCheckUrl'", 1)[0].FindData("value").dataValue);
        urlInternet.Append("?appid=");
        urlInternet.Append(SystemInfo.deviceUniqueIdentifier);
        urlInternet.Append("&devicemodel=");
        urlInternet.Append(SystemInfo.deviceModel);


        StartCoroutine(CheckConnection());
    }


    /// <summary>
    /// Verifie la connection a internet et sauvegarde l'url global serveur si besoin
    /// </summary>
    public static IEnumerator CheckConnection()
    {
        WWW www = new WWW(urlInternet.ToString());

        // Cleared before the request so readers wait for this result instead of reading an old
        // one.
        GameStatus.internetChecked = false;
        yield return www;

        if (www.error == null)
        {
            // The server URL is stored only once, and only when the reply holds one. Later
            // successful checks never overwrite it.
            if (DatabaseHandler.database.CountLinesFromTable("Parametres", "key", "key = 'globalURLApi'", -1) == 0)
            {
                //Sauvegarde de l'url global serveur
                var dataKey = new SQLiteAPIData("key", "globalURLApi");
                var node = JSON.Parse(www.text);
                var urlAPI = node != null ? node["url"].Value : string.Empty;
                var dataValue = new SQLiteAPIData("value", urlAPI);
                var datas = new System.Collections.Generic.List<SQLiteAPIData>
                {
                    dataKey,dataValue
                };
                if (urlAPI != string.Empty) DatabaseHandler.database.InsertValues(
                    "Parametres", datas);
            }
            // Any response without an error counts as online, whatever the body says.
            GameStatus.haveInternetConnection = true;
        }
        else
        {
            GameStatus.haveInternetConnection = false;
        }
        // This is set last, so both flags are final by the time it reads true.
        GameStatus.internetChecked = true;
    }

}
