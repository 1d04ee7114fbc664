/*
 * Shows the current fuel followed by "L", refreshed every frame.
 */
using UnityEngine;

public class FuelDisplay : MonoBehaviour {
	UILabel label;
	void OnEnable () {
		label = GetComponent<UILabel>();
	}
	void Update () {
		label.text = GameStatus.fuel+"L";
	}
}
