/*
 * Inspector data for one invitation: its type, title and message.
 */
using UnityEngine;

public class FacebookInvitData : MonoBehaviour {


	public FacebookActions.INVITATION_TYPE invitationType;
	public string title ;
	public string message;
}
