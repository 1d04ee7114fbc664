/*
 * Drives a sliding popup container whose children group the panels it can show. PopChoosenPopup,
 * PopPopup and TogglePopUpAnimation open it by switching the visible panel through setPanelActif
 * and playing tween group 1. ClosePopup plays group 0. Opening and closing also switch the
 * inputInterceptor collider, GameStatus.isPopupDisplaying, the scene's AudioDecorEffectHandler,
 * sounds and the child SpriteAnimationHandlers. lastCoroutine holds a pending DisableGyros run,
 * which every open stops so that animations just restarted are not halted. The internet-check
 * methods remember a shop category at open time and reopen it once a connection is confirmed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;




public class MicroPopupHandler : MonoBehaviour {

	public delegate void OnPopupCloseDelegate();
	
	/// <summary>
	/// Raised at the start of ClosePopup, before the position check, so subscribers hear it even
	/// when the popup turns out to be closed already.
	/// </summary>
	public event OnPopupCloseDelegate OnPopupClose;
	
	private GameObject currentPanel;
	
	public bool opened = false;
	
	/// <summary>
	/// lastCategory, lastBackgroundColor and lastOrigin are filled by OpenCheckInternetPopup and
	/// read by CheckInternetPopup_CR.
	/// </summary>
	ShopCategory.Category lastCategory;
	Color lastBackgroundColor;

	public GameObject inputInterceptor;
	public AudioClip defaultOpenEffect;
	public AudioClip defaultCloseEffect;
	
	private ShopHandler.OriginShop lastOrigin = ShopHandler.OriginShop.Map;

	/// <summary>
	/// The one delayed DisableGyros run that may be pending; replaced or stopped before another is
	/// started.
	/// </summary>
	private IEnumerator lastCoroutine;
	
	/// <summary>
	/// Starts at -2 and changes only when the tweeningDirection getter writes 1, -1 or 0.
	/// </summary>
	private int _tweeningDirection = -2;

	private TweenPosition _tweenIN;
	/// <summary>
	/// Caches the last TweenPosition in component order with tweenGroup 1; if none exists it stays
	/// null and the search repeats on every read.
	/// </summary>
	public TweenPosition tweenIN{ 
		get{
			if(_tweenIN == null){
				foreach (TweenPosition tween in GetComponents<TweenPosition>()){
					if(tween.tweenGroup == 1){ _tweenIN = tween; }
				}
			}
			return _tweenIN;
		}
	}

	private TweenPosition _tweenOUT;
	public TweenPosition tweenOUT{
		get{
			if(_tweenOUT == null){
				foreach (TweenPosition tween in GetComponents<TweenPosition>()){
					if(tween.tweenGroup == 0){ _tweenOUT = tween; }
				}
			}
			return _tweenOUT;
		}
	}
	
	public bool isTweeningIN{
		get{
			// True only strictly between 0 and 1, so a tween resting at its start (0) or end (1)
			// counts as not moving.
			return ( tweenIN.tweenFactor > 0f )&&( tweenIN.tweenFactor < 1f );
		}
	}
	
	public bool isTweeningOUT{
		get{
			return ( tweenOUT.tweenFactor > 0f )&&( tweenOUT.tweenFactor < 1f );
		}
	}

	public bool isIdle{
		get{
			return (!isTweeningIN) && (!isTweeningOUT);
		}
	}
	
	/// <summary>
	/// Yields 1 while sliding in, -1 while sliding out, 0 otherwise; the in tween is checked first
	/// if both are moving.
	/// </summary>
	private int tweeningDirection{
		get{
			if(isTweeningIN){
				_tweeningDirection = 1; 
			}else if(isTweeningOUT){
				_tweeningDirection = -1;
			}else{
				_tweeningDirection = 0;
			}
			return _tweeningDirection;
		}
	}

	int lastTweeningDirection;

	// Use this for initialization
	void Start () {
		Debug.LogWarning("Current panel setting to null");
		currentPanel = null;
	}
	
	/// <summary>
	/// Restarts every UITweener of the group from its beginning and disables all the others, so in
	/// and out tweens never run at once. Returns the duration of the last matching tween in
	/// component order, or 0 if none match.
	/// </summary>
	float PlayTweenGroup(int group){

		UITweener[] tweens = GetComponents<UITweener>();
		UITweener t;
		float duration = 0f;
		
		for( int i = 0; i < tweens.Length; i++){
			t = tweens[i];
			if( t.tweenGroup == group ){
				t.enabled = true;
				t.ResetToBeginning();
				t.PlayForward();
				duration = t.duration;
			}else{
				t.enabled = false;
			}
		}

		if(group == 0){
			opened = false;
		}

		return duration;
	}

	/// <summary>
	/// Uses the same last-match rule as PlayTweenGroup but leaves the tweens untouched.
	/// </summary>
	float GetTweenGroupeDuration(int group){
		UITweener[] tweens = GetComponents<UITweener>();
		UITweener t;
		float duration = 0f;
		
		for( int i = 0; i < tweens.Length; i++){
			t = tweens[i];
			if( t.tweenGroup == group){
				duration = t.duration;
			}
		}
		return duration;
	}
	
	/// <summary>
	/// Whether the popup is still open is read from its position against the out tween's end. If
	/// to.y is not above from.y, the popup slides out downward and counts as open while above to.y;
	/// otherwise it slides upward and counts as open while below to.y. Example: from.y 0, to.y
	/// -800: at y 0 it closes, at y -800 it only logs.
	/// </summary>
	public void ClosePopup()
	{
		if(inputInterceptor != null)
		{
			inputInterceptor.collider.enabled = false;
		}

		if(OnPopupClose != null){
			OnPopupClose();
		}

		bool isMainPopup = true;
		if(tweenOUT.to.y > tweenOUT.from.y) isMainPopup = false;

		if((isMainPopup && transform.localPosition.y > tweenOUT.to.y) || (!isMainPopup && transform.localPosition.y < tweenOUT.to.y))
		{
			AudioController.PlayEffect(defaultCloseEffect);
			AudioDecorEffectHandler effectHandler = GameObject.FindObjectOfType<AudioDecorEffectHandler>();
			if(effectHandler != null){ effectHandler.DisableEffects(); }

			GameStatus.isPopupDisplaying = false;
			foreach(Transform child in transform){
				if(child.gameObject.activeSelf){
					// Hides the XOUT child of each active panel, the one PopChoosenPopup turns on.
					Transform xout = child.transform.FindChild("XOUT");
					if(xout != null){
						xout.gameObject.SetActive(false);
					}
				}
			}

			if(lastCoroutine != null)
			{
				StopCoroutine(lastCoroutine);
				lastCoroutine = null;
			}

			// Waits the out tween's duration so child animations stop only after the slide ends.
			lastCoroutine = DisableGyros(GetTweenGroupeDuration(0));

			StartCoroutine(lastCoroutine);


			PlayTweenGroup(0);

		}else{
			Debug.LogError("PopupAlready closed");
		}
	}

	/// <summary>
	/// Stops every child SpriteAnimationHandler once the given delay has passed.
	/// </summary>
	private IEnumerator DisableGyros(float time){

		yield return new WaitForSeconds(time);

		foreach(SpriteAnimationHandler spriteAnim in GetComponentsInChildren<SpriteAnimationHandler>())
		{
			spriteAnim.StopAnim();
		}
	}
	
	/// <summary>
	/// Reopens with whatever currentPanel holds, refreshing it through setPanelActif only if that
	/// panel is active; unlike PopChoosenPopup it does not set GameStatus.isPopupDisplaying.
	/// </summary>
	public void PopPopup()
	{
		if(defaultOpenEffect != null)
		{
			AudioController.PlayEffect(defaultOpenEffect);
		}

		if(inputInterceptor != null)
		{
			inputInterceptor.collider.enabled = true;
		}

		gameObject.SetActive( true );
		if(lastCoroutine != null)
		{
			StopCoroutine(lastCoroutine);
			lastCoroutine = null;
		}

		foreach(SpriteAnimationHandler spriteAnim in GetComponentsInChildren<SpriteAnimationHandler>())
		{
			spriteAnim.PlayAnim();
		}
		opened = true;
		if(currentPanel.activeSelf){
			setPanelActif(currentPanel);
		}

		GameObject.FindObjectOfType<AudioDecorEffectHandler>().EnableEffects();
		PlayTweenGroup(1);
	}	

	/// <summary>
	/// Only rewinds the in tween to its start value; sounds, interceptor and status flags are left
	/// as they are.
	/// </summary>
	public void ForceClosePopup()
	{
		tweenIN.tweenFactor = 0f;
		tweenIN.value = tweenIN.from;
	}
	
	/// <summary>
	/// Toggle flips the direction of each group 1 TweenPosition, and the steps that follow depend
	/// on the new direction. Forward runs the opening steps. Reverse runs the closing steps, timing
	/// DisableGyros on group 1, because the close here rewinds the in tween rather than playing
	/// group 0.
	/// </summary>
	public void TogglePopUpAnimation(GameObject panel)
	{
		setPanelActif (panel);

		foreach (TweenPosition tween in GetComponents<TweenPosition>()){
			if(tween.tweenGroup == 1){
				tween.Toggle();

				if(tween.direction == AnimationOrTween.Direction.Forward){
					GameObject.FindObjectOfType<AudioDecorEffectHandler>().EnableEffects();
				}else{
					GameObject.FindObjectOfType<AudioDecorEffectHandler>().DisableEffects();
				}

				Debug.LogError("Toggle : "+tween.direction);

				if(tween.direction == AnimationOrTween.Direction.Forward){
					GameStatus.isPopupDisplaying = true;

				if(lastCoroutine != null)
				{
					StopCoroutine(lastCoroutine);
					lastCoroutine = null;
				}

				foreach(SpriteAnimationHandler spriteAnim in GetComponentsInChildren<SpriteAnimationHandler>())
				{
					spriteAnim.PlayAnim();
				}

				AudioController.PlayEffect(defaultOpenEffect);

					if(inputInterceptor != null)
					{
						inputInterceptor.collider.enabled = true;
					}

				}else if(tween.direction == AnimationOrTween.Direction.Reverse){					

					if(lastCoroutine != null)
					{
						StopCoroutine(lastCoroutine);
						lastCoroutine = null;
					}

					lastCoroutine = DisableGyros(GetTweenGroupeDuration(1));

					StartCoroutine(lastCoroutine);
					
					GameStatus.isPopupDisplaying = false;

					AudioController.PlayEffect(defaultCloseEffect);

					if(inputInterceptor != null)
					{
						inputInterceptor.collider.enabled = false;
					}
                }
			}
		}

	}
	
	/// <summary>
	/// A panel's own IndividualPopupAudio takes precedence over defaultOpenEffect. With
	/// blockTouchActions false the interceptor is left as it was.
	/// </summary>
	public void PopChoosenPopup(GameObject panel, bool blockTouchActions = true, float timeUntilAutoClose = 0f)
	{
		IndividualPopupAudio pAudio = panel.GetComponent<IndividualPopupAudio>();
		if(pAudio != null){
			pAudio.PlaySound(true);
		}else if(defaultOpenEffect != null){
			AudioController.PlayEffect(defaultOpenEffect);
		}

		if(inputInterceptor != null && blockTouchActions)
		{
			inputInterceptor.collider.enabled = true;
		}

		AudioDecorEffectHandler effectHandler = GameObject.FindObjectOfType<AudioDecorEffectHandler>();
		if(effectHandler != null){ effectHandler.EnableEffects(); }

		GameStatus.isPopupDisplaying = true;
		gameObject.SetActive( true );


		setPanelActif(panel);

		Transform xout = panel.transform.FindChild("XOUT");
		if(xout != null){
			xout.gameObject.SetActive(true);
		}
		opened = true;	
		if(lastCoroutine != null)
		{
			StopCoroutine(lastCoroutine);
			lastCoroutine = null;
		}

		foreach(SpriteAnimationHandler spriteAnim in GetComponentsInChildren<SpriteAnimationHandler>())
		{
			spriteAnim.PlayAnim();
		}

		PlayTweenGroup(1);

		// The auto-close coroutine is not stored in lastCoroutine, so later opens do not cancel
		// it.
		if(timeUntilAutoClose != 0f){
			StartCoroutine(WaitToClose(timeUntilAutoClose));
		}
	}

	public IEnumerator WaitToClose(float time){
		yield return new WaitForSeconds(time);
		ClosePopup();
	}

	public void setPanelActif(GameObject panel)
	{

		if (currentPanel == null)
		{
			currentPanel = panel;
			panel.transform.parent.gameObject.SetActive(true);

			foreach(Transform child in panel.transform.parent)
			{
				if(child.gameObject.name != "PanelFond" && child.gameObject != panel){
					child.gameObject.SetActive(false);
				}
			}
			panel.SetActive(true);
			Debug.LogWarning("Activating : "+panel);

		}else
		{
			currentPanel.SetActive(false);
			currentPanel.transform.parent.gameObject.SetActive(false);
			panel.transform.parent.gameObject.SetActive(true);

			foreach(Transform child in panel.transform.parent)
			{
				if(child.gameObject.name != "PanelFond" && child.gameObject != panel){
					child.gameObject.SetActive(false);
				}
			}

			panel.SetActive(true);
			Debug.LogWarning("Activating : "+panel+" // Desactivating : "+currentPanel);
			currentPanel = panel;
		}
	}

	/// <summary>
	/// Opens the given panel, then remembers what CheckInternetPopup_CR will reopen.
	/// </summary>
	public void OpenCheckInternetPopup(GameObject panel, ShopCategory.Category category, ShopHandler.OriginShop origin, Color backgroundColor)
	{
		PopChoosenPopup(panel);
		lastCategory = category;
		lastOrigin = origin;
		lastBackgroundColor = backgroundColor;
	}

	public void CheckInternetPopup(GameObject button, GameObject gif)
	{
		StartCoroutine(CheckInternetPopup_CR(button, gif));
	}

	/// <summary>
	/// Shows gif and hides button and its sibling X while polling each frame until the ping times
	/// out or the connection is checked. When internet is reachable it closes the popup, restores
	/// shop interaction and reopens the stored category. Otherwise it only restores the button and
	/// X.
	/// </summary>
	public IEnumerator CheckInternetPopup_CR(GameObject button, GameObject gif)
	{
		gif.SetActive(true);
		button.SetActive(false);
		button.transform.parent.FindChild("X").gameObject.SetActive(false);
		SQ.API.Network.CheckInternet();
		
		while(!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked)
		{
			yield return null;
		}
		
		if(SQ.API.Infos.internetReachable)
		{
			if(SQ.API.Infos.internetReachable)
			{
				gif.SetActive(false);
				button.SetActive(true);
				button.transform.parent.FindChild("X").gameObject.SetActive(true);
				ClosePopup();
				ShopHandler.EnableInteractionSTATIC();
				ShopHandler.DisableOpaqueStatic();
				GameObject.FindObjectOfType<ShopHandler>().OpenCategory(lastCategory, lastOrigin, lastBackgroundColor);
		}else
		{
				gif.SetActive(false);
				button.SetActive(true);
				button.transform.parent.FindChild("X").gameObject.SetActive(true);
			}
		}else
		{
			gif.SetActive(false);
			button.SetActive(true);
			button.transform.parent.FindChild("X").gameObject.SetActive(true);
		}
	}
}
