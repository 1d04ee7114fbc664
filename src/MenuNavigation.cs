using UnityEngine;

public class MenuNavigation : MonoBehaviour
{

	public MenuNavigation()
	{
	}
}
