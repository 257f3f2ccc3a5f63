using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a league table for a competition, a collection of LeagueTableItem objects.
    /// </summary>
    public class LeagueTable : List<LeagueTable.LeagueTableItem>, IResult
    {                
	    /// <summary>
	    /// Competition the league table represents.
	    /// </summary>
	    public string competitionId { get; set; }

	    /// <summary>
	    /// The competitionId starts out null, and no serialisation is performed for this type.
	    /// </summary>
	    public LeagueTable() {}

        /// <summary>
        /// Serialises to a JSON object.
        /// </summary>
        /// <returns>The JSON object as a string.</returns>
        public string toJSON()
        {
            // This always returns an empty string, and parseJSON leaves the table unchanged.
            return "";
        }

        /// <summary>
        /// Serialises from a JSON String.
        /// </summary>
        /// <param name="json"></param>
        public void parseJSON(string json)
        {
           
        }

        /// <summary>
        /// Represents a league table entry, contains details of a team's points. 
        /// </summary>        
        public class LeagueTableItem
        {
           /// <summary>
           /// TeamName.
           /// </summary>
           public string teamName { get; set; }
	   
           /// <summary>
           /// Total number of fixtures the team has played.
           /// </summary>
           public int plays { get; set; }

           /// <summary>
           /// Total number of fixtures won.
           /// </summary>
           public int wins { get; set; }

           /// <summary>
           /// Total number of fixtures lost.
           /// </summary>
           public int losses { get; set; }

           /// <summary>
           /// Total number of fixtures drawn.
           /// </summary>
           public int draws { get; set; }

           /// <summary>
           /// Total number of points. Typically each win is the equivalent of X points, 
           /// each draw halves X points and loss is 0 points.
           /// </summary>
           public int points { get; set; }

           /// <summary>
           /// Scores for this team, accumulated from all fixtures played.
           /// </summary>
           public long scoreFor { get; set; }

           /// <summary>
           /// Scores against this team, accumulated from all fixtures played.
           /// </summary>
           public long scoreAgainst { get; set; }

           /// <summary>
           /// The difference between scoreFor and scoreAgainst. Usually a positive or negative number.
           /// </summary>
           public long scoreDifference { get; set; }
        
           /// <summary>
           /// Constructor, all fields are required for valid use of the object.
           /// </summary>
           /// <param name="teamName"></param>
           /// <param name="plays"></param>
           /// <param name="wins"></param>
           /// <param name="losses"></param>
           /// <param name="draws"></param>
           /// <param name="scoreFor"></param>
           /// <param name="scoreAgainst"></param>
           /// <param name="scoreDifference"></param>
           /// <param name="points"></param>
           public LeagueTableItem(string teamName, int plays, int wins, int losses, int draws, long scoreFor, long scoreAgainst, long scoreDifference, int points)
           {
               // Every value is stored exactly as given. The constructor does not check that plays
               // equals wins plus losses plus draws, or that scoreDifference equals scoreFor minus
               // scoreAgainst; for example, 30 for and 12 against should be passed as 18.
               this.teamName = teamName;
               this.plays = plays;
               this.wins  = wins;
               this.losses = losses;
               this.draws = draws;
               this.scoreFor = scoreFor;
               this.scoreAgainst = scoreAgainst;
               this.scoreDifference = scoreDifference;
               this.points = points;
           }
        }
    }
}
