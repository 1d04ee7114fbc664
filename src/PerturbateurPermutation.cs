using UnityEngine;

public static class PerturbateurPermutation {
	private static int quantity;

	/// <summary>
	/// A quantity of 0 means no limit; 99999 stands in for it.
	/// </summary>
	public static void SetQuantity(){
		quantity = (GameStatus.level.perturbateur.quantity==0)?99999:GameStatus.level.perturbateur.quantity;
	}

	public static void Execute(GamePlay gp){
		if(GameStatus.level.perturbateur.code == "switch"){
			// While fewer swaps are left than successes needed, each question swaps only with
			// chance 1 in 2, and none once they are spent; otherwise every question swaps.
			if(quantity<gp.nbSuccessToWin){
				if(quantity>0 && Random.Range(0,2)==1){
					quantity--;
					PerturbateurHandler.PerturbateurFire();
					// The routine removes itself when done, so a new one is added for each swap.
					PermutationRoutine routine = gp.choix[0].gameObject.AddComponent<PermutationRoutine>();
					foreach(TweenScale tween in gp.choix[0].GetComponents<TweenScale>()){
						if(tween.tweenGroup == 0){ routine.Process(tween.duration); }
					}
				}
			}else{
				quantity--;
				PerturbateurHandler.PerturbateurFire();
				
				PermutationRoutine routine = gp.choix[0].gameObject.AddComponent<PermutationRoutine>();
				foreach(TweenScale tween in gp.choix[0].GetComponents<TweenScale>()){
					if(tween.tweenGroup == 0){
					routine.Process(tween.duration);
					}
				}
			}
		}
	}
}
