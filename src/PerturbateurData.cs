/*
 * A serializable record of one perturbateur's code, quantity, star modifier and hash, all set by
 * its constructor.
 */
using UnityEngine;

[System.Serializable]
public class PerturbateurData
{
    public string code;
    public int quantity;
    public int starModifier;
    public string hash;

    public PerturbateurData(string code, int quantity, int starModifier, string hash)
    {
        this.code = code;
        this.quantity = quantity;
        this.starModifier = starModifier;
        this.hash = hash;
    }
}
