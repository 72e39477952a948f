using EVTARA.FIT.DotNetCommons.Native;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;

namespace InterProcCom
{
  /// <summary>
  /// Links processes in the same session through hidden windows titled with the shared GUID plus
  /// the network name. Peers find each other by that title and exchange WM_COPYDATA messages.
  /// </summary>
  public class ComNode : IDisposable
  {
    /// <summary>
    /// Prefix of every node's window title. Nodes using different values never find each other in
    /// Connect.
    /// </summary>
    public static readonly Guid ComNodeGuid = new Guid("BEF97902-3EA6-4339-84C8-B8CB9199500A");
    //// Registered like IPC_PING, so every process in the session gets the same value.
    private static readonly int IPC_MESSAGE = (int)Win32.RegisterWindowMessage("IPC_MESSAGE");
    private NativeWindowImpl m_nativeWindow = null;
    /// <summary>
    /// RegisterWindowMessage returns the same value for the same string in every process, so all
    /// peers agree on the ping message.
    /// </summary>
    private uint IPC_PING = Win32.RegisterWindowMessage("IPC_PING");
    /// <summary>
    /// Raised from the window procedure with the deserialized user object.
    /// </summary>
    public event Action<object> MessageReceived;

    #region Private data members
    private ObservableCollection<ComNodeInfo> m_connections; //// ComNode's known connections (to other ComNode instances)
    private Dictionary<IntPtr, ComNodeInfo> m_hwndMap; //// ComNode's connections mapped by native window handle (Hwnd)
    private Dictionary<string, ComNodeInfo> m_nameMap; //// ComNode's connections mapped by application (instance) name
    private string m_nativeWindowName = null;
    #endregion

    #region Constructors
    public ComNode(string networkName)
    {
      NetworkName = networkName;
      // Only nodes built with the same network name get the same title and so see each other.
      m_nativeWindowName = ComNodeGuid.ToString();
      if (!String.IsNullOrEmpty(NetworkName))
        m_nativeWindowName += " " + NetworkName;

      // Created before the message filter calls below, which need its handle.
      m_nativeWindow = new NativeWindowImpl(true, m_nativeWindowName);

      m_nativeWindow.WndProcCallback = new WndProc(WndProc);

      m_hwndMap = new Dictionary<IntPtr, ComNodeInfo>();
      m_nameMap = new Dictionary<string, ComNodeInfo>();
      m_connections = new ObservableCollection<ComNodeInfo>();

      Connections = new ReadOnlyObservableCollection<ComNodeInfo>(m_connections);

      Process proc = Process.GetCurrentProcess();
      OwnerProcID = proc.Id;
      OwnerProcName = proc.ProcessName;

      var osVersion = System.Environment.OSVersion;
      // ChangeWindowMessageFilterEx exists from Windows 7 (version 6.1) on. It lets the ping and
      // WM_COPYDATA reach this window from processes at a lower integrity level.
      if (osVersion.Version.Major > 6 || (osVersion.Version.Major == 6 && osVersion.Version.Minor >= 1)) {
        var changeFilterInfo = new CHANGEFILTERSTRUCT();
        changeFilterInfo.size = (uint)Marshal.SizeOf(changeFilterInfo);
        changeFilterInfo.info = MessageFilterInfo.None;
        ComNode.ChangeWindowMessageFilterEx(Hwnd, IPC_PING, ChangeWindowMessageFilterExAction.Allow, ref changeFilterInfo);
        Marshal.GetLastWin32Error();
        ComNode.ChangeWindowMessageFilterEx(Hwnd, Win32.WM_COPYDATA, ChangeWindowMessageFilterExAction.Allow, ref changeFilterInfo);
        Marshal.GetLastWin32Error();
      }
    }
    public ComNode()
      : this(null)
    {

    }
    #endregion Constructors

    #region Private methods

    private void AddConnection(ComNodeInfo node)
    {
      // Keyed by window handle, so a repeated info from the same window is ignored and Connections
      // never lists it twice.
      if (!m_hwndMap.ContainsKey(node.Hwnd))
      {
        m_hwndMap[node.Hwnd] = node;
        m_connections.Add(node);
      }
    }

