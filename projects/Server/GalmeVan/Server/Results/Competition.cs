using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using SimpleJSON;

namespace GalmeVan.Server.Results 
{
    /// <summary>
    /// Represents a competition, a collection of Fixture objects over a period of time.
    /// </summary>
    public class Competition : IResult, IEqualityComparer<Competition>
    {
        /// <summary>
        /// Unique identifier for the competition.
        /// </summary>
        public string competitionId { get; set; }

        /// <summary>
        /// The name of the competition.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Free text description of the competition.
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// Date the competition starts.
        /// </summary>
        public DateTime startDate { get; set; }

        /// <summary>
        /// Date the competition ends.
        /// </summary>
        public DateTime endDate { get; set; }

        /// <summary>
        /// Current date and time as reported by the server.
        /// </summary>
        public DateTime currentServerDateTime { get; set; }

        /// <summary>
        /// Fixtures that are part of this competition.
        /// </summary>
        public List<Fixture> fixtures { get; set; }

        /// <summary>
        /// The status of the competition, defaults to 'future'.
        /// </summary>
        public string status { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Competition()
        {
            // Until a payload is parsed, a new competition reads as one that has not started: the
            // status is "future" and both dates fall a year after the moment of construction.
            fixtures = new List<Fixture>();
            currentServerDateTime = DateTime.Now;
            startDate = DateTime.Now.AddYears(1);
            endDate = DateTime.Now.AddYears(1);
            status = "future";
        }

        /// <summary>
        /// Two competitions are equal when their identifiers match.
        /// </summary>
        public bool Equals(Competition x, Competition y)
        {
            // This compares only the identifiers. Two competitions whose identifiers are both null
            // count as equal, and a null argument throws.
            return x.competitionId == y.competitionId;
        }

        /// <summary>
        /// Hash code based on the competition identifier.
        /// </summary>
        public int GetHashCode(Competition competition)
        {
            // This throws when competitionId is null, so a competition must have an identifier
            // before it goes into a hash-based collection that uses this comparer.
            return competition.competitionId.GetHashCode();
        }

        /// <summary>
        /// Serialises to a JSON object.
        /// </summary>
        /// <returns>The JSON object as a string.</returns>
        public string toJSON()
        {
            JSONClass root = new JSONClass();
            root["competitionId"] = competitionId;
            root["name"] = name;
            root["description"] = description;
            // Dates are written in the fixed format "yyyy-MM-dd HH:mm:ss", for example "2024-03-01
            // 18:30:00". This differs from Fixture, which writes its dates with the culture's
            // default format.
            root["startDate"] = startDate.ToString("yyyy-MM-dd HH:mm:ss");
            root["endDate"] = endDate.ToString("yyyy-MM-dd HH:mm:ss");
            root["currentServerDateTime"] = currentServerDateTime.ToString("yyyy-MM-dd HH:mm:ss");
            root["status"] = status;
            foreach (Fixture f in fixtures)
            {
                // Assigning to index -1 appends to the "fixtures" array. The array only appears in
                // the output when at least one fixture exists.
                root["fixtures"][-1] = JSON.Parse(f.toJSON());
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
            // When the JSON cannot be parsed, the method returns and every field keeps its
            // previous value.
            if (root == null) { return; }

            competitionId = root["competitionId"].Value;
            name = root["name"].Value;
            description = root["description"].Value;
            status = root["status"].Value;

            // A missing or malformed date falls back to a default instead of failing the whole
            // parse. The server time falls back to now, and the start and end dates fall back to
            // one year ahead, matching the constructor.
            try
            {
                currentServerDateTime = DateTime.Parse(root["currentServerDateTime"].Value);
            }
            catch (System.FormatException)
            {
                currentServerDateTime = DateTime.Now;
            }

            try
            {
                startDate = DateTime.Parse(root["startDate"].Value);
            }
            catch (System.FormatException)
            {
                startDate = DateTime.Now.AddYears(1);
            }

            try
            {
                endDate = DateTime.Parse(root["endDate"].Value);
            }
            catch (System.FormatException)
            {
                endDate = DateTime.Now.AddYears(1);
            }

            // The list is replaced rather than appended to, so parsing twice never duplicates
            // fixtures. Each child is round-tripped through a string so that Fixture can parse it
            // independently.
            fixtures = new List<Fixture>();
            foreach (JSONNode child in root["fixtures"].AsArray)
            {
                Fixture fixture = new Fixture();
                fixture.parseJSON(child.ToString());
                fixtures.Add(fixture);
            }
        }
    }
}
