/*
 * Sets the shared material's render queue to depth on enable, which affects every renderer sharing
 * that material.
 */
using UnityEngine;

public class MaterialDepthHandler : MonoBehaviour {
    public int depth;

	void OnEnable(){
		GetComponent<MeshRenderer> ().sharedMaterial.renderQueue = depth;
	}
}
