using System;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Simplifies packet conversion. Derived classes can override ConvertOuterToInner, ConvertInnerToOuter to
    /// transform packets that get sent or received.</summary>
    /// <typeparam name="TOuter">Type of items sent and received.</typeparam>
    /// <typeparam name="TInner">Type of items passed through from inner stream.</typeparam>
    public abstract class ConverterAdapter<TOuter, TInner> : StreamAdapter<TOuter, TInner>
    {

        /// <summary>Converts messages from outer to inner type.</summary>
        /// <param name="msg">Message to convert.</param>
        protected abstract TInner[] ConvertOuterToInner(TOuter msg);

        /// <summary>Converts messages from inner to outer type.</summary>
        /// <param name="msg">Message to convert.</param>
        protected abstract TOuter[] ConvertInnerToOuter(TInner msg);

        /// <summary>Initializes a new instance of ConverterAdapter.</summary>
        /// <param name="inner">The inner stream to connect to (based on inner type).</param>
        public ConverterAdapter(IMessageStream<TInner> inner)
        {
            // Subscribes to the inner stream immediately, so the derived class's conversions may
            // run while its own constructor is still executing.
            this.AdaptProtected(inner);
        }

        #region ReceiveMessageAdapter Overrides

        protected override void OnInnerMessageReceived(TInner msg)
        {
            // A null or empty result drops the inner message; several results are raised one after
            // another, in order.
            TOuter[] outerMessages = ConvertInnerToOuter(msg);

            if (outerMessages != null)
            {
                for (int i = 0; i < outerMessages.Length; i++)
                {
                    RaiseOuterMessageReceived(outerMessages[i]);
                }
            }
        }

        #endregion


        #region SendMessageAdapter Overrides

        /// <summary>
        /// Unlike the other adapters, this does not check InnerStream for null.
        /// </summary>
        public override void Send(TOuter msg)
        {
            TInner[] innerMessages = ConvertOuterToInner(msg);

            if (innerMessages != null)
            {
                for (int i = 0; i < innerMessages.Length; i++)
                {
                    // Messages go to the inner stream in array order; an exception thrown partway
                    // leaves the remaining ones unsent.
                    InnerStream.Send(innerMessages[i]);
                }
            }
        }

        #endregion
    }
}
