using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// An <see cref="IPropertyMap"/> that also reads and writes whole objects and collections of
    /// objects, through <see cref="IObjectMappable"/> or an <see cref="IObjectMapper"/>.
    /// See <see cref="ObjectMap"/>.
    /// </summary>
    public interface IObjectMap : IPropertyMap
    {
        T GetObject<T>(string name);
        void SetObject(string name, object obj);
        IEnumerable<T> GetCollection<T>(string name);
        void SetCollection<T>(string name, IEnumerable<T> collection);
        T GetRootObject<T>();
        void SetRootObject(object obj);
    }
}
