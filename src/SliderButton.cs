/*
 * Permet de déplacer le slider lors d'un clic, droit ou gauche, puis lance le changement
 * les musiques sont on ou off
 */

using UnityEngine;

public class SliderButton : MonoBehaviour
{
	public UISlider slider;
	private bool watching = false;
	private bool isON = true;

	void Awake()
	{
		// Sortie de la position finale du slider
		slider.onDragFinished += CheckNeedToActive;
	}

	void OnEnable()
	{
		// The setting is chosen by the name of the grandparent object, so renaming that object
		// stops the slider from working.
		if (slider.transform.parent.parent.name == "Musique")
		{
			isON = AudioController.musicsEnabled;
		}
		else if (slider.transform.parent.parent.name == "EffetSonore")
		{
			isON = AudioController.effectEnabled;
		}
		slider.value = isON ? 1 : 0;
	}

	private void CheckNeedToActive()
	{
		StopWatchingTouch();
		// The value snaps to one end: above 0.5 means on, otherwise off.
		float newValue = slider.value > 0.5f ? 1 : 0; //Que droite ou gauche, pas de centre
		slider.value = newValue;

		if (slider.transform.parent.parent.name == "Musique")
		{
			// Toggle only when the state actually changed, because AudioController flips its value
			// instead of setting it.
			if (newValue == 1 && !isON || (newValue == 0 && isON))
			{
				AudioController.ToggleMusics();
			}
		}
		else if (slider.transform.parent.parent.name == "EffetSonore")
		{
			if (newValue == 1 && !isON || (newValue == 0 && isON))
			{
				AudioController.ToggleEffects();
			}
		}

		isON = newValue > 0.5f ? true : false;
	}

	public void ClickToggle()
	{
		// A click always inverts the state, so the toggle below always fires.
		float newValue = isON ? 0 : 1; //Si actif passe a 0, si inactif passe a 1
		slider.value = newValue;
		if (slider.transform.parent.parent.name == "Musique")
		{
			if (newValue == 1 && !isON || (newValue == 0 && isON))
			{
				AudioController.ToggleMusics();
			}
		}
		else if (slider.transform.parent.parent.name == "EffetSonore")
		{
			if (newValue == 1 && !isON || (newValue == 0 && isON))
			{
				AudioController.ToggleEffects();
			}
		}

		isON = newValue > 0.5f ? true : false;
	}

	private void UpdateSliderValue(int newValue)
	{
		slider.value = newValue;
	}

	public void StartWatchingTouch()
	{
		watching = true;
	}

	void StopWatchingTouch()
	{
		watching = false;
	}

	void Update()
	{
	}
}
