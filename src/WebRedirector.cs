/*
 * redirect you on the rulebook url
 */

using UnityEngine;

public class WebRedirector : MonoBehaviour
{
    // l'url sur lequel on redirige l'utilisateur
    public string myURL = "www.google.com";

    public void GoToURL(string url)
    {
        Application.OpenURL(url);
    }

    public void GoToMyURL()
    {
        GoToURL(myURL);
        Debug.LogWarning("Redirecting to " + myURL);
    }

    public void GoToMyLabelURL()
    {
        GoToURL(GetComponent<UILabel>().text);
    }
}
