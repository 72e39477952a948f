namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// An object that writes itself to an <see cref="IObjectMap"/>; it is read back through a
    /// public constructor taking exactly one <see cref="IObjectMap"/>.
    /// </summary>
    public interface IObjectMappable
    {
        void MapTo(IObjectMap data);
    }
}
