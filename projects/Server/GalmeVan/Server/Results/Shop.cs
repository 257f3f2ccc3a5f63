using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a shop which contains ShopItem objects that can be purchased
    /// with points.
    /// </summary>
    public class Shop : List<ShopItem>, IResult 
    {       
        /// <summary>
        /// Id of the online shop, sent among the tags of a shop search.
        /// </summary>
        public const string ID_SHOP_ONLINE = "shop_online";
        
	    /// <summary>
	    /// Serialises to a bare JSON array, the form the server sends and parseJSON reads.
	    /// </summary>
	    /// <returns>The JSON array as a string.</returns>
        public string toJSON()
        {
            JSONArray root = new JSONArray();
            foreach (ShopItem i in this)
            {
                root[-1] = JSON.Parse(i.toJSON());
            }       
            return root.ToJSON(1);
        }

        /// <summary>
        /// Serialises from a JSON String.
        /// </summary>
        /// <param name="json"></param>
        public void parseJSON(string json)
        {
            JSONNode root = JSON.Parse(json);
            if (null == root) { return; }
            // The shop is cleared only after parsing succeeds, so invalid JSON leaves the current
            // items in place.
            this.Clear();
            foreach (JSONClass child in root.AsArray)
            {
                ShopItem item = new ShopItem();
                item.parseJSON(child.ToString());
                this.Add(item);
            }
        }
    }
}
