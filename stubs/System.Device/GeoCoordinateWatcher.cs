// Stand-in for System.Device.Location.GeoCoordinateWatcher (System.Device.dll), which Mono lacks.
// The position is read from a setting: the environment variable SYSTEM_DEVICE_POSITION holding
// "latitude,longitude" (invariant culture), or, if that is unset, the first line of the file named
// by SYSTEM_DEVICE_POSITION_FILE in the same form. No setting, or one that can't be read, gives an
// unknown position. The setting is polled once a second after Start, and PositionChanged is raised
// on a timer thread whenever the position read differs from the last one reported.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace System.Device.Location
{
    public class GeoCoordinateWatcher
    {
        private const int PollIntervalMs = 1000;

        private readonly object _lock = new object();
        private Timer _timer;
        private GeoCoordinate _last;

        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        /// <summary>
        /// Starts reading the position; the first PositionChanged comes from the timer thread,
        /// as the real watcher reports asynchronously.
        /// </summary>
        public void Start(bool suppressPermissionPrompt)
        {
            lock (_lock)
            {
                if (_timer == null)
                    _timer = new Timer(Poll, null, 50, PollIntervalMs);
            }
        }

        private void Poll(object state)
        {
            GeoCoordinate current = ReadSetting();
            lock (_lock)
            {
                if (_last != null && _last.Equals(current))
                    return;
                _last = current;
            }

            EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> handler = PositionChanged;
            if (handler != null)
                handler(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(current)));
        }

        private static GeoCoordinate ReadSetting()
        {
            string text = Environment.GetEnvironmentVariable("SYSTEM_DEVICE_POSITION");
            if (string.IsNullOrEmpty(text))
            {
                string file = Environment.GetEnvironmentVariable("SYSTEM_DEVICE_POSITION_FILE");
                try
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        string[] lines = File.ReadAllLines(file);
                        text = lines.Length > 0 ? lines[0] : null;
                    }
                }
                catch (IOException)
                {
                    text = null;
                }
            }

            if (text != null)
            {
                string[] parts = text.Split(',');
                double lat, lon;
                if (parts.Length == 2
                    && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                    && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
                {
                    return new GeoCoordinate(lat, lon);
                }
            }
            return GeoCoordinate.Unknown;
        }
    }
}
