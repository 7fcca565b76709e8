/*
 * Reads and writes CIMD-style SMS protocol messages, plus a plain text holder and a
 * length-prefixed packet buffer. CimdMessage frames each message as STX, a two-digit operation
 * code, ':', a three-digit sequence number and TAB. It is followed by "tag:value TAB" parameters,
 * and WriteChecksum closes it with two hex digits and ETX. Parsing checks the header, captures
 * error parameters 900 and 901, then rewinds so callers can walk the parameters with
 * HasMoreParameters, ReadParameterId and one of the Read or Skip methods. Response codes are
 * request codes plus 50, which Description, IsResponseTo and CreateResponse all rely on.
 */
namespace Asn1Codec
{
	using System;

	#pragma warning disable 1591
	internal class PacketBuffer2 : PacketBuffer
	{
		public const int MaxBlockSize = 1060;
		public const int BlockHeaderSize = 30;
		public const int FirstTag = 524;
		public const int SecondTag = 526;
		public const int ThirdTag = 527;

		/// <summary>
		/// Reserves four 32-bit header fields at the start, which GetLength leaves out by
		/// subtracting 16.
		/// </summary>
		public PacketBuffer2() : base()
		{
			WriteInt32((byte)0);
			WriteInt32((byte)0);
			WriteInt32((byte)0);
			WriteInt32((byte)0);
		}

		/// <summary>
		/// Skips the same four header fields, so reading starts at the payload.
		/// </summary>
		public PacketBuffer2(byte[] mgr) : base(mgr)
		{
			ReadInt32();
			ReadInt32();
			ReadInt32();
			ReadInt32();
		}

		public override int GetLength()
		{
			return Length - 16;
		}

		public bool HasMoreData()
		{
			return Position < Length;
		}

		public override void WriteBuffer(byte[] obj)
		{
			// The length prefix is a single byte, so at most 255 bytes are written: a 300-byte
			// array is prefixed 255 and only its first 255 bytes follow.
			int n = Math.Min(obj.Length, 255);
			WriteUInt8(n);
			WriteBytesRange(obj, 0, n);
		}

		/// <summary>
		/// The `&amp; 255` keeps the one-byte prefix in 0–255, matching the cap in WriteBuffer.
		/// </summary>
		public override byte[] ReadLengthPrefixedBytes()
		{
			return ReadBytes((int)ReadByte() & 255);
		}

		/// <summary>
		/// Writes a 16-bit tag, a 16-bit length and the whole array, with no truncation, unlike
		/// WriteBuffer.
		/// </summary>
		public void WriteTaggedBytes(int i, byte[] idt)
		{
			WriteUInt16((int)i);
			WriteUInt16((int)idt.Length);
			WriteBytesRange(idt, 0, idt.Length);
		}

		/// <summary>
		/// CheckAvailable runs before Position moves, so a skip past the data is rejected rather
		/// than leaving Position beyond Length.
		/// </summary>
		public void SkipBytes(int i)
		{
			CheckAvailable(i);
			Position += i;
		}
	} // PacketBuffer2

	internal class CimdMessage : PacketBuffer
	{
		public const byte OperationTag = 2;
		public const byte SequenceTag = 3;
		public const byte ValueSeparator = 58;
		public const byte EndTag = 9;
		private int operationCode;
		private int sequenceNumber;
		private string errorText;
		private int errorCode = -1;

		/// <summary>
		/// Writes the header in wire order. For operation 3 and sequence 7, WriteNumber pads the
		/// fields to widths 2 and 3.
		/// </summary>
		public CimdMessage(int isn, int ist) : base()
		{
			this.operationCode = isn;
			this.sequenceNumber = ist;
			WriteByte((byte)2);
			WriteNumber((int)isn, (int)2);
			WriteByte((byte)58);
			WriteNumber((int)ist, (int)3);
			WriteByte((byte)9);
		}


