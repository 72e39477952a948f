/*
 * Routes data between named IDeviceIOStreams held in StreamMap. Streams named as inputs have their
 * DataRead re-raised through the router's own DataRead, with the router as sender. Each Write or
 * FlushBuffers goes to every stream named as an output. Subclasses fill the map through AddStream
 * and RemoveStream, and callers choose inputs and outputs by names that must already be in the
 * map. Input changes subscribe or unsubscribe stream_DataRead together with the change to the name
 * set, under _syncLock. Open, Close and Dispose act on every mapped stream, input, output or
 * neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.Devices
{
    [Obsolete("TODO: Create replacement in EVTARA.FIT.Communication project.")]
    public class DeviceIOStreamRouter : IDeviceIOStream
    {
        private IDictionary<string, IDeviceIOStream> _streamMap;
        /// <summary>
        /// Names in _inputs and _outputs are keys of StreamMap; a name in _inputs means
        /// stream_DataRead is subscribed on that stream.
        /// </summary>
        private ISet<string> _inputs;
        private ISet<string> _outputs;
        private object _syncLock;

        public DeviceIOStreamRouter()
        {
            _streamMap = new Dictionary<string, IDeviceIOStream>();
            _inputs = new HashSet<string>();
            _outputs = new HashSet<string>();
            _syncLock = new object();
        }

        #region IDeviceIOStreamRouter Members

        /// <summary>
        /// Replaces all inputs with one, or with none when name is null; for example, with inputs A
        /// and B, SetInput("C") unsubscribes every stream and then subscribes only C.
        /// </summary>
        public void SetInput(string name)
        {
            if (name != null && !StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }
            
            lock (_syncLock)
            {
                _inputs.Clear();

                // Remove existing event listener.
                foreach (var s in StreamMap.Values)
                {
                    // A new delegate for the same method on the same instance compares equal, so
                    // this removes the earlier subscription; on a stream that was never subscribed
                    // it does nothing.
                    s.DataRead -= new EventHandler<DataEventArgs>(stream_DataRead);
                }

                if (name != null)
                {
                    _inputs.Add(name);
                    OnInputAdded(name);
                }
            }
        }

        /// <summary>
        /// A null name leaves no outputs, so Write and FlushBuffers then do nothing.
        /// </summary>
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
            }
        }

        // Changing input.
        public void AddInput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                // A name already an input is subscribed already.
                if (_inputs.Add(name))
                {
                    OnInputAdded(name);
                }
            }
        }

        /// <summary>
        /// Unsubscribes even when the name was not an input, which then does nothing.
        /// </summary>
        public void RemoveInput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _inputs.Remove(name);
                OnInputRemoved(name);
            }
        }

        // Changing output.
        public void AddOutput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _outputs.Add(name);
            }
        }

        public void RemoveOutput(string name)
        {
            if (!StreamMap.ContainsKey(name))
            {
                throw new ArgumentException(string.Format("\"{0}\" is not an existing stream name.", name), "name");
            }

            lock (_syncLock)
            {
                _outputs.Remove(name);
            }
        }

        /// <summary>
        /// Returns copies, so callers can enumerate while the sets change.
        /// </summary>
        public IEnumerable<string> Inputs 
        { 
            get 
            { 
                return _inputs.ToList();
            } 
        }

        public IEnumerable<string> Outputs 
        { 
            get 
            {
                return _outputs.ToList();
            } 
        }

        protected IDictionary<string, IDeviceIOStream> StreamMap
        {
            get { return _streamMap; }
        }

        protected void AddStream(string name, IDeviceIOStream stream)
        {
            // Dictionary.Add throws on a duplicate name; the new stream is not read until it is
            // named as an input.
            StreamMap.Add(name, stream);
        }

        /// <summary>
        /// Unsubscribes first, then drops the name from both sets and from the map; returns false
        /// for a name that was not mapped.
        /// </summary>
        protected bool RemoveStream(string name)
        {
            if (StreamMap.ContainsKey(name))
            {
                OnInputRemoved(name);
            }

            lock (_syncLock)
            {
                _inputs.Remove(name);
                _outputs.Remove(name);
            }

            return StreamMap.Remove(name);
        }

        #endregion

        // Getting fields.
        #region IDeviceIOStreamRouter Members

        public IEnumerable<string> StreamNames
        {
            // The live key collection, which changes as streams are added or removed.
            get { return StreamMap.Keys; }
        }

        public IDeviceIOStream GetStream(string name)
        {
            IDeviceIOStream stream;
            // Returns null for an unknown name.
            StreamMap.TryGetValue(name, out stream);
            return stream;
        }

        #endregion

        // Connecting streams
        #region IDeviceIOStreamRouter Members

        private void OnInputAdded(string name)
        {
            // Each call adds one subscription; AddInput only calls this for a name that was newly
            // added.
            StreamMap[name].DataRead += new EventHandler<DataEventArgs>(stream_DataRead);
        }

        private void OnInputRemoved(string name)
        {
            StreamMap[name].DataRead -= new EventHandler<DataEventArgs>(stream_DataRead);
        }

        private void stream_DataRead(object sender, DataEventArgs e)
        {
            if (DataRead != null)
            {
                // Re-raised with the router as sender, so listeners cannot tell which input
                // produced the data.
                DataRead(this, e);
            }
        }

        #endregion

        #region IDeviceInputStream Members

        public void Open()
        {
            foreach (var stream in StreamMap.Values)
            {
                stream.Open();
            }
        }

        public void Close()
        {
            foreach (var stream in StreamMap.Values)
            {
                stream.Close();
            }

            // Closed is raised only after every stream has been closed.
            if (Closed != null)
            {
                Closed(this, System.EventArgs.Empty);
            }
        }

        public bool IsOpen
        {
            get 
            {
                // True if any stream is open; an empty map gives false.
                foreach (var stream in StreamMap.Values)
                {
                    if (stream.IsOpen)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public virtual object ConnectionPathID
        {
            get { return null; }
        }

        public event EventHandler Closed;

        public event EventHandler<DataEventArgs> DataRead;

        #endregion

        #region IDeviceOutputStream Members

        public void Write(byte[] bytes, int startIndex, int length)
        {
            lock (_syncLock)
            {
                // Writes go to a copy of the output set while the lock is held.
                var outputs = _outputs.ToList();
                foreach (string output in outputs)
                {
                    // Every output receives the same bytes, startIndex and length.
                    StreamMap[output].Write(bytes, startIndex, length);
                }
            }
        }

        public void FlushBuffers()
        {
            lock (_syncLock)
            {
                foreach (string output in _outputs)
                {
                    StreamMap[output].FlushBuffers();
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposes every mapped stream but leaves the map filled; IsDisposed is set
            // afterwards.
            foreach (var s in this.StreamMap.Values)
            {
                s.Dispose();
            }

            this.IsDisposed = true;
        }

        #endregion
    }
}
