/*
 * Runs an in-game shop that sells fuel, bonuses and gold, switches its category screens and
 * carries out purchases. Offers come either from the server, whose events call the CreateFuelItem,
 * CreateBonusItem and CreateGoldItem handlers, or from local SQLite tables through the static
 * OnFetchShopDataFromLocal event. Fuel and bonus purchases first pass through CheckMajShopAPI_CR.
 * It checks connectivity, may refetch stale offers, then raises OnCheckMajShopAPIFinished, where a
 * one-shot handler compares the player's gold to the price and shows a confirmation or "no more
 * coin" popup. Confirming calls a Validate method that sends the buy to the server, and the
 * server's completion events apply the result. The static canInteract flag gates the entry points,
 * and lastCategory records which screen to offer after gold is bought.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ChartboostSDK;
using SimpleJSON;
using SQ;
using static SQ.API;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Awake writes this instance into GameStatus.shop and its Opaque into the static OpaqueStatic, so
/// the statics refer to the most recently awakened ShopHandler.
/// </summary>
public class ShopHandler : MonoBehaviour
{
    /// <summary>
    /// Records where the shop was entered from; lastOrigin feeds the no-internet popup, and
    /// lastOriginGame == LowFuel makes a completed fuel purchase start play.
    /// </summary>
    public enum OriginShop
    {
        Ingame,
        Map,
        LowFuel,
        NoFuel,
        Shop,
        FuelShop,
        Bank
    }

    public GameObject[] categories;
    public GameObject CapotPanel;
    public GameObject CategoryPanel;
    public GameObject LevelsPanel;
    public UIDraggableCamera dragCamera;
    public TweenColor backgroundTexture;

    /// <summary>
    /// Rebuilt on every load and sorted by ascending capacityBonus, so index i pairs with the i-th
    /// key of fuelShopHandler.quantities.
    /// </summary>
    public List<SQ_API_ITEM_Fuel> listFuelItems = new List<SQ_API_ITEM_Fuel>();
    public List<SQ_API_ITEM_Bonus> listBonusItems = new List<SQ_API_ITEM_Bonus>();
    /// <summary>
    /// These slots are not created here: CreateGoldItem fills slot i from server offer i, so there
    /// must be at least as many slots as offers.
    /// </summary>
    public List<GoldAmount> listGoldItems = new List<GoldAmount>();
    public ShopTweenHandler shopTweenHandler;
    /// <summary>
    /// False until a non-map category is opened; the first opening fades the background in, and
    /// later calls only switch category.
    /// </summary>
    private bool opened;
    public BoxCollider EventInterceptor;
    private ShopHandler.OriginShop lastOrigin;

    private ShopCategory.Category currentCategory;

    /// <summary>
    /// Set to Essence or Boost when gold runs short, so that after a gold purchase GoBackWhereIWas
    /// can offer a return to that screen.
    /// </summary>
    public ShopCategory.Category lastCategory;
    /// <summary>
    /// Transparent white; used as the tween's start colour when the shop closes back to the map.
    /// </summary>
    private Color originColor = new Color(1, 1, 1, 0);

    private Color currentBackgroundColor;
    private FuelShopHandler fuelShopHandler;
    /// <summary>
    /// Fuel size picked in BuyFuelAfterCheck and reused by ValidateFuelBuy and BuyFuelEffectif, so
    /// those two only work after a check has run.
    /// </summary>
    private FuelShopProperty.FuelShopQuantity quantity;

    public delegate void GeneralDelegate(params object[] listParams);

    /// <summary>
    /// Purchase handlers attach to this just before a check and remove themselves when it fires, so
    /// each check drives one purchase.
    /// </summary>
    public event GeneralDelegate OnCheckMajShopAPIFinished;

    /// <summary>
    /// Set by the three local loaders; FetchShopDataFromLocal clears all three before reloading.
    /// </summary>
    private static bool fuelLocalyLoaded, bonusLocalyLoaded, goldLocalyLoaded;

    /// <summary>
    /// hasMajGold becomes true when a server gold offer differs from the one already held in its
    /// slot; BuyGold_CR then skips the purchase.
    /// </summary>
    private static bool hasMajFuel, hasMajBonus, hasMajGold;

    public HUDMajValue bankAmount;

    private float lastTimeChecked;

    /// <summary>
    /// Reads the API's per-list download flags; FetchShopDataFromAPI clears them, so polling
    /// coroutines wait until all three lists have arrived.
    /// </summary>
    public static bool isLoaded
    {
        get { return SQ.API.SHOP.fuelDownloaded && SQ.API.SHOP.bonusDownloaded && SQ.API.SHOP.goldDownloaded; }
    }

    public static bool isLocalyLoaded
    {
        get
        {
            return fuelLocalyLoaded && bonusLocalyLoaded && goldLocalyLoaded;
        }
    }

    /// <summary>
    /// Matched by substring against bonus codes; BuyBonusEffectif counts every bonus whose code
    /// lacks the freeze identifier as slow.
    /// </summary>
    public static string slowLabelIdentifier = "bonus_2";
    public static string freezeLabelIdentifier = "bonus_1";

    /// <summary>
    /// Remembered by the check step so the later ValidateBonusBuy or ValidateBonusUnlock call knows
    /// which bonus and quantity to send.
    /// </summary>
    private string lastBonus;
    private int lastBonusQuantity = 1;

    public GameObject panelReturnToBonus;

    public GameObject panelReturnToFuel;
    public GameObject panelBonusConfirmation;
    public GameObject panelFuelConfirmation;
    public GameObject panelNoMoreCoin;
    public GameObject panelAlertPopup;
    public GameObject panelNoInternet;
    public GameObject panelNoFBNoGold;
    public GameObject panelNoAd;
    public GameObject panelContinueWithFacebook;
    public MicroPopupHandler alertPopUpHandler;
    public MicroPopupHandler alertPopUpHandler2;
    public GameObject Opaque;

    public static GameObject OpaqueStatic;

    public static bool hasMajItem
    {
        get { return hasMajFuel || hasMajBonus || hasMajGold; }
    }

    /// <summary>
    /// Uses substring matching rather than equality, returning the first item in list order whose
    /// code contains the name, or null when none does.
    /// </summary>
    public SQ_API_ITEM_Bonus getBonusByName(string bonusName)
    {
        for (int i = 0; i < listBonusItems.Count; i++)
        {
            if (listBonusItems[i].code.Contains(bonusName))
            {
                return listBonusItems[i];
            }
        }
        return null;
    }

    private void Awake()
    {
        GameStatus.shop = this;
        OpaqueStatic = Opaque;
    }

    /// <summary>
    /// Static, so it is shared by every instance and by the static Enable/Disable variants used
    /// where no instance is at hand.
    /// </summary>
    public static bool canInteract = true;

    public void EnableInteraction()
    {
        canInteract = true;
    }

    public void DisableInteraction()
    {
        canInteract = false;
    }

    public static void EnableInteractionSTATIC()
    {
        canInteract = true;
    }

    public static void DisableInteractionSTATIC()
    {
        canInteract = false;
    }

    /// <summary>
    /// Forwards the same argument array given to CheckMajShopAPI, which is how the one-shot
    /// handlers recover the quantity or bonus name.
    /// </summary>
    public void CheckMajShopAPIFinished(params object[] listParams)
    {
        if (OnCheckMajShopAPIFinished != null)
        {
            OnCheckMajShopAPIFinished(listParams);
        }
    }

    public void CheckMajShopAPI(params object[] listParams)
    {
        StartCoroutine(CheckMajShopAPI_CR(listParams));
    }

    public MicroPopupHandler syntheAchat;
    public GameObject achatProcessing;

    /// <summary>
    /// Blocks input, waits for the connectivity check, and when online either refetches or
    /// refreshes the fetch time before raising the finished event. A refetch happens only when a
    /// fetch time exists and is more than minTimeBetweenFetch (3) minutes old. Because the other
    /// branch resets the time to now, a fetch at 10:00 followed by checks at 10:02 and 10:04
    /// refetches at neither, since 10:04 is within 3 minutes of 10:02. When offline the finished
    /// event is not raised.
    /// </summary>
    public IEnumerator CheckMajShopAPI_CR(params object[] listParams)
    {
        DisableInteraction();
        Debug.LogWarning("CheckMajShopAPI_CR - Display NoInternet");
        // Shows the no-internet popup and overlay when the check finds no connection; the
        // Infos.internetReachable test below relies on that check having finished.
        yield return StartCoroutine(DisplayNoInternet(currentCategory, lastOrigin, currentBackgroundColor));
        if (SQ.API.Infos.internetReachable)
        {
            Debug.LogWarning("CheckMajShopAPI_CR - Internet reachable");
            if (lastTimeFetchShop != DateTime.MinValue && lastTimeFetchShop.AddMinutes(minTimeBetweenFetch) < DateTime.UtcNow)
            {
                FetchShopDataFromAPI();
                syntheAchat.PopChoosenPopup(achatProcessing,true);
                Debug.LogWarning("CheckMajShopAPI_CR - need fetchDataFromAPI");
                // Polls once per frame until the API reports all three offer lists downloaded.
                while (!isLoaded)
                {
                    yield return null;
                }
                Debug.LogWarning("CheckMajShopAPI_CR - fetchDataFromAPI Done");
                CheckMajShopAPIFinished(listParams);
                syntheAchat.ClosePopup();
                EnableInteraction();
            }
            else
            {
                Debug.LogWarning("CheckMajShopAPI_CR - NO NEED for fetchDataFromAPI");
                lastTimeFetchShop = DateTime.UtcNow;
                EnableInteraction();
                CheckMajShopAPIFinished(listParams);
            }
        }
        // Reached on every path, including offline, so input is re-enabled once the coroutine
        // ends.
        EnableInteraction();
    }

    /// <summary>
    /// Acts only while server offers are still missing; the fade is reversed only when it is fully
    /// visible (tweenFactor at 1).
    /// </summary>
    public void CloseSyntheAchat()
    {
        if (!isLoaded)
        {
            if(syntheAchat.GetComponentInChildren<TweenAlpha>().tweenFactor>=1){
                syntheAchat.GetComponentInChildren<TweenAlpha>().PlayReverse();
            }
            syntheAchat.ClosePopup();
            EnableInteraction();
        }
    }

    /// <summary>
    /// MinValue means no server bonus list has arrived yet; CheckMajShopAPI_CR then skips
    /// refetching and just stamps the current time.
    /// </summary>
    private DateTime lastTimeFetchShop = DateTime.MinValue;
    /// <summary>
    /// Minutes, passed to DateTime.AddMinutes.
    /// </summary>
    double minTimeBetweenFetch = 3F;

    // Use this for initialization
    private void Start()
    {
        // Hooks the server offer and purchase events before any fetch below starts, so their
        // results have a receiver.
        SQ.API.SHOP.OnGetFuelOffersFinished += CreateFuelItem;
        SQ.API.SHOP.OnGetBonusOffersFinished += CreateBonusItem;
        SQ.API.SHOP.OnGetGoldOffersFinished += CreateGoldItem;

        SQ.API.SHOP.OnBuyFuelFinished += BuyFuelEffectif;
        SQ.API.SHOP.OnBuyBonusFinished += BuyBonusEffectif;
        SQ.API.SHOP.OnBuyGoldFinished += BuyGoldEffectif;

        OpenIABEventManager.purchaseFailedEvent += HandlepurchaseFailedEvent;

        // Subscription order sets the local load order: gold, then fuel, then bonus.
        OnFetchShopDataFromLocal+=(CreateGoldItemFromLocalBDD);
        OnFetchShopDataFromLocal+=(CreateFuelItemFromLocalBDD);
        OnFetchShopDataFromLocal+=(CreateBonusItemFromLocalBDD);

        // This popup carries the post-purchase prompt to continue with Facebook, so closing it
        // routes the player onward just as a logged-in player is routed directly.
        alertPopUpHandler2.OnPopupClose += GoBackWhereIWas;
        // Needed before any fuel offers load, because both fuel loaders write into its quantities
        // dictionary.
        fuelShopHandler = FindObjectOfType<FuelShopHandler>();
        if (SQ.API.Infos.internetReachable)
        {
            FetchShopDataFromAPI();
        }
        else
        {
            FetchShopDataFromLocal();
        }
    }

    /// <summary>
    /// Store purchase failure: unblocks input and hides the "processing" popup that BuyGold_CR
    /// opened.
    /// </summary>
    void HandlepurchaseFailedEvent(int errorCode, string message)
    {
        EnableInteraction();
        syntheAchat.ClosePopup();
        syntheAchat.GetComponentInChildren<TweenAlpha>().PlayReverse();
    }

    /// <summary>
    /// On a completed rewarded video the remembered bonus is bought, then the audio and UI camera
    /// muted for the ad are restored.
    /// </summary>
    private void HandledidCompleteRewardedVideo(CBLocation location, int reward)
    {
        Debug.Log("HandledidCompleteRewardedVideo");
        ValidateBonusBuy();
        AudioListener.volume = 1;
        transform.GetComponentInParent<UICamera>().enabled = true;
    }

    private void HandledidDismissRewardedVideo(CBLocation location)
    {
        Debug.Log("HandledidDismissRewardedVideo");
        AudioListener.volume = 1;
        transform.GetComponentInParent<UICamera>().enabled = true;
    }

    /// <summary>
    /// Restores the camera and audio but keeps input blocked while the no-ad popup is shown.
    /// </summary>
    private void HandledidFailToLoadRewardedVideo(CBLocation location, CBImpressionError error)
    {
        transform.GetComponentInParent<UICamera>().enabled = true;
        DisableInteraction();
        AudioListener.volume = 1;
        Debug.Log("No ad to display");
		GA.API.Design.NewEvent ("No_AD_Chartboost");
        panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelNoAd,true);
    }

    private void HandleNoInternetRewardedVideo()
    {
        transform.GetComponentInParent<UICamera>().enabled = true;
        DisableInteraction();
        AudioListener.volume = 1;
        Debug.Log("No ad to display because we don't have internet");
        panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelNoAd,true);
    }

    /// <summary>
    /// The three flags are cleared before the requests go out, so isLoaded stays false until the
    /// API marks each list downloaded again.
    /// </summary>
    public static void FetchShopDataFromAPI()
    {
        Debug.LogError("§§§§§§§§§§§§§ FetchShopDataFromAPI §§§§§§§§§§§§§§§§§");
        SQ.API.SHOP.goldDownloaded = false;
        SQ.API.SHOP.fuelDownloaded = false;
        SQ.API.SHOP.bonusDownloaded = false;
        SQ.API.SHOP.GetGoldOffers();
        SQ.API.SHOP.GetFuelOffers();
        SQ.API.SHOP.GetBonusOffers();
    }

    public static event Action OnFetchShopDataFromLocal;
    /// <summary>
    /// Clears the local flags, then runs the subscribed loaders synchronously in order; with no
    /// subscribers yet, nothing loads and the flags stay false.
    /// </summary>
    public static void FetchShopDataFromLocal()
    {
        Debug.LogError("§§§§§§§§§§§§§ FetchShopDataFromLocal §§§§§§§§§§§§§§§§§");
        fuelLocalyLoaded=false;
        goldLocalyLoaded=false;
        bonusLocalyLoaded=false;
        if(OnFetchShopDataFromLocal!=null){
            OnFetchShopDataFromLocal();
        }
    }


    /// <summary>
    /// Replaces the fuel list, sorts it by capacity, and writes each capacity into the matching
    /// fuelShopHandler.quantities key. Example: capacities 50, 10 and 30 become 10, 30, 50, and the
    /// first, second and third keys in the dictionary's enumeration order get 10, 30 and 50.
    /// ElementAt throws if there are more offers than keys.
    /// </summary>
    private void CreateFuelItem(JSONNode node)
    {
        listFuelItems = new List<SQ_API_ITEM_Fuel>();
        Debug.LogError("Creating Fuel Items");

        // Closes the "processing" popup opened by CheckMajShopAPI_CR or OpenCategory, since the
        // fuel list has arrived.
        if(syntheAchat.gameObject.activeInHierarchy)
        {
            syntheAchat.ClosePopup();
        }

        EnableInteraction();
        for (var i = 0; i < node.Count; i++)
        {
            listFuelItems.Add(new SQ_API_ITEM_Fuel(node[i]));
        }

        listFuelItems.Sort((x,y)=>(x.capacityBonus.CompareTo(y.capacityBonus )));

        for (var i = 0; i < listFuelItems.Count; i++)
        {
            FuelShopProperty.FuelShopQuantity k = fuelShopHandler.quantities.Keys.ElementAt(i);
            fuelShopHandler.quantities[k] = listFuelItems[i].capacityBonus;
        }
        // Refreshes the prices shown from the new list.
        HUDMajValue.UpdatePrices();
    }

    private void CreateBonusItem(JSONNode node)
    {
        Debug.LogError("Creating Bonus Items");

        listBonusItems = new List<SQ_API_ITEM_Bonus>();
        for (var i = 0; i < node.Count; i++)
        {
            listBonusItems.Add(new SQ_API_ITEM_Bonus(node[i]));
        }
        // The bonus handler is the only loader that stamps lastTimeFetchShop, so the refetch age
        // is measured from the bonus list's arrival.
        lastTimeFetchShop = DateTime.UtcNow;
    }

    /// <summary>
    /// Rebuilds the sku table from scratch. Each incoming offer is compared with slot i by offer
    /// hash and gold amount: a slot holding hash H with 100 gold, against an offer of H with 120
    /// gold, is replaced and sets hasMajGold. An empty slot is filled without setting the flag, and
    /// an unchanged slot keeps its object.
    /// </summary>
    private void CreateGoldItem(JSONNode node)
    {
        Debug.LogError("Creating Gold Items");

        InAppPurchaseHandler.skuHash = new Dictionary<string, InAppPurchase>();
        hasMajGold = false;
        for (var i = 0; i < node.Count; i++)
        {
            if (listGoldItems[i].itemGold != null && (listGoldItems[i].itemGold.hashOffer != node[i]["offer"]["hash"].Value || listGoldItems[i].itemGold.gold != node[i]["gold"].AsInt))
            {
                hasMajGold = true;
                listGoldItems[i].itemGold = new SQ_API_ITEM_Gold(node[i]);
            }
            else if (listGoldItems[i].itemGold == null)
            {
                listGoldItems[i].itemGold = new SQ_API_ITEM_Gold(node[i]);
            }
            // Dictionary.Add throws if two offers share an sku.
            InAppPurchaseHandler.skuHash.Add(listGoldItems[i].itemGold.sku, listGoldItems[i].itemGold);
        }
        // Called only after every sku is registered, so initialisation sees the full table.
        InAppPurchaseHandler.Init();
    }

    /// <summary>
    /// Loads only as many rows as there are slots, e.g. 5 rows and 4 slots load 4, and adds into
    /// the existing skuHash without clearing it first.
    /// </summary>
    public void CreateGoldItemFromLocalBDD()
    {
        Debug.LogError("Creating Gold Items from local BDD");
        List<SQLiteAPIRow> listGoldItemFromBDD = DatabaseHandler.database.SelectAllFromTable("GoldOffers");
        for (var i = 0; i < Mathf.Min(listGoldItemFromBDD.Count, listGoldItems.Count); i++)
        {
            listGoldItems[i].itemGold = new SQ_API_ITEM_Gold(listGoldItemFromBDD[i]);
            InAppPurchaseHandler.skuHash.Add(listGoldItems[i].itemGold.sku, listGoldItems[i].itemGold);
        }
        InAppPurchaseHandler.Init();
        goldLocalyLoaded=true;
    }

    public void CreateFuelItemFromLocalBDD()
    {
        Debug.LogError("Creating Fuel Items from local BDD");
        // As on the server path, the offers are sorted by capacity and their capacities pushed
        // into fuelShopHandler.quantities.
        listFuelItems = new List<SQ_API_ITEM_Fuel>();
        List<SQLiteAPIRow> listFuelItemFromBDD = DatabaseHandler.database.SelectAllFromTable("FuelOffers");
        for (var i = 0; i < listFuelItemFromBDD.Count; i++)
        {
            listFuelItems.Add(new SQ_API_ITEM_Fuel(listFuelItemFromBDD[i]));
        }
        listFuelItems.Sort((x,y)=>(x.capacityBonus.CompareTo(y.capacityBonus )));
        for (var i = 0; i < listFuelItems.Count; i++)
        {
            fuelShopHandler.quantities[fuelShopHandler.quantities.Keys.ElementAt(i)] = listFuelItems[i].capacityBonus;
        }
        // Unlike the server path this does not refresh prices; OpenCategory does so once
        // isLocalyLoaded is true.
        fuelLocalyLoaded=true;
    }

    /// <summary>
    /// Builds each bonus from its row plus the BonusPrices rows sharing its hash. Each price query
    /// runs separately, one query per bonus.
    /// </summary>
    public void CreateBonusItemFromLocalBDD()
    {
        Debug.LogError("Creating Bonus Items from local BDD");

        listBonusItems = new List<SQ_API_ITEM_Bonus>();
        List<SQLiteAPIRow> listBonusItemFromBDD = DatabaseHandler.database.SelectAllFromTable("BonusOffers");
        for (var i = 0; i < listBonusItemFromBDD.Count; i++)
        {
            // Doubling single quotes keeps the hash inside the SQL string literal, e.g. a'b
            // becomes a''b; a null hash becomes an empty string.
            string hashBonus = (listBonusItemFromBDD[i]["hash"].AsString ?? string.Empty).Replace("'", "''");
            List<SQLiteAPIRow> listPricesSQL = DatabaseHandler.database.SelectItemFromTable("BonusPrices","hash,quantity,price","hashBonus = '"+hashBonus+"'");
            SQ_API_ITEM_Bonus newItem = new SQ_API_ITEM_Bonus(listBonusItemFromBDD[i],listPricesSQL);
            listBonusItems.Add(newItem);
        }
        bonusLocalyLoaded=true;
    }

    /// <summary>
    /// Ignored while canInteract is false; otherwise attaches the one-shot fuel handler and starts
    /// the check with the quantity as the only parameter.
    /// </summary>
    public void BuyFuel(FuelShopProperty.FuelShopQuantity quantity)
    {
        if (canInteract)
        {
            OnCheckMajShopAPIFinished += HandleOnCheckMajShopAPIFinishedForFuel;
            CheckMajShopAPI(quantity);
        }
    }

    /// <summary>
    /// Unsubscribes before acting so a later check cannot trigger this purchase again;
    /// listParams[0] is the quantity given to BuyFuel.
    /// </summary>
    private void HandleOnCheckMajShopAPIFinishedForFuel(object[] listParams)
    {
        OnCheckMajShopAPIFinished -= HandleOnCheckMajShopAPIFinishedForFuel;
        BuyFuelAfterCheck((FuelShopProperty.FuelShopQuantity) listParams[0]);
    }

    /// <summary>
    /// Finds the offer whose capacity equals the capacity mapped to this quantity, then compares
    /// the player's gold with its price. With gold 80 and price 100, the no-coin popup opens and
    /// lastCategory becomes Essence. If no offer matches, nothing is shown.
    /// </summary>
    public void BuyFuelAfterCheck(FuelShopProperty.FuelShopQuantity quantity)
    {
        this.quantity=quantity;
        for (var i = 0; i < listFuelItems.Count; i++)
        {
            Debug.LogError("CapacityBonus : " + listFuelItems[i].capacityBonus + " VS quantitie : " + fuelShopHandler.quantities[quantity]);
            if (listFuelItems[i].capacityBonus == fuelShopHandler.quantities[quantity])
            {
                if (GoldHandler.gold >= listFuelItems[i].price)
                {
                    Debug.LogError("Enough coin");
                    DisableInteraction();
                    panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelFuelConfirmation,true);
                }
                else
                {
                    DisableInteraction();
                    Debug.LogError("No More Coin");
                    ChangeLastCategory(ShopCategory.Category.Essence, "BuyFuel");
                    panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelNoMoreCoin,true);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Re-finds the offer from the quantity stored by BuyFuelAfterCheck and sends one buy; the
    /// origin is kept for BuyFuelEffectif.
    /// </summary>
    public void ValidateFuelBuy(OriginShop origin)
    {
        lastOriginGame = origin;
        for (var i = 0; i < listFuelItems.Count; i++)
        {
            Debug.LogError("CapacityBonus : " + listFuelItems[i].capacityBonus + " VS quantitie : " + fuelShopHandler.quantities[quantity]);
            if (listFuelItems[i].capacityBonus == fuelShopHandler.quantities[quantity])
            {
                SQ.API.SHOP.BuyFuel(listFuelItems[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Bonus name and quantity travel through the check as listParams[0] and listParams[1].
    /// </summary>
    public void BuyBonus(string bonusName, int quantity = 1)
    {
        if (canInteract)
        {
            OnCheckMajShopAPIFinished += HandleOnCheckMajShopAPIFinishedForBonus;
            CheckMajShopAPI(bonusName, quantity);
        }
    }

    private void HandleOnCheckMajShopAPIFinishedForBonus(object[] listParams)
    {
        OnCheckMajShopAPIFinished -= HandleOnCheckMajShopAPIFinishedForBonus;
        // The quantity arrives boxed as an object; ToString followed by int.Parse turns it back
        // into an int.
        UnlockBonusAfterCheck(listParams[0].ToString(), int.Parse(listParams[1].ToString()));
    }

    /// <summary>
    /// Stores the bonus and quantity for ValidateBonusBuy, then compares gold with the price of
    /// that quantity's offer on the first bonus whose code contains the name. The Boost category is
    /// recorded when gold is short.
    /// </summary>
    private void UnlockBonusAfterCheck(string bonusName, int quantity)
    {

        Debug.LogWarning("UnlockBonusAfterCheck");

        if (canInteract)
        {
            lastBonus = bonusName;
            lastBonusQuantity = quantity;
            for (var i = 0; i < listBonusItems.Count; i++)
            {
                if (listBonusItems[i].code.Contains(bonusName))
                {
                    if (GoldHandler.gold >= listBonusItems[i].getOfferForQuantity(quantity).price)
                    {
                        Debug.Log("Enough Coin");
                        DisableInteraction();
                        panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelBonusConfirmation,true);
                    }
                    else
                    {
                        DisableInteraction();
                        Debug.LogError("No More Coin");
                        ChangeLastCategory(ShopCategory.Category.Boost, "UnlockBonusAfterCheck");
                        panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelNoMoreCoin,true);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mutes audio and disables the UI camera while a rewarded ad is awaited; when offline, the
    /// no-internet handler restores both at once.
    /// </summary>
    private void BuyBonusAfterCheck(string bonusName, int quantity)
    {
        Debug.LogWarning("BuyBonusAfterCheck");

        if (canInteract)
        {
            lastBonus = bonusName;
            lastBonusQuantity = quantity;
            transform.GetComponentInParent<UICamera>().enabled = false;
            AudioListener.volume = 0;
            Debug.Log("Requesting ad to unlock bonus");

            if (!SQ.API.Infos.internetReachable)
            {
                HandleNoInternetRewardedVideo();
            }
        }
    }

    /// <summary>
    /// Depends on lastBonus and lastBonusQuantity having been set by a check; buys from the first
    /// matching bonus only.
    /// </summary>
    public void ValidateBonusBuy()
    {
        for (var i = 0; i < listBonusItems.Count; i++)
        {
            if (listBonusItems[i].code.Contains(lastBonus))
            {
                Debug.LogError("Buying Bonus :" + lastBonus);
                SQ.API.SHOP.BuyBonus(listBonusItems[i], lastBonusQuantity);
                break;
            }
        }
    }

    /// <summary>
    /// Sends an unlock for the remembered bonus, with no quantity.
    /// </summary>
    public void ValidateBonusUnlock()
    {
        for (var i = 0; i < listBonusItems.Count; i++)
        {
            if (listBonusItems[i].code.Contains(lastBonus))
            {
                Debug.LogError("Unlock Bonus :" + lastBonus);
                SQ.API.SHOP.UnlockBonus(listBonusItems[i]);
                break;
            }
        }
    }

    public void BuyGold(InAppPurchase inappPurchase)
    {
        if (canInteract)
        {
            StartCoroutine(BuyGold_CR(inappPurchase));
        }
    }

    /// <summary>
    /// Follows the same online and staleness rules as CheckMajShopAPI_CR, but after a refetch buys
    /// only if the gold offers did not change (hasMajGold false). Offline, it re-enables input and
    /// closes the processing popup.
    /// </summary>
    public IEnumerator BuyGold_CR(InAppPurchase inappPurchase)
    {
        DisableInteraction();
        syntheAchat.PopChoosenPopup(achatProcessing,true);
        yield return StartCoroutine(DisplayNoInternet(currentCategory, lastOrigin, currentBackgroundColor));
        if (SQ.API.Infos.internetReachable)
        {
            if (lastTimeFetchShop != DateTime.MinValue && lastTimeFetchShop.AddMinutes(minTimeBetweenFetch) < DateTime.UtcNow)
            {
                FetchShopDataFromAPI();
                while (!isLoaded)
                {
                    yield return null;
                }
                if (!hasMajGold)
                {
                    // Store events are subscribed just before purchasing; BuyGoldEffectif
                    // unsubscribes them afterwards.
                    FindObjectOfType<InAppPurchaseHandler>().SubscrivePurchaseEvent();
                    InAppPurchaseHandler.PurchaseGold(inappPurchase);
                }
                else
                {
                    Debug.LogWarning("/!\\ Has Maj Gold /!\\ ");
                }
            }
            else
            {
                FindObjectOfType<InAppPurchaseHandler>().SubscrivePurchaseEvent();
                InAppPurchaseHandler.PurchaseGold(inappPurchase);
            }
        }
        else
        {
            EnableInteraction();
            syntheAchat.ClosePopup();
        }
    }

    public void BuySlow(int quantity)
    {
        StartCoroutine(BeforeBuyBonus_CR(slowLabelIdentifier, quantity));
    }

    public void BuyFreeze(int quantity)
    {
        StartCoroutine(BeforeBuyBonus_CR(freezeLabelIdentifier, quantity));
    }

    /// <summary>
    /// Waits one frame, then starts the normal bonus purchase.
    /// </summary>
    private IEnumerator BeforeBuyBonus_CR(string id, int quantity)
    {
        yield return null;
        BuyBonus(id, quantity);
    }

    /// <summary>
    /// Runs on the server's fuel confirmation, using the quantity stored earlier, then resyncs gold
    /// from the server.
    /// </summary>
    private void BuyFuelEffectif()
    {
        Debug.LogError("BUY FUEL EFFECTIF");
        fuelShopHandler.BuyFuel(quantity);

        GoldHandler.SyncroGoldFromServer();

        // A purchase made from the low-fuel screen resumes play; resetting to Bank keeps a later
        // purchase from doing so again.
        if (lastOriginGame == OriginShop.LowFuel)
        {
            FindObjectOfType<PopupHandler>().GoPlay();
            lastOriginGame = OriginShop.Bank;
        }
    }

    /// <summary>
    /// A code containing the freeze identifier adds to freezes; any other code adds to slows. The
    /// new count is written to the Players table with the condition string "1", then the offer
    /// price for that quantity is deducted from gold.
    /// </summary>
    private void BuyBonusEffectif(SQ_API_ITEM_Bonus item, int quantity)
    {
        Debug.LogError("BUY BONUS EFFECTIF// Price :  " + item.getOfferForQuantity(quantity).price);
        Debug.LogError("item.code "+item.code+ "// freezeLabelIdentifier :  "+freezeLabelIdentifier);
        if (item.code.Contains(freezeLabelIdentifier))
        {
        
            GameStatus.nbFreeze += quantity;
            DatabaseHandler.database.UpdateTable("Players",new List<SQLiteAPIData>(){new SQLiteAPIData("freeze",GameStatus.nbFreeze)},"1");
        }
        else
        {
            GameStatus.nbSlow += quantity;
            DatabaseHandler.database.UpdateTable("Players",new List<SQLiteAPIData>(){new SQLiteAPIData("slow",GameStatus.nbSlow)},"1");

        }

        GoldHandler.SpendGold(item.getOfferForQuantity(quantity).price);
        HUDMajValue.UpdateTxtAll();
    }

    /// <summary>
    /// Runs on store confirmation. It blocks input, plays the gold sound, records an analytics page
    /// with the transaction id and price, and pauses music until the sound is nearly over. It then
    /// either asks a player who is not logged in to Facebook to continue with it, or routes the
    /// player back. It closes the processing popup and detaches the store events.
    /// </summary>
    private void BuyGoldEffectif()
    {
        DisableInteraction();
        AudioController.PlayEffect(goldSound);
        string transactionId = GoldHandler.lastTransactionID;
        string price = GoldHandler.lastBoughtGold.price.ToString();

        Xitti.SetPage("achat::validation-achat",string.Empty,string.Empty,string.Empty,transactionId,price);

        FindObjectOfType<DecorMusicHandler>().DisableMusics();
        StartCoroutine(WaitForEndOfGoldSound());
        if (!FB.IsLoggedIn)
        {
            alertPopUpHandler2.PopChoosenPopup(panelContinueWithFacebook,true);
        }
        else
        {
            GoBackWhereIWas();
        }

        syntheAchat.ClosePopup();
        syntheAchat.GetComponentInChildren<TweenAlpha>().PlayReverse();
        FindObjectOfType<InAppPurchaseHandler>().UnsubscribeEvent();
    }

    /// <summary>
    /// Set by ValidateFuelBuy and read by BuyFuelEffectif.
    /// </summary>
    private ShopHandler.OriginShop lastOriginGame;

    /// <summary>
    /// Offers a return to the fuel or bonus screen the player was short of gold in, and resets
    /// lastCategory to Banque so the offer is not repeated. From Banque it only re-enables input;
    /// other categories do nothing.
    /// </summary>
    public void GoBackWhereIWas()
    {
        if (lastCategory == ShopCategory.Category.Essence)
        {
            Debug.LogError("Returning to fuel?");
            panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelReturnToFuel,true);
            ChangeLastCategory(ShopCategory.Category.Banque, "BuyGoldEffectif");
        }
        else if (lastCategory == ShopCategory.Category.Boost)
        {
            panelAlertPopup.GetComponent<MicroPopupHandler>().PopChoosenPopup(panelReturnToBonus,true);
            ChangeLastCategory(ShopCategory.Category.Banque, "BuyGoldEffectif");
        }
        else if (lastCategory == ShopCategory.Category.Banque)
        {
            EnableInteraction();
        }
    }


    public AudioClip goldSound;

    /// <summary>
    /// Music returns 2 seconds before the clip ends, e.g. after 1.5 s for a 3.5 s clip.
    /// </summary>
    private IEnumerator WaitForEndOfGoldSound()
    {
        yield return new WaitForSeconds(goldSound.length - 2);
        Debug.LogError("Enable Music");
        FindObjectOfType<DecorMusicHandler>().ReEnable();
    }

    public TutoPallier tutoPallier;
    private bool waitForCloseToDisplayTuto;

    /// <summary>
    /// The flag is set after opening, so the tutorial opens on the next OpenCategory call for
    /// Carte, that is, the next return to the map.
    /// </summary>
    public void OpenCategoryThenTuto(ShopCategory.Category category, OriginShop origin = OriginShop.Map, Color backgroundColor = default(Color))
    {
        OpenCategory(category,origin,backgroundColor);
        waitForCloseToDisplayTuto = true;
    }

    /// <summary>
    /// The tutorial check and analytics page run before the canInteract and tween gate, so they
    /// happen even when the open is ignored. Carte closes the shop back to the map; any other
    /// category opens the shop or switches to that category.
    /// </summary>
    public void OpenCategory(ShopCategory.Category category, OriginShop origin = OriginShop.Map, Color backgroundColor = default(Color))
    {
        Debug.LogWarning("Going to : "+category);
        if(category==ShopCategory.Category.Carte&&waitForCloseToDisplayTuto)
        {
            Debug.LogWarning("NEEED TO OPEN TUTO PALLIER");
            waitForCloseToDisplayTuto = false;
            tutoPallier.OpenTutoPallier();
        }

        switch (category)
        {
            case ShopCategory.Category.Banque:
                Xitti.SetPage("Carte::banque",string.Empty,string.Empty,string.Empty);
                break;
            case ShopCategory.Category.Boost:
                Xitti.SetPage("Carte::bonus",string.Empty,string.Empty,string.Empty);
                break;
            case ShopCategory.Category.Essence:
                Xitti.SetPage("Carte::station-essence",string.Empty,string.Empty,string.Empty);
                break;
            case ShopCategory.Category.Garage:
                Xitti.SetPage("Carte::garage",string.Empty,string.Empty,string.Empty);
                break;
        }

        if (canInteract && !shopTweenHandler.isTweening)
        {
            // Map zoom is frozen while the shop is in front; the Carte branch restores it to
            // 0.005.
            ZoomManager.zoomSpeed = 0;
            Debug.LogWarning("Opening Category");

            Debug.Log(category);
            Debug.Log("Opened:" + opened);
            lastOrigin = origin;
            if (category == ShopCategory.Category.Carte)
            {

                Debug.Log("Going Back to map");
                Xitti.SetPage("Accueil::Accueil-Appli",string.Empty,string.Empty,string.Empty);
                ZoomManager.zoomSpeed = 0.005f;
                EventInterceptor.enabled = false;
                backgroundTexture.from = originColor;
                backgroundTexture.PlayReverse();
                shopTweenHandler.CloseCategory(currentCategory);
                if (!StatsHandler.isWaitingForAnAction)
                {
                    GameStatus.gameNav.HUDHider.OpenHUD();
                }

                if (GameStatus.isInPregame)
                {
                    GameStatus.gameNav.HUDHider.HideHUDShop();
                }
                // A scale of Vector2.right allows horizontal dragging again; opening the shop sets
                // it to zero to block dragging.
                dragCamera.scale = Vector2.right;
                opened = false;
            }
            else
            {
                GetComponentInParent<Camera>().enabled = true;
                GetComponentInParent<UICamera>().enabled = true;

                currentBackgroundColor = backgroundColor;
                if (!opened)
                {
                    BonusAvailable.UpdateAvailability();
                    Debug.Log("Ouverture Categorie");
                    // With no offers from either source, input is blocked behind the processing
                    // popup until CreateFuelItem closes it.
                    if (!isLoaded && !isLocalyLoaded)
                    {
                        DisableInteraction();
                        syntheAchat.PopChoosenPopup(achatProcessing,true);
                    }

                    DLCWindow dlcWindow = FindObjectOfType<DLCWindow>();
                    if (dlcWindow != null && dlcWindow.isWindowOpened)
                    {
                        dlcWindow.ToggleWindow();
                    }

                    // Shows the current gold at once, then switches the HUD part to animatedGold
                    // for later updates.
                    bankAmount.part = HUDMajValue.HUDPART.gold;
                    bankAmount.UpdateTxt();
                    bankAmount.part = HUDMajValue.HUDPART.animatedGold;
                    EventInterceptor.enabled = true;
                    shopTweenHandler.OpenCategory(category);
                    currentCategory = category;
                    opened = true;

                    if (GameStatus.isInPregame)
                    {
                        Debug.LogError("IS IN PREGAME:" + GameStatus.isInPregame);
                        GameStatus.gameNav.HUDHider.OpenHUDShop();
                    }
                    backgroundTexture.to = backgroundColor;
                    backgroundTexture.PlayForward();
                    dragCamera.scale = Vector2.zero;
                    // Each fresh opening starts with Banque as the last category.
                    ChangeLastCategory(ShopCategory.Category.Banque, string.Empty);
                }
                else if (category != currentCategory)
                {
                    Debug.Log("Changement Categorie");
                    // The new tween starts from the colour the last one targeted, so switching
                    // fades between category colours rather than from transparent.
                    backgroundTexture.from = backgroundTexture.to;
                    backgroundTexture.to = backgroundColor;
                    backgroundTexture.ResetToBeginning();
                    backgroundTexture.PlayForward();

                    Debug.LogError("Changement Categorie");
                    shopTweenHandler.OpenCategoryCloseOther(category, currentCategory);
                    currentCategory = category;
                }
                if (isLoaded || isLocalyLoaded)
                {
                    HUDMajValue.UpdatePrices();
                }
            }
        }
    }


    /// <summary>
    /// Starts a connectivity check and waits each frame until it has either completed or timed out.
    /// If offline, it blocks input and opens the popup with the category, origin and colour it may
    /// reopen. It freezes the processing popup's fade and fades the opaque overlay in;
    /// DisableOpaque reverses that.
    /// </summary>
    private IEnumerator DisplayNoInternet(ShopCategory.Category category, OriginShop origin, Color backgroundColor)
    {
        SQ.API.Network.CheckInternet();
        while (!Infos.pingHasTimeOut && !Infos.connectionHasBeenChecked)
        {
            yield return null;
        }
        if (!Infos.internetReachable)
        {
            DisableInteraction();
            panelAlertPopup.GetComponent<MicroPopupHandler>().OpenCheckInternetPopup(panelNoInternet, category, origin, backgroundColor);
            if (syntheAchat.opened&&syntheAchat.GetComponentInChildren<TweenAlpha>().enabled)
            {
                syntheAchat.GetComponentInChildren<TweenAlpha>().enabled = false;
                syntheAchat.GetComponentInChildren<TweenAlpha>().ResetToBeginning();
            }
            Opaque.GetComponent<TweenAlpha>().PlayForward();
        }
    }

    public void DisableOpaque()
    {
        EnableInteraction();
        Opaque.GetComponent<TweenAlpha>().PlayReverse();
    }

    /// <summary>
    /// Static twin of DisableOpaque for callers with no instance; it uses the overlay stored by the
    /// last Awake.
    /// </summary>
    public static void DisableOpaqueStatic()
    {
        EnableInteractionSTATIC();
        OpaqueStatic.GetComponent<TweenAlpha>().PlayReverse();
    }

    /// <summary>
    /// The caller name is used only in the log line.
    /// </summary>
    private void ChangeLastCategory(ShopCategory.Category category,string lastFunction="")
    {
        lastCategory = category;
        Debug.LogError("Last Function to change last category:"+lastFunction+" setting to "+category);
    }
}
