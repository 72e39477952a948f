// Stand-in for the data stream of a WPD object (Windows Portable Devices API), seen by callers as
// System.Runtime.InteropServices.ComTypes.IStream: reads come from the object's file; writes are
// kept until Commit, which writes them to the target file.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace PortableDeviceApiLib
{
    internal sealed class TransferStream : IStream, ComTypes.IStream
    {
        private readonly string _target;
        private Stream _stream;

        /// <summary>
        /// Either a source to read from or a target file to write on commit.
        /// </summary>
        public TransferStream(string target, Stream source)
        {
            _target = target;
            _stream = source ?? new MemoryStream();
        }

        /// <summary>
        /// The source file is closed once its end is read.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int n = _stream == null ? 0 : _stream.Read(pv, 0, Math.Min(cb, pv.Length));
            if (n == 0 && _target == null && _stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, n);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            if (_target == null)
            {
                throw new COMException("Stream is read-only", unchecked((int)0x80030005));
            }
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Commit(int grfCommitFlags)
        {
            if (_target != null)
            {
                File.WriteAllBytes(_target, ((MemoryStream)_stream).ToArray());
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            throw new NotSupportedException();
        }

        public void Stat(out ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            throw new NotSupportedException();
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void SetSize(long libNewSize)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Clone(out ComTypes.IStream ppstm)
        {
            throw new NotSupportedException();
        }
    }
}
