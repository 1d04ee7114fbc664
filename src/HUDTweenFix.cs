/*
 * After 0.1 seconds, copies the TweenPosition start's y (Horizontal) or x (Vertical) into its end
 * so the tween moves along one axis. Then it removes itself.
 */
using UnityEngine;
using System.Collections;

public class HUDTweenFix : MonoBehaviour {


	public enum Direction{Horizontal, Vertical};
	public HUDTweenFix.Direction direction;

	IEnumerator Start () {
		yield return new WaitForSeconds(0.1f);
		if(direction == HUDTweenFix.Direction.Horizontal){
			GetComponent<TweenPosition>().to.y = GetComponent<TweenPosition>().from.y;
		}else{
			GetComponent<TweenPosition>().to.x = GetComponent<TweenPosition>().from.x;
		}
		Destroy(this);
	}	
}
