/*
 * Fills up to three friend panels with random Facebook friends and their pictures when enabled, or
 * hides the panels and the invite button when no session exists. It clears the shared requestDone
 * flag and asks the static handler for three random friends. A coroutine then polls that flag
 * before downloading each friend's picture. Each panel gets its own copy of the base material, so
 * a texture assigned for one friend leaves the others alone. After an invitation reply, fuel is
 * credited in the local database and the game status.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Facebook;

public class FacebookInviteFuel : MonoBehaviour
{
	public StatsHandler stats;
	public GameObject[] friends;
	public GameObject inviteButton;
	public Texture2D missingProfileTexture;
	public Material material;

	private Material[] p_material;

	void OnEnable()
	{
		// One material per panel, indexed like friends; the array holds three.
		p_material = new Material[3];

		if(FB.IsLoggedIn && FacebookHandler.isInit)
		{
			
			FacebookHandler.requestDone = false;
			FacebookHandler.RetrieveRandomFriends(3);
			StartCoroutine(WaitForFriends());

			for(int t = 0; t < friends.Length; t++)
			{
				p_material[t] = new Material(material);
				friends[t].GetComponentInChildren<UITexture>().material = p_material[t];
				friends[t].GetComponentInChildren<UILabel>().text = "Chargement...";
				friends[t].SetActive(true);
			}
			inviteButton.SetActive(true);
		}
		else
		{
			for(int t = 0; t < friends.Length; t++)
			{
				 friends[t].SetActive(false);
			}
			inviteButton.SetActive(false);
		}
	}

	IEnumerator WaitForFriends()
	{
		while(!FacebookHandler.requestDone)
		{
			yield return null;
		}
		int i = 0;
		// Stops at whichever runs out first, the fetched list or the panels.
		while(i<FacebookHandler.facebookFriends.Count && i<friends.Length)
		{
			WWW www = new WWW (FacebookHandler.facebookFriends[i].profilePictureURL);
			
			yield return www;

			var panel = friends[i].transform;
			panel.GetComponent<FacebookFriendHandler> ().facebookFriend = FacebookHandler.facebookFriends[i];
			
			Debug.Log(FacebookHandler.facebookFriends[i].profilePictureURL);
			// A URL containing gif gets the fallback texture instead of the downloaded bytes.
			if(FacebookHandler.facebookFriends[i].profilePictureURL.Contains("gif"))
			{
				p_material[i].mainTexture = missingProfileTexture; 
				panel.GetComponentInChildren<UITexture>().material = p_material[i];
			}
			else
			{
				// LoadImageIntoTexture replaces this texture's contents and size with the
				// downloaded image.
				Texture2D tex = new Texture2D(100,100); 
				www.LoadImageIntoTexture(tex);

				p_material[i].mainTexture = tex;
				panel.GetComponentInChildren<UITexture>().material = p_material[i];
			}
			
			panel.GetComponentInChildren<UITexture>().MarkAsChanged();
				
			panel.GetComponentInChildren<UITexture> ().transform.localScale = new Vector3 (100, 100, 1);
			panel.GetComponentInChildren<UILabel>().text = FacebookHandler.facebookFriends[i].name;
			
			i++;
		}
	}

	//ON FB FRIEND INVIT	
	private void CallbackInvite(FBResult result)
	{
		string result_text = result.Text ;
		SimpleJSON.JSONNode outputJson = SimpleJSON.JSONClass.Parse (result_text);
		// Counts the recipients in the reply's to array; for example, 14 invited friends are
		// capped at 10, crediting 100 fuel.
		int send_number = outputJson ["to"].Count;

		if(send_number > 10) {
			send_number = 10 ;
		}

		Debug.Log("Invited " + send_number + " peoples");
		if(send_number > 0)
		{
			// Reads the current fuel from the player row matching the Facebook user id and adds
			// the reward. It logs the amount as a transaction, then writes the new total back.
			int n_fuel = (int)DatabaseHandler.database.SelectAllFromTable ("Players","facebookID = "+FB.UserId)[0].FindData("fuel").dataValue;
			n_fuel += (10 * send_number);
			DatabaseHandler.database.InsertValues("FuelTransactions", new List<SQLiteAPIData>(){
					new SQLiteAPIData("type","fb_connect_earning"),
					new SQLiteAPIData("value", (10 * send_number))});
			
			DatabaseHandler.database.UpdateTable("Players", new List<SQLiteAPIData>(){
					new SQLiteAPIData("fuel",n_fuel)}, 
				"facebookID = "+FB.UserId);
			
			GameStatus.fuel = n_fuel;
			for(int t = 0; t < friends.Length; t++)
			{
				friends[t].SetActive(false);
			}
			inviteButton.SetActive(false);
		}
	}

}
