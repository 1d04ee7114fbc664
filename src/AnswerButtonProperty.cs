/*
 * Holds the answer ID that a clickable answer button reports.
 */
using UnityEngine;

public class AnswerButtonProperty : MonoBehaviour{

	public int answerID;

	public AnswerButtonProperty(){
	}	
}
