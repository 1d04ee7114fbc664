/*
 * Runs a start countdown on a label. ResetRebour shows 5 and plays the TweenPosition, and each
 * EndEvent call lowers the count and replays the tween. At zero the label shows "GO !", the game
 * status switches to Game, the chrono resets, both choices fade in and the questions' parent is
 * tweened by the question gap.
 */
using UnityEngine;

public class ReboursScript : MonoBehaviour
{
	public ChronoScript chrono;

	private TweenPosition positionTweener;

	public TweenAlpha choix1;

	public TweenAlpha choix2;

	public Transform parentQuestion;

	public int startRebour = 5;

	private void Awake()
	{
		this.positionTweener = base.GetComponent<TweenPosition>();
	}

	private void Update()
	{
	}

	public void ResetRebour()
	{
		this.positionTweener.ResetToBeginning();
		this.startRebour = 5;
		base.GetComponent<UILabel>().text = this.startRebour.ToString();
		this.positionTweener.PlayForward();
	}

	private void EndEvent()
	{
		// Starting from 5, calls show 4, 3, 2 and 1, then "GO !" at 0; a further call drops the
		// count to -1 and stops replaying.
		this.startRebour = this.startRebour - 1;
		if (this.startRebour >= 0)
		{
			if (this.startRebour <= 0)
			{
				base.GetComponent<UILabel>().text = "GO !";
				GameStatus.status = GameStatus.Status.Game;
				this.chrono.ResetChrono();
				this.choix1.PlayForward();
				this.choix2.PlayForward();
				QuestionsTweener.Tween(this.parentQuestion, new Vector3(GameStatus.ecartQuestions, 0f, 0f));
			}
			else
			{
				base.GetComponent<UILabel>().text = this.startRebour.ToString();
			}
			// The delay is cleared so that later passes run back to back.
			this.positionTweener.delay = 0f;
			this.positionTweener.ResetToBeginning();
			this.positionTweener.PlayForward();
		}
	}
}
