using System.IO;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// The request stream of an HTTP/2 connection (RFC 7540): sends the request headers (HPACK
	/// coded, without Huffman) and body as frames, parses the frames that come back and hands the
	/// response to the connection's host as events: 0 for each header (a name and value list),
	/// 1 at the end of the response headers, 2 for each DATA payload and 3 at the end of the
	/// stream. It answers SETTINGS and PING, and keeps both flow-control windows open.
	/// </summary>
	internal class Http2Stream
	{
		private const int DataType = 0;
		private const int HeadersType = 1;
		private const int PriorityType = 2;
		private const int RstStreamType = 3;
		private const int SettingsType = 4;
		private const int PushPromiseType = 5;
		private const int PingType = 6;
		private const int GoAwayType = 7;
		private const int WindowUpdateType = 8;
		private const int ContinuationType = 9;
		private const int FlagEndStream = 1;
		private const int FlagAck = 1;
		private const int FlagEndHeaders = 4;
		private const int FlagPadded = 8;
		private const int FlagPriority = 32;

		private Http2Connection connection;
		private int streamId;
		private int sendWindow;
		private int unacknowledged;
		private readonly MemoryStream received = new MemoryStream();
		private MemoryStream headerBlock;
		private int headerBlockStream;
		private bool headerBlockEndsStream;
		private bool headersDone;

		public Http2Stream(Http2Connection connection)
		{
			this.connection = connection;
			sendWindow = 65535;
		}

		/// <summary>
		/// The connection, or null once the stream has ended.
		/// </summary>
		public Http2Connection GetConnection()
		{
			return connection;
		}

		public void SetStreamId(int value)
		{
			streamId = value;
		}

		public int GetStreamId()
		{
			return streamId;
		}

		/// <summary>
		/// Sends the request headers, given as a list of names and values.
		/// </summary>
		public void Open(ObjectList headers, bool endStream)
		{
			HeaderTable table = connection.GetEncodeHeaderTable();
			string[] neverIndexed = connection.GetConnectionHeader().Length > 0 ? connection.GetConnectionHeader().ToLowerInvariant().Split(',') : new string[0];
			MemoryStream block = new MemoryStream();
			for (int i = 0; i + 1 < headers.GetCount(); i += 2)
			{
				string name = ((string) headers.GetItem(i)).ToLowerInvariant();
				string value = (string) headers.GetItem(i + 1);
				bool sensitive = false;
				foreach (string item in neverIndexed)
				{
					sensitive |= item.Trim() == name;
				}
				int index = table.Find(name, value);
				if (index > 0 && !sensitive)
				{
					HeaderTable.WriteInteger(block, index, 7, 0x80);
					continue;
				}
				if (sensitive)
				{
					HeaderTable.WriteInteger(block, index < 0 ? -index : 0, 4, 0x10);
				}
				else
				{
					HeaderTable.WriteInteger(block, index < 0 ? -index : 0, 6, 0x40);
					table.Add(name, value);
				}
				if (index >= 0)
				{
					HeaderTable.WriteString(block, name);
				}
				HeaderTable.WriteString(block, value);
			}
			byte[] bytes = block.ToArray();
			int maxFrame = connection.GetMaxFrameSize();
			int offset = 0;
			bool first = true;
			do
			{
				int count = bytes.Length - offset < maxFrame ? bytes.Length - offset : maxFrame;
				bool last = offset + count == bytes.Length;
				int flags = (last ? FlagEndHeaders : 0) | (first && endStream ? FlagEndStream : 0);
				connection.SendFrame(Http2FrameWriter.Frame(first ? HeadersType : ContinuationType, flags, streamId, bytes, offset, count));
				connection.LogFrame("Send HTTP/2 Frame type is " + (first ? "HeadersFrame" : "ContinuationFrame") + ".", "HTTP2");
				offset += count;
				first = false;
			}
			while (offset < bytes.Length);
		}

		/// <summary>
		/// Sends body bytes as DATA frames, waiting for window updates when the flow-control
		/// windows are used up.
		/// </summary>
		public void WriteData(byte[] buffer, int offset, int count, bool endStream)
		{
			do
			{
				while (count > 0 && connection != null && (sendWindow <= 0 || connection.ConnectionWindow <= 0))
				{
					connection.Close();
				}
				if (connection == null)
				{
					return;
				}
				int n = count;
				n = n < connection.GetMaxFrameSize() ? n : connection.GetMaxFrameSize();
				n = n < sendWindow ? n : sendWindow;
				n = n < connection.ConnectionWindow ? n : connection.ConnectionWindow;
				bool last = n == count;
				connection.SendFrame(Http2FrameWriter.Frame(DataType, last && endStream ? FlagEndStream : 0, streamId, buffer, offset, n));
				sendWindow -= n;
				connection.ConnectionWindow -= n;
				offset += n;
				count -= n;
			}
			while (count > 0);
		}

		/// <summary>
		/// Gives the server back the window that received DATA used.
		/// </summary>
		public void Flush()
		{
			if (unacknowledged <= 0 || connection == null)
			{
				return;
			}
			WindowUpdateFrame update = new WindowUpdateFrame();
			update.SetWindowSizeIncrement(unacknowledged);
			connection.SendFrame(update.Serialize());
			update.SetStreamId(streamId);
			connection.SendFrame(update.Serialize());
			unacknowledged = 0;
		}

		public void OnTimeout()
		{
			Reset(8);
			throw new MailException(301, "Timeout while waiting for the HTTP/2 response.");
		}

		/// <summary>
		/// Takes bytes read from the connection and handles each frame once it is complete.
		/// </summary>
		public void ReceiveData(byte[] data, int count, bool endStream)
		{
			received.Seek(0, SeekOrigin.End);
			received.Write(data, 0, count);
			byte[] buffer = received.GetBuffer();
			int length = (int) received.Length;
			int pos = 0;
			while (connection != null && length - pos >= 9)
			{
				int payloadLength = buffer[pos] << 16 | buffer[pos + 1] << 8 | buffer[pos + 2];
				if (length - pos - 9 < payloadLength)
				{
					break;
				}
				int type = buffer[pos + 3];
				int flags = buffer[pos + 4];
				int id = (buffer[pos + 5] & 0x7f) << 24 | buffer[pos + 6] << 16 | buffer[pos + 7] << 8 | buffer[pos + 8];
				byte[] payload = new byte[payloadLength];
				System.Array.Copy(buffer, pos + 9, payload, 0, payloadLength);
				pos += 9 + payloadLength;
				HandleFrame(type, flags, id, payload);
			}
			byte[] rest = new byte[length - pos];
			System.Array.Copy(buffer, pos, rest, 0, rest.Length);
			received.SetLength(0);
			received.Write(rest, 0, rest.Length);
		}

		private void HandleFrame(int type, int flags, int id, byte[] payload)
		{
			connection.LogFrame("Received HTTP/2 Frame type " + type + ", flags " + flags + ", stream " + id + ", length " + payload.Length + ".", "HTTP2");
			if (headerBlock != null && type != ContinuationType)
			{
				throw new MailException(1, "PROTOCOL_ERROR: A header block was not continued.");
			}
			switch (type)
			{
				case DataType:
					unacknowledged += payload.Length;
					if (unacknowledged >= connection.GetInitialWindowSize() / 2)
					{
						Flush();
					}
					if (id == streamId)
					{
						byte[] content = Unpad(payload, flags, 0);
						if (content.Length > 0)
						{
							connection.NotifyHost(2, content);
						}
						if ((flags & FlagEndStream) != 0)
						{
							End();
						}
					}
					break;
				case HeadersType:
				case PushPromiseType:
					byte[] fragment = Unpad(payload, flags, type == HeadersType ? ((flags & FlagPriority) != 0 ? 5 : 0) : 4);
					headerBlock = new MemoryStream();
					headerBlock.Write(fragment, 0, fragment.Length);
					headerBlockStream = type == HeadersType ? id : -1;
					headerBlockEndsStream = (flags & FlagEndStream) != 0;
					if ((flags & FlagEndHeaders) != 0)
					{
						EndHeaderBlock();
					}
					break;
				case ContinuationType:
					if (headerBlock == null)
					{
						throw new MailException(1, "PROTOCOL_ERROR: CONTINUATION without a header block.");
					}
					headerBlock.Write(payload, 0, payload.Length);
					if ((flags & FlagEndHeaders) != 0)
					{
						EndHeaderBlock();
					}
					break;
				case SettingsType:
					if ((flags & FlagAck) == 0)
					{
						ApplySettings(payload);
						connection.SendFrame(Http2FrameWriter.Frame(SettingsType, FlagAck, 0, null, 0, 0));
					}
					break;
				case PingType:
					if ((flags & FlagAck) == 0)
					{
						connection.SendFrame(Http2FrameWriter.Frame(PingType, FlagAck, 0, payload, 0, payload.Length));
					}
					break;
				case WindowUpdateType:
					int increment = ReadInt32(payload, 0) & 0x7fffffff;
					if (id == 0)
					{
						connection.ConnectionWindow += increment;
					}
					else if (id == streamId)
					{
						sendWindow += increment;
					}
					break;
				case RstStreamType:
					if (id == streamId)
					{
						connection = null;
						throw new MailException(1, "The server reset the HTTP/2 stream, error code " + ReadInt32(payload, 0) + ".");
					}
					break;
				case GoAwayType:
					int lastStream = ReadInt32(payload, 0) & 0x7fffffff;
					int error = ReadInt32(payload, 4);
					connection.SetLastStreamId(lastStream);
					if (error != 0 || lastStream < streamId)
					{
						connection = null;
						throw new MailException(1, "The server closed the HTTP/2 connection (GOAWAY), error code " + error + ".");
					}
					break;
				case PriorityType:
				default:
					break;
			}
		}

		private void EndHeaderBlock()
		{
			byte[] block = headerBlock.ToArray();
			headerBlock = null;
			ObjectList fields = Decode(block);
			if (headerBlockStream != streamId)
			{
				return;
			}
			bool informational = false;
			for (int i = 0; i < fields.GetCount(); i += 2)
			{
				if ((string) fields.GetItem(i) == ":status" && ((string) fields.GetItem(i + 1)).StartsWith("1"))
				{
					informational = true;
				}
			}
			if (informational)
			{
				return;
			}
			for (int i = 0; i < fields.GetCount(); i += 2)
			{
				ObjectList field = new ObjectList();
				field.Add(fields.GetItem(i));
				field.Add(fields.GetItem(i + 1));
				connection.NotifyHost(0, field);
			}
			if (!headersDone)
			{
				headersDone = true;
				connection.NotifyHost(1, null);
			}
			if (headerBlockEndsStream)
			{
				End();
			}
		}

		/// <summary>
		/// Decodes an HPACK header block into a list of names and values, updating the decoding
		/// table.
		/// </summary>
		private ObjectList Decode(byte[] block)
		{
			HeaderTable table = connection.GetDecodeHeaderTable();
			ObjectList fields = new ObjectList();
			int pos = 0;
			while (pos < block.Length)
			{
				int first = block[pos];
				string name;
				string value;
				if ((first & 0x80) != 0)
				{
					int index = HeaderTable.ReadInteger(block, ref pos, block.Length, 7);
					name = table.Get(index, 0);
					value = table.Get(index, 1);
				}
				else if ((first & 0xe0) == 0x20)
				{
					int newSize = HeaderTable.ReadInteger(block, ref pos, block.Length, 5);
					if (newSize > connection.GetHeaderTableSize())
					{
						throw new MailException(1, "COMPRESSION_ERROR: Received dynamic table size update " + newSize + " exceeds the allowed maximum.");
					}
					table.Resize(newSize);
					continue;
				}
				else
				{
					bool indexed = (first & 0x40) != 0;
					int index = HeaderTable.ReadInteger(block, ref pos, block.Length, indexed ? 6 : 4);
					name = index > 0 ? table.Get(index, 0) : HeaderTable.ReadString(block, ref pos, block.Length);
					value = HeaderTable.ReadString(block, ref pos, block.Length);
					if (indexed)
					{
						table.Add(name, value);
					}
				}
				fields.Add(name);
				fields.Add(value);
			}
			return fields;
		}

		private void ApplySettings(byte[] payload)
		{
			for (int i = 0; i + 6 <= payload.Length; i += 6)
			{
				int id = payload[i] << 8 | payload[i + 1];
				int value = ReadInt32(payload, i + 2);
				switch (id)
				{
					case SettingsFrame.MaxConcurrentStreams:
						connection.SetMaxConcurrentStreams(value);
						break;
					case SettingsFrame.InitialWindowSize:
						sendWindow += value - connection.GetWindowSize();
						connection.SetWindowSize(value);
						break;
					case SettingsFrame.MaxFrameSize:
						connection.SetMaxFrameSize(value);
						break;
					case SettingsFrame.MaxHeaderListSize:
						connection.SetMaxHeaderListSize(value);
						break;
				}
			}
		}

		private void End()
		{
			Flush();
			connection.NotifyHost(3, null);
			connection = null;
		}

		private void Reset(int errorCode)
		{
			if (connection == null)
			{
				return;
			}
			byte[] code = { (byte) (errorCode >> 24), (byte) (errorCode >> 16), (byte) (errorCode >> 8), (byte) errorCode };
			connection.SendFrame(Http2FrameWriter.Frame(RstStreamType, 0, streamId, code, 0, 4));
			connection = null;
		}

		private static byte[] Unpad(byte[] payload, int flags, int skip)
		{
			int start = 0;
			int pad = 0;
			if ((flags & FlagPadded) != 0)
			{
				if (payload.Length == 0)
				{
					throw new MailException(1, "PROTOCOL_ERROR: Padded frame without a pad length.");
				}
				pad = payload[0];
				start = 1;
			}
			start += skip;
			int length = payload.Length - start - pad;
			if (length < 0)
			{
				throw new MailException(1, "PROTOCOL_ERROR: Frame padding exceeds the frame.");
			}
			byte[] content = new byte[length];
			System.Array.Copy(payload, start, content, 0, length);
			return content;
		}

		private static int ReadInt32(byte[] data, int offset)
		{
			if (data.Length < offset + 4)
			{
				throw new MailException(1, "FRAME_SIZE_ERROR: The frame is too short.");
			}
			return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
		}

		/// <summary>
		/// The reason phrase of an HTTP status code (HTTP/2 sends none).
		/// </summary>
		public static string _4zc(int status)
		{
			switch (status)
			{
				case 100: return "Continue";
				case 101: return "Switching Protocols";
				case 200: return "OK";
				case 201: return "Created";
				case 202: return "Accepted";
				case 203: return "Non-Authoritative Information";
				case 204: return "No Content";
				case 205: return "Reset Content";
				case 206: return "Partial Content";
				case 207: return "Multi-Status";
				case 300: return "Multiple Choices";
				case 301: return "Moved Permanently";
				case 302: return "Found";
				case 303: return "See Other";
				case 304: return "Not Modified";
				case 305: return "Use Proxy";
				case 307: return "Temporary Redirect";
				case 308: return "Permanent Redirect";
				case 400: return "Bad Request";
				case 401: return "Unauthorized";
				case 402: return "Payment Required";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 405: return "Method Not Allowed";
				case 406: return "Not Acceptable";
				case 407: return "Proxy Authentication Required";
				case 408: return "Request Timeout";
				case 409: return "Conflict";
				case 410: return "Gone";
				case 411: return "Length Required";
				case 412: return "Precondition Failed";
				case 413: return "Payload Too Large";
				case 414: return "URI Too Long";
				case 415: return "Unsupported Media Type";
				case 416: return "Range Not Satisfiable";
				case 417: return "Expectation Failed";
				case 421: return "Misdirected Request";
				case 422: return "Unprocessable Entity";
				case 426: return "Upgrade Required";
				case 428: return "Precondition Required";
				case 429: return "Too Many Requests";
				case 431: return "Request Header Fields Too Large";
				case 500: return "Internal Server Error";
				case 501: return "Not Implemented";
				case 502: return "Bad Gateway";
				case 503: return "Service Unavailable";
				case 504: return "Gateway Timeout";
				case 505: return "HTTP Version Not Supported";
				default: return "";
			}
		}
	}
}