    private void RemoveConnection(IntPtr hwnd)
    {
      if (m_hwndMap.ContainsKey(hwnd))
      {
        m_hwndMap.Remove(hwnd);
        // The observable collection has no key, so the entry is found by a linear search.
        int removeAt = -1;
        for (int i = 0; i < m_connections.Count; i++)
        {
          if (m_connections[i].Hwnd == hwnd)
          {
            removeAt = i;
            break;
          }
        }
        if (removeAt >= 0) m_connections.RemoveAt(removeAt);
      }
    }

    private void WndProc(ref Message m)
    {
      // In a ping, WParam 1 asks for this node's info and -1 announces that the sender is leaving.
      // LParam carries the sender's handle, and pings carrying our own handle are ignored.
      if ((m.Msg == IPC_PING) && (m.LParam != Hwnd))
      {
        int ping = m.WParam.ToInt32();

        switch (ping)
        {
          case 1:
            {
              SendMyInfo(m.LParam);
              // Only an unknown sender is pinged back, so the exchange ends after one round each
              // way instead of looping.
              if (!m_hwndMap.ContainsKey(m.LParam))
                Ping(m.LParam);
            }
            break;
          case -1:
            {
              RemoveConnection(m.LParam);
              break;
            }
        }
      }
      else if (m.Msg == Win32.WM_COPYDATA)
      {
        COPYDATASTRUCT copyData = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
        // dwData tags ComNode traffic, and any other WM_COPYDATA sent to this window is ignored.
        if (copyData.dwData.ToInt32() == IPC_MESSAGE)
        {
          byte[] buffer = new byte[copyData.cbData];
          Marshal.Copy(copyData.lpData, buffer, 0, copyData.cbData);
          // There are two serialized layers: the Datagram, and then its Data, which holds either a
          // ComNodeInfo or the user's object.
          Datagram datagram = (Datagram)FromBytes(buffer);
          switch (datagram.MessageType)
          {
            case MessageType.ComNodeInfo:
              {
                ComNodeInfo comNodeInfo = (ComNodeInfo)FromBytes(datagram.Data);
                AddConnection(comNodeInfo);
                break;
              }
            case MessageType.UserData:
              {
                // Copied to a local, so a handler removed on another thread between the check and
                // the call cannot leave a null to invoke.
                Action<object> msgReceived = MessageReceived;
                if (msgReceived != null)
                  msgReceived(FromBytes(datagram.Data));
                break;
              }
          }
        } 
      }
    }

    private void SendMyInfo(IntPtr receiver)
    {
      Datagram datagram = new Datagram();
      datagram.MessageType = MessageType.ComNodeInfo;
      datagram.Sender = Hwnd;
      datagram.Receiver = receiver;
      ComNodeInfo comNodeInfo = new ComNodeInfo(Hwnd, NetworkName, OwnerProcID, OwnerProcName);
      datagram.Data = GetBytes(comNodeInfo);
      //// Technically this entire process could be shortened to 1 call GetBytes(Datagram datagram), but for the purposes of limiting size of each message, the data and the Datagram struct are being sent seperately.
      SendData(receiver, GetBytes(datagram), 1000);
    }
    #endregion

    #region Static methods
    /// <summary>
    /// MemoryStream.ToArray still works after the stream is disposed, so the bytes can be read
    /// after Dispose.
    /// </summary>
    private static byte[] GetBytes(object data)
    {
      BinaryFormatter bf = new BinaryFormatter();
      MemoryStream ms = new MemoryStream();
      bf.Serialize(ms, data);
      ms.Dispose();
      return ms.ToArray();
    }
    private static object FromBytes(byte[] bytes)
    {
      MemoryStream ms = new MemoryStream(bytes);
      BinaryFormatter bf = new BinaryFormatter();
      // Limits which types the formatter will create from incoming bytes.
      bf.Binder = new ComNodeBinder();
      return bf.Deserialize(ms);
    }

