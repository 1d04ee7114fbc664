/*
 * Represents another player's car. Config stores the Facebook id, a time and upper-cased car and
 * name. MajName writes the first word of a name into a label, and RetrieveFacebookPicture asks the
 * Graph API for a 128 pixel picture URL. The callback hands that URL to
 * CoroutineHelper.SetPicture. The picture and car objects are found by fixed child indices.
 */
using UnityEngine;
using SQ;
using SimpleJSON;
using UI;
public class FriendCar : MonoBehaviour {

    public GameObject _picture;
    GameObject _carGFX;

    public string carChoosed = "VOITURE BONBON";

    public string userName = string.Empty;

    public string FBID;

    int progress; 

    string profilePicURL;

    public int time_int;

    public float ranking_ratio;
    public float adjusted_ranking_ratio;
    public bool needToRun = false;

    public GameObject picture
    {
        get
        {
            if (_picture == null)
            {
                // Cached after the first lookup; it relies on the object having this exact nesting
                // under child 1.
                _picture = transform.GetChild(1).GetChild(0).GetChild(0).GetChild(0).gameObject;
            }
            return _picture;
        }
    }
    
    GameObject carGFX { get 
    {
        if (_carGFX == null)
        {
            _carGFX = transform.GetChild(1).gameObject;
        }
        return _carGFX; 
    }
    set { _carGFX = value; }
    }

    public string time_str
    {
        get
        {
            // Whole thousands become the first field and the remainder in tens the second: 12345
            // gives 12 and (12345-12000)/10 = 34, so "12:34".
            return (time_int / 1000).ToString("00") + ":" + ((time_int - (time_int / 1000)*1000)/10).ToString("00");
        }
        
    }

	// Use this for initialization
	public void Config (string _FBid, int _time, string car, string name) {

        
        FBID = _FBid;
        time_int = _time;
        carChoosed = car.ToUpper();
        userName = name.ToUpper();
	}

    public void MajName()
    {
        UILabel nameLabel = transform.GetChild(1).GetChild(0).GetChild(1).GetComponent<UILabel>();
        if (nameLabel != null)
        {
            if (FB.IsLoggedIn)
            {
                // For the logged-in player's own car the name comes from SQ.API.Infos rather than
                // the stored userName.
                if (FB.UserId == FBID)
                {
                    // Split() with no arguments splits on whitespace, so only the first word is
                    // shown.
                    nameLabel.text = SQ.API.Infos.userName.ToUpper().Split()[0] ;
                }
                else
                {
                    nameLabel.text = userName.ToUpper().Split()[0];
                }

            }
            else
            {
                nameLabel.text = userName.ToUpper().Split()[0];
            }
            
            nameLabel.effectDistance = new Vector2(-2.68f, 2.32f);
        }
    }

   

    public void SetDefaultPictureProfile(Texture2D defaultTexture)
    {

        picture.GetComponent<UITexture>().mainTexture = defaultTexture;

    }

    public void RetrieveFacebookPicture(string fbID = "")
    {

        if (FB.IsLoggedIn)
        {
            // Prefers the argument, then the FBID set by Config, then the logged-in user's id.
            var id = string.IsNullOrEmpty(fbID) ? string.IsNullOrEmpty(FBID) ? FB.UserId : FBID : fbID;
            FB.API("/v2.1/" + id + "?fields=picture.width(128).height(128)", Facebook.HttpMethod.GET, CallBackPicture);
        }

    }
    void CallBackPicture(FBResult result)
    {
        // On error nothing happens, so the texture keeps what it had, such as the default from
        // SetDefaultPictureProfile.
        if (string.IsNullOrEmpty(result.Error))
        {
            JSONNode json = JSON.Parse(result.Text);
            profilePicURL = json["picture"]["data"]["url"].Value;

            CoroutineHelper.SetPicture(profilePicURL, picture.GetComponent<UITexture>());
        }

    }


   
}
