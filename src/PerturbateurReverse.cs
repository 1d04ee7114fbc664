/*
 * For the reverse perturbateur, marks questions as reversed through QuestionProperty. Each call
 * resets the reversal count from the level, where 0 means 99999.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PerturbateurReverse {
	private static int quantity;

	public static void Execute(List<GameObject> questions, GamePlay gp){
		if(GameStatus.level.perturbateur.code == "reverse"){
			quantity = (GameStatus.level.perturbateur.quantity==0)?99999:GameStatus.level.perturbateur.quantity;
			int tmpSucceededNeeded = gp.nbSuccessToWin;
			Debug.Log("Quantity reversed:"+quantity);
			// The loop counts down the questions left. While fewer reversals remain than that
			// count, each question is reversed on a 1-in-2 chance; otherwise it is reversed surely
			// until the reversals run out. Example: quantity 2, 5 needed: questions 1 to 3 are
			// coin flips, and if both reversals remain, questions 4 and 5 are reversed.
			foreach(GameObject question in questions){
				if(quantity<tmpSucceededNeeded && quantity>0){
					Debug.Log("Left Quantity:"+quantity);
					if(Random.Range(0,2)==1){
						Debug.Log("Reverse Random");
						quantity--;
						question.GetComponent<QuestionProperty>().reversed = true;
					}
				}else if(quantity>0){
					Debug.Log("Reverse Normal");
					quantity--;
					question.GetComponent<QuestionProperty>().reversed = true;
				}
				tmpSucceededNeeded --;
				Debug.Log("Question Left:"+tmpSucceededNeeded);
			}
		}
	}
}
