/*
 * Drives one DLC's shop button: it shows the DLC's name and description, and an action label that
 * changes with each state. A click attaches handlers to DLCManager's static events and then
 * requests the bundle by DLCHash. The started-loading handler keeps the WWW request so Update can
 * copy its progress into the child progress bar. The loaded or failed handler then restores the
 * button and calls UnEvent. Each state resizes the three button sprites and fades in new label
 * text.
 */
using UnityEngine;
using System.Collections;

public class DLCEntry : MonoBehaviour
{
    private const string UNLOCKED_DLC_LABEL = "VISITER";
    private const string UNLOCKED_DOWNLOADING_DLC = "CHARGEMENT";
    private const string UNLOCKED_DOWNLOAD_ERROR_DLC = "RÉESSAYER";
    private const string UNLOCKED_DOWNLOAD = "TÉLECHARGER";
    private const string LOCKED_DLC_LABEL = "ACHETER";

    public DLC DLC;
    public string DLCHash;

    public UILabel DLCLabelObject;
    public UILabel DLCDescriptionObject;
    public UILabel DLCActionLabelObject;

    public string DLCLabel { set { DLCLabelObject.text = value.ToUpperInvariant(); } }
    public string DLCDescription { set { DLCDescriptionObject.text = value; } }

    bool p_DLCUnlocked;

    /// <summary>
    /// Setting this turns on the colliders, pulses the button pusher and picks one of three
    /// layouts. Unlocked but not cached for androidURL at DLC.version gives widths 275/249/210 and
    /// the download label. Unlocked and cached gives 215/189/149 and the visit label. Locked gives
    /// 189/163/129 and the price. The backing field is written last.
    /// </summary>
    public bool DLCUnlocked
    {
        get
        {
            return p_DLCUnlocked;
        }
        set
        {
            if (value)
            {
                if (!Caching.IsVersionCached(DLC.androidURL, DLC.version))
                {
                    SetActiveColliders(true);
                    buttonPusher.Push();
                    buttonPusher.UnPush();
                    SetWidgetWidth(normalButton, 275);
                    // pushedButton is sized at once; only normalButton and buttonReflet are
                    // tweened.
                    pushedButton.width = 249;
                    SetWidgetWidth(buttonReflet, 210);
                    StartCoroutine(UpdateText(DLCActionLabelObject, UNLOCKED_DOWNLOAD));
                }
                else
                {
                    SetActiveColliders(true);
                    buttonPusher.Push();
                    buttonPusher.UnPush();
                    SetWidgetWidth(normalButton, 215);
                    pushedButton.width = 189;
                    SetWidgetWidth(buttonReflet, 149);
                    StartCoroutine(UpdateText(DLCActionLabelObject, UNLOCKED_DLC_LABEL));
                }
            }
            else
            {
                SetActiveColliders(true);
                buttonPusher.Push();
                buttonPusher.UnPush();
                Debug.Log("LOCKED DLC");
                SetWidgetWidth(normalButton, 189);
                pushedButton.width = 163;
                SetWidgetWidth(buttonReflet, 129);
                // Price plus euro sign, e.g. 2.5 shows as "2.5 €"; the float is formatted in the
                // current culture.
                StartCoroutine(UpdateText(DLCActionLabelObject, DLC.price + " €"));
            }
            p_DLCUnlocked = value;
        }
    }

    public UISprite normalButton, pushedButton, buttonReflet;
    public ButtonPusher buttonPusher;
    public Collider[] colliders;

    /// <summary>
    /// Set in HandleOnBundleStartedLoading and cleared by the loaded or failed handler; Update
    /// reads bundleRequest only while this is true.
    /// </summary>
    bool downloading;
    WWW bundleRequest;
    UIProgressBar progressBar;

    void Update()
    {
        if (downloading)
        {
            progressBar.value = bundleRequest.progress;
        }
    }

    public void OnClick()
    {
        // Subscribing first means the handlers are attached before GetBundle runs.
        SubscribeClickEvent();
        Debug.Log("Getting Bundle");
        FindObjectOfType<DLCManager>().GetBundle(DLCHash);
    }

    public void SubscribeClickEvent()
    {
        // Each handler is removed before it is added, so repeated clicks never attach it twice;
        // removing a delegate that is not attached does nothing.
        DLCManager.OnBundleLoaded -= HandleOnBundleLoaded;
        DLCManager.OnBundleFailLoaded -= HandleOnBundleFailLoaded;
        DLCManager.OnBundleStartedLoading -= HandleOnBundleStartedLoading;
        DLCManager.OnServerValidatedDLCPurchase -= HandleOnServerValidatedDLCPurchase;
        DLCManager.OnInAppFailed -= HandleOnInAppFailed;
        DLCManager.OnDLCNotOwned -= HandleOnDLCNotOwned;

        DLCManager.OnBundleLoaded += HandleOnBundleLoaded;
        DLCManager.OnBundleFailLoaded += HandleOnBundleFailLoaded;
        DLCManager.OnBundleStartedLoading += HandleOnBundleStartedLoading;
        DLCManager.OnServerValidatedDLCPurchase += HandleOnServerValidatedDLCPurchase;
        DLCManager.OnInAppFailed += HandleOnInAppFailed;
        DLCManager.OnDLCNotOwned += HandleOnDLCNotOwned;
    }

    void HandleOnDLCNotOwned()
    {
        // Open le cart synth
        DLCWindow.OpenSyntheAchat();
    }

    /// <summary>
    /// Returns the button to the locked layout and closes the purchase window.
    /// </summary>
    void HandleOnInAppFailed()
    {
        Debug.Log("In app failed");
        DLCUnlocked = false;
        DLCWindow.CloseSyntheAchat();
        UnEvent();
    }

