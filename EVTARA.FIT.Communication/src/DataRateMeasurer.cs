/*
 * Measures the throughput of a byte message stream. Each received array adds its length to a
 * counter, and a 100 ms timer moves that counter into a list of samples. StartSampling resets the
 * counter and the list and starts the timer, and StopSampling halts it. SaveData stops sampling,
 * writes the samples as CSV with per-interval rates, then clears the list. One lock is shared by
 * the message handler, the timer callback and start/stop, so counting and sampling never
 * interleave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Communication
{
    public class DataRateMeasurer : IDisposable
    {
        private IMessageStream<byte[]> _byteStream;
        private System.Timers.Timer _samplingTimer;
        private int _curByteCount;
        private int _samplingStartTime;
        private bool _isSampling;
        /// <summary>
        /// Each entry is {milliseconds since StartSampling, bytes received since the previous
        /// tick}.
        /// </summary>
        private List<int[]> _sampleData;

        object _lock = new object();

        public DataRateMeasurer(IMessageStream<byte[]> byteStream)
        {
            if (byteStream == null)
                throw new ArgumentNullException("byteStream");

            _byteStream = byteStream;
            _byteStream.MessageReceived += new EventHandler<byte[]>(byteStream_MessageReceived);

            // Elapsed fires on a thread-pool thread, which is why the callback takes the same lock
            // as the message handler.
            _samplingTimer = new System.Timers.Timer(100);
            _samplingTimer.Elapsed += new ElapsedEventHandler(samplingTimer_Elapsed);

            _sampleData = new List<int[]>(100);
        }

        public IMessageStream<byte[]> ByteStream
        {
            get { return _byteStream; }
        }

        public void StartSampling()
        {
            lock (_lock)
            {
                _curByteCount = 0;
                // Sample times are measured from this TickCount value.
                _samplingStartTime = Environment.TickCount;
                _isSampling = true;

                _sampleData.Clear();
                _samplingTimer.Start();
            }
        }

        public void StopSampling()
        {
            lock (_lock)
            {
                _isSampling = false;
                _samplingTimer.Stop();
            }
        }

        public void SaveData(string outputFile)
        {
            StopSampling();

            using (FileStream fs = File.Open(outputFile, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    sw.WriteLine("Elapsed Time, Delta Time, Bytes Sampled, Data Rate");

                    int prevTime = 0;
                    foreach (var sample in _sampleData)
                    {
                        int elapsedTime = sample[0];
                        // The first row's delta is its full elapsed time because prevTime starts
                        // at 0. For example, samples at 101 and 203 ms give deltas of 101 and 102.
                        int deltaTime = elapsedTime - prevTime;
                        prevTime = elapsedTime;

                        int byteCount = sample[1];
                        // The rate is in bytes per millisecond: 5000 bytes over 102 ms prints
                        // 49.0. Because the division is done in double, a zero delta prints
                        // infinity or NaN instead of throwing.
                        double dataRate = byteCount / (double)(deltaTime);
                        sw.WriteLine("{0}, {1}, {2}, {3:f1}", elapsedTime, deltaTime, byteCount, dataRate);
                    }
                }
            }

            // The list is cleared only after a successful write. If opening the file throws, the
            // samples remain, and a second call writes just the header.
            _sampleData.Clear();
        }

        public void Dispose()
        {
            if (_byteStream != null)
            {
                // A fresh delegate removes the handler because delegates with the same target and
                // method compare equal.
                _byteStream.MessageReceived -= new EventHandler<byte[]>(byteStream_MessageReceived);
                _byteStream = null;
            }
        }

        #region Private implementation
        private void byteStream_MessageReceived(object sender, byte[] data)
        {
            lock (_lock)
            {
                if (!_isSampling)
                    return;

                // Bytes that arrive while sampling is stopped are discarded, not carried into the
                // next session.
                _curByteCount += data.Length;
            }
        }

        private void samplingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int elapsedTime, byteCount;
            lock (_lock)
            {
                // A tick that runs after StopSampling adds nothing, so SaveData can write the list.
                if (!_isSampling) { return; }
                elapsedTime = Environment.TickCount - _samplingStartTime;
                byteCount = _curByteCount;
                // Resetting the counter makes each sample count only the bytes since the previous
                // tick.
                _curByteCount = 0;
                _sampleData.Add(new [] { elapsedTime, byteCount });
            }
        }
        #endregion
    }
}
