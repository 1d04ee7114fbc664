/*
 * Starts a connection check, then waits each frame until GameStatus.internetChecked is set and
 * logs a server update message.
 */
using LitJson;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZendaraDatabaseUpdater : MonoBehaviour
{
	void Start()
	{
		StartCoroutine(InternetChecker.CheckConnection());
		StartCoroutine(UpdateDistantDB());
	}

	private IEnumerator UpdateDistantDB()
	{
		while (!GameStatus.internetChecked) { yield return null; }

		Debug.Log("Updating datas on server");
	}
}
