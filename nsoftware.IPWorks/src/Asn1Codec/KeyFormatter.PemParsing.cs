/*
 * Parses key and certificate material from several encodings: explicit EC domain parameters in
 * BER, XML key values, PEM blocks and PuTTY key files. PEM text goes through ParsePemBlocks, a
 * line-driven state machine built on ReadLine, SkipWhitespace, IsBase64String and ParseHeaders. It
 * fills three parallel lists: labels, header tables and decoded bytes. GetPemData picks one block
 * from those lists, and ExtractPemBlock rebuilds a block written on a single line.
 * ImportXmlKeyValue and IsPuttyKeyFile write into collections the caller supplies, so results stay
 * in those collections after the call. The methods keep no state of their own between calls.
 */
using System;
using System.Collections;
using Support;

namespace Asn1Codec
{
	internal partial class KeyFormatter
	{
		/// <summary>
		/// Reads explicit curve parameters in a fixed order: a version integer (discarded), the
		/// field (an OID then the prime), the curve (a, b and an optional seed), the base point,
		/// the order and an optional cofactor, which defaults to 1 when absent. Each BigNumber is
		/// built with sign 1, so the bytes are read as unsigned magnitudes.
		/// </summary>
		public static EcDomainParameters DecodeEcdsaPublicBlob(byte[] blob)
		{
			BerCodec reader = new BerCodec(blob);
			reader.ReadInt32();
			BerCodec fieldReader = new BerCodec(reader.ReadValueBytes());
			// The field-type OID is consumed only to move the reader to the prime; its value is
			// not checked.
			fieldReader.DecodeOidArray();
			PrimeField field = new PrimeField(new BigNumber(1, fieldReader.ReadValueBytes()));
			BerCodec curveReader = new BerCodec(reader.ReadValueBytes());
			BigNumber coefficientA = new BigNumber(1, curveReader.ReadValueBytes());
			BigNumber coefficientB = new BigNumber(1, curveReader.ReadValueBytes());
			byte[] seed = null;
			// The seed is optional, so it is read only if bytes remain in the curve sequence.
			if (!curveReader.HasNoMoreData())
			{
				seed = curveReader.ReadBitStringBytes();
			}
			EllipticCurve curve = new EllipticCurve(field, coefficientA, coefficientB, seed);
			byte[] pointBytes = reader.ReadValueBytes();
			// Assumes a prefix byte followed by two coordinates of equal length. Example: a
			// 65-byte point gives (65-1)/2 = 32, so X is bytes 1..32 and Y is bytes 33..64.
			int coordinateLength = (pointBytes.Length - 1) / 2;
			byte[] x = new byte[coordinateLength];
			byte[] y = new byte[coordinateLength];
			// Only prefix 4 is accepted; any other prefix throws.
			if (pointBytes[0] == 4)
			{
				ArrayUtil.Copy(pointBytes, 1, x, 0, coordinateLength);
				ArrayUtil.Copy(pointBytes, 1 + coordinateLength, y, 0, coordinateLength);
			}
			else
			{
				throw new MailException("Unsupported ECPoint format.");
			}
			EcPoint basePoint = new EcPoint(new BigNumber(1, x), new BigNumber(1, y));
			BigNumber order = new BigNumber(1, reader.ReadValueBytes());
			int cofactor = 1;
			if (!reader.HasNoMoreData())
			{
				cofactor = reader.ReadInt32();
			}
			return new EcDomainParameters(curve, basePoint, order, cofactor);
		}

