/*
 * Describes one wireless network by SSID and signal strength, raising PropertyChanged only when
 * the strength actually changes; only code in the same assembly can update the strength.
 */
using System.ComponentModel;

using NativeWifi;

namespace EVTARA.FIT.Communication.Wifi
{
  public class WifiAccessPoint : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    private int _signalStrength;

    public WifiAccessPoint(string ssid, int signalStrength)
    {
      SSID = ssid;
      // This goes through the setter, but no handler can be attached yet, so nothing is raised.
      SignalStrength = signalStrength;
    }

    public string SSID { get; private set; }
    public int SignalStrength
    {
      get { return _signalStrength; }
      internal set
      {
        if (_signalStrength != value)
        {
          _signalStrength = value;
          NotifyPropertyChanged("SignalStrength");
        }
      }
    }

  }
}
