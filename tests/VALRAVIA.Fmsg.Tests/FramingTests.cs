using System.Linq;
using VALRAVIA.Fmsg.Protocol;
using Xunit;

namespace VALRAVIA.Fmsg.Tests
{
    public class FramingTests
    {
        readonly SynchronizedMemoryStream _Stream = new SynchronizedMemoryStream();
        readonly FmsgMessageBinaryReader _Reader;

        public FramingTests()
        {
            _Reader = new FmsgMessageBinaryReader(_Stream);
        }

        static byte[] Frame(string type, params byte[] data) => FmsgMessageSerializer.Serialize(new FmsgMessage(type, data));

        [Fact]
        public void TwoFramesInOneChunkAreReadInOrder()
        {
            _Stream.Write(Frame("A.One", 1, 2).Concat(Frame("B.Twö")).ToArray());

            var first = _Reader.ReadMessage();
            var second = _Reader.ReadMessage();

            Assert.Equal("A.One", first.MessageType);
            Assert.Equal(new byte[] {1, 2}, first.Data);
            Assert.Equal("B.Twö", second.MessageType);
            Assert.Empty(second.Data);
            Assert.Null(_Reader.ReadMessage());
        }

        [Fact]
        public void FrameSplitAcrossReadsIsKeptUntilComplete()
        {
            var frame = Frame("Split", 7, 8, 9);

            _Stream.Write(frame.Take(2).ToArray());
            Assert.Null(_Reader.ReadMessage());
            _Stream.Write(frame.Skip(2).Take(9).ToArray());
            Assert.Null(_Reader.ReadMessage());
            _Stream.Write(frame.Skip(11).ToArray());

            var message = _Reader.ReadMessage();
            Assert.Equal("Split", message.MessageType);
            Assert.Equal(new byte[] {7, 8, 9}, message.Data);
            Assert.Null(_Reader.ReadMessage());
        }
    }
}
