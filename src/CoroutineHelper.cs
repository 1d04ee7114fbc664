/*
 * Runs coroutines from static entry points through one scene instance, recorded in Awake, so that
 * object must be awake before any static call. It loads a profile picture into a UITexture. When
 * the URL stored for the current user hash matches the request, it reads the picture from
 * PlayerPrefs; otherwise it downloads it over WWW and caches it as base64 PNG. Results go out
 * through static success and fail events. It also delays decor generation.
 */
using UnityEngine;
using System.Collections;
using UI;



public class CoroutineHelper : MonoBehaviour
{

	/// <summary>
	/// Set by whichever instance ran Awake last; every static method dereferences it.
	/// </summary>
	private static CoroutineHelper instance = null;

	void Awake()
	{
		instance = this;

	}


	/// <summary>
	/// Static, so subscribers stay attached across instances; it is raised for both cached and
	/// downloaded pictures.
	/// </summary>
	public static event OnGetTextureSuccesDelegate OnGetTextureSucces;


	public delegate void OnGetTextureSuccesDelegate(string picURL, Texture2D tex);

	public void OnGetTextureSuccesFinished(string picURL, Texture2D tex)
	{
		if  (OnGetTextureSucces != null)
			OnGetTextureSucces(picURL, tex);

	}

	public static event OnGetTextureFailDelegate OnGetTextureFail;

	public delegate void OnGetTextureFailDelegate(string picURL);

	public void OnGetTextureFailFinished(string picURL)
	{
		if  (OnGetTextureFail != null)
			OnGetTextureFail(picURL);
	}



	public static void RetriveAndSetPicture(UITexture tex )
	{
		instance.StartCoroutine ( instance.RetriveAndSetPicture_CR( tex) );
	}
	
	
	IEnumerator RetriveAndSetPicture_CR(UITexture tex)
	{
		
		
		// When not logged in nothing happens, and no event fires.
		if(FB.IsLoggedIn)
		{

			
			Debug.Log ("Retrieve My Facebook Picture ");
			tex.enabled = true;
			// Cleared before the request so that a completion left over from an earlier call
			// cannot end the wait below at once.
			FacebookHandler.requestDone = false;
			FacebookHandler.GetMyProfilePicture(string.Empty);
			// Polls once per frame until the handler sets the flag, then passes the URL it stored
			// on to SetPicture.
			while (!FacebookHandler.requestDone)
			{
				yield return null;
			}	
			
			SetPicture(FacebookHandler.profilePictureURL, tex);
		}
	}
	
	
	
	public static void SetPicture(string profilePicURL, UITexture tex  )
	{
		instance.StartCoroutine ( instance.SetPicture_CR( profilePicURL, tex) );
	}
	
	
	IEnumerator SetPicture_CR( string profilePicURL, UITexture tex  )
	{
		
		// A cache hit only when the URL saved under the current user hash equals the requested
		// one; any other URL is downloaded and overwrites that single cache slot.
		if(PlayerPrefs.HasKey(SQ.API.Infos.User_hash+"_url") && PlayerPrefs.GetString(SQ.API.Infos.User_hash+"_url") == profilePicURL)
		{
			Debug.LogWarning("Load FB Picture from Local "+profilePicURL);
			tex.mainTexture  = RetriveTexture(SQ.API.Infos.User_hash);
			OnGetTextureSuccesFinished(profilePicURL, (Texture2D)tex.mainTexture );
			yield break;
		}
		
		tex.enabled = true;
		
		WWW www = new WWW (  profilePicURL );
		yield return www;
		
		
		
		if(www.error == null)
		{
			tex.mainTexture = www.texture;
			Debug.LogWarning("Save FB Picture To Local "+profilePicURL);
			OnGetTextureSuccesFinished(profilePicURL, (Texture2D)tex.mainTexture );
			// Saving starts after the success event, so listeners get the texture before it is
			// stored.
			StartCoroutine(SaveTexture(www.texture, SQ.API.Infos.User_hash, profilePicURL)); 
		}
		
		else
		{
			Debug.LogError(www.error);
			OnGetTextureFailFinished(profilePicURL );
			
			
		}
		
	}
	
	
	/// <summary>
	/// Keys are saveAs plus _pic, _url, _w and _h, the same keys RetriveTexture and SetPicture_CR
	/// read.
	/// </summary>
	public IEnumerator SaveTexture(Texture2D tex, string saveAs, string url)
	{
		byte[] byteArray = tex.EncodeToPNG();
		string encodedPicture = System.Convert.ToBase64String(byteArray);
		
		
		PlayerPrefs.SetString (saveAs + "_pic", encodedPicture);
		PlayerPrefs.SetString (saveAs + "_url", url);
		PlayerPrefs.SetInt (saveAs + "_w", tex.width );
		PlayerPrefs.SetInt (saveAs + "_h", tex.height );
		
		yield return null;
	}
	
	
	public Texture2D RetriveTexture(string savedImageName)
	{
		string encodedPicture = PlayerPrefs.GetString(savedImageName + "_pic");
		int width = PlayerPrefs.GetInt(savedImageName + "_w");
		int height = PlayerPrefs.GetInt(savedImageName + "_h");
		
		
		
		byte[] decodedBytes = System.Convert.FromBase64String(encodedPicture);
		
		Texture2D tex = new Texture2D(width,height);
		
		// LoadImage replaces the size and pixels from the PNG bytes, so the stored width and
		// height only set the starting size.
		tex.LoadImage(decodedBytes);
		
		return tex;
	}
	
	
	public static void ChangeDecorDelay(string name, int ID, float time = 0 ) 
	{
		instance.StartCoroutine ( instance.ChangeDecorDelay_CR(name, ID, time) );
	}
	
	
	public IEnumerator ChangeDecorDelay_CR(string name, int ID, float time = 0)
	{
		
		// With the default of 0 it still yields before generating.
		yield return new WaitForSeconds (time);
		
		PartialLevelBuilder.GenerateDecorAndLD(name, ID);
	}


}
