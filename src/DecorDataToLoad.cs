/*
 * Inspector data for one decor: an ID, a car-position flag, and the decor enum, also readable as
 * text.
 */
using UnityEngine;

public class DecorDataToLoad : MonoBehaviour {

	public enum LIST_DECORS{FutureCity, Feerique, Jungle, Western, Banquise, Mars, Chine, Hawai}
	
	public int ID;
	public bool needToForceCarPos;
	public LIST_DECORS decor;
	
	public string decorTxt{
	  get{
			return decor.ToString();
		}
	}
	
}
