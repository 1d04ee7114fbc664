/*
 * On HD devices, points the reference atlas at the HD atlas from Resources, then activates the
 * start panel if one is assigned.
 */
using UnityEngine;

public class RefAtlasTool : MonoBehaviour {

	public GameObject rootPanelStart;
	public UIAtlas referenceAtlas;
	public string atlas_path_sd;
	public string atlas_path_hd;

	void Awake () {
		if(AMTools.isHD){
			referenceAtlas.replacement = Resources.Load(atlas_path_hd, typeof(UIAtlas)) as UIAtlas;
		}
		if(rootPanelStart != null){
			rootPanelStart.SetActive(true);
		}
	}

}
