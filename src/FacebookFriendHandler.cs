/*
 * Attaches a friend record to a UI panel and keeps its selected toggle state.
 */
using UnityEngine;

public class FacebookFriendHandler : MonoBehaviour {


	public FacebookFriend facebookFriend;
	public bool selected;

	public void OnActivate(bool selected) {
		this.selected = selected;
	}
	
}
