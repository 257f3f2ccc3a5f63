using System;
using System.Linq;

namespace GalmeVan.Server.Results
{
    /// <summary>
    /// Represents a result object that is the basis of all results.
    /// </summary>
    public interface IResult
    {
        /// <summary>
        /// Serialise to a JSON String.
        /// </summary>
        /// <returns></returns>
        string toJSON();

        /// <summary>
        /// Serialise from a JSON String.
        /// </summary>
        /// <param name="json"></param>
        void parseJSON(string json);
    }
}
