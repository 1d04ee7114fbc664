/*
 * Logs any authentication state string it receives; Start does nothing.
 */
using UnityEngine;

public class GameCenterHandler : MonoBehaviour
{
	void Start()
	{

	}

	void GCAuthentication(string state)
	{
		Debug.Log("State of authentication:" + state);
	}
}
