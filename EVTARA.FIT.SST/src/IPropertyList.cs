/*
 * Declares a list of properties addressed by position. Each simple type has a getter, a setter for
 * an existing index, an insert, an append and a CanGet check. Nested maps and lists are created by
 * the list itself through SetNew, InsertNew and AddNew, which return the new container for
 * filling. SSTUtils.Copy and ReadArray build lists through Clear and the Add methods.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// An index-addressed list of properties, each holding a simple value, a nested map or a nested
    /// list, with typed list views over the same items.
    /// </summary>
    public interface IPropertyList : IEnumerable<PropertyListEntry>
    {
        /// <summary>
        /// PropertyListEnumerator&lt;T&gt; compares its index with Count on every MoveNext, so
        /// items appended during an enumeration are still visited.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// SSTUtils.Copy calls Clear before appending, relying on it to leave the list empty so the
        /// copy starts at index 0.
        /// </summary>
        void Clear();
        void RemoveAt(int index);
        bool IsNull(int index);
        void SetNull(int index);
        SSTType GetPropertyType(int index);
        bool IsReadOnly { get; }

        bool GetBool(int index);
        void SetBool(int index, bool value);
        void InsertBool(int index, bool value);
        void AddBool(bool value);
        bool CanGetBool(int index);

        int GetInt(int index);
        void SetInt(int index, int value);
        void InsertInt(int index, int value);
        void AddInt(int value);
        bool CanGetInt(int index);

        double GetDouble(int index);
        void SetDouble(int index, double value);
        void InsertDouble(int index, double value);
        void AddDouble(double value);
        bool CanGetDouble(int index);

        long GetLong(int index);
        void SetLong(int index, long value);
        void InsertLong(int index, long value);
        void AddLong(long value);
        bool CanGetLong(int index);

        string GetString(int index);
        void SetString(int index, string value);
        void InsertString(int index, string value);
        void AddString(string value);
        bool CanGetString(int index);

        DateTimeOffset GetDate(int index);
        void SetDate(int index, DateTimeOffset value);
        void InsertDate(int index, DateTimeOffset value);
        void AddDate(DateTimeOffset value);
        bool CanGetDate(int index);

        byte[] GetBinary(int index);
        void SetBinary(int index, byte[] value);
        void InsertBinary(int index, byte[] value);
        void AddBinary(byte[] value);
        bool CanGetBinary(int index);

        IPropertyMap GetPropertyMap(int index);
        IPropertyMap SetNewPropertyMap(int index);
        IPropertyMap InsertNewPropertyMap(int index);
        /// <summary>
        /// Copy and ReadArray fill the returned map after this call, so the returned object must be
        /// the one held in the list.
        /// </summary>
        IPropertyMap AddNewPropertyMap();
        bool CanGetPropertyMap(int index);

        IPropertyList GetPropertyList(int index);
        IPropertyList SetNewPropertyList(int index);
        IPropertyList InsertNewPropertyList(int index);
        IPropertyList AddNewPropertyList();
        bool CanGetPropertyList(int index);

        /// <summary>
        /// There is no date view; dates are read one at a time through GetDate.
        /// </summary>
        IList<bool> AsBoolList();
        IList<int> AsIntList();
        IList<double> AsDoubleList();
        IList<long> AsLongList();
        IList<string> AsStringList();
        IList<byte[]> AsBinaryList();
    }
}
