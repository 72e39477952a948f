/*
 * Keeps the last known location from one watcher shared by the process. Start begins watching
 * once, and its handler stores each known position or clears it when unknown. Until a position
 * arrives, HasLocation is false.
 */
using System.Device.Location;

namespace EVTARA.FIT.DotNetCommons
{
	public class GPSWatcher
	{
		static GeoCoordinateWatcher _Watcher = new GeoCoordinateWatcher();
		static GeoCoordinate _currentCoordinate = null;
		static bool _Started = false;

		public static bool HasLocation
		{
			get { return _currentCoordinate is GeoCoordinate ? !_currentCoordinate.IsUnknown : false; }
		}

		public static double Latitude
		{
			// -1 is also a valid latitude, so check HasLocation first.
			get { return _currentCoordinate is GeoCoordinate ? _currentCoordinate.Latitude : -1; }
		}

		public static double Longitude
		{
			get { return _currentCoordinate is GeoCoordinate ? _currentCoordinate.Longitude : -1; }
		}

		public static void Start()
		{
			try
			{
				if (_Started) return;
				// true suppresses the permission prompt.
				_Watcher.Start(true);
				_Watcher.PositionChanged += (s, coord) =>
				{
					if (!coord.Position.Location.IsUnknown)
						_currentCoordinate = coord.Position.Location;
					else
						_currentCoordinate = null;
				};
				// If Start throws, this flag stays false, so a later call tries again.
				_Started = true;
			}
			catch { }
		}
	}
}
