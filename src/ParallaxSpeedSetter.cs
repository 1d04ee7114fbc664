/*
 * Scales this scroll view's horizontal drag by its width over the main view's width, so a
 * 2000-wide layer over a 4000-wide view gets 0.5.
 */
using UnityEngine;

public class ParallaxSpeedSetter : MonoBehaviour {

	public UIScrollView mainScrollView;

	void Start () {
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(transform);
		Bounds mainBounds = NGUIMath.CalculateAbsoluteWidgetBounds(mainScrollView.transform);
		transform.GetComponent<UIScrollView>().customMovement = new Vector2((bounds.max.x - bounds.min.x) / (mainBounds.max.x - mainBounds.min.x), 1);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
