/*
 * For the shrink perturbateur, Execute plays each scalable object's group 99 TweenScale forward
 * and enlarges its BoxCollider. UnExecute restores the collider and plays the tween back.
 * ResetState restores the collider and sets the scale to one.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PerturbateurMiniLabel {
	
	private static List< GameObject > gameObjectsScalable;

	/// <summary>
	/// One size shared by all objects: Execute overwrites it per object, so each collider is
	/// restored to the last object's original size. Example: sizes (1,1,1) then (2,2,1) both come
	/// back as (2,2,1). While it is still zero, restores are skipped.
	/// </summary>
	private static Vector3 saveColliderSize = Vector3.zero;
	
	public static void ResetState(GamePlay gp){
		if(gameObjectsScalable == null){ gameObjectsScalable = gp.perturbateurMiniLabelGameObjectScalable; }
		foreach(GameObject go in gameObjectsScalable){
			if(saveColliderSize != Vector3.zero){
				go.GetComponent<BoxCollider>().size = saveColliderSize;
			}
			go.transform.localScale = Vector3.one;
		}
	}
	
	public static void UnExecute(GamePlay gp){
		if(GameStatus.level.perturbateur.code == "shrink"){
			if(gameObjectsScalable == null){ gameObjectsScalable = gp.perturbateurMiniLabelGameObjectScalable; }
			
			foreach(GameObject go in gameObjectsScalable){

				if(saveColliderSize != Vector3.zero){
					go.GetComponent<BoxCollider>().size = saveColliderSize;
				}
				
				foreach(TweenScale aTween in go.GetComponents<TweenScale>()){
					if(aTween.tweenGroup == 99){ 
						// Plays back only when the scale equals the tween's end value, the shrunk size.
						if(Mathf.Approximately(aTween.transform.localScale.x,aTween.to.x)){ aTween.PlayReverse(); } 
					}				
				}
			}
		}
	}

	public static void Execute(GamePlay gp){
		if(GameStatus.level.perturbateur.code == "shrink"){

			gameObjectsScalable = gp.perturbateurMiniLabelGameObjectScalable;
			
			foreach(GameObject go in gameObjectsScalable){

				saveColliderSize = go.GetComponent<BoxCollider>().size;
				// The collider grows to keep the shrunk label easy to hit; a 1 by 0.5 box becomes
				// 3.33 by 1.665.
				go.GetComponent<BoxCollider>().size *= 3.33f ;
				
				foreach(TweenScale aTween in go.GetComponents<TweenScale>()){
					if(aTween.tweenGroup == 99){ 
						aTween.ResetToBeginning();
						aTween.PlayForward();
					}
				}
			}
		}
	}
}
