using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An interface for a bag that holds generic properties (key, value pairs).  Exposes methods for
    /// adding, removing, retrieving, and changing properties.
    /// </summary>
    public interface IPropertyBag
    {
        /// <summary>
        /// Gets an IEnumerable of all property names in the bag
        /// </summary>
        IEnumerable<String> PropertyNames { get; }

        /// <summary>
        /// Gets the number of properties currently stored in the bag
        /// </summary>
        int PropertyCount { get; }

        /// <summary>
        /// Indicates whether the bag contains the specified property
        /// </summary>
        /// <param name="propertyName">The name of the property to test</param>
        /// <returns>Whether the bag contains the specified property</returns>
        bool HasProperty(string propertyName);

        /// <summary>
        /// Gets the property specified by the given name
        /// </summary>
        /// <param name="propertyName">The name of the property to get</param>
        /// <returns>The property specified, or null</returns>
        object Get(string propertyName);

        /// <summary>
        /// Sets the property specified by the given name
        /// </summary>
        /// <param name="propertyName">The name of the property to set</param>
        /// <param name="value">The value to set the property to</param>
        void Set(string propertyName, object value);

        /// <summary>
        /// Removes the property specified
        /// </summary>
        /// <param name="propertyName">The name of the property to remove</param>
        void Remove(string propertyName);

        /// <summary>
        /// Clears the bag
        /// </summary>
        void Clear();

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a boolean
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the boolean property to retrieve</param>
        /// <returns>The boolean property value or false</returns>
        bool GetBool(string propertyName);

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to an Int32
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the Int32 property to retrieve</param>
        /// <returns>The Int32 property value or 0</returns>
        Int32 GetInt32(string propertyName);

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a double
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the double property to retrieve</param>
        /// <returns>The double property value or 0</returns>
        double GetDouble(string propertyName);

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a byte
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the byte property to retrieve</param>
        /// <returns>The byte property value or 0</returns>
        byte GetByte(string propertyName);

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a string
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the string property to retrieve</param>
        /// <returns>string property value or null</returns>
        string GetString(string propertyName);

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a DateTime
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the DateTime property to retrieve</param>
        /// <returns>The DateTime property value or the def ault value for an uninitialized DateTime</returns>
        DateTime GetDateTime(string propertyName);
    }
}
