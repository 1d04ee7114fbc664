/*
 * When enabled, compares the current level number with `to` using the chosen operator. If the
 * comparison holds, it deactivates the target, or this object when no target is set.
 */
using UnityEngine;

public class HideIfLevel : MonoBehaviour {

	public enum OPERATOR { superior, inferior, equal, superior_equal, inferior_equal }
	public OPERATOR condition;
	public int to;
	public GameObject target;

     private GameObject myTarget
     {
         get { 
			return (target != null)? target : this.gameObject; 
		}
     }

	/// <summary>
	/// This only ever hides the target and never turns it back on. With superior_equal and to = 5,
	/// level 5 or any later level hides it.
	/// </summary>
	void OnEnable(){

		switch(condition){
		case OPERATOR.superior :
			if(GameStatus.level.numLvl > to){
				myTarget.SetActive(false);
			}
			break;

		case OPERATOR.inferior :
			if(GameStatus.level.numLvl < to){
				myTarget.SetActive(false);
			}
			break;
			
		case OPERATOR.equal :
			if(GameStatus.level.numLvl == to){
				myTarget.SetActive(false);
			}
			break;
		case OPERATOR.superior_equal :
			if(GameStatus.level.numLvl >= to){
				myTarget.SetActive(false);
			}
			break;
		case OPERATOR.inferior_equal :
			if(GameStatus.level.numLvl <= to){
				myTarget.SetActive(false);
			}
			break;
		}
	}
}
