/*
 * Drives the shop's category panels by playing the NGUI tweens listed in the opener and closer
 * CategoryTween entries. Each public entry point starts a coroutine only when no transition is
 * running; the coroutine sets isTweening, plays the matching tweens, disables or rewinds the
 * others, waits for its computed time and then clears the flag. Opening hides the HUD and closing
 * shows it again, while switching plays the new category's openers after a one-second delay
 * alongside the current category's closers. A tween takes part only when its tweenGroup equals the
 * entry's group, and Boost tweens named Freeze or Slow play only when that bonus is unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShopTweenHandler : MonoBehaviour {

	public List<CategoryTween> openers;
	public List<CategoryTween> closers;

	public HideHUDHandler HUDHandler;

	/// <summary>
	/// Guard shared by all three transitions; requests arriving while it is true are dropped, not
	/// queued.
	/// </summary>
	public bool isTweening = false;

	public AudioClip movementSound;

	public void OpenCategory(ShopCategory.Category category) {
		Debug.LogError("*** Open ***");
		if(!isTweening) {
			HUDHandler.HideHUD();
			StartCoroutine(OpenCategory_CR(category));
		}
	}

	public IEnumerator OpenCategory_CR(ShopCategory.Category category) {
		isTweening = true;

		float openTime = 0.0f;
		// Openers of the requested category and every Carte opener are played from their start.
		foreach(CategoryTween opener in openers) {
			if(opener.category == category
			   || opener.category == ShopCategory.Category.Carte) {
				foreach(GameObject tweenContainer in opener.tweenContainers) {
					NGUITools.SetActive(tweenContainer, true);
					foreach(UITweener tween in tweenContainer.GetComponents(typeof(UITweener))) {
						if(tween.tweenGroup == opener.tweenGroup) {
							
							// Unless ignoreDelay is set, the delay is cleared, undoing the
							// one-second delay a previous switch may have written to the same
							// tween.
							if(!opener.ignoreDelay) {
								tween.delay = 0.0f;
							}

							// One sound coroutine starts per matching tween, so a container with
							// several matching tweens plays the sound several times.
							StartCoroutine(PlayMovementSound(0.0f));

							if(opener.category == ShopCategory.Category.Boost) {
								if(BonusHandler.isFreezeUnlocked && tween.name == "Freeze") {
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								if(BonusHandler.isSlowUnlocked && tween.name == "Slow") {
									tween.ResetToBeginning();
									tween.PlayForward();
								}

								// openTime ends up as delay + duration of the last matching tween
								// visited, e.g. delay 0 and duration 0.4 give a 0.4 s wait; for
								// Boost it is taken even from a tween that did not play.
								openTime = tween.delay + tween.duration;
							}	
							else {
								tween.ResetToBeginning();
								tween.PlayForward();
								
								openTime = tween.delay + tween.duration;
							}
						}
					}
				}
			}
		}

		// Every closer tween of a matching group is stopped and its container, if it has a depth
		// handler, is set to closed depth.
		foreach(CategoryTween closer in closers) {
			foreach(GameObject tweenContainer in closer.tweenContainers) {
				foreach(UITweener tween in tweenContainer.GetComponents(typeof(UITweener))) {
					if(tween.tweenGroup == closer.tweenGroup) {
						
						if(tweenContainer.GetComponent<SubBarDepthHandler>() != null) {
							tweenContainer.GetComponent<SubBarDepthHandler>().Close();
						}

						tween.enabled = false;
					}
				}
			}
		}
		
		yield return new WaitForSeconds(openTime);
		
		isTweening = false;
	}

	private IEnumerator PlayMovementSound(float wait) {
		yield return new WaitForSeconds(wait);
		NGUITools.PlaySound(movementSound);
	}

	public void OpenCategoryCloseOther(ShopCategory.Category category, ShopCategory.Category current) {
		Debug.LogError("*** Switch ***");
		
		if(!isTweening) {
			StartCoroutine(OpenCategoryCloseOther_CR(category, current));
		}
	}
	
	private IEnumerator OpenCategoryCloseOther_CR(ShopCategory.Category category, ShopCategory.Category current) {
		isTweening = true;
		
		float openTime = 0.0f;
		float closeTime = 0.0f;
		
		foreach(CategoryTween opener in openers) {
			// Unlike OpenCategory, Carte openers are not replayed here, only those of the new
			// category.
			if(opener.category == category) {
				foreach(GameObject tweenContainer in opener.tweenContainers) {
					NGUITools.SetActive(tweenContainer, true);
					foreach(UITweener tween in tweenContainer.GetComponents(typeof(UITweener))) {
						if(tween.tweenGroup == opener.tweenGroup) {
							
							if(opener.category == ShopCategory.Category.Boost) {
								if(BonusHandler.isFreezeUnlocked && tween.name == "Freeze") {
									tween.delay = 1.0f;
									
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								if(BonusHandler.isSlowUnlocked && tween.name == "Slow") {
									tween.delay = 1.0f;
									
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								openTime = tween.delay + tween.duration;
							}	
							else {								
								tween.delay = 1.0f; // Default Open Delay To Make Sure Everything is Behind

								tween.ResetToBeginning();
								tween.PlayForward();
								
								openTime = tween.delay + tween.duration;
							}

							// The sound waits for the tween's own delay, so it plays when that
							// movement begins.
							StartCoroutine(PlayMovementSound(tween.delay));
						}
					}
				}
			}
		}
		
		foreach(CategoryTween closer in closers) {
			// Only closers of the current category are played, and none when that is the new
			// category or Carte, so Carte tweens are left untouched.
			if(closer.category != category
			   && closer.category != ShopCategory.Category.Carte
			   && closer.category == current) {
				foreach(GameObject tweenContainer in closer.tweenContainers) {
					foreach(UITweener tween in tweenContainer.GetComponents(typeof(UITweener))) {
						if(tween.tweenGroup == closer.tweenGroup) {

							if(tweenContainer.GetComponent<SubBarDepthHandler>() != null) {
								tweenContainer.GetComponent<SubBarDepthHandler>().Close();
							}
							
							if(closer.category == ShopCategory.Category.Boost) {
								if(BonusHandler.isFreezeUnlocked && tween.name == "Freeze") {
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								if(BonusHandler.isSlowUnlocked && tween.name == "Slow") {
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								closeTime = tween.delay + tween.duration;
							}	
							else {
								tween.ResetToBeginning();
								tween.PlayForward();
								
								closeTime = tween.delay + tween.duration;
							}

							StartCoroutine(PlayMovementSound(tween.delay));
						}
					}
				}
			}
		}
		
		// The wait is the sum, e.g. open 1.0 + 0.5 and close 0 + 0.5 give 2.0 s, although both
		// sets play at the same time.
		yield return new WaitForSeconds(openTime + closeTime);
		
		isTweening = false;
	}


	public void CloseCategory(ShopCategory.Category current) {
		Debug.LogError("*** Close ***");
		
		if(!isTweening) {
			// The HUD stays hidden while StatsHandler reports it is waiting for an action.
			if(!StatsHandler.isWaitingForAnAction) {
				HUDHandler.OpenHUD();
			}
			
			StartCoroutine(CloseCategory_CR(current));
		}
	}

	public IEnumerator CloseCategory_CR(ShopCategory.Category current) {
		isTweening = true;

		float closeTime = 0.0f;

		foreach(CategoryTween closer in closers) {
			// Carte closers play on every close together with those of the current category.
			if(closer.category == ShopCategory.Category.Carte
			   || closer.category == current) {
				foreach(GameObject tweenContainer in closer.tweenContainers) {
					foreach(UITweener tween in tweenContainer.GetComponents(typeof(UITweener))) {
						if(tween.tweenGroup == closer.tweenGroup) {
							
							if(tweenContainer.GetComponent<SubBarDepthHandler>() != null) {
								tweenContainer.GetComponent<SubBarDepthHandler>().Close();
							}
							
							if(closer.category == ShopCategory.Category.Boost) {
								if(BonusHandler.isFreezeUnlocked && tween.name == "Freeze") {
									// Starting from the current value lets a panel caught
									// mid-animation close from where it is instead of jumping back
									// first.
									tween.SetStartToCurrentValue();
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								if(BonusHandler.isSlowUnlocked && tween.name == "Slow") {
									tween.SetStartToCurrentValue();
									tween.ResetToBeginning();
									tween.PlayForward();
								}
								
								closeTime = tween.delay + tween.duration;
							}	
							else {
								tween.SetStartToCurrentValue();
								tween.ResetToBeginning();
								tween.PlayForward();
								
								closeTime = tween.delay + tween.duration;
							}

							StartCoroutine(PlayMovementSound(tween.delay));
						}
					}
				}
			}
			
		}
		
		// Opener tweens of matching groups are disabled so no opening animation keeps running
		// against the close.
		foreach(CategoryTween opener in openers) {
			foreach(GameObject tweenContainer in opener.tweenContainers) {
				foreach(UITweener tween in tweenContainer.GetComponents(typeof(UITweener))) {
					if(tween.tweenGroup == opener.tweenGroup) {
						
						if(tweenContainer.GetComponent<SubBarDepthHandler>() != null) {
							tweenContainer.GetComponent<SubBarDepthHandler>().Close();
						}
						
						tween.enabled = false;
					}
				}
			}
		}
		
		yield return new WaitForSeconds(closeTime);
		
		isTweening = false;	
	}

	/// <summary>
	/// Hides a panel through NGUITools.SetActive, the same call the openers use to show containers.
	/// </summary>
	public void DisableObject(GameObject objet) {
		NGUITools.SetActive(objet, false);
	}
}
