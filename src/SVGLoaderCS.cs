/*
 * Drives the SVGImporterCS on the same object: Generate deletes children tagged svg and imports
 * again, while Combine and Optimize work on the mesh of every child.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SVGLoaderCS : MonoBehaviour{
	
	SVGImporterCS importer;
	string url2 = string.Empty;

	private void Awake () {
	}

	/// <summary>
	/// Removes the previously imported children, then imports the asset again.
	/// </summary>
	public void Generate () {
		importer = GetComponent <SVGImporterCS>();
		string extname = string.Empty;

		// Clearing must come before ImportData, which tags its new children svg; the other order
		// would destroy them too.
		SVGLoad();
		importer.ImportData();
	}

	public void Combine () {
		List<GameObject> objectsi = new List<GameObject>();
		// Every child, tagged or not, needs a MeshFilter with a mesh here.
		foreach (Transform eachChild in transform) {
			objectsi.Add(eachChild.gameObject);
			eachChild.GetComponent<MeshFilter>().sharedMesh.Optimize();
		}
		StaticBatchingUtility.Combine(objectsi.ToArray(), this.gameObject);	

	}

	public void Optimize () {
		foreach (Transform eachChild in transform) {
			eachChild.GetComponent<MeshFilter>().sharedMesh.Optimize();
		}
		
	}

	private void SVGLoad () {
		List<GameObject> objectsi = new List<GameObject>();
		foreach (Transform eachChild in transform) {
			if(eachChild.gameObject.tag == "svg"){
				objectsi.Add(eachChild.gameObject);
			}
		}
		// Children are gathered first and destroyed afterwards, so the transform is not changed
		// while it is enumerated.
		for(int i=0; i<objectsi.Count;i++){
			DestroyImmediate(objectsi[i]);
		}
	}	

}
