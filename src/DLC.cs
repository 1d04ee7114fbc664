/*  
 * Represent a single DLC, with everything concerning it 
*/

using UnityEngine;

/// <summary>
/// Ties one purchasable item's store fields, which the constructor writes into inherited members,
/// to its download URLs, version and the DLCEntry that displays it.
/// </summary>
public class DLC : InAppPurchase
{
    public string androidURL, iosURL;
    /// <summary>
    /// DLCEntry passes this with androidURL to its cache check.
    /// </summary>
    public int version;
    System.DateTime validityDate;

    public DLCEntry entry;

    #region Constructor

    public DLC(string hash, string label, string description, string sku, float price, string androidURL, string iosURL, int version, System.DateTime validityDate, DLCEntry entry)
    {
        this.hash = hash;
        this.label = label;
        this.description = description;
        this.sku = sku;
        this.price = price;
        this.androidURL = androidURL;
        this.iosURL = iosURL;
        this.version = version;
        this.validityDate = validityDate;
        this.entry = entry;
    }

    #endregion
}
