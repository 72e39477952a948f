using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Allows for the definition of names for multiple streams so that selection of one or more can be used for
    /// input or output for the stream router.</summary>
    public class StreamRouter<TMessage> : IMessageStream<TMessage>, IDetachable
    {
        /// <summary>
        /// Name-to-stream map; inputs and outputs hold names only, looked up here when used.
        /// </summary>
        private IDictionary<string, IMessageStream<TMessage>> _streamMap;
        private ISet<string> _inputs;
        private ISet<string> _outputs;
        /// <summary>
        /// Snapshot of _outputs rebuilt on each change, so Send iterates a stable array.
        /// </summary>
        private string[] _outputsArray;
        /// <summary>
        /// Guards the input and output sets and the snapshot; StreamMap itself is read without it
        /// in the name checks.
        /// </summary>
        private object _syncLock;
        private IDictionary<string, object> _properties;

        /// <summary>Initializes a new instance of StreamRouter.</summary>
        public StreamRouter()
        {
            _streamMap = new Dictionary<string, IMessageStream<TMessage>>();
            _inputs = new HashSet<string>();
            _outputs = new HashSet<string>();
            _outputsArray = new string[0];
            _syncLock = new object();
        }

        /// <summary>Sets exactly ONE input to use. If the specified name does not exist in the mapping, an exception is thrown.
        /// Pass null to clear.</summary>
        public void SetInput(string name)
        {
            // The name is validated before locking, so an unknown name throws without changing
            // anything.
            if (name != null && !StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _inputs.Clear();
                foreach (var stream in this._streamMap.Values)
                {
                    // Unsubscribes from every mapped stream, not just former inputs, so no stale
                    // input remains subscribed.
                    stream.MessageReceived -= this.stream_MessageReceived;
                }
                if (name != null)
                {
                    _inputs.Add(name);
                    OnInputAdded(name);
                }
            }
        }

        /// <summary>Sets exactly ONE output to use. If the specified name does not exist in the mapping, an exception is thrown.
        /// Pass null to clear.</summary>
        public void SetOutput(string name)
        {
            if (name != null && !StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _outputs.Clear();
                if (name != null)
                {
                    _outputs.Add(name);
                }
                // Snapshot refreshed, so a Send already running keeps using the old array.
                _outputsArray = _outputs.ToArray();
            }
        }

        /// <summary>Adds an input stream to use. If the specified name does not exist in the mapping, an exception is thrown.</summary>
        public void AddInput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                if (_inputs.Add(name))
                {
                    OnInputAdded(name);
                }
            }
        }

        /// <summary>Removes an input stream to use. If the specified name does not exist in the mapping, an exception is thrown.
        /// If you remove a name that is not currently in the input list, no error occurs.</summary>
        public void RemoveInput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                // Unsubscribes even when the name was not an input; removing a handler that is not
                // present is harmless.
                _inputs.Remove(name);
                OnInputRemoved(name);
            }
        }

        /// <summary>Adds an output stream to use. If the specified name does not exist in the mapping, an exception is thrown.</summary>
        public void AddOutput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _outputs.Add(name);
                _outputsArray = _outputs.ToArray();
            }
        }

        /// <summary>Removes an outpout stream to use. If the specified name does not exist in the mapping, an exception is thrown.
        /// If you remove a name that is not currently in the output list, no error occurs.</summary>
        public void RemoveOutput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _outputs.Remove(name);
                _outputsArray = _outputs.ToArray();
            }
        }

        /// <summary>Gets the list of inputs currently available.</summary>
        public IEnumerable<string> Inputs
        {
            // Returns a copy, so callers can enumerate while inputs change.
            get { return _inputs.ToList(); }
        }

        /// <summary>Gets the list of outputs currently available.</summary>
        public IEnumerable<string> Outputs
        {
            get { return _outputs.ToList(); }
        }

        /// <summary>Provides access to the stream map. You can add to the list of available streams as needed. Do not modify the stream map
        /// during a send or receive operation, doing so will cause an exception to be thrown in your application or a failure in leftover 
        /// receive operations.</summary>
        protected IDictionary<string, IMessageStream<TMessage>> StreamMap
        {
            get { return _streamMap; }
        }

        /// <summary>Adds a new named stream to use in send/receive router switching operations.</summary>
        public virtual void AddStream(string name, IMessageStream<TMessage> stream)
        {
            // Throws on a duplicate name (Dictionary.Add). A new stream is neither an input nor an
            // output until named in one.
            StreamMap.Add(name, stream);
        }

        /// <summary>Removes a previously defined name from use. Does not affect the stream itself. Returns true if the stream was
        /// removed.</summary>
        public virtual bool RemoveStream(string name)
        {
            if (StreamMap.ContainsKey(name))
            {
                // Unsubscribes first, so a removed stream can no longer raise messages through
                // this router.
                OnInputRemoved(name);
            }
            lock (_syncLock)
            {
                _inputs.Remove(name);
                _outputs.Remove(name);
                _outputsArray = _outputs.ToArray();
            }
            // False when the name was never mapped; the input and output removals before it are
            // then no-ops.
            return StreamMap.Remove(name);
        }

        /// <summary>Gets the collection of stream names defined for this stream router.</summary>
        public IEnumerable<string> StreamNames
        {
            get { return StreamMap.Keys; }
        }

        /// <summary>Gets the number of streams mapped in the stream router.</summary>
        public int StreamCount
        {
            get { return StreamMap.Count; }
        }

        /// <summary>Gets the stream for the given name. If there's no cooresponding mapping, returns null.</summary>
        public IMessageStream<TMessage> GetStream(string name)
        {
            IMessageStream<TMessage> stream;
            // Returns null when the name is not mapped.
            StreamMap.TryGetValue(name, out stream);
            return stream;
        }

        private void OnInputAdded(string name)
        {
            // Throws KeyNotFoundException if the name is not mapped; callers check this
            // beforehand.
            this.StreamMap[name].MessageReceived += this.stream_MessageReceived;
        }

        private void OnInputRemoved(string name)
        {
            this.StreamMap[name].MessageReceived -= this.stream_MessageReceived;
        }

        #region Event Handlers

        private void stream_MessageReceived(object sender, TMessage msg)
        {
            if (MessageReceived != null)
            {
                // Raised with the router as sender, so handlers cannot tell which input the
                // message came from.
                foreach (var handler in MessageReceived.GetInvocationList())
                {
                    ((EventHandler<TMessage>)handler).Invoke(this, msg);
                }
            }
        }

        #endregion


        #region IMessageStream<TMessage> Members

        public virtual string ConnectionString
        {
            get
            {
                // Example: streams "COM1" and "COM2" give "COM1, COM2".
                return string.Join(", ", this._streamMap.Values.Select(m => m.ConnectionString));
            }
        }

        public virtual ConnectionType ConnectionType
        {
            get
            {
                ConnectionType type = ConnectionType.None;
                foreach (var stream in _streamMap.Values)
                {
                    // Flags are ORed together, so a TCP stream plus a USB stream gives TCP|USB.
                    type |= stream.ConnectionType;
                }
                return type;
            }
        }

        /// <summary>
        /// The router has no connection of its own; it always reports open and does not open its
        /// streams.
        /// </summary>
        public bool Open()
        {
            return true;
        }

        public bool IsOpen
        {
            get { return true; }
        }

        public bool IsDisposed
        {
            get;
            protected set;
        }

        public event EventHandler Disposed;

        public IDictionary<string, object> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, object>();
                }
                return _properties;
            }
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // Disposing twice is ignored. The map is copied first because disposing streams could
            // change it.
            if (this.IsDisposed) { return; }

            // dispose all the streams in our map
            foreach (var stream in _streamMap.Values.ToArray())
            {
                stream.Dispose();
            }

            this.IsDisposed = true;
            if (Disposed != null) { Disposed(this, EventArgs.Empty); }
        }

        #endregion


        #region ISendMessage<TMessage> Members

        public void Send(TMessage msg)
        {
            // The lock is held for the whole fan-out, so a slow output blocks configuration
            // changes and other sends.
            lock (_syncLock)
            {
                for (int i = 0; i < _outputsArray.Length; i++)
                {
                    IMessageStream<TMessage> stream = null;
                    // A name removed from the map but still in the snapshot is skipped.
                    if (_streamMap.TryGetValue(_outputsArray[i], out stream))
                    {
                        stream.Send(msg);
                    }
                }
            }
        }

        #endregion


        #region IReceiveMessage<TMessage> Members

        public event EventHandler<TMessage> MessageReceived;

        #endregion


        #region IDetachable

        public void Detach(bool recursive = true)
        {
            IMessageStream<TMessage>[] streams;
            lock (_syncLock)
            {
                // kill input/output streams
                streams = _streamMap.Values.ToArray();
                // Handlers are removed from every stream, then all names and mappings are cleared,
                // leaving an empty router.
                foreach (var stream in streams)
                {
                    stream.MessageReceived -= this.stream_MessageReceived;
                }

                _inputs.Clear();
                _outputs.Clear();
                _outputsArray = new string[0];
                _streamMap.Clear();
            }

            // The recursive detach runs outside the lock, on a copy of the streams taken before
            // clearing.
            if (recursive)
            {
                foreach (var stream in streams.OfType<IDetachable>())
                {
                    stream.Detach(true);
                }
            }
        }

        #endregion
    }
}
