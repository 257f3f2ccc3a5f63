using System.Collections.Generic;
using SimpleJSON;
using GalmeVan.Server;
using GalmeVan.Server.Results;

namespace GalmeVan.Server.Results
{
    public class Competitions : List<Competition>, IResult
    {
        /// <summary>
        /// The competition with this id; throws KeyNotFoundException when there is none.
        /// </summary>
        public Competition this[string competitionId]
        {
            get
            {
                Competition competition = Find(c => c.competitionId == competitionId);
                if (competition == null)
                {
                    throw new KeyNotFoundException("No competition " + competitionId);
                }
                return competition;
            }
        }

        public bool ContainsKey(string competitionId)
        {
            return Exists(c => c.competitionId == competitionId);
        }

        public string toJSON()
        {
            // A bare JSON array, the form the server sends and parseJSON reads.
            JSONArray result = new JSONArray();
            foreach (var elt in this)
            {
                // Index -1 appends to the array.
                result[-1] = JSON.Parse(elt.toJSON());
                
            }
            return result.ToJSON(1);
        }

        public void parseJSON(string json)
        {
            JSONNode js = JSON.Parse(json);
            // Always clear first
            Clear();
            // Expects a bare JSON array. An element that is not a JSON object makes the cast
            // throw.
            foreach (JSONClass elt in js.AsArray)
            {
                Competition c = new Competition();
                c.parseJSON(elt.ToString());
                Add(c);
            }
        }
    }
}
