/*
 * Sets this panel's starting render queue to baseLayer + offsetLayer (3000 + 10 gives 3010), then
 * makes every child LanguetteLayerChild recompute, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LanguetteLayer : MonoBehaviour {
	public int baseLayer;
	public int offsetLayer;
	public string decorName;

	void OnEnable(){
		GetComponent<UIPanel> ().startingRenderQueue = baseLayer + offsetLayer;

		LanguetteLayerChild[] childs = GetComponentsInChildren<LanguetteLayerChild> ();

		foreach(LanguetteLayerChild child in childs){
			child.Recalculate();
		}
	}

	void OnValidate(){
		OnEnable ();
	}

}
