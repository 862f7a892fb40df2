using System.Json;
using System.Net.NetworkInformation;

namespace DortaZa
{
    /// <summary>
    /// Represents the possible outcomes of attempting to parse a string into a
    /// JSON object. This assists with the handling of invalid data types or
    /// values.
    /// </summary>
    public enum JsonErrorStatus
    {
        /// <summary>
        /// First member, so it is the default value zero of an uninitialized status.
        /// </summary>
        Unknown,

        /// <summary>
        /// Insinuates that a serious structural parsing error occurred and the 
        /// string could not be parsed into a JSON object.
        /// </summary>
        InvalidJsonString,

        /// <summary>
        /// The integer included in the JSON string is too large to be parsed into a
        /// C# data type.
        /// </summary>
        InvalidJsonNumber,

        /// <summary>
        /// When an attempt is made to access an invalid key in a json object
        /// class, this status is returned.
        /// </summary>
        JsonValueNotFound,

        /// <summary>
        /// Kept last, so inserting members earlier would shift its integer value and any stored
        /// numbers.
        /// </summary>
        ImplementationLimit
    }
}
