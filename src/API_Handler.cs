/*
 * Reacts to API callbacks in a chain: a finished login asks for the app version, a finished
 * version asks for the game levels once, and the levels reply is turned into Level objects shared
 * through LevelBuilder.listLevels. Offer replies are wrapped item by item into the fuel and bonus
 * lists.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

public class API_Handler : MonoBehaviour {

    List<SQ_API_ITEM_Fuel> listFuelItem = new List<SQ_API_ITEM_Fuel>();
    List<SQ_API_ITEM_Bonus> listBonusItem = new List<SQ_API_ITEM_Bonus>();
    List<Level> listLevels = new List<Level>();
    /// <summary>
    /// Set on the first levels request and never cleared here, so later version replies never ask
    /// for levels again, even if that reply was empty.
    /// </summary>
    bool levelsLoading = false;
    bool levelsLoaded = false;
    public float progressGlobal = 0;
    Coroutine[] cors;

    public bool isLevelLoaded {
        get { return levelsLoaded; }
    }

    void Start() {

    }

    void HandleOnLoginFinished() {
        JALRERA.API.APP.GetVersion();
    }

    void HandleOnGetVersionFinished(JSONNode node) {
        if (!levelsLoaded && !levelsLoading) {
            levelsLoading = true;
            JALRERA.API.GAME.GetLevels();
        }
    }

    void HandleOnGetLevelsFinished(JSONNode node) {
        if (node.Count > 0) {
            levelsLoaded = true;
        }
        listLevels = LevelBuilder.CreateListLevels(ref node);
        LevelBuilder.listLevels = listLevels;
    }

    void HandleOnGetUserDatasFinished(JSONNode node) {

    }

    void HandleOnGetFuelOffersFinished(JSONNode node) {
        for (int i = 0; i < node.Count; i++) {
            listFuelItem.Add(new SQ_API_ITEM_Fuel(node[i]));
        }
    }

    void HandleOnGetBonusOffersFinished(JSONNode node) {
        for (int i = 0; i < node.Count; i++) {
            listBonusItem.Add(new SQ_API_ITEM_Bonus(node[i]));
        }
    }

}
