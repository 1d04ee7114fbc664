/*
 * Places this object on local x between xMin and xMax according to progress from 0 to 1. It runs
 * in the editor as well, snapping on Start, on inspector edits and in Update whenever the position
 * read back differs from progress. The disabled flag stops the Update and inspector snaps.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class CustomProgressBar : MonoBehaviour
{
	public float xMin;

	public float xMax;

	public bool disabled;

	private float xDesti;

	[Range(0f, 1f)]
	public float progress;

	private float xRange
	{
		get
		{
			return Mathf.Abs (this.xMax - this.xMin);
		}
	}

	private float realProgress
	{
		get
		{
			return (this.xMin - base.transform.localPosition.x) / this.xRange;
		}
	}

	private float direction
	{
		get
		{
			return (this.xMin >= this.xMax) ? -1f : 1f;
		}
	}

	private void Start ()
	{
		this.ComputeInstant ();
	}

	private void Update ()
	{
		if (!this.disabled && this.realProgress != this.progress) {
			this.ComputeInstant ();
		}
	}

	private void ComputeInstant ()
	{
		// Example: xMin 0, xMax -200, progress 0.25 gives direction -1, range 200 and x = 0 +
		// 200×0.25×-1 = -50.
		this.xDesti = this.xMin + this.xRange * this.progress * this.direction;
		base.transform.localPosition = new Vector3 (this.xDesti, base.transform.localPosition.y, base.transform.localPosition.z);
	}

	private void ComputeLerp ()
	{
		this.xDesti = this.xMin + this.xRange * this.progress * this.direction;
		base.transform.localPosition = Vector3.Lerp (base.transform.localPosition, new Vector3 (this.xDesti, base.transform.localPosition.y, base.transform.localPosition.z), Time.deltaTime * 10f);
	}

	private void OnValidate ()
	{
		if (!this.disabled) {
			this.ComputeInstant ();
		}
	}

	/// <summary>
	/// Captures the current x as an endpoint, so a bar can be dragged into place and its bounds
	/// recorded.
	/// </summary>
	public void SetXMinToCurrent ()
	{
		this.xMin = base.transform.localPosition.x;
	}

	public void SetXMaxToCurrent ()
	{
		this.xMax = base.transform.localPosition.x;
	}
}
