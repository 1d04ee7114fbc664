using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using ChartboostSDK;

/// <summary>
/// Turns a finished level's reward into gold. It either pays the standard amount directly or offers
/// a rewarded video first and then asks the server for the bonus.
/// </summary>
public class AfterGameRewardHandler : MonoBehaviour
{
    #region Dictionnaire des cubes
    static Dictionary<string, int> cubeValues;
    #endregion

    #region 1. FIELDS
    public MicroPopupHandler popupRoundHandler;

    public GameObject popUpAskingForVideo;
    public UILabel labelWinning;
    public ButtonPusher buttonPusherAskingForVideo;

    /// <summary>
    /// Gold still to be paid for the current level. Zero means nothing is pending, and every payout
    /// path calls CleanParams after paying so the amount is never paid twice.
    /// </summary>
    int pendingReward = 0;

    /// <summary>
    /// The string "0" means no server reward has been recorded. isReadyToAsk compares against it,
    /// so CleanParams must reset to exactly this value.
    /// </summary>
    string lastRewardHash = "0";
    string lastLevelHash = "0";

    public AudioClip chutePiece;
    #endregion


    #region 2. ACTIONS

    public bool isReadyToAsk
    {
        get
        {
            // Offers the video only while StatsHandler waits for an action and some reward state
            // is set. With nothing pending, HandleOnStarAnimationFinished skips the popup.
            return (StatsHandler.isWaitingForAnAction && (lastRewardHash != "0" || lastLevelHash != "0" || pendingReward != 0));
        }
    }

    private string winningText
    {
        get
        {
            return "VOUS AVEZ GAGNÉ " + pendingReward;
        }
    }

    void Awake()
    {
        // The delegate is built the same way in OnDestroy, so removing it matches this handler and
        // no callback fires on a destroyed object.
        SQ.API.GAME.OnSaveFinishedNode += new SQ_API_GAME.OnSaveDelegateNode(HandleOnSaveFinished);
        StatsHandler.OnStarAnimationFinished += HandleOnStarAnimationFinished;
        // A new game clears the previous level's reward state, so a late save reply cannot carry
        // gold into the next level.
        GamePlay.OnNewGame+=CleanParams;
        
    }

    private void OnDestroy()
    {
        SQ.API.GAME.OnSaveFinishedNode -= new SQ_API_GAME.OnSaveDelegateNode(HandleOnSaveFinished);
        StatsHandler.OnStarAnimationFinished -= HandleOnStarAnimationFinished;
        GamePlay.OnNewGame-=CleanParams;
    }
    
    private void CleanParams()
    {
        lastRewardHash = "0";
        lastLevelHash = "0";
        pendingReward = 0;
    }
    
    void GetReward(int val)
    {
        GoldHandler.GainGold(val);
        // The flag is set before the local database write. Even if that write fails, this session
        // will not pay offline again for the same level.
        GameStatus.level.rewardGotten = true;
        
        AudioController.PlayEffect(chutePiece);

        // Save Reward In Case of internet infos
        string levelHash = GameStatus.level.hash == null ? null : GameStatus.level.hash.Replace("'", "''");
        // Single quotes are doubled so that a quote inside the hash cannot end the SQL string
        // literal. For example, "a'b" becomes "a''b".
        DatabaseHandler.database.UpdateTable("Levels",new List<SQLiteAPIData>()
            { new SQLiteAPIData("rewardGotten", "true") },"version = '" + levelHash + "'");
    }

    void HandleOnStarAnimationFinished()
    {
        // Offline there is no server reply, so a 3-star level not yet rewarded takes its reward
        // from local level data. Online, the amount comes from HandleOnSaveFinished.
        if (!SQ.API.Infos.internetReachable && !GameStatus.level.rewardGotten && GameStatus.nbStars == 3)
            pendingReward = GameStatus.level.reward;
        
        if (isReadyToAsk)
        {
            AskVideo();
        }
        else
        {
            // This branch is reached when StatsHandler is not waiting for an action. Any pending
            // amount is paid at once, with no video offer.
            if (pendingReward != 0)
            {
                GetReward(pendingReward);
                CleanParams();
            }
        }
    }

