/*
 * Scans a byte stream for a boundary marker and hands out the data before it. Each marker is
 * signalled by the return value -2, and the end of input by -1. Bytes come from the wrapped source
 * into one buffer, and FindBoundary records where the next marker starts. ReadByte and Read serve
 * bytes from that buffer, stop at the marker, then step over it and search again. RefillBuffer and
 * GrowBuffer move the unread tail to the front before reading more, and each caller searches again
 * after them. A read failure is stored and thrown by the next Read or ReadByte call.
 */
using System;
using Support;

namespace Asn1Codec{
	internal class BoundaryReader:StreamAdapter{
		private StreamAdapter source;
		private byte[] boundaryBytes;
		private const int BufferSize = 20000;
		private int totalRead;
		/// <summary>
		/// position is the next unread byte and dataEnd ends the valid data. searchLimit is the
		/// first position at which a whole boundary no longer fits before dataEnd, so reading at or
		/// past it needs more data first.
		/// </summary>
		private int position;
		private int searchLimit;
		private int dataEnd;
		internal System.IO.IOException readError;
		private bool boundaryFound;
		private bool requireBoundaryEnd;
		private bool hasMoreData = true;
		private int bufferCapacity = 20000;
		/// <summary>
		/// boundaryIndex is where the next match starts, or dataEnd + 1 when there is none. With
		/// these starting values, the first ReadByte finds position 0 at or past searchLimit 0, so
		/// it fills the buffer before returning anything.
		/// </summary>
		private int boundaryIndex = 20001;
		private byte[] buffer = new byte[Asn1Codec.BoundaryReader.BufferSize];
		internal BoundaryReader(StreamAdapter stream, byte[] boundary):base(){
			Asn1Codec.BoundaryReader self = this;
			self.source = stream;
			self.boundaryBytes = boundary;
		}
		private void FindBoundary(){
			// For example, dataEnd 100 and a 10-byte boundary give searchLimit 91.
			searchLimit = dataEnd - boundaryBytes.Length + 1;
			int index = position;
			while(true){
				index = Asn1Codec.ByteBuffer.IndexOf(buffer,boundaryBytes,index,dataEnd); 
				// When requireBoundaryEnd is set, a match counts only if the next byte is '-', CR,
				// LF, space or tab. A match at the very end of the valid data is accepted without that
				// check.
				if(!requireBoundaryEnd || index == -1 || dataEnd <= index+boundaryBytes.Length) break;
				var next = buffer[index+boundaryBytes.Length];
				if(next==(byte)'-' || next == (byte)'\r' || next == (byte)'\n' || next == (byte)' ' || next == (byte)'\t') break;
				index+=boundaryBytes.Length;
			}
			boundaryIndex = (index != -1 ? index : dataEnd + 1);
		}

