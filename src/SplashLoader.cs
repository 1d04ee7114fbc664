using UnityEngine;
	
/// <summary>
/// Start only fetches the UITexture into a local and loads no texture.
/// </summary>
public class SplashLoader : MonoBehaviour 
	{
	// VARIABLES //
	public string iphone3GS;
	public string iPhone4_4S;
	public string iPhone5_5S;
	public string iPad2_Mini;
	public string iPad3_4;
	
	private Texture2D textureToLoad;
	
	public GameStatus.DeviceModel defaultModel;
	
	
	// METHODS //
	//Use this for initialization
	void Start()
		{
		UITexture ut = GetComponent<UITexture>();
		}
	
	//Update is called once per frame
	void Update()
		{}
	}
