/*
 * Exposes one DNS resource record as a list of named fields, built from one of three sources: raw
 * wire data (a message buffer plus offset and length), a list of ready-made values, or a
 * space-separated text line. The static table maps each type code to a type name and its field
 * names, and sizes the valid field range. Callers select a field with SetFieldIndex and then read
 * it with GetCurrentFieldBytes or GetCurrentFieldText. The rendered field is cached in fieldBuffer
 * until the index changes. Wire parsing walks the RDATA from its start each time, because
 * variable-length names and strings come before the later fields.
 */
#define __ALLAUTH__
#define __ALLCOMP__
#define __ASPCOMPAT__
#define __CS2__
#define VCWNET
#define VCWCL
#define VCWDL
#define VCWBES
#define _So
namespace Asn1Codec {
/// <summary>
/// Pairs a record type's mnemonic with the ordered names of its fields; FieldCount is always the
/// length of the array passed in.
/// </summary>
internal class RecordTypeInfo {
	public int FieldCount;
	public string TypeName = "";
	public string[] FieldNames = new string[0];
	internal RecordTypeInfo(string typeName, string[] fieldNames) {
		TypeName = typeName;
		FieldCount = fieldNames.Length;
		FieldNames = fieldNames;
	}
}
internal class DnsRecord : CloneableBase {
	public const int RecordTypeA = 1;
	public const int RecordTypeNs = 2;
	public const int RecordTypeMd = 3;
	public const int RecordTypeMf = 4;
	public const int RecordTypeCname = 5;
	public const int RecordTypeSoa = 6;
	public const int RecordTypeMb = 7;
	public const int RecordTypeMg = 8;
	public const int RecordTypeMr = 9;
	public const int RecordTypeNull = 10;
	public const int RecordTypeWks = 11;
	public const int RecordTypePtr = 12;
	public const int RecordTypeHinfo = 13;
	public const int RecordTypeMinfo = 14;
	public const int RecordTypeMx = 15;
	public const int RecordTypeTxt = 16;
	public const int RecordTypeRp = 17;
	public const int RecordTypeAfsdb = 18;
	public const int RecordTypeX25 = 19;
	public const int RecordTypeIsdn = 20;
	public const int RecordTypeRt = 21;
	public const int RecordTypeAaaa = 28;
	public const int RecordTypeSrv = 33;
	public const int RecordTypeNaptr = 35;
	public const int RecordTypeCert = 37;
	public const int RecordTypeA6 = 38;
	public const int RecordTypeDname = 39;
	public const int LowerCaseHexD = 100;
	public const int RecordTypeAxfr = 252;
	public const int RecordTypeLimit = 256;
	/// <summary>
	/// Indexed directly by the numeric type code. A null slot marks a type this class cannot
	/// describe, which IsKnownType relies on.
	/// </summary>
	private static RecordTypeInfo[] recordTypes;
	/// <summary>
	/// Wire-form source: the buffer that holds the record, with its RDATA starting at dataOffset
	/// and running dataLength bytes. A non-null value makes the getters prefer the message* fields
	/// over the text* fields.
	/// </summary>
	private byte[] messageData;
	private int dataOffset;
	private int messageClass;
	private int messageType;
	private int dataLength;
	/// <summary>
	/// Text-form source fields, used only when there is neither wire data nor a non-empty value
	/// list.
	/// </summary>
	private string textName;
	private int textType;
	private int textClass;
	private string textData;
	static DnsRecord() {
		// RecordTypeLimit (256) slots let any single-byte type code be looked up without a bounds
		// failure. Codes with no entry below stay null.
		recordTypes = new RecordTypeInfo[RecordTypeLimit];
		for (int index = 0; index < RecordTypeLimit; index++) {
			recordTypes[index] = null;
		}
		recordTypes[1] = new RecordTypeInfo("A", new string[]{"ADDRESS"});
		recordTypes[2] = new RecordTypeInfo("NS", new string[]{"DNAME"});
		recordTypes[3] = new RecordTypeInfo("MD", new string[]{"MADNAME"});
		recordTypes[4] = new RecordTypeInfo("MF", new string[]{"MADNAME"});
		recordTypes[5] = new RecordTypeInfo("CNAME", new string[]{"CNAME"});
		recordTypes[6] = new RecordTypeInfo("SOA", new string[]{"MNAME", "RNAME", "SERIAL", "REFRESH", "RETRY", "EXPIRE", "MINIMUM"});
		recordTypes[7] = new RecordTypeInfo("MB", new string[]{"MADNAME"});
		recordTypes[8] = new RecordTypeInfo("MG", new string[]{"MGMNAME"});
		recordTypes[9] = new RecordTypeInfo("MR", new string[]{"NEWNAME"});
		recordTypes[RecordTypeNull] = new RecordTypeInfo("NULL", new string[0]);
		recordTypes[RecordTypeWks] = new RecordTypeInfo("WKS", new string[]{"ADDRESS", "PROTOCOL", "SERVICEMAP"});
		recordTypes[RecordTypePtr] = new RecordTypeInfo("PTR", new string[]{"PTRDNAME"});
		recordTypes[RecordTypeHinfo] = new RecordTypeInfo("HINFO", new string[]{"CPU", "OS"});
		recordTypes[RecordTypeMinfo] = new RecordTypeInfo("MINFO", new string[]{"RMAILBX", "EMAILBX"});
		recordTypes[RecordTypeMx] = new RecordTypeInfo("MX", new string[]{"PREFERENCE", "EXCHANGE"});
		recordTypes[RecordTypeTxt] = new RecordTypeInfo("TXT", new string[]{"TXT"});
		recordTypes[RecordTypeRp] = new RecordTypeInfo("RP", new string[]{"MBOXDNAME", "TXTDNAME"});
		recordTypes[RecordTypeAfsdb] = new RecordTypeInfo("AFSDB", new string[]{"SUBTYPE", "HOSTNAME"});
		recordTypes[RecordTypeX25] = new RecordTypeInfo("X25", new string[]{"PSDNADDRESS"});
		recordTypes[RecordTypeIsdn] = new RecordTypeInfo("ISDN", new string[]{"ISDNADDRESS"});
		recordTypes[RecordTypeRt] = new RecordTypeInfo("RT", new string[]{"PREFERENCE", "INTERMEDIATE"});
		recordTypes[RecordTypeAaaa] = new RecordTypeInfo("AAAA", new string[]{"ADDRESS"});
		recordTypes[RecordTypeSrv] = new RecordTypeInfo("SRV", new string[]{"PRIORITY", "WEIGHT", "PORT", "TARGET"});
		recordTypes[RecordTypeNaptr] = new RecordTypeInfo("NAPTR", new string[]{"ORDER", "PRIORITY", "FLAGS", "SERVICES", "REGEXP", "REPLACEMENT"});
		recordTypes[RecordTypeCert] = new RecordTypeInfo("CERT", new string[]{"TYPE", "KEYTAG", "ALGORITHM", "CERTIFICATE"});
		recordTypes[RecordTypeA6] = new RecordTypeInfo("A6", new string[]{"PREFIX_LEN", "ADDRESS_SUFFIX", "PREFIX_NAME"});
		recordTypes[RecordTypeDname] = new RecordTypeInfo("DNAME", new string[]{"DNAME"});
	}
	/// <summary>
	/// Starts at -1, meaning no field is selected yet. In the text form, -1 picks the last
	/// space-separated part.
	/// </summary>
	private int fieldIndex = -1;
	private string messageName = "";
	private System.Collections.ArrayList values = new System.Collections.ArrayList();
	/// <summary>
	/// Cache of the currently rendered field. Each getter fills it only while it is empty, so it
	/// has to be cleared whenever a different field is wanted.
	/// </summary>
	private ByteBuffer fieldBuffer = new ByteBuffer();
	public DnsRecord() {
	}
	public DnsRecord(byte[] data, int offset, int length, string name, int recordClass, int recordType) {
		messageData = data;
		dataOffset = offset;
		messageName = name;
		messageClass = recordClass;
		messageType = recordType;
		dataLength = length;
	}
	/// <summary>
	/// Text-form constructor. Note that the order of class and type is reversed compared with the
	/// other constructors.
	/// </summary>
	public DnsRecord(string name, int recordType, int recordClass, string text) {
		textName = name;
		textType = recordType;
		textClass = recordClass;
		textData = text;
	}
	/// <summary>
	/// List-form constructor. If the list is empty, GetName, GetClass and GetRecordType fall back
	/// to the text fields, which this constructor leaves unset.
	/// </summary>
	public DnsRecord(System.Collections.ArrayList list, int length, string name, int recordClass, int recordType) {
		values = list;
		messageName = name;
		messageClass = recordClass;
		messageType = recordType;
		dataLength = length;
	}
	/// <summary>
	/// For wire records this returns the whole buffer, not a slice, so a caller must apply the
	/// record's own offset. Otherwise it returns the UTF-8 bytes of the text form.
	/// </summary>
	public byte[] GetDataBytes() {
		if (messageData != null) {
			return messageData;
		}
		return CodecUtilities.EncodeUtf8Bytes(textData);
	}
	public string GetName() {
		if (messageData != null || values.Count > 0) {
			return messageName;
		}
		return textName;
	}
	/// <summary>
	/// A type counts as known only when it is in 1..255 and has a table entry. All name and count
	/// lookups return "" or 0 for any other type.
	/// </summary>
	private bool IsKnownType() {
		return GetRecordType() > 0 && GetRecordType() < RecordTypeLimit && recordTypes[GetRecordType()] != null;
	}
	public int GetFieldCount() {
		if (!IsKnownType()) {
			return 0;
		}
		return recordTypes[GetRecordType()].FieldCount;
	}
	public int GetFieldIndex() {
		return fieldIndex;
	}
	/// <summary>
	/// Changing the index empties the cache, so the next read renders the new field. Setting the
	/// same index keeps the cached bytes. An unknown type has a field count of 0, so every index is
	/// rejected.
	/// </summary>
	public void SetFieldIndex(int index) {
		if (index < 0 || index >= GetFieldCount()) {
			throw new MailException(221, "Field index out of range.");
		}
		if (fieldIndex != index) {
			fieldIndex = index;
			fieldBuffer.Clear();
		}
	}
	public string GetFieldName() {
		if (!IsKnownType()) {
			return "";
		}
		return recordTypes[GetRecordType()].FieldNames[fieldIndex];
	}
	public int GetClass() {
		if (messageData != null || values.Count > 0) {
			return messageClass;
		}
		return textClass;
	}
	public int GetRecordType() {
		if (messageData != null || values.Count > 0) {
			return messageType;
		}
		return textType;
	}
	public string GetTypeName() {
		if (!IsKnownType()) {
			return "";
		}
		return recordTypes[GetRecordType()].TypeName;
	}
	public byte[] GetCurrentFieldBytes() {
		return GetFieldBytes(fieldIndex);
	}
	/// <summary>
	/// The cache is cleared before the read so a previously rendered field is not returned for this
	/// index. It is cleared again afterwards so the selected field is not left holding this one's
	/// bytes. For example, on an MX record, "exchange" matches EXCHANGE at index 1.
	/// </summary>
	public byte[] GetFieldBytesByName(string fieldName) {
		string[] names = recordTypes[GetRecordType()].FieldNames;
		for (int index = 0; index < names.Length; index++) {
			if (CodecUtilities.EqualsIgnoreCase(fieldName, names[index])) {
				fieldBuffer.Clear();
				byte[] bytes = GetFieldBytes(index);
				fieldBuffer.Clear();
				return bytes;
			}
		}
		throw new MailException(221, "No such field exists for this record type.");
	}
	/// <summary>
	/// WKS and SRV build a fresh array each call without touching the cache: entry 0 is taken as a
	/// string, and later entries are cast to byte (WKS) or int (SRV). Every other type caches the
	/// value's ToString text.
	/// </summary>
	public byte[] GetListFieldBytes(int index) {
		if (fieldBuffer.Length() == 0) {
			ByteBuffer result = new ByteBuffer();
			switch (messageType) {
				case RecordTypeWks:
					if (index == 0) {
						result.AppendString((string)values[index]);
					}
					else {
						result.AppendByte((byte)values[index]);
					}
					return result.ToArray();
				case RecordTypeSrv:
					if (index == 0) {
						result.AppendString((string)values[index]);
					}
					else {
						result.AppendInt((int)values[index]);
					}
					return result.ToArray();
			}
			fieldBuffer.AppendString(values[index].ToString());
		}
		return fieldBuffer.ToArray();
	}
	/// <summary>
	/// Writes one 16-bit group of an IPv6 address in hex without leading zeros, always keeping the
	/// final digit. RecordTypeMx (15) serves as the low-nibble mask. For bytes 0x0d 0xb8, the high
	/// nibble 0 is skipped and d, b, 8 follow, giving "db8". For 0x00 0x00, only the last digit "0"
	/// is produced.
	/// </summary>
	private void AppendHexWord(ByteBuffer output, byte[] data, int offset) {
		byte[] hexDigits = new byte[]{
							(byte)'0',
							(byte)'1', 
							(byte)'2', 
							(byte)'3', 
							(byte)'4', 
							(byte)'5', 
							(byte)'6', 
							(byte)'7', 
							(byte)'8', 
							(byte)'9', 
							(byte)'a', 
							(byte)'b', 
							(byte)'c', 
							(byte)'d', 
							(byte)'e', 
							(byte)'f'
						};
		if ((data[offset] & 240) != 0) {
			output.AppendInt(hexDigits[data[offset] >> 4 & RecordTypeMx]);
		}
		if ((data[offset] & 240) != 0 || (data[offset] & RecordTypeMx) != 0) {
			output.AppendInt(hexDigits[data[offset] & RecordTypeMx]);
		}
		if ((data[offset] & 255) != 0 || (data[offset + 1] & 240) != 0) {
			output.AppendInt(hexDigits[data[offset + 1] >> 4 & RecordTypeMx]);
		}
		output.AppendInt(hexDigits[data[offset + 1] & RecordTypeMx]);
	}
	/// <summary>
	/// Dispatches on the record's source. Value lists go to GetListFieldBytes, text records are
	/// split on spaces, and wire records are decoded by type. Whatever is rendered stays in
	/// fieldBuffer until it is cleared.
	/// </summary>
	public byte[] GetFieldBytes(int index) {
		if (values.Count > 0) {
			return GetListFieldBytes(index);
		}
		if (messageData == null) {
			if (fieldBuffer.Length() == 0) {
				// In the text form, index 0 is the first space-separated part after splitting
				// textData. A negative index picks the last part, and '.' characters are trimmed
				// from the chosen part.
				string[] parts = CodecUtilities.SplitByChars(textData, " ");
				string part = index >= 0 ? parts[index] : parts[parts.Length - 1];
				fieldBuffer.SetString(CodecUtilities.TrimChars(part, new char[] {
									'.'
								}));
			}
			return fieldBuffer.ToArray();
		}
		if (fieldBuffer.Length() == 0) {
			int offset = dataOffset;
			switch (messageType) {
				case RecordTypeA:
					// An A record's RDATA is four bytes, rendered as dotted decimal, for example
					// 192.0.2.1. The & 255 ensures each byte prints as 0..255.
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + "")).AppendByte((byte)'.');
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + "")).AppendByte((byte)'.');
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + "")).AppendByte((byte)'.');
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + ""));
					break;
				case RecordTypeNs:
				case RecordTypeMd:
				case RecordTypeMf:
				case RecordTypeCname:
				case RecordTypeMb:
				case RecordTypeMg:
				case RecordTypeMr:
				case RecordTypePtr:
				case RecordTypeX25:
				case RecordTypeIsdn:
				case RecordTypeDname:
					// For these types the RDATA is a single domain name, which is expanded into
					// the buffer by following any compression pointers.
					offset = ReadName(messageData, offset, fieldBuffer);
					break;
				case RecordTypeAaaa:
					byte[] colon = CodecUtilities.EncodeUtf8Bytes(":");
					byte[] doubleColon = CodecUtilities.EncodeUtf8Bytes("::");
					int start = offset, word;
					int bestStart = -1;
					int bestLength = 0;
					int runStart = -1;
					int runLength = 0;
					// This scan finds the longest run of all-zero 16-bit words, to be replaced by
					// "::". When two runs are equally long, the earlier one wins, because only a
					// strictly longer run replaces the current best.
					for (word = 0; word < 8; word++) {
						if (messageData[start + word * 2] == 0 && messageData[start + word * 2 + 1] == 0) {
							if (runStart == -1) {
								runStart = word;
								runLength = 1;
							}
							else {
								runLength++;
							}
						}
						else if (runStart != -1) {
							if (bestStart == -1 || runLength > bestLength) {
								bestStart = runStart;
								bestLength = runLength;
							}
							runStart = -1;
						}
					}
					if (runStart != -1) {
						if (bestStart == -1 || runLength > bestLength) {
							bestStart = runStart;
							bestLength = runLength;
						}
					}
					// A run of a single zero word is not compressed, and the word prints as "0"
					// instead.
					if (bestStart != -1 && bestLength < 2) {
						bestStart = -1;
					}
					// When the run starts at word 0 and spans 6 words, the address is written as
					// "::a.b.c.d". When it spans 5 words and word 5 is ffff, it is written as
					// "::ffff:a.b.c.d". RecordTypeNull (10) and RecordTypePtr (12) act here as the
					// byte offsets of word 5 and of the last four bytes.
					if (bestStart == 0) {
						if (bestLength == 6 || (bestLength == 5 && messageData[start + RecordTypeNull] == 255 && messageData[start + RecordTypeNull + 1] == 255)) {
							fieldBuffer.Assign(doubleColon);
							if (bestLength == 5) {
								fieldBuffer.Assign(CodecUtilities.EncodeUtf8Bytes("::ffff:"));
							}
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[start + RecordTypePtr] & 255) + ""));
							fieldBuffer.AppendByte((byte)'.');
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[start + RecordTypePtr + 1] & 255) + ""));
							fieldBuffer.AppendByte((byte)'.');
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[start + RecordTypePtr + 2] & 255) + ""));
							fieldBuffer.AppendByte((byte)'.');
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[start + RecordTypePtr + 3] & 255) + ""));
							break;
						}
					}
					// On reaching the compressed run, one colon is written and the run is skipped.
					// Together with the separator colon, this yields "::". For
					// 2001:db8:0:0:0:0:0:1, the run covers words 2..7 except the last, which
					// produces "2001:db8::1". A run that ends at word 8 gets a second colon, so
					// the output ends in "::".
					for (word = 0; word < 8; word++) {
						if (word == bestStart) {
							fieldBuffer.Append(colon);
							word += bestLength;
							if (word == 8) {
								fieldBuffer.Append(colon);
								break;
							}
						}
						if (word != 0) {
							fieldBuffer.Append(colon);
						}
						AppendHexWord(fieldBuffer, messageData, start + word * 2);
					}
					break;
				case RecordTypeSoa:
					// Each SOA field is reached by parsing all the fields before it. The two names
					// come first, and then five 32-bit big-endian numbers follow. Each deeper
					// level clears the buffer, so only the requested field remains. For example,
					// index 2 leaves SERIAL.
					offset = ReadName(messageData, offset, fieldBuffer);
					if (index != 0) {
						offset = ReadName(messageData, offset, fieldBuffer);
						if (index != 1) {
							fieldBuffer.Clear();
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 4) + ""));
							offset += 4;
							if (index != 2) {
								fieldBuffer.Clear();
								fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 4) + ""));
								offset += 4;
								if (index != 3) {
									fieldBuffer.Clear();
									fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 4) + ""));
									offset += 4;
									if (index != 4) {
										fieldBuffer.Clear();
										fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 4) + ""));
										offset += 4;
										if (index != 5) {
											fieldBuffer.Clear();
											fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 4) + ""));
											offset += 4;
										}
									}
								}
							}
						}
					}
					break;
				case RecordTypeTxt:
					fieldBuffer.Clear();
					// Only the first character-string of the TXT RDATA is returned. Its first byte
					// gives the length, and the text follows that byte.
					fieldBuffer.Append(CodecUtilities.SliceBytes(messageData, offset + 1, messageData[offset] & 255));
					offset += messageData[offset] + 1;
					break;
				case RecordTypeHinfo:
					fieldBuffer.Clear();
					fieldBuffer.Append(CodecUtilities.SliceBytes(messageData, offset + 1, messageData[offset] & 255));
					offset += (messageData[offset] & 255) + 1;
					// HINFO holds two length-prefixed strings, CPU then OS. Index 0 stops after
					// the first one.
					if (index != 0) {
						fieldBuffer.Clear();
						fieldBuffer.Append(CodecUtilities.SliceBytes(messageData, offset + 1, messageData[offset] & 255));
						offset += (messageData[offset] & 255) + 1;
					}
					break;
				case RecordTypeMinfo:
				case RecordTypeRp:
					// MINFO and RP hold two names. ReadName clears the buffer, so reading the
					// second name replaces the first.
					offset = ReadName(messageData, offset, fieldBuffer);
					if (index != 0) {
						offset = ReadName(messageData, offset, fieldBuffer);
					}
					break;
				case RecordTypeMx :
				case RecordTypeAfsdb:
				case RecordTypeRt:
					// These types begin with a 16-bit big-endian number followed by a name. For
					// index 0 the number is the field; any other index reads the name, which
					// replaces it.
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
					offset += 2;
					if (index != 0) {
						offset = ReadName(messageData, offset, fieldBuffer);
					}
					break;
				// WKS: the first four bytes are the address, the next byte is the protocol, and
				// the rest of the RDATA is a port bitmap.
				case RecordTypeWks:
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + "")).AppendByte((byte)'.');
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + "")).AppendByte((byte)'.');
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + "")).AppendByte((byte)'.');
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + ""));
					if (index != 0) {
						fieldBuffer.Clear();
						fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes((messageData[offset++] & 255) + ""));
						if (index != 1) {
							fieldBuffer.Clear();
							byte mask = 128;
							int port = 0;
							// Each set bit in the bitmap adds one port number, counted from the
							// high bit of the first bitmap byte as port 0. For example, bitmap
							// bytes 0x00 0x06 give "13 14".
							for (; offset < dataOffset + dataLength; offset++) {
								for (int bit = 0; bit < 8; bit++) {
									if ((messageData[offset] & mask >> bit) != 0) {
										if (fieldBuffer.Length() > 0) {
											fieldBuffer.AppendByte((byte)' ');
										}
										fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(port + ""));
									}
									port++;
								}
							}
						}
					}
					break;
				case RecordTypeSrv:
					// SRV holds three 16-bit numbers (priority, weight, port) and then the target
					// name. Each step clears the buffer so only the requested field is kept.
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
					offset += 2;
					if (index != 0) {
						fieldBuffer.Clear();
						fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
						offset += 2;
						if (index != 1) {
							fieldBuffer.Clear();
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
							offset += 2;
							if (index != 2) {
								offset = ReadName(messageData, offset, fieldBuffer);
							}
						}
					}
					break;
				case RecordTypeNaptr:
					// NAPTR holds order and preference as 16-bit numbers, then three
					// length-prefixed strings (flags, services, regexp), then a replacement name.
					// Each reader clears the buffer before it writes.
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
					offset += 2;
					if (index != 0) {
						fieldBuffer.Clear();
						fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
						offset += 2;
						if (index != 1) {
							offset = ReadCharacterString(messageData, offset, fieldBuffer);
							if (index != 2) {
								offset = ReadCharacterString(messageData, offset, fieldBuffer);
								if (index != 3) {
									offset = ReadCharacterString(messageData, offset, fieldBuffer);
									if (index != 4) {
										offset = ReadName(messageData, offset, fieldBuffer);
									}
								}
							}
						}
					}
					break;
				case RecordTypeCert:
					// CERT holds a 16-bit type, a 16-bit key tag and a one-byte algorithm. The
					// rest is the certificate, copied up to offset + dataLength - 5; after the 5
					// header bytes, that end is the end of the RDATA.
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
					offset += 2;
					if (index != 0) {
						fieldBuffer.Clear();
						fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 2) + ""));
						offset += 2;
						if (index != 1) {
							fieldBuffer.Clear();
							fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeIntBigEndian(messageData, offset, 1) + ""));
							offset++;
							if (index != 2) {
								fieldBuffer.Clear();
								fieldBuffer.Append(messageData, offset, offset + dataLength - 5);
							}
						}
					}
					break;
				case RecordTypeA6:
					// A6: a one-byte prefix length, then (128 - prefix + 7) / 8 suffix bytes, then
					// the prefix name. For example, prefix 64 gives (64 + 7) / 8 = 8 suffix bytes,
					// and prefix 0 gives 16.
					int prefixLength = CodecUtilities.DecodeIntBigEndian(messageData, offset, 1);
					fieldBuffer.Clear();
					fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(prefixLength + ""));
					if (index != 0) {
						offset++;
						int suffixLength = (128 - prefixLength + 7) / 8;
						fieldBuffer.Clear();
						fieldBuffer.Append(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.DecodeLatin1Range(messageData, offset, suffixLength) + ""));
						if (index != 1) {
							ReadName(messageData, offset + suffixLength, fieldBuffer);
						}
					}
					break;
				default:
					{
						// This is reached by any type without a parsing case here, including types
						// that do have a table entry, such as NULL.
						string message = "Unknown record type (can't parse fields).";
						throw new MailException(223, message);
					}
			}
		}
		return fieldBuffer.ToArray();
	}
	public string GetCurrentFieldText() {
		byte[] bytes = GetFieldBytes(fieldIndex);
		// The CERT certificate field is passed through TransformBytesNoFlag(8, ...) before
		// decoding. Every other field is decoded directly as UTF-8.
		if (messageType == RecordTypeCert && fieldIndex == 3) {
			return CodecUtilities.DecodeUtf8Bytes(CodecUtilities.TransformBytesNoFlag(8, bytes));
		}
		return CodecUtilities.DecodeUtf8Bytes(bytes);
	}
	/// <summary>
	/// Replaces the output with the fully expanded name at offset. It returns the position just
	/// after the name as it appears in the record, not after any target a pointer led to.
	/// </summary>
	private static int ReadName(byte[] data, int offset, ByteBuffer output) {
		output.Clear();
		return ReadNameCore(data, offset, output, true);
	}
	/// <summary>
	/// Reads one length-prefixed string into a cleared buffer and returns the offset of the next
	/// byte. A length byte of 0 gives an empty field.
	/// </summary>
	private static int ReadCharacterString(byte[] data, int offset, ByteBuffer output) {
		output.Clear();
		output.Append(CodecUtilities.SliceBytes(data, offset + 1, data[offset] & 255));
		return offset + 1 + (data[offset] & 255);
	}
	/// <summary>
	/// This walks the labels, appending each with a '.' between them. A byte with either of its top
	/// two bits set (&amp; 192) starts a two-byte pointer: the low six bits times 256, plus the
	/// next byte. Pointers must point before the current segment, so each jump moves backward and
	/// the walk ends. If the data has a pointer that does not, the walk stops there. For example,
	/// "3 www C0 0C" at offset 40 appends "www", jumps to offset 12, and returns 46. With recurse
	/// false, the walk returns after one label.
	/// </summary>
	private static int ReadNameCore(byte[] data, int offset, ByteBuffer output, bool recurse) {
		// position just past the first compression pointer, once one has been followed
		int result = -1;
		// compression pointers must refer to data before the segment being read
		int segmentStart = offset;
		while (offset < data.Length && offset >= 0) {
			if (data[offset] == 0) {
				return result >= 0 ? result : offset + 1;
			}
			if ((data[offset] & 192) != 0) {
				int pointer = RecordTypeLimit * (data[offset] & 63) + data[offset + 1];
				if (result < 0) {
					result = offset + 2;
				}
				if (pointer >= segmentStart) {
					return result;
				}
				segmentStart = pointer;
				offset = pointer;
				continue;
			}
			if (output.Length() > 0) {
				output.AppendByte((byte)'.');
			}
			output.Append(data, offset + 1, offset + 1 + data[offset]);
			offset = offset + 1 + data[offset];
			if (!recurse) {
				// Without a followed pointer, the return value is the byte just after the last
				// label read.
				return result >= 0 ? result : offset;
			}
		}
		// If the walk runs off the end of the buffer, the return value is data.Length, or the
		// position after the first pointer if one was followed.
		return result >= 0 ? result : data.Length;
	}
	/// <summary>
	/// MemberwiseClone copies only references. The clone therefore shares the values list,
	/// fieldBuffer and messageData with the original, so changing the cache in one changes it in
	/// the other.
	/// </summary>
	public override object Clone() {
		return this.MemberwiseClone();
	}
}
}