    /// <summary>
    /// Only a successful save reply changes state. For any other message, the previous reward state
    /// is left as it was.
    /// </summary>
    void HandleOnSaveFinished(JSONNode node, string levelHash)
    {
        if (node["message"].Value == "game.save.success")
        {
            string status = node["rewards"]["status"].Value;
            switch (status)
            {
                case "game.level.reward.obtained":
                    lastRewardHash = node["rewards"]["rewardHash"].Value;
                    lastLevelHash = levelHash;
                    // The amount is only stored here. It is paid later, either after the video
                    // prompt or when the star animation ends.
                    pendingReward = node["rewards"]["amount"].AsInt;
                    Debug.Log("Reward " + status + " : Va recevoir " + pendingReward + " golds.");
                    Debug.Log("RewardHash : " + lastRewardHash);
                    break;
                case "game.level.nofind.reward":
                    Debug.LogError("Reward " + status + " : Pas de reward dans l'API pour ce niveau ");
                    CleanParams();
                    break;
                case "game.level.no.reward":
                    Debug.LogError("Reward " + status + " : Pas assez d'étoiles ");
                    CleanParams();
                    break;
                case "game.level.reward.already.obtained":
                    Debug.LogError("Reward " + status + " : Déjà eu ce reward ");
                    CleanParams();
                    break;
                default:
                    Debug.LogError("Reward " + status + " : Erreur inconnu ");
                    CleanParams();
                    break;
            }
        }
    }
    


    /// <summary>
    /// The handler unsubscribes itself on every reply, whether it succeeded or not, so one
    /// SaveReward call leads to at most one payout.
    /// </summary>
    void HandleOnSaveRewardFinished(JSONNode node)
    {
        if (node["message"].Value == "game.save.video.success")
        {
            string status = node["rewards"]["status"].Value;
            if (status == "game.level.reward.video.obtained")
                GetReward(node["rewards"]["amount"].AsInt + pendingReward);
            else
                GetReward(pendingReward); // On something wrong happend, we still give at least the standard reward
            
            CleanParams();
        }
        
        // Added in OnVideoSuccesCallback just before SaveReward. Removing it here keeps repeated
        // videos from stacking handlers.
        SQ.API.GAME.OnSaveRewardFinished -= HandleOnSaveRewardFinished;
    }


    public void AskVideo()
    {
        labelWinning.text = winningText;
        
        if (SQ.API.Infos.internetReachable)
        {
          
            // Si la publicité est disponible, le bouton video est actif dans la pop up
            if(Chartboost.hasRewardedVideo(CBLocation.TurnComplete))
            {
                Debug.Log("Publicité disponible pour CBLocation.TurnComplete, affichage du bouton");
                buttonPusherAskingForVideo.TurnOn();
                buttonPusherAskingForVideo.gameObject.SetActive(true);
            }
            // Sinon il ne l'est pas
            else
            {
                Debug.Log("Publicité non disponible pour CBLocation.TurnComplete, désactivation du bouton");
                buttonPusherAskingForVideo.TurnOff();
                buttonPusherAskingForVideo.gameObject.SetActive(false);
            }
        }
        else
        {
            buttonPusherAskingForVideo.TurnOff();
            buttonPusherAskingForVideo.gameObject.SetActive(false);
        }
        // On affiche la pop up pour demander si le joueur veut voir la pub
        popupRoundHandler.PopChoosenPopup(popUpAskingForVideo,true,0f);
    }

    public void AnswerVideo(bool rep)
    {
        if (rep)
            AnswerYes();
        else
            AnswerNo();

	}

    public void AnswerYes()
    {
		DisplayVideo();


	}
    public void AnswerNo()
    {
        GetReward(pendingReward);
        CleanParams();
        popupRoundHandler.ClosePopup();

	}



    // Main function to display the video ad
    private void DisplayVideo()
    {
        Debug.Log("Display Video Ad ");

        // From app.dashboard.chartboost.com, for each location, you can check if a Rewarded 
        // Video is ready to be displayed via the hasRewardedVideo() method before showing it. 
        // One major advantage of hasRewardedVideo(CBLocation) is that it does not trigger 
        // any CPMs.

        if (Chartboost.hasRewardedVideo(CBLocation.TurnComplete))
        {
            Debug.Log("Ad in cache => Show ad");

            // On coupe la musique pendant l'affichage de la pub
            AudioController.ActiveMusics(false);

            // On Souscrit aux events des callbacks de chatboost
            SubscribeToCBEvents();

            // On desactive les UICamera pour empecher les cliques
            UICamera[] cams = GameObject.FindObjectsOfType<UICamera>();
            for (int i = 0; i < cams.Length; i++)
            {
                cams[i].enabled = false;
            }
            Chartboost.showRewardedVideo(CBLocation.TurnComplete);
        }
        else
        {
            Debug.Log("No Ad in cache => Can't show ad");
        }
    }