		/// <summary>
		/// Header bytes must match STX, ':' and TAB exactly, or CheckByte throws. Position is saved
		/// after the header and restored after the scan, so the error fields get filled while the
		/// parameters stay readable from the start.
		/// </summary>
		public CimdMessage(byte[] mgr) : base(mgr)
		{
			CheckByte(ReadByte(), (byte)2);
			operationCode = ParseNumber(ReadBytes((int)2));
			CheckByte(ReadByte(), (byte)58);
			sequenceNumber = ParseNumber(ReadBytes((int)3));
			CheckByte(ReadByte(), (byte)9);

			int i = Position;
			while (HasMoreParameters())
			{
				int v1 = ReadParameterId();
				if (v1 == 900)
				{
					errorCode = ReadErrorCode();
				}
				else if (v1 == 901)
				{
					errorText = ReadText();
				}
				else
				{
					ReadValue();
				}
			}
			Position = i;
		}

		public int OperationCode()
		{
			return (operationCode);
		}

		/// <summary>
		/// Codes above 50 name the matching request: 53 becomes "Submit message Response".
		/// </summary>
		public string Description()
		{
			if (operationCode > 50)
			{
				return GetOperationName(operationCode - 50) + " Response";
			}
			else
			{
				return GetOperationName(operationCode);
			}
		}

		public int Sequence()
		{
			return (sequenceNumber);
		}

		public int ErrorCode()
		{
			return errorCode;
		}

		/// <summary>
		/// Text from parameter 901 wins; otherwise the code is looked up. The default code of -1
		/// yields "".
		/// </summary>
		public string ErrorText()
		{
			if (errorText != null && errorText.Length > 0)
			{
				return errorText;
			}
			else
			{
				return LookupErrorText(errorCode);
			}
		}

		public static string LookupErrorText(int ierr)
		{
			switch ((int)ierr)
			{
				case 0:
					return "No error";
				case 1:
					return "Unexpected operation";
				case 2:
					return "Syntax error";
				case 3:
					return "Unsupported parameter error";
				case 4:
					return "Connection to SMS Center lost";
				case 5:
					return "No response from SMS Center";
				case 6:
					return "General system error";
				case 7:
					return "Cannot find information";
				case 8:
					return "Parameter formatting error";
				case 9:
					return "Requested operation failed";
				case 10:
					return "Temporary congestion error";
				case 100:
					return "Invalid login";
				case 101:
					return "Incorrect access type";
				case 102:
					return "Too many users with this login ID";
				case 103:
					return "Login refused by SMS Center";
				case 104:
					return "Invalid window size";
				case 105:
					return "Windowing disabled";
				case 106:
					return "Virtual SMS Center-based barring";
				case 107:
					return "Invalid subaddr";
				case 108:
					return "Alias account, login refused";
				case 300:
					return "Incorrect destination address";
				case 301:
					return "Incorrect number of destination addresses";
				case 302:
					return "Syntax error in user data parameter";
				case 303:
					return "Incorrect bin/head/normal user data parameter combination";
				case 304:
					return "Incorrect dcs parameter usage";
				case 305:
					return "Incorrect validity period parameters usage";
				case 306:
					return "Incorrect originator address usage";
				case 307:
					return "Incorrect PID parameter usage";
				case 308:
					return "Incorrect first delivery parameter usage";
				case 309:
					return "Incorrect reply path usage";
				case 310:
					return "Incorrect status report request parameter usage";
				case 311:
					return "Incorrect cancel enabled parameter usage";
				case 312:
					return "Incorrect priority parameter usage";
				case 313:
					return "Incorrect tariff class parameter usage";
				case 314:
					return "Incorrect service description parameter usage";
				case 315:
					return "Incorrect transport type parameter usage";
				case 316:
					return "Incorrect message type parameter usage";
				case 318:
					return "Incorrect MMs parameter usage";
				case 319:
					return "Incorrect operation timer parameter usage";
				case 320:
					return "Incorrect dialogue ID parameter usage";
				case 321:
					return "Incorrect alpha originator address usage";
				case 322:
					return "Invalid data for alpha numeric originator";
				case 400:
					return "Incorrect address parameter usage";
				case 401:
					return "Incorrect scts parameter usage";
				case 500:
					return "Incorrect scts parameter usage";
				case 501:
					return "Incorrect mode parameter usage";
				case 502:
					return "Incorrect parameter combination";
				case 600:
					return "Incorrect scts parameter usage";
				case 601:
					return "Incorrect address parameter usage";
				case 602:
					return "Incorrect mode parameter usage";
				case 603:
					return "Incorrect parameter combination";
				case 800:
					return "Changing password failed";
				case 801:
					return "Changing password not allowed";
				case 900:
					return "Unsupported item requested";
				default:
					return "";
			}
		}

