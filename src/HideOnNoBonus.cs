/*
 * Shows the chosen widget only while the slow or the freeze stock is above zero, checking on
 * enable and on each stock change.
 */
using UnityEngine;

public class HideOnNoBonus : MonoBehaviour {

	public UIWidget widgetToHide;

	UIWidget _widget;
	/// <summary>
	/// Resolved once: widgetToHide if set, else a UIWidget on this object.
	/// </summary>
	UIWidget widget{
		get{
			if (_widget == null){
				if (widgetToHide == null){
					_widget = GetComponent<UIWidget>();
				}else{
					_widget = widgetToHide;	
				}
			}
			return _widget;
		}
	}
	
	/// <summary>
	/// Hooked in Awake, not OnEnable, so a widget deactivated here can still be reactivated when
	/// the stock rises.
	/// </summary>
	void Awake(){
		GameStatus.OnNbSlowChange += HandleOnBonusChange;
		GameStatus.OnNbFreezeChange += HandleOnBonusChange;
	}

	void OnDestroy(){
		GameStatus.OnNbSlowChange -= HandleOnBonusChange;
		GameStatus.OnNbFreezeChange -= HandleOnBonusChange;
	}

	void OnEnable(){
		CheckBonusState();
	}

	void HandleOnBonusChange(){
		CheckBonusState();
	}

	void CheckBonusState(){
		if (GameStatus.nbSlow > 0 || GameStatus.nbFreeze > 0){
			widget.enabled = true;
			widget.gameObject.SetActive(true);
		}else{
			widget.enabled = false;
			widget.gameObject.SetActive(false);
		}
	}
	
}
