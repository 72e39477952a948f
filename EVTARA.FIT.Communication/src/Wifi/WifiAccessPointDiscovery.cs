/*
 * Watches the first wireless interface for networks appearing and disappearing by SSID. Start
 * triggers a scan; each ScanComplete or ScanFail notification runs OnScanComplete, which compares
 * the fresh network list with the last known SSID set, raises ItemRemoved and ItemArrived, stores
 * the new set, and restarts a 2-second timer whose Elapsed handler stops the timer and scans
 * again. Scanning thus cycles scan, notification, timer, scan until Stop. The known SSID set is
 * shared between the notification path and GetAvailableItems under _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using NativeWifi;

using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication.Wifi
{
  public class WifiAccessPointDiscovery : Discovery.IDiscovery<WifiAccessPoint>, IDisposable
  {
    private static ILogger Logger = LoggingService.GetLogger(typeof(WifiAccessPointDiscovery));

    /// <summary>
    /// Cached result of probing for an interface: null until first read, and any exception while
    /// probing counts as no support.
    /// </summary>
    private static bool? _MachineSupportsWifi = null;
    public static bool MachineSupportsWifi
    {
      get
      {
        if (_MachineSupportsWifi == null)
        {
          try
          {
            using (WlanClient client = new WlanClient())
            {
              _MachineSupportsWifi = client.Interfaces.FirstOrDefault() != null;
            }
          }
          catch
          {
            _MachineSupportsWifi = false;
          }
        }
        return _MachineSupportsWifi == true;
      }
    }

    private object _lock = new object();
    private System.Timers.Timer _pollTimer;
    private const int PollIntervalMs = 2000;
    /// <summary>
    /// Null until GetAvailableItems or a completed scan sets it; OnScanComplete treats null as
    /// empty, so without seeding every visible network is reported as arrived on the first scan.
    /// </summary>
    private ISet<string> _currentNetworks;

    private WlanClient _wlanClient;
    private WlanClient.WlanInterface _wlanIface;

    public WifiAccessPointDiscovery()
    {
      _pollTimer = new System.Timers.Timer(PollIntervalMs);
      _pollTimer.Elapsed += pollTimer_Elapsed;

      try
      {
        _wlanClient = new WlanClient();
        // Only the first interface is used; with none, Dispose releases the client, and an
        // exception here is only logged, so _wlanIface may stay null and later scans do nothing.
        _wlanIface = _wlanClient.Interfaces.FirstOrDefault();
        if (_wlanIface != null)
        {
          _wlanIface.WlanNotification += wlanIface_WlanNotification;
        }
        else
          Dispose();
      }
      catch (Exception ex)
      {
        Logger.Warn("Caught exception initializing WifiAccessPointDiscovery", ex);
      }
    }

    public void Start()
    {
      if (IsRunning)
        return;
      // IsRunning becomes true even without an interface, but then no scan runs and no events are
      // raised.
      IsRunning = true;
      if (_wlanIface != null)
      {
        try
        {
          _wlanIface.Scan();
        }
        catch
        {
          // A failing scan call ends discovery rather than retrying.
          Stop();
        }
      }
    }

    public bool IsRunning { get; private set; }

    public void Stop()
    {
      if (!IsRunning)
        return;
      IsRunning = false;
      _pollTimer.Stop();
    }

    public IEnumerable<WifiAccessPoint> GetAvailableItems()
    {
      var items = GetAvailableNetworks();
      lock (_lock)
      {
        // Seeds the known set only once, so networks returned by the first call are not later
        // reported as arrived; later calls leave the tracked set to OnScanComplete.
        if (_currentNetworks == null)
          _currentNetworks = new HashSet<string>(items.Select(n => n.SSID).Distinct());
      }
      return items;
    }

    public event EventHandler<WifiAccessPoint> ItemArrived;
    public event EventHandler<WifiAccessPoint> ItemRemoved;

    public void Dispose()
    {
      if (_wlanClient != null)
        ((IDisposable)_wlanClient).Dispose();
      if (_wlanIface != null)
      {
        _wlanIface.WlanNotification -= wlanIface_WlanNotification;
      }
    }

    void wlanIface_WlanNotification(NativeWifi.Wlan.WlanNotificationData notifyData)
    {
      // Notification codes are compared by their names as strings; a failed scan is handled like a
      // completed one, so polling continues.
      switch (notifyData.NotificationCode.ToString())
      {
        case "ScanComplete":
        case "ScanFail":
          OnScanComplete();
          break;
      }
    }

    private void pollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      // Stopped so the timer does not fire again while a scan is pending; OnScanComplete restarts
      // it.
      _pollTimer.Stop();
      if (_wlanIface != null)
      {
        try
        {
          _wlanIface.Scan();
        }
        catch
        {
          Stop();
        }
      }
    }

    private void OnScanComplete()
    {
      // Notifications after Stop are ignored and the timer is not restarted.
      if (!IsRunning)
        return;
      IEnumerable<string> oldNetworks = null;
      lock (_lock)
      {
        if (_currentNetworks != null)
          oldNetworks = _currentNetworks.ToArray();
        else
          oldNetworks = new string[0];
      }
      // Keys are SSIDs, which GetAvailableNetworks has already reduced to one entry each.
      var currentNetworks = GetAvailableNetworks().ToDictionary(n => n.SSID);

      var removedNetworks = oldNetworks.Except(currentNetworks.Keys).ToArray();
      var newNetworks = currentNetworks.Keys.Except(oldNetworks).ToArray();

      foreach (var removedNetwork in removedNetworks)
      {
        if (ItemRemoved != null)
          ItemRemoved(this, new WifiAccessPoint(removedNetwork, 0));
      }
      foreach (var newNetwork in newNetworks)
      {
        if (ItemArrived != null)
          ItemArrived(this, currentNetworks[newNetwork]);
      }
      lock (_lock)
      {
        _currentNetworks = new HashSet<string>(currentNetworks.Keys);
      }
      // Rechecked because an event handler above may have called Stop.
      if (IsRunning)
        _pollTimer.Start();
    }

    private static string GetStringForSSID(NativeWifi.Wlan.Dot11Ssid ssid)
    {
      // Only the first SSIDLength bytes are decoded, as ASCII.
      return Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
    }

    private IEnumerable<WifiAccessPoint> GetAvailableNetworks()
    {
      var networkList = new List<WifiAccessPoint>();
      if (_wlanIface != null)
      {
        try
        {
          foreach (var availNetwork in _wlanIface.GetAvailableNetworkList(0))
          {
            string ssid = GetStringForSSID(availNetwork.dot11Ssid);
            networkList.Add(new WifiAccessPoint(ssid, (int)availNetwork.wlanSignalQuality));
          }
        }
        catch (Exception ex)
        {
          // On failure the networks gathered so far are still returned.
          Logger.Warn("", ex);
        }
      }
      // Entries are ordered strongest first and then reduced to one per SSID.
      return networkList.OrderByDescending(n => n.SignalStrength).DistinctBy(n => n.SSID);
    }
  }
}
