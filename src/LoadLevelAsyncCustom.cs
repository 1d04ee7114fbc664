/*
 * Drives the opening load from the logo screen. When PlayerPrefs marks a return from a game, Start
 * hides the logo, places the panel and loads at once; otherwise it only plays the logo fade.
 * LaunchLoad enables the database component, stores the scene's CameraFade in GameStatus and
 * starts Load. Load waits 1.3 seconds, then adds either the first-time scene or the regular scene,
 * depending on the PlayerPrefs firstLaunch value. Once the loading indicator shows 0.95, it
 * activates the login handler and calls Login. LaunchTween separately plays the group 1 position
 * tweens on the panel.
 */
using UnityEngine;
using System.Collections;
using Prime31;

public class LoadLevelAsyncCustom : MonoBehaviour
{
    public string levelNameFirstTime;
    public string levelNameOtherTime;
    public AsyncOperation async;
    public AsyncOperation async2;
    public bool openConnectionScreen = false;
    public GameObject panelRoot;
    public GameObject panelBg;
    public TweenAlpha alphaLogo;
    public MainDatabase database;
    public LoadLevelIndicator indicator;
    public GameObject UIPopup;
    public LoginHandler loginHandler;



    void Start()
    {
        if (PlayerPrefs.GetString("backFromGame") == "yes")
        {
            // Setting the texture alpha to zero hides the logo without playing its fade.
            this.alphaLogo.GetComponent<UITexture>().alpha = 0;

            if (!AMTools.isHD)
            {
                panelRoot.transform.localPosition = new Vector3(0f, 43f, 0f);
            }
            else
            {
                panelRoot.transform.localPosition = new Vector3(0f, 86f, 0f);
            }
            // The flag is reset right away, so a later scene start shows the logo again unless the
            // flag is set to "yes" once more.
            PlayerPrefs.SetString("backFromGame", "no");
            LaunchLoad();
        }
        else
        {
            alphaLogo.PlayForward();
        }
    }

    public void LaunchTween()
    {
        Debug.Log("LAUNCHING TWEEN");
        foreach (TweenPosition tween in panelRoot.GetComponents<TweenPosition>())
        {
            if (tween.tweenGroup == 1)
            {
                Debug.Log("Tween found:" + tween.name);
                tween.PlayForward();
            }
        }
    }

    public void LaunchLoad()
    {
        database.enabled = true;
        Debug.Log("Starting Loading");
        Resources.UnloadUnusedAssets();
        GameStatus.camFade = (CameraFade)FindObjectOfType(typeof(CameraFade));
        if (GetComponent<UIRoot>())
        {
            UIRoot root = GetComponent<UIRoot>();
        }
        openConnectionScreen = false;
        StartCoroutine(Load());
    }

    IEnumerator Load()
    {
        yield return new WaitForSeconds(1.3f);
        Debug.Log("Before database updated");

        bool firstLaunch = false;
        // A missing key counts as not a first launch, so the regular scene is loaded.
        if (PlayerPrefs.HasKey("firstLaunch") && PlayerPrefs.GetInt("firstLaunch") == 0)
        {
            firstLaunch = true;
        }

        // Both branches set openConnectionScreen to true before loading, and the check after the
        // load reads that value.
        if (firstLaunch)
        {
            openConnectionScreen = true;
            async = Application.LoadLevelAdditiveAsync(levelNameFirstTime);
            Debug.LogWarning("Loading : " + levelNameFirstTime);

            Resources.UnloadUnusedAssets();
        }
        else
        {
            openConnectionScreen = true;
            async = Application.LoadLevelAdditiveAsync(levelNameOtherTime);
            Debug.LogWarning("Loading : " + levelNameOtherTime);
        }
        yield return async;
        if (!openConnectionScreen)
        {
            async2 = Application.LoadLevelAdditiveAsync("LoadingSceneGeneral");
            Debug.LogWarning("Loading : LoadingSceneGeneral");
            yield return async2;
        }

        RotationalLoadingIndicator progressBar = (RotationalLoadingIndicator)FindObjectOfType(typeof(RotationalLoadingIndicator));
        // This waits on the indicator's displayed value, which LoadLevelIndicator smooths toward
        // the real progress.
        while (progressBar.value < 0.95f)
            yield return null;

        // The check on the Unity object fails when the handler is unassigned or destroyed, which
        // skips the login.
        if (loginHandler)
        {
            loginHandler.gameObject.SetActive(true);

            loginHandler.Login();
        }
    }

    IEnumerator DisplayTuto()
    {
        yield return new WaitForSeconds(1f);
        GameObject tutoRoot = GameObject.Find("TutoRoot");
        tutoRoot.GetComponentInChildren<PageNotification>().LaunchLoading();
        yield return new WaitForSeconds(0.5f);

        // DestroyImmediate removes the panel and the logo's parent within this frame rather than
        // at the end of the frame.
        DestroyImmediate(panelRoot);
        DestroyImmediate(alphaLogo.transform.parent.gameObject);
        Resources.UnloadUnusedAssets();
    }

    public void DestroyObject()
    {
        Debug.LogError("Destroy LoadLevelAsyncCustom");
    }
}
