/*
 * Turns every collider in the inspector-assigned array off or on, which blocks or restores clicks
 * on them.
 */
using UnityEngine;

public class DisableClickTuto : MonoBehaviour {

    public Collider[] collider;

	public void DisableClick () {
        foreach (var col in collider)
        {
            col.enabled = false;
        }
	}

    public void EnableClick()
    {
        foreach (var col in collider)
        {
            col.enabled = true;
        }
    }
}
