namespace GalmeVan.Server.Results
{
   /// <summary>
    /// Represents a news item that is displayed occasionally to the user.
    /// </summary>
    public interface INewsItem 
    {
        NewsItemType GetNewsItemType();
    }

    public enum NewsItemType
    {
        /// <summary>
        /// Text implicitly takes the value 1. Reordering these members changes the numeric values.
        /// </summary>
        score = 0,
        text
    }
}
