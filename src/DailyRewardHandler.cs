/*
 * Listens for the daily reward result and, on success, stores the amount, sets gold, refreshes HUD
 * labels and pops the reward panel. The subscription lives from Start until OnDestroy.
 */
using System.Collections;
using UnityEngine;

public class DailyRewardHandler : MonoBehaviour {

    public MicroPopupHandler microPopup;

    public GameObject panelPopupReward;

    public HUDMajValue labelToUpdate;

    void Start()
    {
        SQ.API.USER.OnGetDailyRewardFinished += HandleOnGetDailyRewardFinished;
    }

    IEnumerator Later()
    {
        yield return new WaitForSeconds(2f);

        microPopup.PopChoosenPopup(panelPopupReward, true, 0f);
    }

    void HandleOnGetDailyRewardFinished (SimpleJSON.JSONNode node)
    {
        // On a false status nothing changes: no gold update and no popup.
        if (node["status"].AsBool == true)
        {
            GameStatus.dailyReward = node["reward"]["amount"].AsInt;
            GoldHandler.SetGold(node["reward"]["gold"].AsInt);
            Debug.LogWarning("DailyReward : " + GameStatus.dailyReward);
            HUDMajValue.UpdateTxtAll(null);

            microPopup.PopChoosenPopup(panelPopupReward, true, 0f);
        }
    }

    void OnDestroy()
    {
        SQ.API.USER.OnGetDailyRewardFinished -= HandleOnGetDailyRewardFinished;
    }
}
