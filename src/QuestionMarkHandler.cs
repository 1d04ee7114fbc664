/*
 * Shows the explanation for the current level type. It fades the panel in, sets the ribbon sprite,
 * records in PlayerPrefs that this type's explanation was seen, and leaves only the matching label
 * active. Disapear plays the fade backwards.
 */
using UnityEngine;

public class QuestionMarkHandler : MonoBehaviour {

	public TweenAlpha TA;

	public UISprite ruban;

	private const string RUBAN_CHALLENGE_NAME = "RUBAN CHALLENGE";
	private const string RUBAN_VITESSE_NAME = "RUBAN VITESSE";
	private const string RUBAN_ZERO_NAME = "RUBAN ZERO FAUTE";
	private const string RUBAN_ENDURANCE_NAME = "RUBAN ENDURANCE";

	public GameObject labelChallenge;
	public GameObject labelVitesse;
	public GameObject labelZero;
	public GameObject labelEndurance;
	private GameObject currentLabel;

	public void DisplayExplanation(){
		// Level types without a case change nothing and do not fade the panel in.
		switch(GameStatus.level.typeLevel){
		case Level.TypeLevel.Challenge :
			Appear();
			currentLabel = labelChallenge;
			ruban.spriteName = RUBAN_CHALLENGE_NAME;
			PlayerPrefs.SetInt("tutoTypeLevel_challenge",1);
			// currentLabel must be assigned before this call, because the call turns all four
			// labels off and then activates it.
			UnableCurrentLabel();
			break;
			
		case Level.TypeLevel.Vitesse :
			Appear();
			currentLabel = labelVitesse;
			ruban.spriteName = RUBAN_VITESSE_NAME;
			PlayerPrefs.SetInt("tutoTypeLevel_vitesse",1);
			UnableCurrentLabel();
			break;

		case Level.TypeLevel.Zero :
			Appear();
			currentLabel = labelZero;
			ruban.spriteName = RUBAN_ZERO_NAME;
			PlayerPrefs.SetInt("tutoTypeLevel_zero",1);
			UnableCurrentLabel();
			break;

		case Level.TypeLevel.Endurance :
			Appear();
			currentLabel = labelEndurance;
			ruban.spriteName = RUBAN_ENDURANCE_NAME;
			PlayerPrefs.SetInt("tutoTypeLevel_endurance",1);
			UnableCurrentLabel();
			break;

		default :
			break;
		}
	}

	public void Appear(){
		TA.PlayForward();
	}

	public void Disapear()
	{
		TA.PlayReverse();
	}

	/// <summary>
	/// Turning all four labels off first also hides a label left on by an earlier call.
	/// </summary>
	private void UnableCurrentLabel(){
		labelChallenge.SetActive(false);
		labelVitesse.SetActive(false);
		labelZero.SetActive(false);
		labelEndurance.SetActive(false);
		currentLabel.SetActive(true);
	}
}
