using System.Runtime.CompilerServices;
using UnityEngine;

public class PositionHD : MonoBehaviour
{
	public PositionHD.Side side;

	public Vector3 customHdPos;

	public PositionHD()
	{
	}

	/// <summary>
	/// Custom replaces the whole position with customHdPos instead of scaling it.
	/// </summary>
	public void Awake()
	{
		if (AMTools.isHD)
		{
			Vector3 vector3 = base.transform.localPosition;
			if (this.side == PositionHD.Side.Both)
			{
				vector3 = vector3 * 2f;
			}
			else if (this.side == PositionHD.Side.Horizontal)
			{
				vector3.x = vector3.x * 2f;
			}
			else if (this.side == PositionHD.Side.Vertical)
			{
				vector3.y = vector3.y * 2f;
			}
			else
			{
				vector3 = this.customHdPos;
			}
			base.transform.localPosition = vector3;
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
