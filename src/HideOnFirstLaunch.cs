/*
 * This script hides the desired target when it is enabled
 */
using UnityEngine;

public class HideOnFirstLaunch : MonoBehaviour 
{
	
	/// <summary>
	/// The target to hide if needed
	/// can be set in the editor
	/// </summary>
	public GameObject target;
	private GameObject _target {
		get {
			// With no target set, the script hides its own object.
			return target == null ? gameObject : target;
		}
	}

	public bool reverse = false;

	void OnEnable () 
	{
		// This runs on every enable, not only the first one. The reverse flag is not read.
		_target.SetActive(false);
	}

}