		/// <summary>
		/// Fails fast with error 271 unless the text names DSAKeyValue, RSAKeyValue or X509Data.
		/// Otherwise it parses the XML leniently and walks the tree with a stack. Certificates go
		/// to certificates and keys to keys, both lists owned by the caller.
		/// </summary>
		public static void ImportXmlKeyValue(string xml, ObjectList certificates, ObjectList keys)
		{
			if (xml.IndexOf("DSAKeyValue", System.StringComparison.Ordinal) >= 0 || xml.IndexOf("RSAKeyValue", System.StringComparison.Ordinal) >= 0 || xml.IndexOf("X509Data", System.StringComparison.Ordinal) >= 0)
			{
				LenientXmlReader reader = new LenientXmlReader(null, new object());
				reader.SetStrictMode(false);
				reader.ProcessText(xml);
				ObjectList pending = new ObjectList();
				if (reader.GetRootNode() != null)
				{
					pending.Add(reader.GetRootNode());
				}
				// Depth-first walk: the last pushed node is popped first, so sibling elements are
				// visited in reverse document order. For example, with root children A and B, B is
				// handled before A.
				while (pending.GetCount() > 0)
				{
					XPathNode node = (XPathNode)pending.GetItem(pending.GetCount() - 1);
					pending.RemoveAt(pending.GetCount() - 1);
					// A matching node is handled and then skipped with continue, so its
					// descendants are never pushed or searched.
					if (node.MatchesName("X509Data"))
					{
						// Only the single node FindByName returns is imported for each X509Data
						// element.
						XPathNode certificateNode = node.FindByName("X509Certificate");
						if (certificateNode != null)
						{
							certificates.Add(new BcfksEntry(CodecUtilities.Base64ToBytes(certificateNode.GetText())));
						}
						continue;
					}

					if (node.MatchesName("RSAKeyValue"))
					{
						KeyContainer rsaKey = new KeyContainer();
						// KeyType 1 marks an RSA container and 2 a DSA container. Child elements
						// with other names are ignored, and any field whose child is missing is
						// left unset.
						rsaKey.KeyType = 1;
						for (int i = 0; i < node.CountChildren(); i++)
						{
							XPathNode child = node.GetChildAt(i);
							if (child.MatchesName("Modulus"))
							{
								rsaKey.RsaParameters.Modulus = CodecUtilities.Base64ToBytes(child.GetText());
							}
							else
							{
								if (child.MatchesName("Exponent"))
								{
									rsaKey.RsaParameters.Exponent = CodecUtilities.Base64ToBytes(child.GetText());
								}
								else
								{
									if (child.MatchesName("D"))
									{
										rsaKey.RsaParameters.D = CodecUtilities.Base64ToBytes(child.GetText());
									}
									else
									{
										if (child.MatchesName("P"))
										{
											rsaKey.RsaParameters.P = CodecUtilities.Base64ToBytes(child.GetText());
										}
										else
										{
											if (child.MatchesName("Q"))
											{
												rsaKey.RsaParameters.Q = CodecUtilities.Base64ToBytes(child.GetText());
											}
											else
											{
												if (child.MatchesName("InverseQ"))
												{
													rsaKey.RsaParameters.InverseQ = CodecUtilities.Base64ToBytes(child.GetText());
												}
											}
										}
									}
								}
							}
						}
						keys.Add(rsaKey);
						continue;
					}

					if (node.MatchesName("DSAKeyValue"))
					{
						KeyContainer dsaKey = new KeyContainer();
						dsaKey.KeyType = 2;
						for (int i = 0; i < node.CountChildren(); i++)
						{
							XPathNode child = node.GetChildAt(i);
							if (child.MatchesName("P"))
							{
								dsaKey.DsaParameters.P = CodecUtilities.Base64ToBytes(child.GetText());
							}
							else
							{
								if (child.MatchesName("Q"))
								{
									dsaKey.DsaParameters.Q = CodecUtilities.Base64ToBytes(child.GetText());
								}
								else
								{
									if (child.MatchesName("G"))
									{
										dsaKey.DsaParameters.G = CodecUtilities.Base64ToBytes(child.GetText());
									}
									else
									{
										if (child.MatchesName("Y"))
										{
											dsaKey.DsaParameters.Y = CodecUtilities.Base64ToBytes(child.GetText());
										}
										else
										{
											if (child.MatchesName("X"))
											{
												dsaKey.DsaParameters.X = CodecUtilities.Base64ToBytes(child.GetText());
											}
										}
									}
								}
							}
						}
						keys.Add(dsaKey);
						continue;
					}

					for (int i = 0; i < node.CountChildren(); i++)
					{
						pending.Add(node.GetChildAt(i));
					}
				}
				// The error is also raised when a marker string was present but no matching
				// element produced a key or certificate.
				if (certificates.GetCount() <= 0 && keys.GetCount() <= 0)
				{
					throw new MailException(271, "Cannot open certificate store: XML encoding method is unknown.");
				}
			}
			else
			{
				throw new MailException(271, "Cannot open certificate store: XML encoding method is unknown.");
			}
		}

