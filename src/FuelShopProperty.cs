/*
 * Tags a shop entry with one of four fuel pack sizes.
 */
using UnityEngine;

public class FuelShopProperty : MonoBehaviour
{
	public FuelShopQuantity fuelShopQuantity;

	public enum FuelShopQuantity
	{
		Small = 0,
		Medium = 1,
		Big = 2,
		SuperBig = 3
	}
}
