using System;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Provides packetization for sending/receiving streams of bytes.</summary>
    /// <remarks>
    /// Either the send or receive buffer size could be set to zero, which turns off buffering (and unbuffered messages are passed 
    /// through without change). Setting to non-zero positive integers causes appropriate buffering. Changing buffer sizes after 
    /// initialization is not allowed.
    /// </remarks>
    public class BufferedByteStreamAdapter : StreamAdapter<byte[], byte[]>
    {
        /// <summary>
        /// Zero or negative turns send buffering off; fixed at construction.
        /// </summary>
        private int _sendBufferSize;
        private int _receiveBufferSize;

        // when using buffers, we have a "position" within the buffers indicating
        // how many bytes are currently being represented.
        private int _sendPos;
        /// <summary>
        /// Count of bytes held so far in the receive buffer; always below _receiveBufferSize
        /// between calls.
        /// </summary>
        private int _receivePos;
        /// <summary>
        /// Allocated only when buffering is on, so it stays null whenever the matching size is not
        /// positive.
        /// </summary>
        private byte[] _sendBuffer;
        private byte[] _receiveBuffer;

        /// <summary>Initializes a new instance of BufferedByteStreamAdapter.</summary>
        /// <param name="innerStream">Inner stream to wrap.</param>
        /// <param name="sendBufferSize">Amount of bytes in send buffer. Send data buffering is turned off when this is set to zero.</param>
        /// <param name="receiveBufferSize">Amount of bytes in receive buffer. Receive data buffering is turned off when this is set to zero.</param>
        public BufferedByteStreamAdapter(IMessageStream<byte[]> innerStream, int sendBufferSize, int receiveBufferSize)
        {
            // Attaches to the inner stream before the buffers exist, so any message arriving this
            // early is handled while the buffers are still null.
            this.AdaptProtected(innerStream);
            _sendBufferSize = sendBufferSize;
            _receiveBufferSize = receiveBufferSize;

            // allocate buffers
            if (_sendBufferSize > 0)
            {
                // Replaced after each full packet is sent, since the inner stream may keep it.
                _sendBuffer = new byte[_sendBufferSize];
            }
            if (_receiveBufferSize > 0)
            {
                _receiveBuffer = new byte[_receiveBufferSize];
            }
        }

        /// <summary>Gets the length, in bytes, of outgoing complete messages.</summary>
        public int SendBufferSize
        {
            get { return _sendBufferSize; }
        }

        /// <summary>Gets the length, in bytes, of incoming complete messages (that will be raised by 'this' instance's MessageReceived).</summary>
        public int ReceiveBufferSize
        {
            get { return _receiveBufferSize; }
        }

        public override void Send(byte[] msg)
        {
            // With no inner stream the message is dropped silently rather than buffered.
            if (InnerStream == null) { return; }

            // if no buffering is turned on, just pass it through.
            if (_sendBufferSize <= 0)
            {
                // Non-positive size is pass-through, so messages keep their original boundaries.
                InnerStream.Send(msg);
                return;
            }

            /* BUFFERED SEND LOGIC 
             * we're here because we're doing some buffering on our send data
             * there are three cases here: 
             *    (1) the amount being sent is equal to the buffer size, in which case we send the buffer directly
             *    (2) the amount being sent is less than the buffer size, in which case we accumulate in the buffer
             *    (3) the amount being sent is greater than the buffer size, in which case we accumulate full buffers in
             *        the send buffer
             */

            // cache length of what we're sending, don't look at array length over and over again
            int len = msg.Length;

            // pass through "exact" sends (no buffering needed)
            if (len == _sendBufferSize && _sendPos == 0)
            {
                // Passing the exact-size message straight through is only allowed when nothing is
                // pending; otherwise it would jump ahead of bytes already buffered.
                InnerStream.Send(msg);
                return;
            }

            // now we're in cases #2 (less than buffer size) or #3 (greater than buffer size) 
            // in either case, copy over in chunks of smaller size, sending a buffer if it got too big
            int srcPos = 0, copyLen = 0;
            // Example with size 4, 1 byte pending and a 9-byte message: copy 3 and send; copy 4
            // and send; copy 2 and keep it, leaving _sendPos at 2.
            while (srcPos < len)
            {
                // copy, with max amount wanted or amount that fits in buffer
                copyLen = Math.Min(
                    len - srcPos,
                    _sendBufferSize - _sendPos);
                // copyLen never exceeds the free space in the buffer, so the copy stays in bounds.
                Array.Copy(msg, srcPos, _sendBuffer, _sendPos, copyLen);

                // fix up terms of the equation
                srcPos += copyLen;
                _sendPos += copyLen;
                // Only full buffers are sent; a partial tail stays pending until later sends fill
                // it.
                if (_sendPos == _sendBufferSize)
                {
                    InnerStream.Send(_sendBuffer);
                    _sendBuffer = new byte[_sendBufferSize];
                    _sendPos = 0;
                }
            }
        }

        protected override void OnInnerMessageReceived(byte[] msg)
        {
            // if no buffering is turned on, just pass it through.
            if (_receiveBufferSize <= 0)
            {
                // No size limit set, so the message is raised exactly as received.
                RaiseOuterMessageReceived(msg);
                return;
            }

            /* BUFFERED RECEIVE LOGIC 
             * we're here because we're doing some buffering on our receive data
             * there are three cases here: 
             *    (1) the amount being read is equal to the buffer size, in which case we raise it directly
             *    (2) the amount being read is less than the buffer size, in which case we accumulate in the buffer
             *    (3) the amount being read is greater than the buffer size, in which case we accumulate full buffers in
             *        the receive buffer and call RaiseOuterMessageReceived()
             *    
             * And, yes, this is reciprocal to send basically.
             */

            // cache length of what we're sending, don't look at array length over and over again
            int len = msg.Length;

            // pass through "exact" sends (no buffering needed)
            if (len == _receiveBufferSize && _receivePos == 0)
            {
                // Raised directly only when the buffer is empty, so byte order across calls is
                // preserved.
                RaiseOuterMessageReceived(msg);
                return;
            }

            // now we're in cases #2 (less than buffer size) or #3 (greater than buffer size) 
            // in either case, copy over in chunks of smaller size, sending a buffer if it got too big
            int releasePos = 0, copyLen = 0;
            // Same chunking as Send: each full buffer of _receiveBufferSize bytes is raised, and
            // the remainder stays for the next message.
            while (releasePos < len)
            {
                // copy, with max amount wanted or amount that fits in buffer
                copyLen = Math.Min(
                    len - releasePos,
                    _receiveBufferSize - _receivePos);
                Array.Copy(msg, releasePos, _receiveBuffer, _receivePos, copyLen);

                // fix up terms of the equation
                releasePos += copyLen;
                _receivePos += copyLen;
                if (_receivePos == _receiveBufferSize)
                {
                    // Handlers may keep the raised buffer, so a new one takes the next bytes.
                    RaiseOuterMessageReceived(_receiveBuffer);
                    _receiveBuffer = new byte[_receiveBufferSize];
                    _receivePos = 0;
                }
            }
        }
    }
}
