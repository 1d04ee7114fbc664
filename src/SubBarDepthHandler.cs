/*
 * Switches a set of NGUI widgets between their own closed and opened draw depths; each
 * DepthProperty pairs a widget with its two depth values.
 */
using UnityEngine;
using System.Collections.Generic;

public class SubBarDepthHandler : MonoBehaviour {

	public List<DepthProperty> properties;

	public void Open() {
		foreach(DepthProperty current in properties) {
			current.widget.depth = current.openedDepth;
		}
	}

	public void Close() {
		foreach(DepthProperty current in properties) {
			current.widget.depth = current.closedDepth;
		}
	}
}

[System.Serializable]
public class DepthProperty {
	public UIWidget widget;
	public int closedDepth;
	public int openedDepth;
}
