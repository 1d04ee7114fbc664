/*
 * Sets a uniform local scale from the slider on each inspector change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleEditor : MonoBehaviour {

	[Range(0, 1)]
	public float scale;

	void OnValidate(){
		transform.localScale = Vector3.one * scale;
	}

}
