/*
 * Outside play mode, any inspector change assigns the chosen atlas to every child sprite.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PrepareSprites : MonoBehaviour {

	public UIAtlas atlas;

	private void Prepare(){
		if(!Application.isPlaying){
			UISprite[] sprite = GetComponentsInChildren<UISprite>();
			for(int i = 0; i < sprite.Length; i++){
				sprite[i].atlas = atlas;
			}
		}
	}

	private void OnValidate(){
		Prepare();
	}
}
