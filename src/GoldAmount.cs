/*
 * Attaches a gold item to a game object.
 */
using UnityEngine;

public class GoldAmount : MonoBehaviour
{
	public SQ_API_ITEM_Gold itemGold;
}
