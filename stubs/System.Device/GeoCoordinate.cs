// Stand-in for System.Device.Location.GeoCoordinate, GeoPosition<T> and
// GeoPositionChangedEventArgs<T> (System.Device.dll), which Mono lacks.
using System;

namespace System.Device.Location
{
    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        private GeoCoordinate()
        {
            Latitude = double.NaN;
            Longitude = double.NaN;
        }

        /// <summary>
        /// This stub accepts any value. The System.Device class throws ArgumentOutOfRangeException
        /// for a latitude outside -90 to 90 or a longitude outside -180 to 180.
        /// </summary>
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }

        public bool Equals(GeoCoordinate other)
        {
            if (other == null) return false;
            if (IsUnknown || other.IsUnknown) return IsUnknown && other.IsUnknown;
            return Latitude == other.Latitude && Longitude == other.Longitude;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeoCoordinate);
        }

        public override int GetHashCode()
        {
            return Latitude.GetHashCode() ^ Longitude.GetHashCode();
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T position)
        {
            Location = position;
        }

        public T Location { get; private set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position)
        {
            Position = position;
        }

        public GeoPosition<T> Position { get; private set; }
    }
}
