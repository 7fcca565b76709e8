/*
 * Reads at most a fixed number of bytes from a wrapped stream, optionally after skipping an
 * offset; a length of -1 removes the limit. A failed or short skip is stored and thrown on the
 * first read. Close closes the source only when the constructor asked for it.
 */
using Support;

namespace Asn1Codec{
	internal class LimitedStream:StreamAdapter{
		private StreamAdapter source;
		private long remaining;
		private System.IO.IOException skipError;
		internal LimitedStream(StreamAdapter stream, long offset, long length): this(stream,offset,length,true){
		}
		private bool closeSource = true;
		internal LimitedStream(StreamAdapter stream, long offset, long length, bool closeSourceOnClose):base(){
			Asn1Codec.LimitedStream self = this;
			self.source = stream;
			try{
				if(stream.Skip(offset) != offset)
					self.skipError = new System.IO.IOException();
			}
			catch(System.IO.IOException ex){
				self.skipError = ex;
			}
			remaining = length;
			closeSource = closeSourceOnClose;			
		}
		internal LimitedStream(StreamAdapter stream, long length):base(){
			Asn1Codec.LimitedStream self = this;
			self.source = stream;
			remaining = length;
		}

		public override int Read(byte[] target,int offset, int length){
			Asn1Codec.LimitedStream self = this;
			// Clamp to the room left in target. The result is the number of bytes copied, which is
			// 0 once the limit has been reached.
			if(offset+length>target.Length) length = target.Length - offset;
			int count = 0;
			for(; count < length; count++){
				int value = ReadByte();
				if(value == -1) break;
				target[offset++] = (byte)value;
			}
			return count;
		}
		public override int ReadByte(){
			if(skipError != null) throw skipError;
			Asn1Codec.LimitedStream self = this;
			if(remaining==-1) return self.source.ReadByte();
			if(remaining > 0){
				self.remaining --;
				return self.source.ReadByte();
			}
			return -1;
		}

		public override void Close(){
			Asn1Codec.LimitedStream self = this;
			if(closeSource)
				self.source.Close();
		}
	}
}
