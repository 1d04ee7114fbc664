/// <summary>
/// Quiz theme holding an id, a name, a two-entry choice array filled from the constructor, and a
/// hash.
/// </summary>
public class Theme {
	public int id = -1;
	public string name = string.Empty;
	public string[] choix;
    public string hash = "-1";

	public Theme(int id, string name, string choix1, string choix2,string hash)
	{
		this.id = id;
		this.name = name;
		this.choix = new string[2];
		this.choix[0] = choix1;
		this.choix[1] = choix2;
        this.hash = hash;
	}
}
