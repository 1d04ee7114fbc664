/*
 * Runs in the editor: finds the levelStickers child named like this object minus "Level", anchors
 * the label to it, and sizes, offsets and titles the label; it redoes this on inspector edits and
 * renames.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorUpdateLevelChiffre : MonoBehaviour {
	
	public Transform levelStickers;
	string nameSave;

	public float offsetWidth = 1f;

	void OnEnable() {

		string parseName = name.Replace("Level", string.Empty);

		nameSave = name;
		
		foreach(Transform sticker in levelStickers) {
			if(sticker.name == parseName) {

				GetComponent<UIAnchor>().container = sticker.gameObject;
				GetComponent<UILabel>().fontSize = sticker.GetComponent<UIWidget>().width /2;
				// With sticker width 190, label width 60 and offsetWidth 1, the offset is -10 + 10
				// = 0.
				GetComponent<UIAnchor>().pixelOffset.x = -((sticker.GetComponent<UIWidget>().width/19f)) + GetComponent<UILabel>().width/6f * offsetWidth;
				GetComponent<UILabel>().text = name;
			
			}
		}
	}

	void OnValidate() {
		OnEnable();
	}

	void LateUpdate() {
		if(name != nameSave) {
			OnEnable();
		}
	}

}
