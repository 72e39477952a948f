/*
 * Declares a map of properties addressed by name, with a getter, setter and CanGet check per
 * simple type and SetNew methods that create and return a nested map or list under a name.
 * Enumeration yields PropertyMapEntry items, whose Name, Type and Value SSTUtils reads to copy a
 * map or write it as JSON.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A map of named properties, each holding a simple value, a nested map or a nested list.
    /// </summary>
    public interface IPropertyMap : IEnumerable<PropertyMapEntry>
    {
        bool IsNull(string name);
        void SetNull(string name);
        bool HasProperty(string name);
        void ClearProperty(string name);
        IEnumerable<string> PropertyNames { get; }
        int PropertyCount { get; }
        SSTType GetPropertyType(string name);
        /// <summary>
        /// SSTUtils.Copy calls ClearAll on the destination before setting anything, so no property
        /// survives a copy unless the source has it.
        /// </summary>
        void ClearAll();
        bool IsReadOnly { get; }

        bool GetBool(string name);
        void SetBool(string name, bool value);
        bool CanGetBool(string name);

        int GetInt(string name);
        void SetInt(string name, int value);
        bool CanGetInt(string name);

        double GetDouble(string name);
        void SetDouble(string name, double value);
        bool CanGetDouble(string name);

        long GetLong(string name);
        void SetLong(string name, long value);
        bool CanGetLong(string name);

        string GetString(string name);
        void SetString(string name, string value);
        bool CanGetString(string name);

        DateTimeOffset GetDate(string name);
        void SetDate(string name, DateTimeOffset value);
        bool CanGetDate(string name);

        byte[] GetBinary(string name);
        void SetBinary(string name, byte[] value);
        bool CanGetBinary(string name);

        IPropertyMap GetPropertyMap(string name);
        /// <summary>
        /// Copy and ReadObject fill the returned map after this call, so it must be the one now
        /// held under the name.
        /// </summary>
        IPropertyMap SetNewPropertyMap(string name);
        bool CanGetPropertyMap(string name);

        IPropertyList GetPropertyList(string name);
        IPropertyList SetNewPropertyList(string name);
        bool CanGetPropertyList(string name);
    }
}
