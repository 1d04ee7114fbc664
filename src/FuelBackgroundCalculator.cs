using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class FuelBackgroundCalculator : MonoBehaviour {

	public static float addingInterval = 15;
	public static int addingFuel = 1;
	private float time;
	private string minuteText;
	private string secondText;
	public UILabel timeLeftLabel;
	public bool running = false;

	IEnumerator lastCoroutineRender = null;
	IEnumerator lastCoroutineGiveFuel = null;
	List<SQLiteAPIData> lastRequest = new List<SQLiteAPIData>();

	public static FuelBackgroundCalculator instance;

	void Awake(){
		FuelShopHandler.OnFuelCapacityChanged += HandleOnFuelCapacityChanged;
		instance = this;
	}
	void OnDestroy(){
		FuelShopHandler.OnFuelCapacityChanged -= HandleOnFuelCapacityChanged;
	}
	void HandleOnFuelCapacityChanged ()
	{
		GameStatus.maxFuel = int.Parse (DatabaseHandler.database.SelectItemFromTable ("Parametres", "value", "key = 'fuelCapacity'", 1)[0].FindData ("value").dataValue.ToString());
		HUDMajValue.UpdateTxtAll ();
	}
	void Start () {
	}
    void OnEnable()
    {
		if (DatabaseHandler.database.CountLinesFromTable ("Parametres", "key", "key = 'lastUpdateFuel'", -1) == 0) {
			DatabaseHandler.database.InsertValues("Parametres", new List<SQLiteAPIData>{
				new SQLiteAPIData("key", "lastUpdateFuel"),
				new SQLiteAPIData("value",DateTime.Now.ToUniversalTime().ToString())
			});

			if (lastCoroutineRender != null) {
				StopCoroutine (lastCoroutineRender);
			}
			lastCoroutineRender = null;
        }
    }

	IEnumerator RenderTime(object[] par){
		running = true;
		double secondsRemaining = (double)par [0];
		float time = (float)par [1];
		GameStatus.fuelReplenishTimer = secondsRemaining;
		TimeSpan timespan = TimeSpan.FromSeconds (secondsRemaining);
		minuteText = Mathf.Clamp(timespan.Minutes, 0f, addingInterval).ToString ("00");
		secondText = Mathf.Clamp(timespan.Seconds, 0, 60).ToString ("00");
		timeLeftLabel.text = minuteText + " : " + secondText;
		
		yield return new WaitForSeconds (time);

		if (!GameStatus.isFuelFull) {
			if (secondsRemaining > 0f) {
				lastCoroutineRender = RenderTime (new object[]{secondsRemaining - 1, 1f});            
				StartCoroutine (lastCoroutineRender);
			}else if(GiveFuelNoCoroutine()){
				lastCoroutineRender = RenderTime (new object[]{addingInterval * 60d, 0f});            
				StartCoroutine (lastCoroutineRender);
			}else{
				running = false;
			}
		} else {
			minuteText = secondText = null;
		}
	}
	
	bool GiveFuelNoCoroutine(){
		bool didItGetFuel = true;
		lastRequest = new List<SQLiteAPIData> ();
		string txtLastDate = (string)DatabaseHandler.database.SelectItemFromTable ("Parametres", "value", "key = 'lastUpdateFuel'", 1)[0].FindData ("value").dataValue;
		DateTime oldDateTime = DateTime.Parse(txtLastDate);
		double diffInMn = (DateTime.Now.ToUniversalTime()-oldDateTime).TotalMinutes;
		if (diffInMn / addingInterval >= 1) {
			int newValue = GameStatus.fuel;
			if (!GameStatus.isFuelFull) {
				int totalWinFuel = ((int)Math.Truncate (diffInMn / addingInterval)) * addingFuel;
                Debug.LogError("Gain : " + totalWinFuel);
                newValue += totalWinFuel;

				if (newValue > GameStatus.maxFuel) {
					int dif = newValue - GameStatus.maxFuel;
					totalWinFuel -= dif;
					newValue = GameStatus.maxFuel;
					minuteText = null;
				}
                Debug.LogError("New Fuel Value : " + newValue);


                Debug.LogError ("Gain: "+totalWinFuel);
                string bufferDateString = DateTime.Now.ToUniversalTime ().ToString ("yyyy-M-d HH:mm:ss");

				DatabaseHandler.database.UpdateTable ("Players", new List<SQLiteAPIData>{
					new SQLiteAPIData("fuel", newValue)
				},"1");

                SQLiteAPIData typeData = new SQLiteAPIData("type", "time_earning");
                SQLiteAPIData valueData = new SQLiteAPIData("value", totalWinFuel);
                SQLiteAPIData timestampData = new SQLiteAPIData("timestamp", DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss"));
                SQLiteAPIData sendedData = new SQLiteAPIData("sended", "false");


                List<SQLiteAPIData> list = new List<SQLiteAPIData>();
                list.Add(typeData);
                list.Add(valueData);
                list.Add(timestampData);
                list.Add(sendedData);

                lastRequest = list;
				if (SQ.API.Infos.internetReachable) {
					SQ.API.USER.WinFuel (totalWinFuel, bufferDateString, lastRequest, false);
				}else{
					DatabaseHandler.database.InsertValues ("Transactions", lastRequest);
				}
				GameStatus.fuel = newValue;
				DatabaseHandler.database.UpdateTable ("Parametres", new List<SQLiteAPIData>{
					new SQLiteAPIData("key", "lastUpdateFuel"),
					new SQLiteAPIData("value",DateTime.Now.ToUniversalTime().ToString())
				},"key = 'lastUpdateFuel'");
			}

		}

		HUDMajValue.UpdateTxtAll ();
		return didItGetFuel;

	}

	IEnumerator GiveFuel(float optionalTime = 0){
		if (optionalTime == 0) {
			yield return new WaitForSeconds (addingInterval * 60);
		} else {
			yield return new WaitForSeconds (optionalTime);
		}
		GameStatus.fuel += addingFuel;
		if (GameStatus.isFuelFull) {
			

			GameStatus.fuel = GameStatus.maxFuel;
			minuteText = null;
		}
		DatabaseHandler.database.UpdateTable ("Players", new List<SQLiteAPIData>{
			new SQLiteAPIData("fuel", GameStatus.fuel)
		},"1");
		DatabaseHandler.database.UpdateTable ("Parametres", new List<SQLiteAPIData>{
			new SQLiteAPIData("key", "lastUpdateFuel"),
			new SQLiteAPIData("value",DateTime.Now.ToUniversalTime().ToString())
		},"key = 'lastUpdateFuel'");


		lastCoroutineGiveFuel = GiveFuel();            
		StartCoroutine (lastCoroutineGiveFuel);

		HUDMajValue.UpdateTxtAll ();
	}


	void OnApplicationPause(bool paused){
		Debug.Log ("Pause");
		if (!paused) {
			#if UNITY_IOS
			Xitti.CancelLocalNotification (2);
			Xitti.CancelLocalNotification (1);
			Xitti.CancelLocalNotification (3);
			#endif
			ComputeAndStartRenderTime();
			return;
		} else {
			#if !UNITY_EDITOR
			#if UNITY_IOS
			int orignalFuel = GameStatus.fuel;
			int maxFuel = GameStatus.maxFuel;
			float leftTimeToMax = addingFuel * (maxFuel-orignalFuel) * addingInterval;
			Debug.Log("Will Store Last fuel date?");
			if(leftTimeToMax>0){
				Debug.Log("Storing last fuel date");
				Xitti.ScheduleLocalNotification (2*24*3600*1000, 1, "Vous nous manquez !!!", "Nous avons un petit quizz délirant rien que pour vous :)", false);
				DateTime temp = DateTime.Now;
				DateTime tomorrow = temp.AddDays(+1);
				DateTime dt = new DateTime(tomorrow.Year,tomorrow.Month,tomorrow.Day,18,UnityEngine.Random.Range(0,21),0);
				Xitti.ScheduleLocalNotification ((int)(dt-DateTime.Now).TotalMilliseconds, 3, "Vite vite vite !!!!", "Il ne vous reste plus beaucoup de temps pour récupérer vos pièces d'or.", true);
				Xitti.ScheduleLocalNotification ((Mathf.RoundToInt (leftTimeToMax)+Convert.ToInt32(addingInterval)) * 60 * 1000, 2, "Ca y est !", "Votre réservoir est plein. Un petit SpeedQuizz pour la route ?", false);
			}

			#endif

			#endif
		}
	}

	public static void ComputeAndStartRenderTimeSTATIC(){
		instance.ComputeAndStartRenderTime ();
	}
	public void ComputeAndStartRenderTime(){
		if (lastCoroutineGiveFuel != null) {
			StopCoroutine (lastCoroutineGiveFuel);
		}
		lastCoroutineGiveFuel = null;
		if (lastCoroutineRender != null) {
			StopCoroutine (lastCoroutineRender);
		}
		lastCoroutineRender = null;
		string txtLastDate = (string)DatabaseHandler.database.SelectItemFromTable ("Parametres", "value", "key = 'lastUpdateFuel'", 1)[0].FindData ("value").dataValue;
		DateTime oldDateTime = DateTime.Parse(txtLastDate);
		double diffInMn = (DateTime.Now.ToUniversalTime()-oldDateTime).TotalMinutes;
		if (!GameStatus.isFuelFull) {
			lastCoroutineRender = RenderTime (new object[]{addingInterval*60f - (DateTime.Now.ToUniversalTime()-oldDateTime).TotalSeconds - ((int)(diffInMn / addingInterval))*addingInterval*60f, 1f});            
			StartCoroutine (lastCoroutineRender);
		}else{
			Debug.LogWarning("Don't start fuel timer : Fuel Full : "+GameStatus.fuel+" / "+GameStatus.maxFuel);
		}
	}
}
