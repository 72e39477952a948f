/*
 * Envelope passed between ComNodes, with sender and receiver handles, message kind and serialized
 * payload bytes.
 */
using System;

namespace InterProcCom
{
  [Serializable]
  struct Datagram
  {
    public IntPtr Sender {get; set;}
    public IntPtr Receiver { get; set; }
    public MessageType MessageType { get; set; }
    public byte[] Data { get; set; }
  }
}
