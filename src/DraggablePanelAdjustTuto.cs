/*
 * On start, sizes the panel's clip rectangle and its box collider to the current screen in pixels,
 * so the scroll area covers the whole screen.
 */
using UnityEngine;

public class DraggablePanelAdjustTuto : MonoBehaviour {

    private UIScrollView scrollView;
	void Start () {
        scrollView      = GetComponent<UIScrollView>();
        GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, Screen.width, Screen.height);
        GetComponent<BoxCollider>().size = new Vector3(Screen.width, Screen.height, 1f);
	}
}
