/*
 * Inspector-editable record tying a shop category to its tweened containers, group and delay flag.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CategoryTween {
	public ShopCategory.Category category;
	public List<GameObject> tweenContainers;
	public int tweenGroup;
	public bool ignoreDelay = false;
}
