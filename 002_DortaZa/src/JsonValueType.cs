using System;
using System.Json;

namespace DortaZa
{
    /// <summary>
    /// An enum that represents string to C# data type values.
    /// </summary>
    public enum JsonValueType
    {
        /// <summary>
        /// Null is zero and the default, so an unset type reads as Null.
        /// </summary>
        Null,

        Boolean,

        Number,

        String,

        Array,

        Object
    }
}
