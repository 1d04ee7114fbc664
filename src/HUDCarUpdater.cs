/*
 * On each enable, shows the saved car sprite; BAIGNOIRE sprites get width 189, others their
 * pixel-perfect size.
 */
using UnityEngine;

public class HUDCarUpdater : MonoBehaviour {
	
	public UISprite spriteCar;
	
	public UILabel timer;
	
	void OnEnable () {
		UpdateCarSprite();
	}
	
	public void UpdateCarSprite(){
		spriteCar.spriteName = GameStatus.carHandler.playerPrefCar;
		if(spriteCar.spriteName.Contains("BAIGNOIRE")){
			spriteCar.width = 189;
		}else{
			spriteCar.MakePixelPerfect();
		}
	}
}
