using System;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a shop activity, describes if an item has been purchased using points.
    /// </summary>
    public class ShopActivity : IResult
    {
	/// <summary>
	/// The shop item key of the item being purchased
	/// </summary>
	public string itemKey { get; set; }

	/// <summary>
	/// The type of activity pertaining to this instance... the currently supported types
    /// are:
    /// 
    ///         purchased - item was bought
    ///         dismissed - user didn't buy item.	
	/// </summary>
    public ShopActivityType activityType { get; set; }

	/// <summary>
	/// Types of shop activity.
	/// </summary>
	public enum ShopActivityType
	{
	    /// <summary>
	    /// Dismissed is the zero value, so it is both the default for a new instance and the
	    /// fallback when parsing fails.
	    /// </summary>
	    dismissed = 0,
	    purchased = 1
	}


	public ShopActivity(){}

	/// <summary>
	/// The item key must match a ShopItem's shop_item_id, which is the key the server uses.
	/// </summary>
	public ShopActivity(string itemKey, ShopActivityType activityType)
	{
	    this.itemKey = itemKey;
	    this.activityType = activityType;
	}
	
	public string toJSON()
	{
	    JSONClass root = new JSONClass();            
	    root["shop_item_id"] = itemKey;
	    // The enum is written by name, for example "purchased", which is the form that Enum.Parse
	    // reads back.
	    root["activity_type"] = activityType.ToString();
	    return root.ToJSON(1);
	}

	public void parseJSON(string json)
	{
	    JSONNode root = JSON.Parse(json);
            // When the JSON cannot be parsed, the method returns and the existing values are kept.
            if (root == null) { return; }
       

	    itemKey = root["shop_item_id"].Value;

	    try
	    {
		// Enum.Parse is case-sensitive here, and it also accepts numeric strings such as "1". An
		// empty or unknown value throws ArgumentException, which is handled below.
		activityType = (ShopActivityType)Enum.Parse(typeof(ShopActivityType),root["activity_type"].Value);
	    }
	    catch (System.ArgumentException)
	    {
		Console.WriteLine("'{0}' is not a member of the shop activity enumeration.", root["activity_type"].Value);
		activityType = ShopActivityType.dismissed;                    
	    }
	}    
    }
}
