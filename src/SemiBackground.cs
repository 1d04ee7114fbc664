/*
 * Fade Black Background
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fades a background in and out and lifts the listed widgets above it while it is visible.
/// </summary>
public class SemiBackground : MonoBehaviour
{
	public GameObject target;
	private GameObject myTarget
	{
		get
		{
			return target == null ? gameObject : target;
		}
	}

	// oversToComeOnTop
	public List<Transform> overs = new List<Transform>();

	// other Followers
	public List<SemiBackground> followers = new List<SemiBackground>();

	// stuff for the Tween
	private TweenAlpha tweenA;
	private UIWidget widget;

	void OnEnable()
	{
		// Both components are read from the target, or from this object when no target is set.
		// Appear or Disapear called before enable would fail.
		tweenA = myTarget.GetComponent<TweenAlpha>();
		widget = myTarget.GetComponent<UIWidget>();
	}

	public void SetOvers(List<Transform> newOvers)
	{
		overs = newOvers;
	}

	public void SetOvers(Transform newOver)
	{
		overs = new List<Transform> { newOver };
	}

	public void Appear(float delay = 0f)
	{
		tweenA.delay = delay;
		tweenA.PlayForward();

		// ajuste the depth(with the value of the background)
		// des overs pour qu'il soit au dessus lors de la transition
		PutOverMe(overs, true);

		foreach (SemiBackground follower in followers)
		{
			follower.Appear(delay);
		}
	}

	private void PutOverMe(List<Transform> list, bool recursivly = true)
	{
		// pour chaque objet de la liste
		for (int i = 0; i < list.Count; i++)
		{

			// si on veut généraliser, appel la fonction method sur chaque enfant de
			// la fonction ( mais sans les ajouter à la liste )
			if (recursivly)
			{
				foreach (Transform child in list[i])
				{
					// This recursion walks the whole subtree of each over.
					PutOverMe(child, recursivly);
				}
			}

			UIWidget[] widgetsFromObject = list[i].GetComponents<UIWidget>();

			foreach (UIWidget _widget in widgetsFromObject)
			{
				// The depth is added, not assigned, so each Appear needs a matching Disapear. Two
				// Appear calls in a row lift the widgets twice.
				_widget.depth += widget.depth + 1;
			}

		}

	}

	private void PutOverMe(Transform other, bool recursivly = true)
	{
		// si on veut généraliser, appel la fonction method sur chaque enfant de
		// la fonction ( mais sans les ajouter à la liste )
		if (recursivly)
		{
			foreach (Transform child in other)
			{
				PutOverMe(child, recursivly);
			}
		}

		UIWidget[] widgetsFromObject = other.GetComponents<UIWidget>();

		foreach (UIWidget _widget in widgetsFromObject)
		{
			_widget.depth += widget.depth + 1;
		}

	}

	private void PutUnderMe(List<Transform> list, bool recursivly = true)
	{
		// pour chaque objet de la liste
		for (int i = 0; i < list.Count; i++)
		{

			// si on veut généraliser, appel la fonction method sur chaque enfant de
			// la fonction ( mais sans les ajouter à la liste )
			if (recursivly)
			{
				foreach (Transform child in list[i])
				{
					PutUnderMe(child, recursivly);
				}
			}

			UIWidget[] widgetsFromObject = list[i].GetComponents<UIWidget>();

			foreach (UIWidget _widget in widgetsFromObject)
			{
				// This undoes PutOverMe exactly, as long as the background depth has not changed
				// in between.
				_widget.depth -= widget.depth + 1;
			}

		}

	}

	private void PutUnderMe(Transform other, bool recursivly = true)
	{
		// si on veut généraliser, appel la fonction method sur chaque enfant de
		// la fonction ( mais sans les ajouter à la liste )
		if (recursivly)
		{
			foreach (Transform child in other)
			{
				PutUnderMe(child, recursivly);
			}
		}

		UIWidget[] widgetsFromObject = other.GetComponents<UIWidget>();

		foreach (UIWidget _widget in widgetsFromObject)
		{
			_widget.depth -= widget.depth + 1;
		}

	}


	public void Disapear()
	{
		tweenA.delay = 0f;
		tweenA.PlayReverse();

		// ajuste the depth(with the value of the background)
		// des overs pour qu'il soit au dessus lors de la transition
		PutUnderMe(overs, true);

		// Followers repeat the fade and depth change on their own targets.
		foreach (SemiBackground follower in followers)
		{
			follower.Disapear();
		}
	}
}
