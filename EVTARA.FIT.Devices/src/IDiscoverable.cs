namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Marks an item that a discovery service can report.
    /// </summary>
    public interface IDiscoverable
    {
    }
}
