/*
 * On enable, waits either until the end of the current frame or for a set number of seconds. It
 * then marks the UIAnchor to run only once and pushes any PropertyBinding to its target, and, if
 * destroyAfterUse is set, removes itself and the anchor.
 */
using System;
using System.Collections;
using UnityEngine;

public class RepositionAnchorNow : MonoBehaviour
{
	public RepositionAnchorNow.WaitFor waitFor;

	public float seconds;

	public BoxCollider inputInterceptor;

	public bool destroyAfterUse;

	private void OnEnable()
	{
		if (this.waitFor == RepositionAnchorNow.WaitFor.Frame)
		{
			base.StartCoroutine(this.WaitFrame());
		}
		else if (this.waitFor == RepositionAnchorNow.WaitFor.Seconds)
		{
			base.StartCoroutine(this.WaitSeconds());
		}
	}

	private IEnumerator WaitFrame()
	{
		yield return new WaitForEndOfFrame();
		this.ApplyReposition();
	}

	private IEnumerator WaitSeconds()
	{
		yield return new WaitForSeconds(this.seconds);
		this.ApplyReposition();
	}

	private void ApplyReposition()
	{
		base.GetComponent<UIAnchor>().runOnlyOnce = true;
		PropertyBinding binding = base.GetComponent<PropertyBinding>();
		if (binding != null)
		{
			binding.UpdateTarget();
		}
		if (this.destroyAfterUse)
		{
			// Destroy is deferred to the end of the frame, so the anchor lookup below still runs
			// on this component.
			UnityEngine.Object.Destroy(this);
			UIAnchor anchor = base.GetComponent<UIAnchor>();
			if (anchor)
			{
				UnityEngine.Object.Destroy(anchor);
			}
		}
	}

	public enum WaitFor
	{
		Frame,
		Seconds
	}
}