    /// <summary>
    /// Reads back only what ComNodes send: a Datagram, a ComNodeInfo and the types of their members. User data is
    /// text (SingletonAppHelper's requests), which the formatter reads without binding a type, or a log4net
    /// LoggingEvent (IPCAppender's), made of log4net's types; any other type throws.
    /// </summary>
    private class ComNodeBinder : SerializationBinder
    {
      /// <summary>
      /// Matched by full name and simple assembly name only, so a different assembly version still
      /// binds.
      /// </summary>
      private static readonly Type[] s_types = { typeof(Datagram), typeof(ComNodeInfo), typeof(MessageType), typeof(IntPtr) };

      public override Type BindToType(string assemblyName, string typeName)
      {
        foreach (Type type in s_types)
        {
          if (type.FullName == typeName && type.Assembly.GetName().Name == new AssemblyName(assemblyName).Name)
            return type;
        }
        // The true argument makes an unloadable log4net type throw instead of returning null.
        if (new AssemblyName(assemblyName).Name == "log4net")
          return Type.GetType(typeName + ", " + assemblyName, true);
        throw new SerializationException("Unexpected type in a ComNode message: " + typeName);
      }
    }
    /// <summary>
    /// Returns false on failure, on timeout, or when the receiver is hung (SMTO_ABORTIFHUNG).
    /// </summary>
    private static bool SendData(IntPtr receiver, byte[] data, int timeOutMS)
    {
      COPYDATASTRUCT cData = new COPYDATASTRUCT();
      cData.cbData = data.Length; //// Number of bytes in the data passed in
      cData.dwData = new IntPtr(IPC_MESSAGE); //// Same IPC_MESSAGE for all messages passed between ComNodes.

      // WM_COPYDATA carries a pointer, so the bytes must sit in unmanaged memory for the duration
      // of the call.
      IntPtr pData = Marshal.AllocCoTaskMem(data.Length); //// Allocate a pointer to the number of bytes of data
      Marshal.Copy(data, 0, pData, data.Length); //// Copy the byte array over to unmanaged memory so it is marshalled correctly.
      cData.lpData = pData; //// Set the data to be passed to the receiving process.
      IntPtr result = IntPtr.Zero; //// Result returned by the receiving window.

      bool sendResult = Win32.SendMessageTimeout(receiver, Win32.WM_COPYDATA, 0, ref cData, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, (uint)timeOutMS, out result) != 0;

      // The send is synchronous, so the buffer is no longer used by this call once it has
      // returned.
      Marshal.FreeCoTaskMem(pData); //// Clean up allocated memory
      return sendResult;
    }
    #endregion Static methods

    #region Public methods
    /// <summary>
    /// A null receiver returns false. After a failed send, the receiver is dropped only when its
    /// process is gone or its ID now names another process, so a timeout to a live peer keeps it.
    /// </summary>
    public bool SendMessage(ComNodeInfo receiver, object message, int timeOutMS)
    {
      if (receiver != null)
      {
        Datagram datagram = new Datagram();
        datagram.Sender = Hwnd;
        datagram.Receiver = receiver.Hwnd;
        datagram.MessageType = MessageType.UserData;
        datagram.Data = GetBytes(message);

        bool result = SendData(receiver.Hwnd, GetBytes(datagram), timeOutMS); //// No need to return whether process timed out

        if (!result)
        {
          bool removeFromConnections = false;
          try
          {
            // Process IDs are reused, so a different name under the same ID means the original
            // process has exited.
            if (Process.GetProcessById(receiver.OwnerProcID).ProcessName != receiver.OwnerProcName)
              removeFromConnections = true;
          }
          catch
          {
            removeFromConnections = true; //// Process doesn't exist with that ID, remove process from connected ComNodes
          }
          if (removeFromConnections)
            RemoveConnection(receiver.Hwnd);
        }

        return result;
      }
      return false;
    }

    public bool SendMessage(ComNodeInfo receiver, object message)
    {
      return SendMessage(receiver, message, 1000);
    }

