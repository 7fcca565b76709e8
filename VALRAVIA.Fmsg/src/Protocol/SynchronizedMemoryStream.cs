using System;
using System.IO;

namespace VALRAVIA.Fmsg.Protocol
{
    /// <summary>
    /// A thread-safe buffer: writes append at the end, reads consume from the front and return 0 when it is empty.
    /// </summary>
    public class SynchronizedMemoryStream : Stream
    {
        readonly object _Sync = new object();
        byte[] _Buffer = new byte[0];
        int _Offset;
        int _Count;

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length
        {
            get
            {
                lock (_Sync)
                {
                    return _Count;
                }
            }
        }

        public override long Position
        {
            get => 0;
            set => throw new NotSupportedException();
        }

        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_Sync)
            {
                if (_Offset + _Count + count > _Buffer.Length)
                {
                    var grown = new byte[Math.Max(_Count + count, _Buffer.Length * 2)];
                    Buffer.BlockCopy(_Buffer, _Offset, grown, 0, _Count);
                    _Buffer = grown;
                    _Offset = 0;
                }

                Buffer.BlockCopy(buffer, offset, _Buffer, _Offset + _Count, count);
                _Count += count;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_Sync)
            {
                var read = Math.Min(count, _Count);
                Buffer.BlockCopy(_Buffer, _Offset, buffer, offset, read);
                _Offset = read == _Count ? 0 : _Offset + read;
                _Count -= read;
                return read;
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
