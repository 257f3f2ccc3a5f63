using System;
using System.Linq;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a item that is available to purchase with in-app currency points.
    /// </summary>
    public class ShopItem : IResult
    {
        /// <summary>
        /// Unique key/identifier  of the shop item. 
        /// </summary>
        public string itemKey {get;set;}

        /// <summary>
        /// The name of the shop item.
        /// </summary>
        public string name {get;set;}

        /// <summary>
        /// Item description.
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// Cost of the item in points.
        /// </summary>
        public int price {get;set;}


        /// <summary>
        /// Without parsing, the name, key and description stay null and the price stays 0.
        /// </summary>
        public ShopItem(){}

        public ShopItem(string itemKey, string itemName, int price)
        {
            this.itemKey = itemKey;
            this.name = itemName;
            this.price = price;
        }
        
		/// <summary>
		/// Represents the instance as a JSON string.
		/// </summary>
		/// <returns>JSON String.</returns>
		public string toJSON()
		{
		    JSONClass root = new JSONClass();            
		    // The item key is stored on the wire as "shop_item_id", which is the same key
		    // ShopActivity uses.
		    root["shop_item_id"] = itemKey;
            root["name"] = name;
            root["description"] = description;
		    // The price is written through AsInt, so it goes out as a number rather than as a
		    // plain string. A missing or non-numeric price reads back as 0.
		    root["price"].AsInt = price;
    		return root.ToJSON(1);
		}

        /// <summary>
        /// Parse the instance from JSON into an object.
        /// </summary>
        /// <param name="json"></param>
        public void parseJSON(string json)
        {
            JSONNode root = JSON.Parse(json);
            if (root == null) { return; }

            itemKey = root["shop_item_id"].Value;
            name = root["name"].Value;
            description = root["description"].Value;
            price = root["price"].AsInt;
        }        
    }
}
