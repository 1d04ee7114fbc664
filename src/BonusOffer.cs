/// <summary>
/// Plain holder for an offer's price, quantity and hash string.
/// </summary>
public class BonusOffer
{
	public int price;
	public string hash;
	public int quantity;
	
	public BonusOffer(int price, int quantity, string hash)
	{
		this.price = price;
		this.hash = hash;
		this.quantity = quantity;
	}
}
