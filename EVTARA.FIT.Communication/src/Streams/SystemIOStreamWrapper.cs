/*
 * Turns a System.IO.Stream into a byte-array message stream. Once opened, reads run either as a
 * chain of BeginRead callbacks or in a dedicated background thread. Each chunk is copied into an
 * array holding exactly the bytes read, passed through PreprocessBytesRead and raised as
 * MessageReceived. A zero-length read, or a read or write exception, disposes the wrapper, which
 * stops reading, closes the stream and raises Disposed once. Detach instead stops reading and lets
 * go of the stream without closing it.
 */
using EVTARA.FIT.DotNetCommons;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace EVTARA.FIT.Communication.Streams
{
    public class SystemIOStreamWrapper : IMessageStream<byte[]>, IDetachable
    {
        protected Stream _stream;
        private bool _useByteArrayPool;
        private IDictionary<string, object> _properties = null;
        private Thread _readThread = null;
        /// <summary>
        /// StartReading allocates this with the ReceiveBufferSize in effect at that moment, and
        /// every later read reuses it.
        /// </summary>
        private byte[] _readBuffer;
        private int _readBufferSize = 4096;
        private int _sendBufferSize = 4096;

        protected SystemIOStreamWrapper() { }

        public SystemIOStreamWrapper(Stream innerStream, string connectionString)
        {
            _stream = innerStream;
            ConnectionString = connectionString;
        }
        public int ReceiveBufferSize 
        { 
            get { return _readBufferSize; } 
            set 
            {
                // Assigning the current value skips the check; a new value of zero or less throws
                // ArgumentException.
                if (_readBufferSize != value)
                {
                    if (value <= 0) { throw new ArgumentException("value must be greater than zero.", "value"); }
                    _readBufferSize = value;
                }
            }
        }
        public int SendBufferSize 
        {
            get { return _sendBufferSize; }
            set 
            {
                if (_sendBufferSize != value)
                {
                    if (value <= 0) { throw new ArgumentException("value must be greater than zero.", "value"); }
                    _sendBufferSize = value;
                }
            }
        }
        public bool UseByteArrayPool { get { return _useByteArrayPool; } set { _useByteArrayPool = value; } }
        public bool UseDedicatedReadThread { get; set; }
        
        private void BeginAsyncRead()
        {
            if (_stream != null)
            {
                // The buffer travels as AsyncState, so ReadCompleted copies from the array the
                // read filled.
                _stream.BeginRead(_readBuffer, 0, _readBufferSize, ReadCompleted, _readBuffer);
            }
        }

        private void ReadCompleted(IAsyncResult iResult)
        {
            try
            {
                // After Detach the stream is null and the callback just returns, which ends the
                // read chain.
                if (_stream == null) { return; }
                int readSize = _stream.EndRead(iResult);
                var buffer = (byte[])iResult.AsyncState;
                // A fresh array of exactly readSize bytes is raised, so the shared read buffer can
                // be refilled while subscribers keep the data. For example, a 4096-byte buffer
                // with 100 bytes read gives a 100-byte message.
                var newBuffer = NewBuffer(readSize);

                if (readSize > 0) { Array.Copy(buffer, newBuffer, readSize); }

                // Zero-length chunks also reach this hook, which is how a closed peer ends the
                // stream. Returning null drops the chunk.
                newBuffer = PreprocessBytesRead(newBuffer);

                // IsReading is checked again because PreprocessBytesRead may have disposed the
                // wrapper, which stops reading.
                if (newBuffer != null && IsReading)
                {
                    RaiseMessageReceived(newBuffer);
                }
                // Each completion schedules the next read, so the chain ends once reading stops.
                if (IsReading)
                {
                    BeginAsyncRead();
                }
            }
            catch (Exception ex)
            {
                OnReadException(ex);
            }
  
        }

        private byte[] NewBuffer(int length)
        {
            if (_useByteArrayPool)
            {
                // When UseByteArrayPool is set, arrays come from ByteArrayPool instead of being
                // allocated.
                return ByteArrayPool.Next(length);
            }
            else
            {
                return new byte[length];
            }
        }

        /// <summary>
        /// A zero-length read is the end of the stream: the stream is disposed and the chunk is
        /// dropped.
        /// </summary>
        protected virtual byte[] PreprocessBytesRead(byte[] data)
        {
            if (data.Length == 0) { Dispose(); return null; }
            return data;
        }
        protected virtual void OnReadException(Exception ex)
        {
            Dispose();
        }
        protected bool IsReading { get; set; }
        /// <summary>
        /// A second call while reading is a no-op.
        /// </summary>
        protected void StartReading()
        {
            if (IsReading) { return; }
            IsReading = true;
            _readBuffer = new byte[_readBufferSize];
            
            if (UseDedicatedReadThread)
            {
                _readThread = new Thread(new ParameterizedThreadStart(ReadThreadLoop));
                // The thread is a background thread, so it does not keep the process alive.
                _readThread.IsBackground = true;
                _readThread.Start();
            }
            else
            {
                BeginAsyncRead();
            }
        }

        protected void StopReading()
        {
            IsReading = false;
            if (UseDedicatedReadThread && _readThread != null)
            {
                // Joining from the read thread itself would block on itself, so that case is
                // skipped. Otherwise the thread gets 200 ms to leave its loop before it is
                // aborted.
                if ((Thread.CurrentThread != _readThread) && (_readThread.Join(200) != true))
                {
                    _readThread.Abort();
                }
                _readThread = null;
            }
        }

        protected virtual void OnWriteException(Exception ex)
        {
            Dispose();
        }

        protected byte[] PreprocessBytesToWrite(byte[] data) { return data; }
        
        private void ReadThreadLoop(object unused)
        {
            try
            {
                while (IsReading)
                {
                    // Read blocks until data arrives and returns 0 at end of stream.
                    int numRead = _stream.Read(_readBuffer, 0, _readBufferSize);
                    var newBuffer = NewBuffer(numRead);
            
                    if (numRead > 0) 
                    {
                        Array.Copy(_readBuffer, newBuffer, numRead); 
                    }

                    newBuffer = PreprocessBytesRead(newBuffer);

                    // numRead is checked as well because an override of PreprocessBytesRead may
                    // return a non-null array for an empty read.
                    if (numRead > 0 && newBuffer != null && IsReading)
                    {
                        RaiseMessageReceived(newBuffer);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                //do nothing
                
            }
            catch (Exception ex)
            {
                OnReadException(ex);
            }
            

        }

        public string ConnectionString { get; protected set; }
        public virtual ConnectionType ConnectionType { get; protected set; }

        public virtual bool Open()
        {
            // Repeated calls return true without starting a second reader.
            if (IsOpen) { return true; }
            IsOpen = true;
            StartReading();
            return true;
        }

        public bool IsOpen { get; private set; }

        public bool IsDisposed { get; private set; }
        public event EventHandler Disposed;
        public IDictionary<string, object> Properties
        {
            get 
            {
                // The dictionary is created on first access.
                if (_properties == null) { _properties = new Dictionary<string, object>(); }
                return _properties; 
            }
        }
        public virtual void Dispose()
        {
            // Later calls return at once, including the one made when closing fails a pending read.
            if (IsDisposed) { return; }
            IsDisposed = true;
            StopReading();
            // Close errors are ignored so that IsOpen is still cleared and Disposed is still
            // raised.
            if (_stream != null) { try { _stream.Close(); } catch { } }
            IsOpen = false;
            if (Disposed != null) { Disposed(this, EventArgs.Empty); }
        }

        public virtual void Send(byte[] msg)
        {
            try
            {
                msg = PreprocessBytesToWrite(msg);
                // A null from PreprocessBytesToWrite sends nothing.
                if (msg != null) { _stream.Write(msg, 0, msg.Length); }
            }
            catch (Exception ex)
            {
                OnWriteException(ex);
            }

        }

        public event System.EventHandler<byte[]> MessageReceived;
        protected void RaiseMessageReceived(byte[] msg)
        {
            if (MessageReceived != null) { MessageReceived(this, msg); }
        }
        public virtual void Detach(bool recursive = true)
        {
            // Unlike Dispose, this neither closes the stream nor raises Disposed. A pending async
            // read sees the null stream and stops.
            StopReading();
            _stream = null;
        }
    }
}
