/*
 * Sets this object's render queue to its parentLayer's baseLayer + offsetLayer + addLayer (3000 +
 * 10 + 2 gives 3012). A RenderQueueHandler takes precedence; otherwise a UIPanel gets it as its
 * starting queue. This reruns on enable, inspector edits and Recalculate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LanguetteLayerChild : MonoBehaviour {
	public LanguetteLayer parentLayer;

	public int addLayer;

	private int customLayer;

	void OnEnable(){
		customLayer = parentLayer.baseLayer + parentLayer.offsetLayer + addLayer;
		
		if(GetComponent<RenderQueueHandler> () != null){
			GetComponent<RenderQueueHandler>().renderQueue = customLayer;
			GetComponent<RenderQueueHandler>().Recalculate();
		}else if(GetComponent<UIPanel>() != null){
			GetComponent<UIPanel> ().startingRenderQueue = customLayer;
			GetComponent<UIPanel>().SetDirty();
		}
	}

	void OnValidate(){
		OnEnable ();
	}

	public void Recalculate(){
		OnEnable ();
	}
}
