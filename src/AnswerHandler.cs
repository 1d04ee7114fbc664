/*
 * During play, passes the clicked button's answer ID to this object as an AnswerQuestion message.
 */
using UnityEngine;

public class AnswerHandler : MonoBehaviour {

	public AnswerHandler(){
	}
	void Answer(GameObject caller){
		if (GameStatus.status == GameStatus.Status.Game) {
			int ID = caller.GetComponent<AnswerButtonProperty> ().answerID;

			gameObject.SendMessage ("AnswerQuestion", ID, SendMessageOptions.DontRequireReceiver);
		}
	}
}
