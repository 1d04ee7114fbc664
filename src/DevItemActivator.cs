/*
 * Holds a target GameObject reference; Awake does nothing.
 */
using UnityEngine;

public class DevItemActivator : MonoBehaviour {

    public GameObject target;

	void Awake () {
	
	}
}
