/*
 * Makes sure a default player exists in the local database, then animates the loading screen menu
 * into place. Start sizes two flag arrays to the child count under the centering object and
 * records the UTC time that LaunchGame measures against.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PageNotification : MonoBehaviour
{
    public UICenterOnChild center;
    public GameObject onPanel;
    public GameObject continueButton;
    public GameObject[] panels;

    private GameObject centered;
    private Transform rootPanelTransform;
    private Transform tempTransform;
    private int indicePageActuelle;
    private bool[] sended;
    private bool[] sendedBis;
    public System.DateTime time;

    void Start()
    {
        rootPanelTransform = center.transform;

        sended = new bool[rootPanelTransform.childCount];
        sendedBis = new bool[rootPanelTransform.childCount];
        for (int i = 0; i < sended.Length; i++)
        {
            sended[i] = false;
            sendedBis[i] = false;
        }

        time = System.DateTime.Now.ToUniversalTime();
    }

    void Update()
    {
    }

	void LaunchGame(){
		// A row is inserted only when Players is empty, with an empty email, facebookID 0 and fuel
		// 75.
		if (DatabaseHandler.database.SelectAllFromTable("Players", string.Empty, -1).Count == 0)
		{
			List<SQLiteAPIData> datas = new List<SQLiteAPIData>();
			
			SQLiteAPIData playerEmail = new SQLiteAPIData("playerEmail", string.Empty);
			SQLiteAPIData facebookID = new SQLiteAPIData("facebookID", 0);
			SQLiteAPIData fuel = new SQLiteAPIData("fuel", 75);
			
			datas.Add(playerEmail);
			datas.Add(facebookID);
			datas.Add(fuel);
			
			DatabaseHandler.database.InsertValues("Players", datas);
		}
		
		TimeSpan elapsed = System.DateTime.Now.ToUniversalTime() - time;
	}

	IEnumerator Load()
	{
		// Adds the scene to the ones already loaded instead of replacing them.
		AsyncOperation async = Application.LoadLevelAdditiveAsync("LoadingSceneGeneral");

		Debug.LogError("LOADING");
		
		yield return async;
	}

	public void LaunchLoading(){
		LaunchGame();
		// Throws if no UILoadingGeneral object with a Camera/Anchor/MenuPanel child is loaded.
		Transform panel = GameObject.Find("UILoadingGeneral").transform.Find("Camera/Anchor/MenuPanel");

		foreach(AlphaTweenCustom alpha in GetComponentsInChildren<AlphaTweenCustom>()){
			alpha.TweenAlpha(true);
		}

		if(!AMTools.isHD){
			// Only the first TweenPosition found gets the new end point: y -40 on SD screens and
			// -80 on HD.
			panel.GetComponentInChildren<TweenPosition>().to = new Vector3(0, -40, 0);
		}
		else{
			panel.GetComponentInChildren<TweenPosition>().to = new Vector3(0, -80, 0);
		}

		foreach(TweenPosition tween in panel.GetComponentsInChildren<TweenPosition>())
		{
			// Group 3 tweens are rewound before playing, so each launch starts from the begin
			// point.
			if(tween.tweenGroup == 3){
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
	}
}
