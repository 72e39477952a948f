using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Provides an interface for retrieving items from a collection by index
    /// </summary>
    public interface IIndexer<K, V>
    {
        /// <summary>
        /// Retrieves a value by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        V this[K index] { get; set; }
    }
}
