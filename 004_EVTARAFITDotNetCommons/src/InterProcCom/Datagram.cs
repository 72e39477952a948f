using System;

namespace InterProcCom
{
  enum MessageType
  {
    ComNodeInfo,
    UserData
  }

  [Serializable]
  struct Datagram
  {
    public IntPtr Sender {get; set;}
    public IntPtr Receiver { get; set; }
    public MessageType MessageType { get; set; }
    public byte[] Data { get; set; }
  }
}
