/*
 * Swaps the two answer labels of the scene's GamePlay during an animation. Both labels' group 0
 * TweenScale flatten toward zero height; halfway through duration the texts and answerID values
 * trade places; after the second half the component removes itself. A fresh instance is added for
 * each swap, and Process starts the coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PermutationRoutine: MonoBehaviour{

	public void Process(float duration){
		StartCoroutine(SwitchAnswers(duration));
	}
		
	public IEnumerator SwitchAnswers(float duration){
		
		GamePlay gp = GameObject.FindObjectOfType<GamePlay>();
		
		UILabel label0 = gp.choix[0];
		UILabel label1 = gp.choix[1];
		
		TweenScale scale0 = null ;
		
		foreach(TweenScale tween in label0.GetComponents<TweenScale>()){
			if(tween.tweenGroup == 0){ scale0 = tween; }
		}
		
		TweenScale scale1 = null ;
		
		foreach(TweenScale tween in label1.GetComponents<TweenScale>()){
			if(tween.tweenGroup == 0){ scale1 = tween; }
		}

		// Setting start and end to the current scale and then to.y to 0 makes the tween squash
		// only the height.
		scale0.SetStartToCurrentValue();
		scale0.SetEndToCurrentValue();
		scale0.to.y = 0;
		scale0.ResetToBeginning();
		scale0.PlayForward();
		
		scale1.SetStartToCurrentValue();
		scale1.SetEndToCurrentValue();
		scale1.ResetToBeginning();
		scale1.to.y = 0;
		scale1.PlayForward();
		
		// Example: with duration 0.4 the swap happens at 0.2 s and the component is destroyed at
		// 0.4 s.
		yield return new WaitForSeconds( duration / 2f );
		
		string leftQuestion = label0.GetComponent<UILabel>().text;
		string rightQuestion = gp.choix[1].GetComponent<UILabel>().text;
		
		string saveLeftQuestion = leftQuestion;
		leftQuestion = rightQuestion;
		rightQuestion = saveLeftQuestion;
		
		label0.GetComponent<UILabel>().text = leftQuestion;
		label1.GetComponent<UILabel>().text = rightQuestion;
		
		// If label0 held answerID 1 it gets 0 and label1 gets 1; any other value on label0 gives
		// label0 1 and label1 0.
		if( label0.GetComponent<AnswerButtonProperty>().answerID == 1){
			label0.GetComponent<AnswerButtonProperty>().answerID = 0;
			label1.GetComponent<AnswerButtonProperty>().answerID = 1;
		}else{
			label0.GetComponent<AnswerButtonProperty>().answerID = 1;
			label1.GetComponent<AnswerButtonProperty>().answerID = 0;
		}
		
		yield return new WaitForSeconds( duration / 2f );
		// Destroys only this component, not the label it sits on.
		Destroy(this);
	}
}
