/*
 * Plain holder for one friend's id, name and picture URL, built from Graph API replies.
 */
using UnityEngine;
using Facebook;

public class FacebookFriend 
{

	public string id ;
	public string name;
	public string profilePictureURL;

	public FacebookFriend(string id, string name, string profilePictureURL)
	{
		this.id = id;
		this.name = name;
		this.profilePictureURL = profilePictureURL;
	}
}
