/*
 * Shows a slide-in window listing purchasable content packs read from the local "Universe" table,
 * and keeps the purchase-summary popup in step with server validation events. Opening the window
 * builds one entry per row that has an Android path and registers each pack; later opens reuse
 * those entries. When nothing is built, an empty-state popup offers a retry that asks the manager
 * to fetch again and rebuilds on success. Start must run before the static popup helpers, since it
 * sets the shared instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class DLCWindow : MonoBehaviour {

    /// <summary>
    /// Prefix joined to the relative package paths stored per row to form the full Android and
    /// iPhone download locations.
    /// </summary>
    public const string BASE_DLC_URL = "http://api.trivia-packs.example/packages/";

    public TweenPosition windowMover;

    public GameObject window;

    /// <summary>
    /// Flipped by ToggleWindow; decides whether the next toggle opens or closes the window.
    /// </summary>
    public bool isWindowOpened = false;

    private EventDelegate windowScalerClosedEvent;

    public GameObject dlcEntryPrefab;

    private GameObject tempDLC;

    /// <summary>
    /// Spawned entry objects; once this list is non-empty, GenerateDLCList stops rebuilding.
    /// </summary>
    private List<GameObject> dlcList;

    private SQLiteAPIRow tempRow;

    public UIGrid DLCGrid;

    /// <summary>
    /// Every pack built by GetDataFromRow; replaced by a new empty list in Start.
    /// </summary>
    public static List<DLC> inAppDLCS;

    public TweenAlpha backgroundAlphaTweener;

    public UILabel windowButtonLabel;

    public UIScrollView scrollView;

    /// <summary>
    /// While false, ToggleWindow does nothing at all.
    /// </summary>
    public static bool canOpenWindow = true;

    public TweenPosition[] trucsADegager;

    [HideInInspector]
    public DLCManager dlcManager;

    public MicroPopupHandler popupDLCEmptyHandler;

    public GameObject popupReGetBundle;

    public GameObject buttonTryAgain;
    public GameObject indicatorLoading;

    public MicroPopupHandler syntheAchat;

    public GameObject panelSyntheAchat;

    void Start() {
        dlcList = new List<GameObject>();
        inAppDLCS = new List<DLC>();
        dlcManager = FindObjectOfType<DLCManager>();
        DLCManager.OnServerValidatedDLCPurchase += HandleOnServerValidatedDLCPurchase;
        DLCManager.OnServerRejectedDLCPurchase += HandleOnServerRejectedDLCPurchase;
        // Shared by the static popup helpers, which need this Start to have run first.
        instance = this;


    }

    void OnDestroy() {
        // Also removes the retry handlers; removing a delegate that was never added leaves the
        // event unchanged.
        DLCManager.OnServerValidatedDLCPurchase -= HandleOnServerValidatedDLCPurchase;
        DLCManager.OnServerRejectedDLCPurchase -= HandleOnServerRejectedDLCPurchase;
        DLCManager.OnDLCGetted -= HandleOnDLCGetted;
        DLCManager.OnEmptyDLC -= HandleOnEmptyDLC;
    }

    public static void OpenSyntheAchat() {
        instance.syntheAchat.PopChoosenPopup(instance.panelSyntheAchat, true, 0);
    }

    public static void CloseSyntheAchat() {
        if (instance.syntheAchat.opened)
        {
            instance.syntheAchat.ClosePopup();
        }
    }

    void HandleOnServerRejectedDLCPurchase (OnePF.Purchase purchase)
    {
        syntheAchat.ClosePopup();
    }

    void HandleOnServerValidatedDLCPurchase (OnePF.Purchase purchase)
    {
        if (syntheAchat.opened)
        {
            syntheAchat.ClosePopup();
        }
    }

    public void ReGetBundle() {
        buttonTryAgain.SetActive(false);
        indicatorLoading.SetActive(true);
        // Handlers are attached before the request so that a result raised during GetDLCList is
        // still caught.
        DLCManager.OnDLCGetted += HandleOnDLCGetted;
        DLCManager.OnEmptyDLC += HandleOnEmptyDLC;
        dlcManager.GetDLCList();
    }

    void HandleOnDLCGetted (bool updated)
    {
        // Whichever outcome arrives first detaches both handlers, so a later fetch does not run
        // this again.
        DLCManager.OnEmptyDLC -= HandleOnEmptyDLC;
        DLCManager.OnDLCGetted -= HandleOnDLCGetted;
        buttonTryAgain.SetActive(true);
        indicatorLoading.SetActive(false);
        GenerateDLCList();
        // The empty-state popup closes only if the rebuild produced at least one entry; otherwise
        // it stays up for another retry.
        if (dlcList.Count != 0)
        {
            popupDLCEmptyHandler.ClosePopup();
        }
    }

    void HandleOnEmptyDLC ()
    {
        DLCManager.OnEmptyDLC -= HandleOnEmptyDLC;
        DLCManager.OnDLCGetted -= HandleOnDLCGetted;
        buttonTryAgain.SetActive(true);
        indicatorLoading.SetActive(false);
    }

    public void ToggleWindow() {
        if (canOpenWindow) {
            if (!isWindowOpened) {
                // Zoom is frozen while the window is open and set back to .005 when it closes.
                ZoomManager.zoomSpeed = 0;
                windowButtonLabel.text = "FERMER";
                window.SetActive(true);
                windowMover.PlayForward();
                GenerateDLCList();
                isWindowOpened = true;
                for (int i = 0; i < trucsADegager.Length; i++) {
                    trucsADegager[i].PlayForward();
                }
            } else {
                ZoomManager.zoomSpeed = .005f;
    	        windowButtonLabel.text = "+ DE QUIZZ";
    	        isWindowOpened = false;
                windowMover.PlayReverse();
                scrollView.ResetPosition();
                for (int i = 0; i < trucsADegager.Length; i++) {
                    trucsADegager[i].PlayReverse();
                }
            }

            // Runs on both open and close, so the background fade follows each toggle.
            backgroundAlphaTweener.Toggle();
        }
    }

    public void GenerateDLCList() {
        Debug.Log(DLCManager.emptyDLC);
        // Rows are read only when the manager has not flagged the list empty and no entries exist
        // yet, so reopening keeps existing entries.
        if (!DLCManager.emptyDLC && dlcList.Count == 0) {
            List<SQLiteAPIRow> rows = DatabaseHandler.database.SelectAllFromTable("Universe", string.Empty, -1);

            for (int i = 0; i < rows.Count; i++) {
                tempRow = rows[i];
                // Rows without an Android path get no entry; for example, three rows with one
                // empty path yield two entries.
                if (!string.IsNullOrEmpty(tempRow["universeAndroidURL"].AsString)) {
                    tempDLC = NGUITools.AddChild(DLCGrid.gameObject, dlcEntryPrefab);
                    DLCEntry tempEntry = tempDLC.GetComponent<DLCEntry>();
                    GetDataFromRow(tempRow, tempEntry);
                    dlcList.Add(tempDLC);
                }
            }

            // The retry popup is shown only if nothing was built and it is not already open.
            if (dlcList.Count == 0 && !popupDLCEmptyHandler.opened)
            {
                popupDLCEmptyHandler.PopChoosenPopup(popupReGetBundle, true, 0f);
            }
            DLCGrid.Reposition();
        } else {
            Debug.Log("Aucun Pack disponible actuellement");
            if (dlcList.Count == 0 && !popupDLCEmptyHandler.opened)
            {
                popupDLCEmptyHandler.PopChoosenPopup(popupReGetBundle, true, 0f);
            }
        }
    }

    void GetDataFromRow(SQLiteAPIRow row, DLCEntry entry) {
        // Price is narrowed from double to float and version truncated to int, so a stored 2.0
        // becomes 2; both paths gain the BASE_DLC_URL prefix.
        entry.DLC = new DLC(row["universeHash"].AsString,
                               AMTools.UnEscapeCharacters(row["label"].AsString),
                               AMTools.UnEscapeCharacters(row["description"].AsString),
                               row["SKU"].AsString,
                               (float)row["price"].AsDouble,
                               BASE_DLC_URL + row["universeAndroidURL"].AsString,
                               BASE_DLC_URL + row["universeIphoneURL"].AsString,
                               (int)row["version"].AsDouble,
                               row["validityDate"].AsDate,
                               entry);

        entry.DLCLabel = AMTools.UnEscapeCharacters(row["label"].AsString);
        entry.DLCDescription = AMTools.UnEscapeCharacters(row["description"].AsString);
        entry.DLCUnlocked = row["owned"].AsBool;
        entry.DLCHash = row["universeHash"].AsString;
        // Each pack is registered in the static list and in the SKU lookup keyed by its sku.
        inAppDLCS.Add(entry.DLC);

        InAppPurchaseHandler.skuHash.Add(entry.DLC.sku, entry.DLC);
    }

    public void RestoreDLCS() {
        // The summary popup opens first; the validated or rejected handlers close it.
        OpenSyntheAchat();
        DLCManager.RestoreDLCS();
    }

    private static DLCWindow instance;
}
