using System.Collections.Generic;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Implemented by objects that keep a list of connection paths to be reconnected.
    /// </summary>
    public interface ISupportResurrection
    {
        /// <summary>
        /// Adds a connection path to the list to be reconnected; the result reports whether the
        /// list changed.
        /// </summary>
        bool AddResurrectionCandidate(object connectionPathID);
        /// <summary>
        /// Removes a connection path from the reconnect list; the result reports whether it was
        /// present.
        /// </summary>
        bool RemoveResurrectionCandidate(object connectionPathID);
        /// <summary>
        /// Connection paths currently waiting to be reconnected.
        /// </summary>
        IEnumerable<object> ResurrectionCandidates { get; }
    }
}
