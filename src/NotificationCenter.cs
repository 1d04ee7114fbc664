using UnityEngine;

public class NotificationCenter : MonoBehaviour 
{
	public NotificationCenter(){}

	public void LaunchWithNotification(string message)
	{
		Debug.Log("------------------------------MESSAGE:" + message + "---------------------------");
	}
}
