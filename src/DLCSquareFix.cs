/*
 * Fits the DLC panel to the aspect ratio of the parent camera, once, at Start. There are three
 * bands: below 1.4 (e.g. 4:3, 1.33), 1.4 to 1.5, and above 1.5 (e.g. 16:9, 1.78). Each band sets
 * its own scale, position, clip region and restore-button position.
 */
using UnityEngine;

public class DLCSquareFix : MonoBehaviour {

	public UIPanel panel;
	public GameObject restoreButton;

	void Start () {
		float aspect = GetComponentInParent<Camera>().aspect;
		if (aspect <= 1.5f)
		{
			if (aspect < 1.4f)
			{
				transform.localScale = Vector3.one*1.2f;
				transform.localPosition = new Vector3(13,-545f,0f);
				// Resets the tween's start to the position just set, so the tween starts from the
				// adjusted place.
				GetComponent<TweenPosition>().SetStartToCurrentValue();
				panel.baseClipRegion = new Vector4(0f,0f,1000f,472f);
				restoreButton.transform.localPosition = new Vector3(-9.4f,-286.32f,0f);
			}
			else
			{
				transform.localPosition = new Vector3(13f,-409,0f);
				GetComponent<TweenPosition>().SetStartToCurrentValue();
				transform.localScale = Vector3.one*1.4f;
				panel.baseClipRegion = new Vector4(0f,80f,1000f,346f);
				restoreButton.transform.localPosition = new Vector3(-9.4f,-186,0f);
			}
		}
		else
		{
			restoreButton.transform.localPosition = new Vector3(-9.4f,-113.93f,0f);
			transform.localScale = Vector3.one*1.5f;
			panel.baseClipRegion = new Vector4(0f,80f,1000f,294f);
		}

	}
}