		/// <summary>
		/// Only positive codes count, so 0 ("No error") and the -1 default are not errors.
		/// </summary>
		public bool HasError()
		{
			return (errorCode > 0);
		}

		public bool IsResponseTo(CimdMessage idResp)
		{
			// Matches only when the other message carries this code plus 50 and the same sequence
			// number.
			return (idResp != null) && (idResp.OperationCode() == OperationCode() + 50) && (idResp.Sequence() == Sequence());
		}

		public CimdMessage CreateResponse()
		{
			return new CimdMessage(OperationCode() + 50, Sequence());
		}

		/// <summary>
		/// Parameters end at ETX, or when exactly three bytes remain before GetLength and the third
		/// is ETX. That is the two checksum digits and ETX that WriteChecksum appends.
		/// </summary>
		public bool HasMoreParameters()
		{
			if (GetByteAt(GetPosition()) == 3)
			{
				return false;
			}
			if (GetPosition() == GetLength() - 3)
			{
				if (GetByteAt(GetPosition() + 2) == 3)
				{
					return false;
				}
			}
			return true;
		}

		public int ReadParameterId()
		{
			return ParseNumber(ReadBytes((int)3));
		}

		/// <summary>
		/// A leading ':' or TAB is dropped rather than stored. Bytes are then collected up to the
		/// next TAB, which is consumed but not returned.
		/// </summary>
		private byte[] ReadValue()
		{
			ByteBuffer data;
			byte b;
			data = new ByteBuffer();
			b = ReadByte();
			if ((b != (byte)58) && (b != (byte)9))
			{
				data.Append((byte)b);
			}
			while ((b = ReadByte()) != (byte)9)
			{
				data.Append((byte)b);
			}
			return (data.ToArray());
		}

		public int ReadErrorCode()
		{
			return (ParseNumber(ReadValue()));
		}

		public string ReadText()
		{
			return CodecUtilities.DecodeLatin1Bytes(ReadValue());
		}

		public byte[] ReadBinary()
		{
			return (CodecUtilities.TransformBytes((int)8, ReadValue()));
		}

		public void SkipValue()
		{
			ReadValue();
		}

		/// <summary>
		/// `by` is cnt minus the builder's _fPc() value. A positive value takes the branch that
		/// adds `by` '0' characters through AppendRepeated, and a negative one is passed to _iLA.
		/// </summary>
		private void WriteNumber(int i, int cnt)
		{
			var obj = new TextBuilder2();
			obj._H4B((int)i);
			int by = cnt - obj._fPc();
			if (by > 0)
			{
				obj._77c();
				obj.AppendRepeated(by, '0');
				obj._H4B((int)i);
			}
			else if (by < 0)
			{
				obj._iLA((int)-by);
			}
			WriteBytes(obj._sBB());
		}

		public void WriteRaw(byte[] obj)
		{
			WriteBytes(obj);
		}

