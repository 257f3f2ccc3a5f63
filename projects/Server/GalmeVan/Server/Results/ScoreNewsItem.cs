using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a news item when a player has scored.
    /// </summary>
    public class ScoreNewsItem : INewsItem
    {
	/// <summary>
	/// Player name that scored.
	/// </summary>
	public string playerName { get; set; }
	   
	/// <summary>
	/// Team he is in.
	/// </summary>
	public string team { get; set; }

	/// <summary>
	/// Score the player has.
	/// </summary>
	public int score {get;set;}


        /// <summary>
        /// Gets the newsitem as a ScoreNewsItem enum.
        /// </summary>
        /// <returns>NewsItemType</returns>
	public NewsItemType GetNewsItemType()
	{
	    // This always reports the score type, which News relies on to tell its items apart.
	    return NewsItemType.score;
	}
    }
}
