/*
 * Start places PanelRoot for the screen resolution and starts VerifyTextures. VerifyTextures reads
 * firstLaunch from the Parametres table to decide which loading UI to show or remove and which
 * popup tweens to play. It then starts Load with the level name plus "_1024". Load adds that scene
 * to the current one and waits for the on-screen indicator to reach 0.95. It then branches on the
 * PlayerPrefs firstLaunch value, not the database one: either it plays the menu tweens and hides
 * the 2D root, or it restarts the background tweens, shows the tutorial and destroys this object.
 */
using UnityEngine;
using System.Collections;

public class LoadLevelAsync : MonoBehaviour {
    public iPhoneGeneration defaultGen;
    public WWW www;
    public string levelName;
    public AsyncOperation async;
    public GameObject background;
    public GameObject panelRoot;
    public TweenAlpha alphaLogo;
    public TweenAlpha alphaBg;

    void Start () 
    {
        if (DatabaseHandler.database.SelectItemFromTable("Parametres", "value", "key = 'firstLaunch'", -1)[0].FindData("value").dataValue.ToString() == "false")
        {
        }
        
        // The panel is looked up by name at runtime, which replaces any value set in the
        // inspector.
        panelRoot = GameObject.Find("PanelRoot");

        Debug.Log("STARTING LOADING OF PLATEAU");
        // HD screens use twice the offset, 86 instead of 43.
        if (!AMTools.isHD)
        {
            panelRoot.transform.localPosition = new Vector3(0f, 43f, 0f);
        }
        else
        {
            panelRoot.transform.localPosition = new Vector3(0f, 86f, 0f);
        }

        StartCoroutine(VerifyTextures());
    }

    public void CallWhenFinished()
    {
    }

    IEnumerator VerifyTextures()
    {
        // The Parametres value is compared as a string, and indexing [0] needs a firstLaunch row
        // to exist.
        if (DatabaseHandler.database.SelectItemFromTable("Parametres", "value", "key = 'firstLaunch'", -1)[0].FindData("value").dataValue.ToString() == "false")
        {
            background.SetActive(true);
            if (GameObject.Find("UILoadingBDD"))
            {
                Destroy(GameObject.Find("UILoadingBDD"));
            }
        }
        else
        {
            if (GameObject.Find("_Panel"))
            {
                Destroy(GameObject.Find("_Panel"));
            }
            panelRoot.GetComponent<UIPanel>().RebuildAllDrawCalls();
        }
      
        
        if (GetComponent<UIRoot>())
        {
            UIRoot root = GetComponent<UIRoot>();
        }

        if (DatabaseHandler.database.SelectAllFromTable("Parametres", "key = 'firstLaunch'", -1)[0].FindData("value").dataValue.ToString() == "false")
        {
            GameObject UIPopup = GameObject.FindGameObjectWithTag("UIPopup");
            // Only group 1 tweens still sitting at their from y position are played, so a popup
            // that has already moved is not replayed.
            foreach (TweenPosition tween in UIPopup.GetComponentsInChildren<TweenPosition>())
            {
                if (tween.tweenGroup == 1)
                {
                    if (Mathf.Approximately(tween.gameObject.transform.localPosition.y, tween.from.y))
                    {
                        tween.PlayForward();
                    }
                }
            }
        }
        // Yielding a value waits one frame before loading starts.
        yield return true;

        // The suffix is appended each time this coroutine runs, so a levelName of X becomes
        // X_1024.
        levelName = levelName + "_1024";
        Resources.UnloadUnusedAssets();
        StartCoroutine(Load(levelName));
    }

    IEnumerator Load(string scene)
    {
        yield return new WaitForSeconds(1f);
        Debug.LogError("LOADLEVELASYNC Loading " + scene);
        // When the stored value is "true", the background fade starts half a second later, before
        // the scene load begins.
        if (DatabaseHandler.database.SelectAllFromTable("Parametres", "key = 'firstLaunch'", -1)[0].FindData("value").dataValue.ToString() == "true")
        {
            yield return new WaitForSeconds(0.5f);
            alphaBg.PlayForward();
        }
        // An additive load keeps this scene's objects alive while the new scene is added.
        async = Application.LoadLevelAdditiveAsync(scene);
        yield return async;
        // The indicator is expected to exist after the load; FindObjectOfType returns null when
        // there is none.
        RotationalLoadingIndicator progressBar = (RotationalLoadingIndicator)FindObjectOfType(typeof(RotationalLoadingIndicator));

        // This waits on the smoothed value the indicator displays, not on async.progress, so the
        // fade follows what the player sees.
        while (progressBar.value < 0.95f)
            yield return null;

        WallChecker.Init();

        Debug.Log("Load terminated");
        Debug.Log("Fading to plateau");
        if (PlayerPrefs.HasKey("firstLaunch") && PlayerPrefs.GetInt("firstLaunch") != 0)
        {
            Debug.LogWarning("NOT FIRST LAUCH");
            HUDMajValue.UpdateTxtAll(null);
            foreach (TweenPosition tween in this.GetComponentsInChildren<TweenPosition>())
            {
                if (tween.tweenGroup == 1)
                {
                    tween.PlayForward();
                }
            }

            foreach (TweenAlpha tween in this.GetComponentsInChildren<TweenAlpha>())
            {
                if (tween.tweenGroup == 99)
                {
                    tween.PlayForward();
                }
            }

            // GameObject.Find only returns active objects, so the 2D root must still be active
            // here.
            GameObject.Find("UI Root (2D)_1024").SetActive(false);
        }
        else
        {
            Debug.LogWarning("FIRST LAUCH");
            yield return new WaitForSeconds(0.5f);
            if (GameObject.Find("PlateauRoot"))
                GameObject.Find("PlateauRoot").SetActive(false);
            GameObject panelFondLoop = GameObject.Find("PanelFondLoop");
            // GetComponents reads tweens on PanelFondLoop itself, not on its children. Each group
            // 0 tween is rewound before playing so it restarts from its first frame.
            foreach (UITweener tween in panelFondLoop.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 0)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }
            foreach (UITweener tween in panelRoot.GetComponents<UITweener>())
            {
                if (tween.tweenGroup == 1)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
            }

            // The tutorial coroutine runs alongside this one. It opens the tutorial page after one
            // second and unloads assets half a second later.
            StartCoroutine(DisplayTuto());

            yield return new WaitForSeconds(1f);
            transform.Find("Camera/Anchor/MenuPanel/Top/Play/Label").GetComponent<TweenAlpha>().PlayForward();
            transform.Find("Camera/Anchor/MenuPanel/Top/Play/Sprite").GetComponent<TweenAlpha>().PlayForward();
            yield return new WaitForSeconds(0.5f);
            // This runs 1.5 seconds after DisplayTuto starts. Destroying the object stops any
            // coroutine steps on this behaviour that have not yet run.
            DestroyObject();
        }

    }

    IEnumerator DisplayTuto()
    {
        yield return new WaitForSeconds(1f);
        GameObject tutoRoot = GameObject.Find("TutoRoot");
        // TutoRoot must be active and hold a PageNotification in its children, or this line
        // throws.
        tutoRoot.GetComponentInChildren<PageNotification>().LaunchLoading();
        yield return new WaitForSeconds(0.5f);

        Resources.UnloadUnusedAssets();
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }
}
