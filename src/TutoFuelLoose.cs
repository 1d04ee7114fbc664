/*
 * Fades the fuel tutorial in over an instantly shown background. Closing snaps the fade back to
 * its start and hides the background.
 */
using UnityEngine;

public class TutoFuelLoose : MonoBehaviour {

	public TweenAlpha tweenAlphaFuel;
	public SemiBackground semiBackgroundFuelLoose;

	public void DisplayTuto(){

		tweenAlphaFuel.PlayForward();
		semiBackgroundFuelLoose.Appear(0f);
	}

	public void CloseTuto(){
		
		tweenAlphaFuel.enabled = false;

		tweenAlphaFuel.ResetToBeginning();
		tweenAlphaFuel.Sample(0, false);

		semiBackgroundFuelLoose.Disapear();
	}
}
