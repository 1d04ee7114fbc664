/*
 * Drives NGUI behaviour frame by frame. It covers the question strip sliding by its tweens, a
 * reversed question flipping after it arrives, a tap on the music switch, and the swipe grid
 * laying out its pages. Objects are built by hand from the components the prefabs carry, and
 * Host.Run advances game time so each tween's progress can be checked at chosen moments.
 */
using UnityEngine;
using Xunit;

public class NguiTests : GameTest
{
	// A question of the strip: a label with its slide tween (disabled, as in the prefab) at x.
	static GameObject Question(Transform strip, float x)
	{
		GameObject q = new GameObject("Question");
		q.transform.parent = strip;
		q.transform.localPosition = new Vector3(x, 0f, 0f);
		q.AddComponent<UILabel>().text = "Q" + x;
		TweenPosition tp = q.AddComponent<TweenPosition>();
		tp.duration = 0.5f;
		tp.enabled = false;
		q.AddComponent<QuestionProperty>();
		return q;
	}

	[Fact]
	public void TheNextQuestionSlidesIntoPlaceOverItsTweenAndTheShownOneSlidesOut()
	{
		Transform strip = new GameObject("Questions").transform;
		GameObject shown = Question(strip, 0f), next = Question(strip, -1000f), later = Question(strip, -2000f);

		// Moving the strip by +1000 shifts every question one slot right: the shown one from 0 to
		// 1000 and the next from -1000 to 0.
		QuestionsTweener.Tween(strip, new Vector3(1000f, 0f, 0f));
		Host.Run(0.25f);
		// At 0.25 s, halfway through the 0.5 s tween, the next question is somewhere between its
		// start and its end.
		Assert.InRange(next.transform.localPosition.x, -900f, -100f);
		Assert.True(next.GetComponent<UILabel>().enabled);
		// Questions beyond the next one neither move nor show their label.
		Assert.Equal(-1000f, later.transform.localPosition.x);
		Assert.False(later.GetComponent<UILabel>().enabled);

		// At 0.6 s in all the slide has ended, so the tween is disabled at factor 1.
		Host.Run(0.35f);
		Assert.Equal(0f, next.transform.localPosition.x);
		Assert.Equal(1000f, shown.transform.localPosition.x);
		Assert.False(next.GetComponent<TweenPosition>().enabled);
		Assert.Equal(1f, next.GetComponent<TweenPosition>().tweenFactor);
	}

	[Fact]
	public void AReversedQuestionFlipsOnceWhenItHasArrivedNotBefore()
	{
		Transform strip = new GameObject("Questions").transform;
		Question(strip, 0f);
		GameObject next = Question(strip, -1000f);
		next.GetComponent<QuestionProperty>().reversed = true;
		TweenRotation flip = next.AddComponent<TweenRotation>();
		flip.to = new Vector3(0f, 180f, 0f);
		flip.duration = 0.3f;
		flip.enabled = false;
		next.AddComponent<TweenScale>().enabled = false;

		QuestionsTweener.Tween(strip, new Vector3(1000f, 0f, 0f));
		// At 0.4 s the 0.5 s slide has not ended, so the flip must not have started yet.
		Host.Run(0.4f);
		Assert.False(flip.enabled);
		Assert.Equal(0f, next.transform.localEulerAngles.y);

		// By 0.6 s the question has arrived and its flip has begun.
		Host.Run(0.2f);
		Assert.True(flip.enabled);
		// The 0.3 s flip ends well within this second and is left at 180 degrees, with the
		// position unchanged.
		Host.Run(1f);
		Assert.False(flip.enabled);
		Assert.Equal(180f, next.transform.localEulerAngles.y, 3);
		Assert.Equal(0f, next.transform.localPosition.x);
	}

	[Fact]
	public void TappingTheMusicSwitchRunsTheHandlerItsButtonNamesAndMutesTheMusic()
	{
		AudioController.musicsEnabled = true;
		AudioController.musiques.Clear();
		AudioSource music = new GameObject("Music").AddComponent<AudioSource>();
		AudioController.RegisterMusic(music);

		GameObject setting = new GameObject("Musique");
		GameObject bar = new GameObject("Bar");
		bar.transform.parent = setting.transform;
		GameObject knob = new GameObject("Slider");
		knob.transform.parent = bar.transform;
		UISlider slider = knob.AddComponent<UISlider>();

		GameObject button = new GameObject("Button");
		// The button stays inactive while it gets its slider and click delegate, so its components
		// are enabled only once they are wired.
		button.SetActive(false);
		SliderButton switcher = button.AddComponent<SliderButton>();
		switcher.slider = slider;
		button.AddComponent<UIButton>().onClick.Add(new EventDelegate(switcher, "ClickToggle"));
		button.SetActive(true);
		// The settings' root, whose UI camera takes the taps.
		GameObject ui = new GameObject("UIPopup");
		button.transform.parent = ui.transform;
		new GameObject("Camera").AddComponent<UICamera>().transform.parent = ui.transform;

		// The first tap turns the music off: the flag, the slider, the registered source's volume
		// and the saved preference all go to zero.
		Program.Tap(button);
		Assert.False(AudioController.musicsEnabled);
		Assert.Equal(0f, slider.value);
		Assert.Equal(0f, music.volume);
		Assert.Equal(0, PlayerPrefs.GetInt("MusicEnabled"));

		// A tap on a disabled UIButton reaches no handler, so the music stays off.
		button.GetComponent<UIButton>().enabled = false;
		Program.Tap(button);
		Assert.False(AudioController.musicsEnabled);

		button.GetComponent<UIButton>().enabled = true;
		// Once the button is enabled again, the next tap turns the music back on at full volume.
		Program.Tap(button);
		Assert.True(AudioController.musicsEnabled);
		Assert.Equal(1f, slider.value);
		Assert.Equal(1f, music.volume);
		// The music list is static, so it is emptied to keep this source out of later tests.
		AudioController.musiques.Clear();
	}

	[Fact]
	public void TheSwipeGridPutsEachActivePageOneScreenToTheRightOfTheLast()
	{
		GameObject grid = new GameObject("Grid");
		// The grid is kept inactive while its components are added, so both start together when it
		// is activated.
		grid.SetActive(false);
		GameObject[] pages = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			pages[i] = new GameObject("Page" + i);
			pages[i].transform.parent = grid.transform;
		}
		// The inactive middle page is skipped by the layout.
		pages[1].SetActive(false);
		grid.AddComponent<UIGrid>();
		grid.AddComponent<GridAdjust>();
		grid.SetActive(true);

		// Two frames pass before the layout is read, so both components have had a frame to run.
		Host.Frame();
		Host.Frame();
		Assert.Equal(0f, pages[0].transform.localPosition.x);
		// With page 1 skipped, page 2 is the second active page, one screen width to the right of
		// page 0.
		Assert.Equal(Screen.width, pages[2].transform.localPosition.x);
		Assert.Equal(0f, pages[2].transform.localPosition.y);
	}
}
