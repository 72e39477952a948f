namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Event argument for IDiscovery.ItemArrived and IDiscovery.ItemRemoved.
    /// </summary>
    public enum DiscoveryEventType
    {
        /// <summary>
        /// Matches IDiscovery.ItemArrived.
        /// </summary>
        ItemArrived,
        /// <summary>
        /// Matches IDiscovery.ItemRemoved.
        /// </summary>
        ItemRemoved
    }
}
