using System;
using System.Linq;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a competition fixture, a single competition between two teams.
    /// </summary>
    public class Fixture : IResult
    {
        /// <summary>
        /// Unique identifier for the fixture.
        /// </summary>
        public String fixtureId { get; set; }

        /// <summary>
        /// Unique identifier for the competition this fixture is part of.
        /// </summary>
        public String competitionId { get; set; }

        /// <summary>
        /// Date the fixture starts, in local timezone.
        /// </summary>
        public DateTime startDate { get; set; }

        /// <summary>
        /// Date the fixture ends, in local timezone.
        /// </summary>
        public DateTime endDate { get; set; }

        /// <summary>
        /// Free text description of the fixture.
        /// </summary>
        public String description { get; set; }

        /// <summary>
        /// Key/unique identifier of the first team in the fixture.
        /// </summary>
        public String teamAId { get; set; }

        /// <summary>
        /// Key/unique identifier of the second team in the fixture.
        /// </summary>
        public String teamBId { get; set; }

        /// <summary>
        /// An optional name of team A, a default value will be used if none is provided.
        /// </summary>
        public String teamAName { get; set; }

        /// <summary>
        /// An optional name of team B, a default value will be used if none is provided.
        /// </summary>
        public String teamBName { get; set; }

        /// <summary>
        /// The total score for team A for this fixture, value is automatically updated by the web service
        /// based on score additions for players in team A.
        /// </summary>
        public long teamAScore { get; set; }

        /// <summary>
        /// The total score for team B for this fixture, value is automatically updated by the web service
        /// based on score additions for players in team B.
        /// </summary>        
        public long teamBScore { get; set; }

        /// <summary>
        /// An optional field for carrying messages or notifications for this fixture.
        /// </summary>
        public string notification { get; set; }

        /// <summary>
        /// The status of the fixture - valid values are:
        /// 
        ///    'add' - a client is subscribed to the fixture, in this case a fixtureId must be present.
        ///    'live' - the game is in progress
        ///    'end' - the game has ended
        /// 
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// When a fixture status is findAndAdd, deviceId determines which device will act as the scorekeeper.
        /// </summary>
        public string deviceId {get;set;}

        /// <summary>
        /// Constructor.
        /// </summary>
        public Fixture() 
        {
            // Every string starts empty rather than null, so toJSON never writes a null field. The
            // dates start at DateTime.MinValue, which marks a fixture that has not been set.
            fixtureId = "";
            competitionId = "";
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            description = "";
            teamAId = "";
            teamBId = "";
            teamAName = "";
            teamBName = "";
            teamAScore = 0;
            teamBScore = 0;
            notification = "";
            status = "";
            deviceId = "";
        }

        /// <summary>
        ///  Serialises to a JSON object.
        /// </summary>
        /// <returns></returns>
        public string toJSON()
        {
            JSONClass root = new JSONClass();
            root["fixtureId"] = fixtureId;
            root["competitionId"] = competitionId;
            // ToString() uses the current culture's format, so DateTime.Parse must run under the
            // same culture to read the value back.
            root["startDate"] = startDate.ToString();
            root["endDate"] = endDate.ToString();
            root["description"] = description;
            root["teamAId"] = teamAId;
            root["teamBId"] = teamBId;
            root["teamAName"] = teamAName;
            root["teamBName"] = teamBName;
            // Scores are written as strings. AsLong in parseJSON converts them back to numbers.
            root["teamAScore"] = teamAScore.ToString();
            root["teamBScore"] = teamBScore.ToString();
            root["notification"] = notification;
            root["status"] = status;
            root["deviceId"] = deviceId;
            return root.ToJSON(1);
        }

        /// <summary>
        /// Serialises from a JSON String.
        /// </summary>
        /// <param name="json"></param>
        public void parseJSON(string json)
        {
            // This method has no null check, unlike Competition, so JSON that cannot be parsed
            // throws here.
            JSONNode root = JSON.Parse(json);
            fixtureId = root["fixtureId"].Value;
            competitionId = root["competitionId"].Value;

            // set dates...
            try
            {
                startDate = DateTime.Parse(root["startDate"].Value);
            }
            catch (System.FormatException)
            {
                // A missing or malformed date becomes the current time, not the MinValue that the
                // constructor uses.
                startDate = DateTime.Now;
            }

            try
            {
                endDate = DateTime.Parse(root["endDate"].Value);
            }
            catch (System.FormatException)
            {
                endDate = DateTime.Now;
            }

            description = root["description"].Value;
            teamAId = root["teamAId"].Value;
            teamBId = root["teamBId"].Value;
            teamAName = root["teamAName"].Value;
            teamBName = root["teamBName"].Value;
            // A score that is missing or not numeric becomes 0.
            teamAScore = root["teamAScore"].AsLong;
            teamBScore = root["teamBScore"].AsLong;
            notification = root["notification"].Value;
            status = root["status"].Value;
            deviceId = root["deviceId"].Value;
        }
    }
}
