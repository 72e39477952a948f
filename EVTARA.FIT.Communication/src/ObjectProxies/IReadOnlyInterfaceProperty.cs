using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// Local view of a remote property that can be read.
    /// </summary>
    public interface IReadOnlyInterfaceProperty<T> : INotifyPropertyChanged<T>
    {
        string Name { get; }
        T Value { get; }
        bool ValueInitialized { get; }
        void RequestValue();
        bool GetValue(out T value, int timeout = -1);
        void ClearCachedValue();
    }
}