		/// <summary>
		/// Returns -1 for an empty list. A null, empty or "*" subject returns the first non-null
		/// entry. Otherwise a DistinguishedNameContains match wins at once, on either the raw or
		/// the normalized names. If none matches, the first case-insensitive substring match is
		/// returned, or -1 when there is none.
		/// </summary>
		public static int FindCertificateIndex(ObjectList certificates, string subject)
		{
			if (certificates.GetCount() == 0)
			{
				return -1;
			}
			int partialMatch = -1;
			for (int i = 0; i < certificates.GetCount(); i++)
			{
				// Null slots are skipped, so a wildcard subject can return an index greater than
				// 0.
				if (certificates.GetItem(i) != null)
				{
					string name = FormatDistinguishedName(((CertificateBlob)certificates.GetItem(i)).Certificate.TbsCertificate.Subject.Entries);
					if (subject == null || subject.Length == 0 || subject.Equals("*"))
					{
						return i;
					}
					if (DistinguishedNameContains(name, subject) || DistinguishedNameContains(NormalizeDistinguishedName(name), NormalizeDistinguishedName(subject)))
					{
						return i;
					}
					// partialMatch < 0 keeps the earliest fallback. Later entries can still
					// replace it only by a full match, which returns immediately.
					if (partialMatch < 0 && (name.ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture)) || NormalizeDistinguishedName(name).ToLower(System.Globalization.CultureInfo.InvariantCulture).Contains(NormalizeDistinguishedName(subject.ToLower(System.Globalization.CultureInfo.InvariantCulture)))))
					{
						partialMatch = i;
					}
				}
			}
			return partialMatch;
		}

		/// <summary>
		/// Puts the text from start up to the next CR or LF into line[0]. It returns the index just
		/// past the terminator, treating CRLF as one terminator and a lone CR or LF as one
		/// character, or text.Length at the end. The one-element array acts as an out parameter.
		/// </summary>
		private static int ReadLine(string text, int start, string[] line)
		{
			line[0] = "";
			int end = start;
			while (end < text.Length && text[end] != '\r' && text[end] != '\n')
			{
				end++;
			}
			line[0] = CodecUtilities.SubstringRange(text, start, end);
			if (end + 1 < text.Length && text[end] == '\r' && text[end + 1] == '\n')
			{
				return end + 2;
			}
			if (end < text.Length)
			{
				return end + 1;
			}
			return end;
		}

		/// <summary>
		/// Accepts A-Z, a-z, 0-9, '+' and '/'. '=' is allowed only as the final character or as a
		/// final "==". Examples: "QQ==" gives true and "a=b" gives false. An empty string gives
		/// true, so blank lines count as base64 in the PEM state machine.
		/// </summary>
		private static bool IsBase64String(string text)
		{
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c != '/' && c != '+')
				{
					if (c < '0' || c > '9')
					{
						if (c < 'a' || c > 'z')
						{
							if (c < 'A' || c > 'Z')
							{
								if (c == '=' && i + 1 == text.Length)
								{
									return true;
								}
								if (c == '=' && i + 2 == text.Length && text[i + 1] == '=')
								{
									return true;
								}
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		private static int SkipWhitespace(string text, int position)
		{
			while (position < text.Length && (text[position] == ' ' || text[position] == '\t' || text[position] == '\r' || text[position] == '\n'))
			{
				position++;
			}
			return position;
		}

		/// <summary>
		/// Expects "Name: value" lines joined by CRLF. Spaces after the colon are skipped. A
		/// backslash directly before CRLF continues the value onto the next line with the backslash
		/// and CRLF dropped. Returns null instead of an empty table when no header was found.
		/// </summary>
		private static Hashtable ParseHeaders(string text)
		{
			Hashtable headers = new Hashtable();
			if (text != null && text.Length > 0)
			{
				int position = 0;
				// The loop runs only while a colon remains ahead of position, so trailing text
				// without a colon is ignored.
				while (position < text.Length && text.IndexOf(':', position) > 0)
				{
					string name = "";
					string value = "";
					while (text[position] != ':')
					{
						name += text[position].ToString();
						position++;
					}
					position++;
					while (position < text.Length && text[position] == ' ')
					{
						position++;
					}
					while (position < text.Length && text[position] != '\r')
					{
						if (text[position] == '\\' && position + 2 < text.Length && text[position + 1] == '\r' && text[position + 2] == '\n')
						{
							position += 3;
						}
						else
						{
							value += text[position].ToString();
							position++;
						}
					}
					// Skips the CRLF after the value. After the last header position passes the
					// end, which stops the loop.
					position += 2;
					name = name.Trim();
					value = value.Trim();
					SystemUtil.SetDictionaryValue(headers, name, value);
				}
			}
			if (headers.Count <= 0)
			{
				return null;
			}
			return headers;
		}

		/// <summary>
		/// Rebuilds a block written on one line into header, body and footer lines joined by CRLF.
		/// Example: "-----BEGIN X-----AAAA-----END X-----" gives header "-----BEGIN X-----", body
		/// "AAAA" and footer "-----END X-----". Returns "" when the text does not start with
		/// dashes, a delimiter is missing, the text does not end with dashes, or the BEGIN and END
		/// labels differ.
		/// </summary>
		public static string ExtractPemBlock(string text)
		{
			TextBuilder builder = new TextBuilder();
			text = text.Trim();
			if (!text.StartsWith("----", System.StringComparison.Ordinal))
			{
				return "";
			}
			// The search starts at 4, past the first four dashes of the opening run. For a
			// five-dash header it finds the dashes after the label; the check below absorbs one
			// extra dash.
			int headerEnd = text.IndexOf("----", 4, System.StringComparison.Ordinal);
			if (headerEnd < 0)
			{
				return "";
			}
			headerEnd += 4;
			string beginLabel = CodecUtilities.SubstringRange(text, 0, headerEnd).Replace('-', ' ').Replace('\t', ' ').Replace("BEGIN", "").Trim();
			if (headerEnd < text.Length && text[headerEnd] == '-')
			{
				headerEnd++;
			}
			builder.Append(CodecUtilities.SubstringRange(text, 0, headerEnd)).Append("\r\n");
			int footerStart = text.IndexOf("----", headerEnd, System.StringComparison.Ordinal);
			if (footerStart < 0)
			{
				return "";
			}
			builder.Append(CodecUtilities.SubstringRange(text, headerEnd, footerStart)).Append("\r\n");
			string footer = CodecUtilities.SubstringFrom(text, footerStart);
			if (!footer.EndsWith("----", System.StringComparison.Ordinal))
			{
				return "";
			}
			if (!beginLabel.Equals(footer.Replace('-', ' ').Replace('\t', ' ').Replace("END", "").Trim()))
			{
				return "";
			}
			builder.Append(footer);
			return builder.GetText();
		}

		/// <summary>
		/// Line-driven states: 0 finds a dash-delimited line, 1 checks the BEGIN line, 2 peeks at
		/// the first body line, 3 collects headers, 4 collects base64, and 5 checks the END line
		/// and stores the block. On an error the loop stops, but blocks already stored still count,
		/// so the result is true if at least one block was parsed.
		/// </summary>
		public static bool ParsePemBlocks(string text, ObjectList labels, ObjectList headerList, ObjectList dataList)
		{
			int position = 0;
			int length = text.Length;
			int state = 0;
			string label = "";
			Hashtable headers = null;
			byte[] data = null;
			string[] line = new string[]
			{
				""
			};
			string dashes = "";
			string error = null;
			TextBuilder2 buffer = null;
			while (position < length)
			{
				switch (state)
				{
					case 0:
						label = "";
						dashes = "";
						position = SkipWhitespace(text, position);
						position = ReadLine(text, position, line);
						line[0] = line[0].Trim();
						if (!line[0].StartsWith("----", System.StringComparison.Ordinal) || !line[0].EndsWith("----", System.StringComparison.Ordinal))
						{
							// Lines that are not dash-delimited are skipped, so text around the
							// blocks is ignored.
							break;
						}
						// The delimiter line was the last line of the text, as with a whole block
						// on one line. Parsing restarts on the text after ExtractPemBlock rebuilds
						// it.
						if (position == text.Length)
						{
							position = 0;
							state = FinalParseState;
							continue;
						}
						state = 1;
						goto case 1;
					case 1:
						{
							string beginLine = line[0];
							for (int i = 0; i < beginLine.Length && beginLine[i] == '-'; i++)
							{
								dashes += beginLine[i].ToString();
							}
							// Only four or five leading dashes are accepted, and the line must end
							// with the same run. The same run must close the END line in state 5.
							if (dashes.Length == 4 || dashes.Length == 5)
							{
								if (beginLine.EndsWith(dashes, System.StringComparison.Ordinal))
								{
									beginLine = CodecUtilities.SubstringRange(beginLine, dashes.Length, beginLine.Length - dashes.Length).Trim();
									if (beginLine.StartsWith("BEGIN ", System.StringComparison.Ordinal))
									{
										label = CodecUtilities.SubstringFrom(beginLine, "BEGIN ".Length).Trim();
										state = 2;
										break;
									}
								}
							}
							error = "Invalid begin: " + beginLine;
							break;
						}
					case 2:
						// The return value is ignored, so the first body line is only peeked.
						// State 3 or 4 reads it again and consumes it.
						ReadLine(text, position, line);
						line[0] = line[0].Trim();
						buffer = new TextBuilder2();
						headers = null;
						if (IsBase64String(line[0]))
						{
							state = 4;
							break;
						}
						if (line[0].Contains(":"))
						{
							state = 3;
							break;
						}
						error = "Invalid PEM line: " + line[0];
						break;
					case 3:
						position = ReadLine(text, position, line);
						line[0] = line[0].Trim();
						if (line[0].Length > 0)
						{
							// A base64-looking line ends the headers unless the previous header
							// line ended with a backslash continuation. That line then becomes the
							// first line of the body.
							if (!buffer.EndsWith("\\") && IsBase64String(line[0]))
							{
								headers = ParseHeaders(buffer.GetText());
								buffer.SetText(line[0]);
								state = 4;
								break;
							}
							if (buffer.Length() > 0)
							{
								buffer.Append("\r\n");
							}
							buffer.Append(line[0]);
							break;
						}
						// A blank line also ends the headers, and the body starts on the following
						// line.
						headers = ParseHeaders(buffer.GetText());
						buffer.Clear();
						state = 4;
						break;
					case 4:
						position = ReadLine(text, position, line);
						line[0] = line[0].Trim();
						if (IsBase64String(line[0]))
						{
							buffer.Append(line[0]);
							break;
						}
						// The first line that is not base64 ends the body. That line is then
						// checked as the END line in state 5.
						data = CodecUtilities.Base64ToBytes(buffer.ToString());
						state = 5;
						goto case 5;
					case 5:
						{
							string endLine = line[0];
							if (endLine.StartsWith(dashes, System.StringComparison.Ordinal) && endLine.EndsWith(dashes, System.StringComparison.Ordinal))
							{
								endLine = CodecUtilities.SubstringRange(endLine, dashes.Length, endLine.Length - dashes.Length).Trim();
								if (endLine.Equals("END " + label))
								{
									labels.Add(label);
									headerList.Add(headers);
									dataList.Add(data);
									state = 0;
									break;
								}
							}
							error = "Invalid end: " + endLine;
							break;
						}
					case 100:
						// If the text cannot be rebuilt, ExtractPemBlock returns "" and the loop
						// ends with no further blocks.
						text = ExtractPemBlock(text);
						position = 0;
						length = text.Length;
						state = 0;
						break;
				}
				if (error != null)
				{
					break;
				}
			}
			return labels.GetCount() > 0;
		}

		/// <summary>
		/// The cheap substring test avoids a full parse when the label is absent. The first block
		/// whose label matches exactly is returned, and null is returned otherwise.
		/// </summary>
		public static byte[] GetPemData(string text, string label)
		{
			if (text.Contains("BEGIN " + label) && text.Contains("END " + label))
			{
				ObjectList labels = new ObjectList();
				ObjectList headers = new ObjectList();
				ObjectList contents = new ObjectList();
				if (!ParsePemBlocks(text, labels, headers, contents))
				{
					return null;
				}
				for (int i = 0; i < labels.GetCount(); i++)
				{
					if (label.Equals(labels.GetItem(i)))
					{
						return (byte[])contents.GetItem(i);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Stores every line that contains a colon as a name/value pair in fields. The lines
		/// counted by Public-Lines and Private-Lines are concatenated into blocks under "Public"
		/// and "Private". The result is true only if the required fields exist for the format
		/// version found. Both tables are filled even when the result is false.
		/// </summary>
		public static bool IsPuttyKeyFile(string text, Hashtable fields, Hashtable blocks)
		{
			int position = 0;
			int length = text.Length;
			string[] line = new string[]
			{
				""
			};
			while (position < length)
			{
				position = ReadLine(text, position, line);
				line[0] = line[0].Trim();
				if (line[0].Contains(":"))
				{
					int colon = line[0].IndexOf(":", System.StringComparison.Ordinal);
					string name = line[0].Substring(0, colon).Trim();
					string value = line[0].Substring(colon + 1).Trim();
					SystemUtil.SetDictionaryValue(fields, name, value);
					if (name.Equals("Public-Lines"))
					{
						// int.Parse throws on a count that is not a number. A count larger than
						// the lines left just collects empty strings at the end.
						int lineCount = int.Parse(value);
						string publicBlob = "";
						for (int i = 0; i < lineCount; i++)
						{
							position = ReadLine(text, position, line);
							line[0] = line[0].Trim();
							publicBlob += line[0];
						}
						SystemUtil.SetDictionaryValue(blocks, "Public", publicBlob);
					}
					if (name.Equals("Private-Lines"))
					{
						int lineCount = int.Parse(value);
						string privateBlob = "";
						for (int i = 0; i < lineCount; i++)
						{
							position = ReadLine(text, position, line);
							line[0] = line[0].Trim();
							privateBlob += line[0];
						}
						SystemUtil.SetDictionaryValue(blocks, "Private", privateBlob);
					}
				}
			}
			if (fields.ContainsKey("PuTTY-User-Key-File-3"))
			{
				if (!fields.ContainsKey("Encryption") || !fields.ContainsKey("Comment") || !fields.ContainsKey("Public-Lines") || !fields.ContainsKey("Private-Lines") || !fields.ContainsKey("Private-MAC"))
				{
					return false;
				}
				string keyType = (string)SystemUtil.GetDictionaryValue(fields, "PuTTY-User-Key-File-3");
				if (!keyType.Equals(RsaKeyType) && !keyType.Equals("ssh-dsa") && !keyType.Equals(DsaKeyType) && !keyType.Equals(Ed25519KeyType) && !keyType.Equals(Ed448KeyType) && !keyType.Equals(EcdsaP256KeyType) && !keyType.Equals(EcdsaP384KeyType) && !keyType.Equals(EcdsaP521KeyType))
				{
					return false;
				}
				string encryption = (string)SystemUtil.GetDictionaryValue(fields, "Encryption");
				// For version 3, aes256-cbc also requires the Key-Derivation and Argon2 fields.
				// Any encryption other than aes256-cbc or none falls through to false.
				if (encryption.Equals("aes256-cbc"))
				{
					return fields.ContainsKey("Key-Derivation") && fields.ContainsKey("Argon2-Memory") && fields.ContainsKey("Argon2-Passes") && fields.ContainsKey("Argon2-Parallelism") && fields.ContainsKey("Argon2-Salt");
				}
				if (encryption.Equals("none"))
				{
					return true;
				}
			}
			else
			{
				// Version 3 takes precedence when both it and an older version line are present.
				// Versions 1 and 2 accept only aes256-cbc or none, with no key-derivation fields
				// required.
				if (fields.ContainsKey("PuTTY-User-Key-File-1") || fields.ContainsKey("PuTTY-User-Key-File-2"))
				{
					if (!fields.ContainsKey("Encryption") || !fields.ContainsKey("Comment") || !fields.ContainsKey("Public-Lines") || !fields.ContainsKey("Private-Lines") || !fields.ContainsKey("Private-MAC"))
					{
						return false;
					}
					string keyType = fields.ContainsKey("PuTTY-User-Key-File-1") ? (string)SystemUtil.GetDictionaryValue(fields, "PuTTY-User-Key-File-1") : (string)SystemUtil.GetDictionaryValue(fields, "PuTTY-User-Key-File-2");
					if (!keyType.Equals(RsaKeyType) && !keyType.Equals("ssh-dsa") && !keyType.Equals(DsaKeyType) && !keyType.Equals(Ed25519KeyType) && !keyType.Equals(Ed448KeyType) && !keyType.Equals(EcdsaP256KeyType) && !keyType.Equals(EcdsaP384KeyType) && !keyType.Equals(EcdsaP521KeyType))
					{
						return false;
					}
					string encryption = (string)SystemUtil.GetDictionaryValue(fields, "Encryption");
					if (encryption.Equals("aes256-cbc") || encryption.Equals("none"))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Passes the bytes and password on to ParseInputData, with null for its remaining three
		/// arguments.
		/// </summary>
		public static void ImportKeyBlob(Pkcs12Store2 store, byte[] data, string password)
		{
			ParseInputData(store, data, password, null, null, null);
		}
	}
}
