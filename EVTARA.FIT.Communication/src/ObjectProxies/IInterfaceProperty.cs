namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// Local view of a remote property that can be read and set.
    /// </summary>
    public interface IInterfaceProperty<T> : IReadOnlyInterfaceProperty<T>
    {
        void RequestSetValue(T value);
        bool SetValue(T value, int timeout = -1);
    }
}