		public void SetRequireBoundaryEnd(bool value){
			Asn1Codec.BoundaryReader self = this;
			self.requireBoundaryEnd = value;
		}
		internal void SetBoundary(byte[] boundary){
			Asn1Codec.BoundaryReader self = this;
			self.boundaryFound = false;
			// Refill first when the new boundary could not fit in the unread data.
			if(position+boundary.Length>dataEnd){ 
				RefillBuffer();
			}
			boundaryBytes = boundary;
			FindBoundary();
		}
		private void RefillBuffer(){
			Asn1Codec.BoundaryReader self = this;
			int remainingBytes = dataEnd - position;
			// The unread tail moves to index 0 so that a boundary straddling the old end stays
			// whole; searchLimit shifts by the same amount.
			global::System.Array.Copy(buffer,position,buffer,0,remainingBytes);
			self.searchLimit -= position;
			self.position = 0;
			try{
				int count = source.Read(buffer,remainingBytes,bufferCapacity-remainingBytes);
				// A count of -1 is taken as end of input: it adds no bytes and turns hasMoreData
				// false.
				if(!(hasMoreData = ( count != -1 ))) count = 0;
				self.dataEnd = remainingBytes + count;
				self.totalRead += count;
			}
			catch(System.IO.IOException ex){
				self.readError = ex;
			}
		}
		private void GrowBuffer(int size){
			Asn1Codec.BoundaryReader self = this;
			int remainingBytes = dataEnd - position;
			byte[] oldBuffer = buffer;
			// The buffer is sized to the request: a Read of 30000 bytes with a 10-byte boundary
			// gives a 30010-byte buffer, which later refills keep using.
			buffer = new byte[bufferCapacity = size];
			global::System.Array.Copy(oldBuffer,position,buffer,0,remainingBytes);
			self.position = 0;
			try{
				int count = source.Read(buffer,remainingBytes,size-remainingBytes);
				if(!(hasMoreData = ( count != -1 ))) count = 0;
				self.dataEnd = remainingBytes + count;
				self.totalRead += count;
			}
			catch(System.IO.IOException ex){
				self.readError = ex;
			}
		}
		public override int ReadByte(){
			if(readError != null) throw readError;
			Asn1Codec.BoundaryReader self = this;
			// Once the source is spent, the buffered bytes are returned as they stand, without a
			// boundary check.
			if(!hasMoreData) 
				return self.position < self.dataEnd ? self.buffer[self.position++] : -1;
			// At a boundary, skip its bytes, search for the next one and report -2, so the caller
			// sees each boundary once.
			if(position == boundaryIndex){
				position += boundaryBytes.Length;
				FindBoundary();
				boundaryFound = true;
				return -2;
			}
			if(position >= searchLimit){ 
				RefillBuffer();
				FindBoundary();
				return ReadByte();
			}
			return self.buffer[self.position++];
		}
		public bool IsBoundaryFound(){
			return boundaryFound;
		}
		public override int Read(byte[] target,int offset, int length){
			if(readError != null) throw readError;
			Asn1Codec.BoundaryReader self = this;
			if(!hasMoreData) {
				int count = length < self.dataEnd - position ? length : self.dataEnd - position;
				if(count == 0) return -1;
				global::System.Array.Copy(buffer,position,target,offset,count);
				position+=count;
				return count;
			}
			if(position == boundaryIndex){
				position += boundaryBytes.Length;
				FindBoundary();
				boundaryFound = true;
				return -2;
			}
			// Stop short of a boundary inside the requested span: position 100, boundaryIndex 150
			// and length 1000 return 50 bytes, and the next call reports -2.
			if(position + length >= boundaryIndex && boundaryIndex < dataEnd){
				int count = boundaryIndex - position;
				global::System.Array.Copy(buffer,position,target,offset,count);
				self.position = boundaryIndex;
				return count;
			}
			// The request plus one boundary does not fit in the buffered data, so grow the buffer
			// and retry.
			if(position + length + boundaryBytes.Length > dataEnd){
				GrowBuffer(length + boundaryBytes.Length);
				FindBoundary();
				return Read(target,offset,length);
			}
			if(position + length > searchLimit){
				RefillBuffer();
				FindBoundary();
				return Read(target,offset,length);
			}
			global::System.Array.Copy(buffer,position,target,offset,length);
			position+=length;
			return length;
		}
		internal string ReadAllText(MimeHeaderEncoder encoder){
			byte[] chunk = new byte[BufferSize];
			ByteBuffer data = new ByteBuffer();
			try{
				int count;
				// Loops until Read goes negative, which is -1 at the end or -2 at a boundary, so
				// the text covers only the data up to the next boundary.
				while((count = Read(chunk)) >= 0){
					data.Append(chunk,0,count);
				}
				return encoder.GetStringFromBytes(data.ToArray());
			}
			catch(System.IO.IOException ex){
				throw new MailException(ex);
			}
		}
		internal byte[] ReadAllBytes(){
			byte[] chunk = new byte[BufferSize];
			ByteBuffer data = new ByteBuffer();
			try{
				int count;
				// Same loop as ReadAllText, keeping the raw bytes.
				while((count = Read(chunk)) >= 0){
					data.Append(chunk,0,count);
				}
				return data.ToArray();
			}
			catch(System.IO.IOException ex){
				throw new MailException(ex);
			}
		}
		internal long GetPosition(){
			Asn1Codec.BoundaryReader self = this;
			// Bytes consumed from the source: totalRead 5000, dataEnd 5000 and position 1200 give
			// 1200.
			return self.totalRead - (self.dataEnd - self.position);
		}
		internal long GetTotalRead(){
			return totalRead;
		}
		internal bool ReadToBoundary(){
			byte[] chunk = new byte[BufferSize];
			int result;
			try{
				int count;
				do{
					count = Read(chunk);
				}while((result = count) >= 0);
			}
			catch(System.IO.IOException){
				throw new MailException(305,"Could not read file.");
			}
			// True when reading stopped at a boundary rather than at the end of input.
			return result==-2;
		}

		public override void Close(){
			source.Close();
		}
	}
}
