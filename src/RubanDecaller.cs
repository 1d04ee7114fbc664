/*
 * Push and Release both enable the anchor, but only while active.
 */
using UnityEngine;

public class RubanDecaller : MonoBehaviour {
	
	public UIAnchor anchor;
	
	public void Push() {
		if(this.gameObject.activeSelf) {
			this.anchor.enabled = true;
		}
	}
	
	public void Release() {
		this.Push();
	}
	
}
