/*
 * Empty component with no members and no behavior.
 */
using UnityEngine;

public class MenuNavigation : MonoBehaviour
{
}
