using UnityEngine;

/// <summary>
/// Marks a reusable object (a pop text) as free or in use.
/// </summary>
public class ObjectAvailability : MonoBehaviour {

	public enum Availability {
		Available,
		NonAvailable
	}

	public Availability availability;
}
