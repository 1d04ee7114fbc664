/*
 * For the small perturbateur, Execute plays forward the GamePlay's TweenScale and TweenPosition
 * lists. UnExecute plays them backward, and ResetState snaps each to its from value at factor 0.
 * Execute always takes fresh lists from gp, while the other two methods fetch them only while the
 * static fields are null.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PerturbateurMiniGame {

	private static List< TweenScale > tweensScale;
	
	private static List< TweenPosition > tweensPosition;
	
	public static void ResetState(GamePlay gp){
		if(tweensScale == null){ tweensScale = gp.perturbateurMiniGameTweenScale; }
		if(tweensPosition == null){ tweensPosition = gp.perturbateurMiniGameTweenPosition; }
		
		foreach(TweenScale aTween in tweensScale){
			aTween.value = aTween.from;
			aTween.tweenFactor = 0f;
		}
		
		foreach(TweenPosition aTween in tweensPosition){
			aTween.value = aTween.from;
			aTween.tweenFactor = 0f;
		}
	}
	
	/// <summary>
	/// Does not check the perturbateur code, so it reverses whatever lists are cached.
	/// </summary>
	public static void UnExecute(GamePlay gp){
		if(tweensScale == null){ tweensScale = gp.perturbateurMiniGameTweenScale; }
		if(tweensPosition == null){ tweensPosition = gp.perturbateurMiniGameTweenPosition; }
		foreach(TweenScale aTween in tweensScale){ aTween.PlayReverse(); }
		foreach(TweenPosition aTween in tweensPosition){ aTween.PlayReverse(); }
	}

	public static void Execute(GamePlay gp){
		if(GameStatus.level.perturbateur.code == "small"){
			tweensScale = gp.perturbateurMiniGameTweenScale;
			tweensPosition = gp.perturbateurMiniGameTweenPosition;
			foreach(TweenScale aTween in tweensScale){ aTween.PlayForward(); }
			foreach(TweenPosition aTween in tweensPosition){ aTween.PlayForward(); }
		}
	}
}
