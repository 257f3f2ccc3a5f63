using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a news item for a text item that can be displayed as a banner.
    /// </summary>
    public class TextNewsItem : INewsItem
    {
	/// <summary>
	/// Arbitrary news banner item.
	/// </summary>
	public string message { get; set; }
	   
         /// <summary>
         /// Gets the newsitem as a TextNewsItem enum.
         /// </summary>
         /// <returns>NewsItemType</returns>
	public NewsItemType GetNewsItemType()
	{
	    // This always reports the text type.
	    return NewsItemType.text;
	}
    }
}
