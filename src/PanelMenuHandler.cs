/*
 * GoToBigButton makes the top texture, the pasFacebook panel and the play sprite fully opaque and
 * re-enables the play sprite's collider.
 */
using UnityEngine;

public class PanelMenuHandler : MonoBehaviour
{
    public UITexture panelTop;

    public UIPanel pasFacebook;

    public UISprite facebookConnect;

    public UISprite play;
    public UISprite playMini;


    public void GoToBigButton()
    {
        panelTop.alpha = 1;
        pasFacebook.alpha = 1;


        play.alpha = 1;
        play.collider.enabled = true;
    }

}
