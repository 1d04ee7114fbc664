/*
 * Map marker for one friend, holding their Facebook id, chosen car, display name and highest level
 * reached. GoToPosition places it at that level's spot on the map, and it shows the car prefab
 * with the friend's profile picture and first name. ChangeCarGFX should run before the label
 * methods, since it is the only code that sets nameLabel. RetrieveFacebookPicture asks the Graph
 * API for the picture URL, and CallBackPicture hands that URL to CoroutineHelper, listening to its
 * shared events until its own URL is reported.
 */
using UnityEngine;
using SimpleJSON;
using System;

public class FriendCarMap : MonoBehaviour
{
    #region variables
    /// <summary>
    /// Identifiant Facebook du joueur
    /// </summary>
    [HideInInspector]
    public string FBID = "-1";
    /// <summary>
    /// Nom de la voiture
    /// </summary>

    private string _carChoosed = "VOITURE BONBON";

    public string carChoosed
    {
        get
        {
            return _carChoosed;
        }

        set
        {
            _carChoosed = value;
        }
    }

    /// <summary>
    /// Nom du joueur
    /// </summary>
    [HideInInspector]
    public string userName = "Jean-Michou";
    /// <summary>
    /// Level du player
    /// </summary>
    [HideInInspector]
    public int levelReached;
    /// <summary>
    /// Decor id of levelReached in the base DLC, read from the Levels table on first use and then
    /// cached. The value 0 means not loaded, so a stored id of 0 is queried again on every read.
    /// </summary>
    private int decorReached
    {
        get
        {
            if (_decorReached == 0)
            {
                _decorReached = DatabaseHandler.database.SelectItemFromTable("Levels", "decorID", "numLevel =  '" + levelReached + "'  AND DLCHash = '" + FriendCarHandler.EscapeSql(GameStatus.baseDLCHash) + "'")[0]["decorID"].AsInt;
            }
            return _decorReached;
        }
    }
    /// <summary>
    /// URL de la photo
    /// </summary>
	private string profilePicURL;

    /// <summary>
    /// Le game object Picture
    /// </summary>
    public GameObject picture;

    /// <summary>
    /// Le gameObject enfant body + decale
    /// </summary>
    public GameObject carGFX;

    private UILabel nameLabel;

    private int _decorReached;

    #endregion

    #region Methods

    void Awake()
    {
    }

    /// <summary>
    /// Moves to the world position of levelReached's level handler, at the course height from
    /// carHandler, then shifts offset units left in local space. Nothing moves while levelReached
    /// is 0 or less.
    /// </summary>
    public void GoToPosition(float offset)
    {
        if (levelReached > 0)
        {
            Vector3 worldPos = GameStatus.GetLevelHandler(levelReached).transform.position;
            worldPos.y = GameStatus.carHandler.yCourseWorld;
            transform.position = worldPos;
            transform.localPosition = new Vector3(transform.localPosition.x - offset, transform.localPosition.y, transform.localPosition.z);
        }
    }

    /// <summary>
    /// An empty argument falls back to carChoosed. The old graphic is destroyed, and a fresh prefab
    /// instance is parented at the origin with unit scale. picture becomes the first child three
    /// levels down, and its FacebookProfilePicture component is destroyed.
    /// </summary>
    public void ChangeCarGFX(string newSpriteName = "")
    {

        string spriteNameToRetrieve = string.IsNullOrEmpty(newSpriteName) ? carChoosed : newSpriteName;

        Debug.LogWarning(userName + " got car : " + spriteNameToRetrieve);
        DestroyImmediate(carGFX);
        carGFX = Instantiate(GameStatus.carHandler.carsPrefabs[spriteNameToRetrieve]) as GameObject;
        carGFX.transform.parent = transform;
        carGFX.transform.localScale = Vector3.one;
        carGFX.transform.localPosition = Vector3.zero;
        picture = carGFX.transform.GetChild(0).GetChild(0).GetChild(0).gameObject;
        Destroy(picture.GetComponent<FacebookProfilePicture>());
        nameLabel = carGFX.GetComponentInChildren<UILabel>();
    }

    /// <summary>
    /// Needs nameLabel from ChangeCarGFX; clears the name as well as resetting the picture.
    /// </summary>
    public void SetDefaultPictureProfile(Texture2D defaultTexture)
    {
        picture.GetComponent<UITexture>().mainTexture = defaultTexture;
        nameLabel.text = string.Empty;
    }

    /// <summary>
    /// If fbID not set : Use its own FBId
    /// </summary>
	public void RetrieveFacebookPicture(string fbID = "")
    {
        if (FB.IsLoggedIn)
        {
            // The argument takes priority, then this marker's FBID; "0" stands for no id and skips
            // the request.
            string idToRetrieve = string.IsNullOrEmpty(fbID) ? (string.IsNullOrEmpty(FBID) ? "0" : FBID) : fbID;
            Debug.LogWarning("Loading ProfilePic of FBID : " + idToRetrieve + " // this.FBID : " + FBID);
            if (idToRetrieve != "0")
            {
                FB.API("/v2.1/" + idToRetrieve + "?fields=picture.width(128).height(128)", Facebook.HttpMethod.GET, CallBackPicture);
            }
        }
        // Runs whether or not a request was made: the label shows the first whitespace-separated
        // word of the upper-cased name, so "red fox" becomes "RED".
        nameLabel.text = userName.ToUpperInvariant().Split(null)[0];
    }

    public void Hide()
    {
        GetComponent<UIWidget>().alpha = 0f;
        gameObject.SetActive(false);


    }

    /// <summary>
    /// Only shows the marker once ChangeCarGFX has set nameLabel.
    /// </summary>
    public void Reveal()
    {
        if (nameLabel != null)
        {
            GetComponent<UIWidget>().alpha = 1f;
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Reads picture.data.url from the Graph response. Both handlers are attached before the
    /// download starts, on events that other markers also use, hence the URL check in each handler.
    /// </summary>
    void CallBackPicture(FBResult result)
    {
        JSONNode json = JSON.Parse(result.Text);
        Debug.LogError("CallBackPictureCar : " + result.Text);
        profilePicURL = json["picture"]["data"]["url"].Value;
        CoroutineHelper.OnGetTextureFail += HandleOnGetTextureFail;
        CoroutineHelper.OnGetTextureSucces += HandleOnGetTextureSucces;
        CoroutineHelper.SetPicture(profilePicURL, picture.GetComponent<UITexture>());
    }

    void HandleOnGetTextureSucces(string picURl, Texture2D tex)
    {
        // Both handlers are detached on either outcome for this car's own URL, so each request is
        // handled once.
        if (picURl == profilePicURL)
        {
            CoroutineHelper.OnGetTextureFail -= HandleOnGetTextureFail;
            CoroutineHelper.OnGetTextureSucces -= HandleOnGetTextureSucces;
            Debug.Log("Succes retrieve FB picture for " + userName);
        }
    }

    void HandleOnGetTextureFail(string picURl)
    {
        if (picURl == profilePicURL)
        {
            CoroutineHelper.OnGetTextureFail -= HandleOnGetTextureFail;
            CoroutineHelper.OnGetTextureSucces -= HandleOnGetTextureSucces;
            Debug.Log("Fail retrieve FB picture for " + userName);
        }
    }

    #endregion
}
