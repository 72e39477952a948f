using System;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Adapts a <see cref="IMessageStream&lt;byte[]&gt;"/> to a <see cref="IDeviceIOStream"/>.
    /// </summary>
    public class MessageStreamAdapter : IDeviceIOStream
    {
        protected IMessageStream<byte[]> _innerStream;

        protected MessageStreamAdapter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageStreamAdapter"/> class.
        /// </summary>
        /// <param name="innerStream">The inner stream.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the given stream is <code>null</code>.</exception>
        public MessageStreamAdapter(IMessageStream<byte[]> innerStream)
        {
            Adapt(innerStream);
        }

        protected void Adapt(IMessageStream<byte[]> innerStream)
        {
            if (innerStream == null)
                throw new ArgumentNullException("innerStream");

            _innerStream = innerStream;
            // The adapter subscribes to the inner stream for its whole lifetime; both handlers are
            // removed only when the inner stream reports Disposed.
            _innerStream.Disposed += new EventHandler(innerStream_Disposed);
            _innerStream.MessageReceived += new EventHandler<byte[]>(innerStream_MessageReceived);
        }

        private void innerStream_MessageReceived(object sender, byte[] e)
        {
            // Each message becomes one DataRead event; message boundaries are kept, and no bytes
            // are merged or split.
            if(DataRead != null)
            { DataRead(this, new DataEventArgs(e)); }
        }

        private void innerStream_Disposed(object sender, EventArgs e)
        {
            // Unsubscribing here means an inner stream disposed by anyone, not just Close, ends
            // event delivery and raises Closed once.
            _innerStream.MessageReceived -= new EventHandler<byte[]>(innerStream_MessageReceived);
            _innerStream.Disposed -= new EventHandler(innerStream_Disposed);
            if(Closed != null)
            { Closed(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Gets the stream used as the underlying implementation of this adapter.
        /// </summary>
        public IMessageStream<byte[]> InnerStream
        {
            get { return _innerStream; }
        }

        /// <summary>
        /// Opens the stream.
        /// </summary>
        public virtual void Open()
        {
            _innerStream.Open();
        }

        /// <summary>
        /// Closes the stream.
        /// </summary>
        public virtual void Close()
        {
            // Close disposes rather than closes, so the inner stream cannot be reopened through
            // this adapter afterwards.
            _innerStream.Dispose();
        }

        /// <summary>
        /// Returns the open state of the stream.
        /// </summary>
        /// <remarks>This maps to the <see cref="IMessageStream.IsOpen"/> property.</remarks>
        public bool IsOpen
        {
            get { return _innerStream.IsOpen; }
        }

        public bool IsDisposed
        {
            get { return _innerStream.IsDisposed; }
        }

        /// <summary>
        /// Gets the connection path for the underlying stream.
        /// </summary>
        public virtual object ConnectionPathID
        {
            get { return _innerStream.ConnectionString; }
        }

        /// <summary>
        /// Occurs when the device notifies that the connection has been closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when the adapter has read data from the device.
        /// </summary>
        public event EventHandler<DataEventArgs> DataRead;

        /// <summary>
        /// Writes a sequence of bytes to the device.
        /// </summary>
        /// <param name="bytes">Bytes to write.</param>
        /// <param name="startIndex">Beginning offset within the byte array.</param>
        /// <param name="length">Number of bytes to write.</param>
        public void Write(byte[] bytes, int startIndex, int length)
        {
            // A copy is made only for a valid strict sub-range; a full-range call sends the
            // caller's array itself, and any invalid range or null sends the original argument
            // unchanged, leaving checks to Send.
            if (bytes != null && startIndex >= 0 && length >= 0 &&
                startIndex + length <= bytes.Length &&
                (startIndex != 0 || length != bytes.Length))
            {
                byte[] part = new byte[length];
                Array.Copy(bytes, startIndex, part, 0, length);
                bytes = part;
            }
            _innerStream.Send(bytes);
        }

        /// <summary>
        /// Send delivers whole messages, so there is nothing buffered here to flush.
        /// </summary>
        public void FlushBuffers()
        {
        }

        public void Dispose()
        {
            _innerStream.Dispose();
        }
    }
}
