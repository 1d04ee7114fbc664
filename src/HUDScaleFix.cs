/*
 * Sets its scale once from the parent camera's aspect: 1 up to 1.4, 1.1 up to 1.5, unchanged above
 * that. Then it removes itself.
 */
using UnityEngine;

public class HUDScaleFix : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if(GetComponentInParent<Camera>().aspect <= 1.5f){
			if(GetComponentInParent<Camera>().aspect <= 1.4f){
				transform.localScale = Vector3.one;
			}else{
				transform.localScale = Vector3.one*1.1f;
			}
		}
		Destroy(this);
	}	
}
