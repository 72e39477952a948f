/*
 * Describes one ComNode peer, its window handle, network name and owning process, and is
 * serialized between processes.
 */
using System;

namespace InterProcCom
{
  [Serializable]
  public class ComNodeInfo : IEquatable<ComNodeInfo>
  {
    public ComNodeInfo() { }

    public ComNodeInfo(IntPtr hwnd, string networkName, int procID, string procName)
    {
      Hwnd = hwnd;
      NetworkName = networkName;
      OwnerProcID = procID;
      OwnerProcName = procName;
    }

    public IntPtr Hwnd { get; set; }
    public string NetworkName { get; set; }
    public int OwnerProcID { get; set; }
    public string OwnerProcName { get; set; }

    public bool Equals(ComNodeInfo other)
    {
      // Compares only Hwnd, so name and process fields are ignored, and a null other gives false.
      return ((other != null) && (other.Hwnd == Hwnd));
    }
  }
}
