/*
 * Slides HUD elements out by playing tweens forward and back in by reversing them. The main HUD
 * moves only while ShopHandler.canInteract is true; the shop HUD always moves.
 */
using UnityEngine;

public class HideHUDHandler : MonoBehaviour
{
	public TweenPosition[] tweens;
	public TweenPosition[] tweensHUDShop;

	public void HideHUD()
	{	
		if (ShopHandler.canInteract) 
		{	
			for (int i = 0; i < tweens.Length; i++) {
				tweens [i].PlayForward ();	
			}
		}
	}
	
	public void OpenHUD()
	{	
		if (ShopHandler.canInteract) 
		{
			for (int i = 0; i < tweens.Length; i++) {
				tweens [i].PlayReverse ();
			}
		}
	}	
	
	public void HideHUDShop()
	{
		for (int i = 0; i < tweensHUDShop.Length; i++) 
		{
			tweensHUDShop[i].PlayForward ();	
		}
	}
	
	public void OpenHUDShop()
	{
		for (int i = 0; i < tweensHUDShop.Length; i++) 
		{
			tweensHUDShop[i].PlayReverse ();
		}
	}	
}