    void DisplayErrorDuringVideo()
    {
        Debug.LogError("Video error : Error durring video");
    }

    #region Callbacks

    // Called when an ad fails to load
    void OnVideoFailCallback()
    {
        // On send la récompense de base quand meme au cas ou
        GetReward(pendingReward);
        CleanParams();
        popupRoundHandler.ClosePopup();
        DisplayErrorDuringVideo();
        UnsubscribeFromCBEvents();
    }

    // Called before the Rewarded Video UI is closed
    // This is recommended for Rewarded Video, as users might drag along the play to complete 
    // before it becomes available to reward
    void OnVideoClosedCallback()
    {

        // On send la récompense de base quand meme au cas ou
        GetReward(pendingReward);
        CleanParams();
        popupRoundHandler.ClosePopup();
        UnsubscribeFromCBEvents();
    }

    // Called after a Rewarded Video has been viewed completely, user should be rewarded with
    // in game currency at this point
    void OnVideoSuccesCallback()
    {
        // On envoi que la video est complete pour obtenir le reward
        string body = "{" +
            "\"levelHash\": \"" + lastLevelHash + "\"," +
            "\"levelRewardsHash\":\"" + lastRewardHash + "\", " +
            "\"date\":\"" + DateTime.UtcNow.ToString("yyyy-M-d HH:mm:ss") + "\"}";

        // Subscribe before sending, so a reply that arrives right away is not missed.
        SQ.API.GAME.OnSaveRewardFinished += HandleOnSaveRewardFinished;
        SQ.API.GAME.SaveReward(body, false);

        // The gold is not paid here. It arrives only when the server replies in
        // HandleOnSaveRewardFinished.
        popupRoundHandler.ClosePopup();
    }

    #endregion

    #region Subscriptions

    // Helper method
    void SubscribeToCBEvents()
    {
        Chartboost.didFailToLoadRewardedVideo += HandledidFailToLoadRewardedVideo;
        Chartboost.didDismissRewardedVideo += HandledidDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo += HandledidCloseRewardedVideo;
        Chartboost.didCompleteRewardedVideo += HandledidCompleteRewardedVideo;
    }

    // Helper method
    void UnsubscribeFromCBEvents()
    {
        Chartboost.didFailToLoadRewardedVideo -= HandledidFailToLoadRewardedVideo;
        Chartboost.didDismissRewardedVideo -= HandledidDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo -= HandledidCloseRewardedVideo;
        Chartboost.didCompleteRewardedVideo -= HandledidCompleteRewardedVideo;
    }

    void HandledidCompleteRewardedVideo(CBLocation location, int reward)
    {
        // On remet la musique une fois la pub finis
        AudioController.FetchPlayerPref();
        OnVideoSuccesCallback();
    }

    void HandledidCloseRewardedVideo(CBLocation location)
    {
        // On remet la musique une fois la pub finis
        AudioController.FetchPlayerPref();

        // On réactive les UICamera pour permettre les cliques
        UICamera[] cams = GameObject.FindObjectsOfType<UICamera>();
        for (int i = 0; i < cams.Length; i++)
        {
            cams[i].enabled = true;
        }
        // A close after completion still pays pendingReward here. This depends on the order in
        // which the SDK fires completion and close.
        OnVideoClosedCallback();
        UnsubscribeFromCBEvents();
    }

    void HandledidDismissRewardedVideo(CBLocation location)
    {
        // On remet la musique une fois la pub finis
        AudioController.FetchPlayerPref();

        // On réactive les UICamera pour permettre les cliques
        UICamera[] cams = GameObject.FindObjectsOfType<UICamera>();
        for (int i = 0; i < cams.Length; i++)
        {
            cams[i].enabled = true;
        }
        OnVideoClosedCallback();
        UnsubscribeFromCBEvents();
    }

    void HandledidFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
    {
        // On remet la musique une fois la pub finis
        AudioController.FetchPlayerPref();

        // On réactive les UICamera pour permettre les cliques
        UICamera[] cams = GameObject.FindObjectsOfType<UICamera>();
        for (int i = 0; i < cams.Length; i++)
        {
            cams[i].enabled = true;
        }
        OnVideoFailCallback();
        UnsubscribeFromCBEvents();
    }

    #endregion

    #endregion
}
