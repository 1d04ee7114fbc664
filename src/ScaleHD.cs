/*
 * In HD mode, doubles the local scale once at Awake, or replaces it with customScale when
 * useCustomScale is set.
 */
using UnityEngine;

public class ScaleHD : MonoBehaviour
{
	public bool useCustomScale;

	public Vector3 customScale = Vector3.zero;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			if (!this.useCustomScale)
			{
				base.transform.localScale = base.transform.localScale * 2f;
			}
			else
			{
				base.transform.localScale = this.customScale;
			}
		}
	}
}
