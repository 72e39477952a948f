using System;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Reads and writes objects of a type that cannot implement <see cref="IObjectMappable"/>.
    /// </summary>
    public interface IObjectMapper
    {
        T GetObject<T>(IObjectMap source);
        void PutObject(object source, IObjectMap dest);
        bool CanMapType(Type type);
    }
}
