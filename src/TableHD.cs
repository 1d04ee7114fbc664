/*
 * In HD mode, doubles the UITable padding and repositions the table at once.
 */
using UnityEngine;

public class TableHD : MonoBehaviour
{
	private void Awake()
	{
		if (AMTools.isHD)
		{
			UITable table = base.GetComponent<UITable>();
			table.padding = table.padding * 2f;
			table.Reposition();
		}
	}
}
