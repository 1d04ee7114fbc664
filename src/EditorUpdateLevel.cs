/*
 * Runs in the editor: strips "Level" from this object's name, finds the levelStickers child with
 * the remaining name and links anchor, stretch and level handler to it, repeating whenever the
 * name changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorUpdateLevel : MonoBehaviour {

	public Transform levelStickers;
	string nameSave;
	
	void OnEnable() {
		
		string parseName = name.Replace("Level", string.Empty);

		nameSave = name;

		foreach(Transform sticker in levelStickers) {
			if(sticker.name == parseName) {
				GetComponent<UIAnchor>().container = sticker.gameObject;
				GetComponent<UIStretch>().container = sticker.gameObject;
				GetComponent<LevelHandler>().sticker = sticker.gameObject;
			}
		}
	}

	void Update() {
		if(name != nameSave) {
			OnEnable();
		}
	}

}
