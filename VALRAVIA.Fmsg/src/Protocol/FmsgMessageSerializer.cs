using System.IO;
using System.Text;

namespace VALRAVIA.Fmsg.Protocol
{
    /// <summary>
    /// Frame layout (integers little-endian): [int32 frame length][int32 type length][UTF-8 type name][payload].
    /// The frame length counts the bytes after itself.
    /// </summary>
    public static class FmsgMessageSerializer
    {
        public static byte[] Serialize(FmsgMessage message)
        {
            var type = Encoding.UTF8.GetBytes(message.MessageType ?? string.Empty);
            var data = message.Data ?? new byte[0];

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(4 + type.Length + data.Length);
                writer.Write(type.Length);
                writer.Write(type);
                writer.Write(data);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
