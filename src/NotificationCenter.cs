/*
 * Logs the given message between dashed rules to the Unity console.
 */
using UnityEngine;

public class NotificationCenter : MonoBehaviour 
{
	public void LaunchWithNotification(string message)
	{
		Debug.Log("------------------------------MESSAGE:" + message + "---------------------------");
	}
}
