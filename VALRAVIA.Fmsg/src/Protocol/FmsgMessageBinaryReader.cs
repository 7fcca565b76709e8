using System;
using System.IO;
using System.Text;

namespace VALRAVIA.Fmsg.Protocol
{
    /// <summary>
    /// Reads the frames written by <see cref="FmsgMessageSerializer"/> from a stream whose reads return what is buffered.
    /// Bytes of an incomplete frame are kept until the rest arrives.
    /// </summary>
    public class FmsgMessageBinaryReader
    {
        readonly Stream _Stream;
        readonly byte[] _Chunk = new byte[16384];
        byte[] _Pending = new byte[0];

        public FmsgMessageBinaryReader(Stream stream)
        {
            _Stream = stream;
        }

        /// <summary>
        /// Returns the next message, or null while no whole frame is buffered.
        /// </summary>
        public FmsgMessage ReadMessage()
        {
            int read;
            while ((read = _Stream.Read(_Chunk, 0, _Chunk.Length)) > 0)
            {
                var joined = new byte[_Pending.Length + read];
                Buffer.BlockCopy(_Pending, 0, joined, 0, _Pending.Length);
                Buffer.BlockCopy(_Chunk, 0, joined, _Pending.Length, read);
                _Pending = joined;
            }

            if (_Pending.Length < 4)
            {
                return null;
            }

            var frameLength = ReadInt32(0);
            if (_Pending.Length < 4 + frameLength)
            {
                return null;
            }

            var typeLength = ReadInt32(4);
            var messageType = Encoding.UTF8.GetString(_Pending, 8, typeLength);
            var data = new byte[frameLength - 4 - typeLength];
            Buffer.BlockCopy(_Pending, 8 + typeLength, data, 0, data.Length);

            var rest = new byte[_Pending.Length - 4 - frameLength];
            Buffer.BlockCopy(_Pending, 4 + frameLength, rest, 0, rest.Length);
            _Pending = rest;

            return new FmsgMessage(messageType, data);
        }

        int ReadInt32(int offset) => _Pending[offset] | _Pending[offset + 1] << 8 | _Pending[offset + 2] << 16 | _Pending[offset + 3] << 24;
    }
}