		/// <summary>
		/// Frames one parameter as a three-digit tag, ':', the raw value and a closing TAB.
		/// </summary>
		public void WriteParameter(int iTag, byte[] dat)
		{
			WriteNumber(iTag, 3);
			WriteByte((byte)58);
			WriteBytes(dat);
			WriteByte((byte)9);
		}

		/// <summary>
		/// Writing tag 901 also records the text, so ErrorText on a message being built reports it.
		/// </summary>
		public void WriteTextParameter(int iTag, string dat)
		{
			if (iTag == 901)
			{
				this.errorText = dat;
			}
			WriteParameter((int)iTag, CodecUtilities.EncodeLatin1Bytes(dat));
		}

		/// <summary>
		/// Tag 900 also sets errorCode. The value goes out as decimal text, so 300 is sent as the
		/// bytes "300".
		/// </summary>
		public void WriteNumberParameter(int iTag, int dat)
		{
			if (iTag == 900)
			{
				this.errorCode = dat;
			}
			WriteTextParameter((int)iTag, "" + dat);
		}

		/// <summary>
		/// Sums every byte written so far, header included, modulo 256. It appends the sum as two
		/// uppercase hex digits, padded so that 10 becomes "0A", then ETX. Call it last, because
		/// later writes would fall outside the sum.
		/// </summary>
		public void WriteChecksum()
		{
			byte ck;
			int by;
			string v1;
			byte[] dat = ToArray();
			ck = (byte)0;
			for (by = 0; by < dat.Length; by++)
			{
				ck = (byte)(ck + (byte)dat[by]);
				ck = (byte)(ck & 255);
			}

			if (ck < 16)
			{
				v1 = "0";
			}
			else
			{
				v1 = "";
			}
			v1 = v1 + CodecUtilities.FormatHexUpper(ck);
			WriteBytes(CodecUtilities.EncodeLatin1Bytes(v1));
			WriteByte((byte)3);
		}

		private static string GetOperationName(int isn)
		{
			switch ((int)isn)
			{
				case 1:
					return "Login";
				case 2:
					return "Logout";
				case 3:
					return "Submit message";
				case 4:
					return "Enquire message status";
				case 5:
					return "Delivery request";
				case 6:
					return "Cancel message";
				case 20:
					return "Deliver message";
				case 23:
					return "Deliver status report";
				case 8:
					return "Set";
				case 9:
					return "Get";
				case 40:
					return "Alive";
				case 98:
					return "General error response";
				case 99:
					return "Nack";
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Any mismatch raises MailException code 627.
		/// </summary>
		private void CheckByte(byte i1, byte i2)
		{
			if (i1 != i2)
			{
				throw new MailException(627, "Invalid CIMD message.");
			}
		}

		/// <summary>
		/// Empty or null input gives 0 instead of a parse failure, so an empty value reads as zero.
		/// </summary>
		private int ParseNumber(byte[] dat)
		{
			if (dat == null || dat.Length == 0)
			{
				return 0;
			}
			return (CodecUtilities.ParseTrimmedInt(CodecUtilities.DecodeLatin1Bytes(dat)));
		}
	} // CimdMessage

	/// <summary>
	/// Holds a text value with an integer kind, either ModeDefault or ModeAlternate. Clone is a
	/// memberwise copy, which is enough because both fields are a string and an int.
	/// </summary>
	internal class TextValue : CloneableBase
	{
		private string text;
		private int kind;

		internal const int ModeDefault = 0;
		internal const int ModeAlternate = 1;

		public TextValue()
			: this("", 0)
		{
		}

		public TextValue(string filename)
			: this(filename, 0)
		{
		}

		public TextValue(string filename, int index)
		{
			text = filename;
			kind = index;
		}

		public string GetText()
		{
			return text;
		}

		public int GetKind()
		{
			return kind;
		}

		public void SetText(string value)
		{
			text = value;
		}

		public void SetKind(int value)
		{
			kind = value;
		}

		public override Object Clone()
		{
			return MemberwiseClone();
		}
	} // TextValue
}

#pragma warning restore 1591
