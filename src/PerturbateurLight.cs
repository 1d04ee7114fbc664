/*
 * For the strobe perturbateur, flashes the GamePlay's yellow button on one of two answer sprites
 * each question. It moves the button under the chosen sprite, zeroes its position and replays its
 * TweenAlpha. StopTween samples that tween at 0 and disables it. nbQuestion counts flashes and
 * SetQuantity resets it. The button is looked up once and kept in a static field.
 */
using UnityEngine;

public static class PerturbateurLight {

	static GameObject spriteJaune;

	static int nbQuestion=0;

	public static void SetQuantity(){
		nbQuestion = 0;
	}

	public static void StopTween(){
		if(spriteJaune==null){
			spriteJaune = GameObject.FindObjectOfType<GamePlay>().yellowButton;
		}
		spriteJaune.GetComponent<TweenAlpha>().Sample(0f,false);
		spriteJaune.GetComponent<TweenAlpha>().enabled = false;
	}

	public static void Execute(int idAnswer, GameObject spriteAnswer1, GameObject spriteAnswer2){
		if(spriteJaune==null){
			spriteJaune = GameObject.FindObjectOfType<GamePlay>().yellowButton;
		}
		if( GameStatus.level.perturbateur.code == "strobe"){
			PerturbateurHandler.PerturbateurFire();
			//Jaune flash aléatoire dessus/dessous
			if(nbQuestion>3){
				if(Random.Range(0,6)==1){
					if(idAnswer==0){
						spriteJaune.transform.parent = spriteAnswer2.transform;
					}else{
						spriteJaune.transform.parent = spriteAnswer1.transform;
					}
					spriteJaune.transform.localPosition = Vector3.zero;
				}else{
					if(idAnswer==0){
						spriteJaune.transform.parent = spriteAnswer1.transform;
					}else{
						spriteJaune.transform.parent = spriteAnswer2.transform;
					}
					spriteJaune.transform.localPosition = Vector3.zero;
				}
			}else{
				if(idAnswer==0){
					spriteJaune.transform.parent = spriteAnswer2.transform;
				}else{
					spriteJaune.transform.parent = spriteAnswer1.transform;
				}
				spriteJaune.transform.localPosition = Vector3.zero;
			}
			spriteJaune.GetComponent<TweenAlpha>().ResetToBeginning();
			spriteJaune.GetComponent<TweenAlpha>().PlayForward();
			NGUITools.SetActive(spriteJaune, false);
			NGUITools.SetActive(spriteJaune, true);
			nbQuestion++;
		}
	}
}
