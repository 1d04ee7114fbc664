using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hides a bonus (its button or counter) until the level that unlocks it is reached.
/// </summary>
public class HideBonusIfNotUnlock : MonoBehaviour {

	public BonusHandler.bonusType bonus;

	static List<HideBonusIfNotUnlock> all = new List<HideBonusIfNotUnlock>();

	void Awake() {
		all.Add(this);
	}

	void OnDestroy() {
		all.Remove(this);
	}

	public static void CheckAll() {
		foreach (HideBonusIfNotUnlock item in all) {
			item.gameObject.SetActive(item.bonus == BonusHandler.bonusType.freeze ? BonusHandler.isFreezeUnlocked : BonusHandler.isSlowUnlocked);
		}
	}
}