    void HandleOnServerValidatedDLCPurchase(OnePF.Purchase purchase)
    {
        // Only this handler is detached here; the bundle and failure handlers stay attached.
        DLCUnlocked = true;
        DLCManager.OnServerValidatedDLCPurchase -= HandleOnServerValidatedDLCPurchase;
    }

    /// <summary>
    /// Leaves the button pushed with colliders off for the whole download, and detaches itself so
    /// it runs once per click.
    /// </summary>
    void HandleOnBundleStartedLoading(WWW www)
    {
        SetActiveColliders(false);
        buttonPusher.Push();
        normalButton.width = 275;
        SetWidgetWidth(pushedButton, 249);
        SetWidgetWidth(buttonReflet, 210);
        StartCoroutine(UpdateText(DLCActionLabelObject, UNLOCKED_DOWNLOADING_DLC));
        Debug.Log("Bundle started Loading");
        downloading = true;
        bundleRequest = www;
        // The progress bar is looked up only here, which is why the other handlers check it for
        // null.
        progressBar = GetComponentInChildren<UIProgressBar>();
        progressBar.alpha = 1;
        DLCManager.OnBundleStartedLoading -= HandleOnBundleStartedLoading;
    }

    /// <summary>
    /// Colliders come back on so the button can be clicked again under the retry label.
    /// </summary>
    void HandleOnBundleFailLoaded()
    {
        SetActiveColliders(true);
        buttonPusher.Push();
        buttonPusher.UnPush();
        SetWidgetWidth(normalButton, 275);
        pushedButton.width = 249;
        SetWidgetWidth(buttonReflet, 210);
        UnEvent();
        Debug.Log("Bundle fail loaded");
        if (progressBar != null)
        {
            progressBar.alpha = 0;
        }
        StartCoroutine(UpdateText(DLCActionLabelObject, UNLOCKED_DOWNLOAD_ERROR_DLC));
        downloading = false;
    }

    /// <summary>
    /// Shows the visit layout, hides the progress bar and passes the bundle to HandleOnDLCLoaded.
    /// </summary>
    void HandleOnBundleLoaded(AssetBundle bundle, bool fromCache, string universeHash)
    {
        SetActiveColliders(true);
        buttonPusher.Push();
        buttonPusher.UnPush();
        SetWidgetWidth(normalButton, 215);
        pushedButton.width = 189;
        SetWidgetWidth(buttonReflet, 149);
        UnEvent();
        StartCoroutine(UpdateText(DLCActionLabelObject, UNLOCKED_DLC_LABEL));
        if (fromCache)
        {
            Debug.Log("Asset loaded from Cache");
        }
        if (progressBar != null)
        {
            progressBar.alpha = 0;
        }
        downloading = false;
        HandleOnDLCLoaded(bundle, fromCache, universeHash);
    }

    /// <summary>
    /// Action sur un UNIVERS déjà acheté
    /// </summary>
    public void HandleOnDLCLoaded(AssetBundle bundle, bool fromCache, string universeHash)
    {
        // Only a bundle that came from the cache is built here; otherwise nothing further happens.
        Debug.Log("HandleOnDLCLoaded");
        if (fromCache)
        {
            StartCoroutine(WaitForDBUpdateToLoad(bundle, universeHash));
        }
    }

    /// <summary>
    /// Polls once per frame until GeneralLoading.LDUpdated is true, then builds from the bundle; it
    /// keeps waiting if the flag never turns true.
    /// </summary>
    public IEnumerator WaitForDBUpdateToLoad(AssetBundle bundle, string universeHash)
    {
        while (!GeneralLoading.LDUpdated)
        {
            yield return null;
        }
        PartialLevelBuilder.GenerateDLCAndLD(bundle, universeHash);
    }

    /// <summary>
    /// Detaches five of the six handlers; OnDLCNotOwned stays attached until the next
    /// SubscribeClickEvent.
    /// </summary>
    void UnEvent()
    {
        DLCManager.OnBundleLoaded -= HandleOnBundleLoaded;
        DLCManager.OnBundleFailLoaded -= HandleOnBundleFailLoaded;
        DLCManager.OnBundleStartedLoading -= HandleOnBundleStartedLoading;
        DLCManager.OnServerValidatedDLCPurchase -= HandleOnServerValidatedDLCPurchase;
        DLCManager.OnInAppFailed -= HandleOnInAppFailed;
    }

    void SetActiveColliders(bool active)
    {
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = active;
        }
    }

    /// <summary>
    /// Restarts the widget's TweenWidth from its current width, e.g. a normalButton at 189 set to
    /// 275 tweens from 189 to 275; the widget needs a TweenWidth.
    /// </summary>
    void SetWidgetWidth(UIWidget widget, int to)
    {
        widget.GetComponent<TweenWidth>().from = widget.width;
        widget.GetComponent<TweenWidth>().to = to;
        widget.GetComponent<TweenWidth>().ResetToBeginning();
        widget.GetComponent<TweenWidth>().PlayForward();
    }

    /// <summary>
    /// If the text differs, fades the label out over the TweenAlpha duration, swaps the text, then
    /// fades it back in; matching text changes nothing.
    /// </summary>
    IEnumerator UpdateText(UILabel label, string text)
    {
        if (label.text != text)
        {
            label.GetComponent<TweenAlpha>().PlayForward();
            yield return new WaitForSeconds(label.GetComponent<TweenAlpha>().duration);
            label.text = text;
            label.GetComponent<TweenAlpha>().PlayReverse();
        }
    }


    public void HandleOnGenerationFinished()
    {
    }
}
