/*
 * Makes a bonus indicator blink through its TweenAlpha, depending on how many of its bonus the
 * player holds. In the pregame position it blinks while the stock is zero and stays fully visible
 * once there is some. In the gameplay position it blinks while there is some and is hidden at
 * zero. Awake hooks the handler for the position to both the slow and the freeze change events,
 * OnDestroy removes it the same way, and OnEnable re-evaluates at once. While pressedButton is
 * held down, the indicator is hidden.
 */
using System;
using UnityEngine;

public class BananaBlink : MonoBehaviour
{
	public BonusHandler.bonusType myBonusType;

	public BananaBlink.BANANA_POS myPos;

	public UIButton pressedButton;

	public float alphaValueWhenON;

	/// <summary>
	/// Fetched in OnEnable; every blink, stop, hide and show step writes through it.
	/// </summary>
	private TweenAlpha TA;

	/// <summary>
	/// Last answer of CheckIfMyBonusAvailable; a bonus type other than freeze or slow leaves it
	/// unchanged, which is false by default.
	/// </summary>
	private bool myBonusIsAvailable;

	/// <summary>
	/// True while pressedButton is held; both handlers then do nothing, so a stock change cannot
	/// restart the tween while the indicator is hidden.
	/// </summary>
	private bool otherIsPressed;

	private void Awake ()
	{
		BananaBlink.BANANA_POS pos = this.myPos;
		if (pos != BananaBlink.BANANA_POS.pregame) {
			if (pos == BananaBlink.BANANA_POS.gameplay) {
				GameStatus.OnNbSlowChange += new Action (this.HandleOnBonusChangeGamePlay);
				GameStatus.OnNbFreezeChange += new Action (this.HandleOnBonusChangeGamePlay);
			}
		} else {
			GameStatus.OnNbSlowChange += new Action (this.HandleOnBonusChangePregame);
			GameStatus.OnNbFreezeChange += new Action (this.HandleOnBonusChangePregame);
		}
		if (this.pressedButton != null) {
			this.DisappearWhileButtonIsPressed (this.pressedButton);
		}
	}

	private void OnDestroy ()
	{
		BananaBlink.BANANA_POS pos = this.myPos;
		if (pos != BananaBlink.BANANA_POS.pregame) {
			if (pos == BananaBlink.BANANA_POS.gameplay) {
				GameStatus.OnNbSlowChange -= new Action (this.HandleOnBonusChangeGamePlay);
				GameStatus.OnNbFreezeChange -= new Action (this.HandleOnBonusChangeGamePlay);
			}
		} else {
			GameStatus.OnNbSlowChange -= new Action (this.HandleOnBonusChangePregame);
			GameStatus.OnNbFreezeChange -= new Action (this.HandleOnBonusChangePregame);
		}
	}

	private void HandleOnBonusChange ()
	{
		BananaBlink.BANANA_POS pos = this.myPos;
		switch (pos) {
		case BananaBlink.BANANA_POS.pregame:
			this.HandleOnBonusChangePregame ();
			return;
		case BananaBlink.BANANA_POS.gameplay:
			this.HandleOnBonusChangeGamePlay ();
			return;
		default:
			return;
		}
	}

	private void HandleOnBonusChangePregame ()
	{
		if (!this.otherIsPressed) {
			if (!this.CheckIfMyBonusAvailable ()) {
				this.StartBlinking ();
			} else {
				this.StopBlinking (false);
			}
		}
	}

	private void HandleOnBonusChangeGamePlay ()
	{
		if (!this.otherIsPressed) {
			if (this.CheckIfMyBonusAvailable ()) {
				this.StartBlinking ();
			} else {
				this.StopBlinking (true);
			}
		}
	}

	private void OnEnable ()
	{
		this.TA = base.GetComponent<TweenAlpha> ();
		this.HandleOnBonusChange ();
	}

	private bool CheckIfMyBonusAvailable ()
	{
		BonusHandler.bonusType bonusType = this.myBonusType;
		if (bonusType != BonusHandler.bonusType.freeze) {
			if (bonusType == BonusHandler.bonusType.slow) {
				this.myBonusIsAvailable = (GameStatus.nbSlow > 0);
			}
		} else {
			this.myBonusIsAvailable = (GameStatus.nbFreeze > 0);
		}
		return this.myBonusIsAvailable;
	}

	private void StartBlinking ()
	{
		this.TA.style = UITweener.Style.PingPong;
		this.TA.ResetToBeginning ();
		this.TA.PlayForward ();
	}

	/// <summary>
	/// Rewinds and disables the tween before writing a fixed alpha, so the tween no longer drives
	/// it: true leaves alpha at 0 (hidden), false leaves it at 1 (fully shown).
	/// </summary>
	private void StopBlinking (bool finishTurnOff = false)
	{
		this.TA.ResetToBeginning ();
		this.TA.tweenFactor = 0f;
		this.TA.enabled = false;
		if (finishTurnOff) {
			this.TA.value = 0f;
		} else {
			this.TA.value = 1f;
		}
	}

	private void DisappearWhileButtonIsPressed (UIButton other)
	{
		other.OnSetStatePressed += new UIButtonColor.myAction (this.Disappear);
		other.OnUnsetStatePressed += new UIButtonColor.myAction (this.Appear);
	}

	private void Disappear ()
	{
		this.otherIsPressed = true;
		this.TA.enabled = false;
		this.TA.value = 0f;
	}

	/// <summary>
	/// Clears the flag first, because HandleOnBonusChange does nothing while it is set.
	/// </summary>
	private void Appear ()
	{
		this.otherIsPressed = false;
		this.TA.value = 1f;
		this.HandleOnBonusChange ();
	}

	public enum BANANA_POS
	{
		pregame,
		gameplay
	}
}
