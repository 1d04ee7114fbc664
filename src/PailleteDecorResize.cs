/*
 * In the editor, ticking RecalculateNow applies scaleModified to the transform. It then enlarges
 * the texture's pixel size by the inverse of that scale, which keeps its on-screen size about the
 * same.
 */
using UnityEngine;

public class PailleteDecorResize : MonoBehaviour 
{
	public bool RecalculateNow;
	public Vector3 scaleModified;

	#region Other Scripts Reference
	private UITexture texture;
	#endregion

	void Awake () {
	}

	void Process(){
		// A scale under 0.01 has no percent to divide by, so nothing changes.
		if ((int)(scaleModified.x * 100f) <= 0) return;
		texture = GetComponent<UITexture>();
		
		transform.localScale = scaleModified;
		float scale = transform.localScale.x;
		
		int width = texture.width;
		int height = texture.height;
		
		// Uses integer percent division: width 200 at scale 0.5 becomes 200*100/50 = 400.
		width = (width * 100 / ((int)(scale * 100f)));
		height = (height * 100 / ((int)(scale * 100f)));
		
		texture.width = width;
		texture.height = height;
	}

	void OnValidate(){
		if(RecalculateNow){
			Process();
			RecalculateNow = false;
		}
	}
}
