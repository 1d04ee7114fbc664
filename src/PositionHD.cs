/*
 * In HD mode, rewrites the local position once at Awake: doubled on both axes, on x only or on y
 * only, or replaced by customHdPos for Custom.
 */
using UnityEngine;

public class PositionHD : MonoBehaviour
{
	public PositionHD.Side side;

	public Vector3 customHdPos;

	public void Awake()
	{
		if (AMTools.isHD)
		{
			Vector3 position = base.transform.localPosition;
			if (this.side == PositionHD.Side.Both)
			{
				// Both also doubles z, so (10, 5, 1) becomes (20, 10, 2).
				position = position * 2f;
			}
			else if (this.side == PositionHD.Side.Horizontal)
			{
				position.x = position.x * 2f;
			}
			else if (this.side == PositionHD.Side.Vertical)
			{
				position.y = position.y * 2f;
			}
			else
			{
				position = this.customHdPos;
			}
			base.transform.localPosition = position;
		}
	}

	public enum Side
	{
		Both,
		Horizontal,
		Vertical,
		Custom
	}
}