    /// <summary>
    /// Pings every other window with this node's title, and each peer replies with its ComNodeInfo,
    /// which fills Connections.
    /// </summary>
    public void Connect()
    {
      List<IntPtr> otherComNodes = new List<IntPtr>();
      User32.EnumWindows(delegate(IntPtr hwnd, IntPtr lparam)
          {
            if (hwnd == Hwnd)
              return true; //// Skip over this ComNode
            // The +1 leaves room for the terminating null that GetWindowText writes.
            System.Text.StringBuilder sb = new System.Text.StringBuilder(User32.GetWindowTextLength(hwnd) + 1);
            User32.GetWindowText(hwnd, sb, sb.Capacity);
            if (sb.ToString().Trim() == m_nativeWindowName)
              otherComNodes.Add(hwnd); //// This window handle is another ComNode
            return true;
          }, IntPtr.Zero);

      foreach (IntPtr other in otherComNodes)
        Ping(other);
    }

    private void Ping(IntPtr hwnd)
    {
      IntPtr result = IntPtr.Zero;
      Win32.SendMessageTimeout(hwnd, IPC_PING, new IntPtr(1), Hwnd, SendMessageTimeoutFlags.SMTO_NORMAL, 1000, out result);
    }

    public void Disconnect()
    {
      foreach (ComNodeInfo node in m_connections)
        Win32.PostMessage(node.Hwnd, IPC_PING, new IntPtr(-1), Hwnd);
      m_connections.Clear();
      m_hwndMap.Clear();
    }
    #endregion

    #region ComNode Networking Info (Static and Instance properties/methods)
    /// <summary>
    /// HWND of this ComNode
    /// </summary>
    public IntPtr Hwnd
    {
      get { return m_nativeWindow.Handle; }
    }
    /// <summary>
    /// Name of this ComNode
    /// </summary>
    public string NetworkName { get; private set; }
    /// <summary>
    /// Process/app ID for this ComNode
    /// </summary>
    public int OwnerProcID { get; private set; }
    /// <summary>
    /// Name of process/app
    /// </summary>
    public string OwnerProcName { get; private set; }
    #endregion ComNode Networking Info

    #region Interfaces
    /// <summary>
    /// List of all known ComNode connections in ComNetwork
    /// </summary>
    public ReadOnlyObservableCollection<ComNodeInfo> Connections { get; private set; }

    /// <summary>
    /// Returns ComNodeInfo of this instance of connected ComNode (see m_hwndMap verssus m_nameMap), useful in GUI contexts.
    /// </summary>
    /// <param name="hwnd">HWND to lookup.</param>
    /// <returns>ComNodeInfo if found, otherwise returns null if not found.</returns>
    public ComNodeInfo MyConnection(IntPtr hwnd)
    {
      if (m_hwndMap.ContainsKey(hwnd))
        return m_hwndMap[hwnd];
      return null;
    }
    #endregion Interfaces

    /// <summary>
    /// Disconnect runs first because the leave ping carries this window's handle, which must still
    /// be valid.
    /// </summary>
    public void Dispose()
    {
      Disconnect();
      m_nativeWindow.Dispose();
    }
    #region Native methods
    private enum ChangeWindowMessageFilterExAction : uint { Reset = 0, Allow = 1, DisAllow = 2 };

    private enum MessageFilterInfo : uint { None = 0, AlreadyAllowed = 1, AlreadyDisAllowed = 2, AllowedHigher = 3 };

    /// <summary>
    /// The size field must hold the struct's size as measured by Marshal.SizeOf before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct CHANGEFILTERSTRUCT
    {

      public uint size;
      public MessageFilterInfo info;
    };

    [DllImport("user32.dll", EntryPoint = "ChangeWindowMessageFilterEx", SetLastError = true)]
    static extern bool ChangeWindowMessageFilterEx(IntPtr hWnd, uint msg, ChangeWindowMessageFilterExAction action, ref CHANGEFILTERSTRUCT changeInfo);

    #endregion Native methods
  } //// End class ComNode

} //// End namespace InterProcCom
