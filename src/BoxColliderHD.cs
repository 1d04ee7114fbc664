/*
 * In HD mode, doubles the center and size of the BoxCollider on the same object once, at Awake.
 */
using UnityEngine;

public class BoxColliderHD : MonoBehaviour
{
	private BoxCollider myCollider;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			this.myCollider = base.GetComponent<BoxCollider>();
			this.myCollider.center = this.myCollider.center * 2f;
			this.myCollider.size = this.myCollider.size * 2f;
		}
	}
}
