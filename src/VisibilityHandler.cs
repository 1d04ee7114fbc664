/*
 * Activates level widgets near the camera's view and deactivates those further away, checking
 * about every 0.15 seconds. When a level generation finishes, Init takes the camera corners,
 * rebuilds the widget list from the decor's Levels children and turns updating on. A static
 * instance lets other code rebuild the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisibilityHandler : MonoBehaviour {
    public List<UIWidget> widgets;
    public Camera myCamera;
    public bool canUpdate;
    private float frequence = 0.15f;

    int i;
    Transform transformBuffer;
    UIWidget widgetBuffer;
    Vector3[] corners;
    int widgetUpdated;
    float offset;
	float startTime;
	Vector3 leftCorner;
	Vector3 rightCorner;

    //Singleton
    public static VisibilityHandler instance;

	void Awake () {
        instance = this;
        // The handler subscribes here and unsubscribes in OnDestroy, so a destroyed handler gets
        // no generation events.
        PartialLevelBuilder.OnGenerationFinished += HandleOnGenerationFinished;
	}

    void OnDestroy()
    {
        PartialLevelBuilder.OnGenerationFinished -= HandleOnGenerationFinished;
    }

    void HandleOnGenerationFinished(string decorName, int decorID)
    {
        Init();
    }
    
    void Init()
    {
        Debug.Log("--- VisibilityHandler Init ---");
		corners = NGUITools.GetWorldCorners(myCamera);
		startTime = Time.time;
        canUpdate = true;
        MajWidgetsLists();
    }

	void Start () {
		canUpdate = false;
	}

    public void MajWidgetList()
    {
        Transform go = transform.FindChild(GameStatus.currentDecorLoadedName + "(Clone)/Levels");
        foreach (Transform lvl in go)
        {
            // Children are compared by numeric name, so only levels up to the last built one are
            // tracked. A non-numeric name makes int.Parse throw.
            if (int.Parse(lvl.name) <= int.Parse(PartialLevelBuilder.lastLevelGO.name))
            {
                widgets.Add(lvl.GetComponent<UIWidget>());
            }
        }
    }
    public static void MajWidgetsLists()
    {
        // This method is static and depends on the instance set in Awake.
        instance.widgets.Clear();
        instance.widgets = new List<UIWidget>();
        instance.MajWidgetList();
    }
    void UpdateWidgets()
    {
		startTime = Time.time;
        widgetUpdated = 0;
        corners = NGUITools.GetWorldCorners(myCamera);

        for(i = 0; i < widgets.Count; i++)
        {
            if (widgets[i] != null)
            {
                widgetBuffer = widgets[i];
                transformBuffer = widgetBuffer.transform;

                leftCorner = corners[0];
                rightCorner = corners[2];
				// Adds half the view width as a margin on each side: with corners at x -10 and 10,
				// widgets stay active between -20 and 20.
				offset = (rightCorner.x - leftCorner.x) / 2f;
                if (transformBuffer.position.x > leftCorner.x - offset)
                {
                    if(transformBuffer.position.x < rightCorner.x + offset)
                    {
                        if (!widgetBuffer.gameObject.activeInHierarchy)
                        {
                            NGUITools.SetActive(widgetBuffer.gameObject, true);
                            widgetUpdated++;
                        }
						continue;
                    }
                }
				if (widgetBuffer.gameObject.activeInHierarchy)
				{
					NGUITools.SetActive(widgetBuffer.gameObject, false);
					widgetUpdated++;
				}
            }
            else
            {
                // A null entry ends the pass, and widgets after it keep their current state.
                break;
            }
        }
    }

	void Update () {
        // UpdateWidgets resets startTime, so passes repeat about every frequence seconds once
        // enabled.
        if(canUpdate && Time.time - startTime > frequence)
            UpdateWidgets();
	}
}
