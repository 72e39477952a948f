using System;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// A message with a string header and an object payload. HasError is set only through the
    /// three-argument constructor.
    /// </summary>
    public class InterfaceMessage : Message<string, object>,IDisposable
    {
        public InterfaceMessage(string header) : base(header){}
        public InterfaceMessage(string header, object payload) : base(header, payload) { }
        public InterfaceMessage(string header, object payload, bool hasError)
            : base(header, payload)
        {
            HasError = hasError;
        }

        /// <summary>
        /// Disposes the payload if it is disposable. Does not dispose the InterfaceMessage and its header.
        /// </summary>
        public void Dispose()
        {
            var disposable = this.Payload as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            // The payload is cleared after disposal, so a second Dispose call does nothing.
            this.Payload = null;
        }

        public bool HasError { get; protected set; }
        
    }
}
