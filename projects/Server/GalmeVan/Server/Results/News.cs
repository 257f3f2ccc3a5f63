/*
 * Turns a JSON news payload into this list of typed news items plus a creation timestamp;
 * serialising back is refused. parseJSON sets createdWhen from the "createdWhen" field and falls
 * back to the current time on a FormatException. It then walks the "items" array and builds a
 * ScoreNewsItem or TextNewsItem from each entry's "itemType" before appending it.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a News update.
    /// </summary>
    public class News : List<INewsItem>, IResult
    {
        /// <summary>
        /// Timestamp of the news item in the server timezone.
        /// </summary>
       public DateTime createdWhen { get; set; }

     	/// <summary>
     	/// Items already in the list are not cleared, so a second call appends to them.
     	/// </summary>
     	public void parseJSON(string json)
        {
            JSONNode root = JSON.Parse(json);

            // set dates...
            try
            {
                createdWhen = DateTime.Parse(root["createdWhen"].Value);
            }
            catch (System.FormatException)
            {
                createdWhen = DateTime.Now;
            }

            foreach (JSONClass item in root["items"].AsArray)
            {
                INewsItem ni = null;
                if (item["itemType"].Value == "score")
                {
                    ni = new ScoreNewsItem { playerName = item["playerName"].Value, 
                        team = item["team"].Value, score = item["score"].AsInt };
                }
                if (item["itemType"].Value == "text")
                {
                    ni = new TextNewsItem { message = item["message"].Value };
                }
                // An entry whose itemType is neither "score" nor "text" leaves ni null and is
                // skipped.
                if (null != ni)
                {
                    Add(ni);
                }
            }
        }

        public string toJSON()
        {
            throw new NotSupportedException("News cannot be serialised to JSON.");
        }
    }
}
