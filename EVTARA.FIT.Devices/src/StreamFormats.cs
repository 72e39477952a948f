namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Provides proper strings to use for IDiscoveryParameters.StreamFormat
    /// </summary>
    public static class StreamFormats
    {
        /// <summary>
        /// Values for IDiscoveryParameters.StreamFormat.
        /// </summary>
        public const string SCF = "SCF";
        public const string Minnow = "Minnow";
        public const string PowerChek = "PowerChek";
        public const string ENI = "ENI";
    }
}
