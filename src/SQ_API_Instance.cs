/*
 * Keeps a single API instance across scene loads: the first copy to wake registers itself in
 * JALRERA.API and persists, and any later copy destroys its own GameObject.
 */
using UnityEngine;
using SimpleJSON;

public class SQ_API_Instance : MonoBehaviour
{
	
		public SQ_API_USER USER;
		public SQ_API_APP APP;
		public SQ_API_GAME GAME;
		public SQ_API_SHOP SHOP;
		public SQ_API_EventManager EventManager;
		public SQ_API_Infos Infos;
		public SQ_API_Network Network;
	
		// Use this for initialization
	
		void Awake ()
		{
				if (JALRERA.API == null) {
						
						JALRERA.API = this;
						DontDestroyOnLoad (gameObject);
				} else {
						Destroy (gameObject);
				}
		}
	
	
	
}
