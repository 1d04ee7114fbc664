/*
 * Shows a message in a shared alert popup. PopAlert puts the text in the label and gives the URL
 * to the WebRedirector on the URL label's parent, hiding that parent when the URL is null or
 * empty. It then asks the MicroPopupHandler to open the alert panel. Awake stores the component in
 * a static field, so PopAlert works only once an AlertHandler has woken in the scene.
 */
using UnityEngine;

public class AlertHandler : MonoBehaviour {


	public MicroPopupHandler alertPopupHandler;
	public GameObject alertPanel;
	public UILabel textLabel;
	public UILabel urlLabel;
	public GameObject cross;

	/// <summary>
	/// Set by Awake; if several AlertHandlers wake, the last one to run wins.
	/// </summary>
	static AlertHandler instance;

	void Awake(){
		instance = this;
	}

	public static void PopAlert(int alertLevel, string text, string url = ""){

		// Cases 0, 5 and default run the same steps; only level 9 differs, hiding the close cross
		// so the alert cannot be dismissed from it.
		switch (alertLevel) {
		default:
			instance.textLabel.text = text;
			instance.urlLabel.transform.parent.GetComponent<WebRedirector>().myURL = url;

			if(string.IsNullOrEmpty(url))
			{
				instance.urlLabel.transform.parent.gameObject.SetActive(false);
			}else{
				instance.urlLabel.transform.parent.gameObject.SetActive(true);
			}
			instance.cross.SetActive(true);
			break;
		case 9:
			instance.textLabel.text = text;
			instance.urlLabel.transform.parent.GetComponent<WebRedirector>().myURL = url;
			
			if(string.IsNullOrEmpty(url))
			{
				instance.urlLabel.transform.parent.gameObject.SetActive(false);
			}else{
				instance.urlLabel.transform.parent.gameObject.SetActive(true);
			}
			instance.cross.SetActive(false);
			break;
		case 5:
			instance.textLabel.text = text;
			instance.urlLabel.transform.parent.GetComponent<WebRedirector>().myURL = url;
			
			if(string.IsNullOrEmpty(url))
			{
				instance.urlLabel.transform.parent.gameObject.SetActive(false);
			}else{
				instance.urlLabel.transform.parent.gameObject.SetActive(true);
			}
			instance.cross.SetActive(true);
			break;
		case 0:
			instance.textLabel.text = text;
			instance.urlLabel.transform.parent.GetComponent<WebRedirector>().myURL = url;
			
			if(string.IsNullOrEmpty(url))
			{
				instance.urlLabel.transform.parent.gameObject.SetActive(false);
			}else{
				instance.urlLabel.transform.parent.gameObject.SetActive(true);
			}
			instance.cross.SetActive(true);
			break;
		}

		// Touches are blocked, and 0f means no auto-close, because PopChoosenPopup starts
		// WaitToClose only for a nonzero time.
		instance.alertPopupHandler.PopChoosenPopup (instance.alertPanel, true, 0f);
	}
}
