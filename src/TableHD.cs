using System.Runtime.CompilerServices;
using UnityEngine;

public class TableHD : MonoBehaviour
{
	public TableHD()
	{
	}

	private void Awake()
	{
		if (AMTools.isHD)
		{
			UITable component = base.GetComponent<UITable>();
			// Reposition is called straight away so children take the doubled padding.
			component.padding = component.padding * 2f;
			component.Reposition();
		}
	}
}
