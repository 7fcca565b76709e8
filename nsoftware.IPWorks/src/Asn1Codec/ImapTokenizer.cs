/*
 * Splits IMAP response bytes into tokens, and runs a multi-connection TCP/TLS server that tracks
 * accepted sockets by ID and passes their callbacks on to owner event interfaces. ImapTokenizer
 * keeps a read position and an end bound over one byte array; each ReadNextToken call consumes one
 * atom, quoted string, {n} literal or parenthesized group, plus one trailing space. TcpServer
 * checks each accepted socket against an allow-list and the ConnectionRequest event, copies its
 * own settings onto a new connection, and stores it in Connections under the socket's hash code.
 * The connect and disconnect handlers keep Connections and ClosingConnections up to date, and
 * DisconnectAll polls those two collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Support;
using Asn1Codec;
namespace Asn1Codec 
{




	internal class ImapTokenizer 
	{
		public const string LineBreak = "\r\n";
		private const char OpenParen = '(';
		private const char CloseParen = ')';
		private const char Space = ' ';
		private const char OpenBrace = '{';
		private const char CloseBrace = '}';
		private const char Quote = '"';
		private const char Backslash = '\\';

		/// <summary>
		/// Tokens are read from data[position] up to, but not including, data[length]; length can
		/// be smaller than data.Length when a trailing ')' is dropped.
		/// </summary>
		private byte[] data;
		private int position;
		private int length;

		/// <summary>
		/// Drops at most one leading '(' and one trailing ')' and returns the text between them.
		/// For "(A B)" the range is 1..4, giving "A B"; for "(" start becomes 1 and end stays 1,
		/// giving an empty range.
		/// </summary>
		private static string StripParentheses(string text) 
		{
			int start = 0;
			if (start < text.Length && text[start] == OpenParen) 
			{
				start++;
			}
			int end = text.Length;
			if (end > start && text[end - 1] == CloseParen) 
			{
				end--;
			}
			return CodecUtilities.SubstringRange(text, start, end);
		}

		internal ImapTokenizer(byte[] data):this (data, false) 
		{
		}

		/// <summary>
		/// With stripParentheses, a leading '(' is skipped by advancing position, and a trailing
		/// ')' is excluded by shrinking length. HasMore, IndexOf and the token scans all stop at
		/// length, so that ')' is never read.
		/// </summary>
		internal ImapTokenizer(byte[] data, bool stripParentheses) 
		{
			this.data = data;
			this.length = data.Length;
			if (stripParentheses && this.length > 0) 
			{
				if (this.data[0] == '(') 
				{
					this.position++;
				}
				if (this.data[this.length - 1] == ')') 
				{
					this.length--;
				}
			}
		}

		/// <summary>
		/// Unlike ReadNextToken(false), this asks for quoted tokens to come back without their
		/// quotes and escapes.
		/// </summary>
		internal byte[] ReadValue() 
		{
			return this.ReadNextToken(true);
		}

		/// <summary>
		/// Reads one token starting at position and leaves position after the token and at most one
		/// space that follows it. The first byte after any leading spaces chooses the form: '{' for
		/// a literal, '"' for a quoted string, '(' for a nested list, and anything else for an atom
		/// that runs to the next space.
		/// </summary>
		internal byte[] ReadNextToken(bool unquote) 
		{
			if (!this.HasMore()) 
			{
				// Once the input is used up, every call returns an empty array.
				return EmptyBytes.Value;
			}
			try 
			{
				int end;
				int start = this.position;
				byte current = this.data[this.position++];
				while (current == Space) 
				{
					current = this.data[this.position++];
				}
				byte[] token;
				if (current == OpenBrace) 
				{
					// Literal form "{n}" CRLF followed by n bytes. The digits between the braces
					// give n, and the token is the n bytes after the CRLF. For "{3}\r\nabc",
					// braceEnd is 2, so the token is bytes 5..8, "abc".
					int braceEnd = this.IndexOf((byte)CloseBrace, this.position);
					int literalLength = ImapSession.ParseIntSafe(CodecUtilities.DecodeLatin1Range(this.data, start + 1, braceEnd - start - 1));
					this.position = braceEnd + 1 + ImapTokenizer.LineBreak.Length + literalLength;
					end = this.position;
					if (this.position < this.length && this.data[this.position] == Space) 
					{
						this.position++;
					}
					token = this.Slice(braceEnd + 1 + ImapTokenizer.LineBreak.Length, end);
				}
				else if (current == Quote) 
				{
					ByteBuffer buffer = new ByteBuffer();
					// ReadQuotedString stops at the index of the closing quote. Adding 2 moves
					// past that quote and the separator after it, so a following token starts on
					// its first byte.
					this.position = ImapTokenizer.ReadQuotedString(this.data, this.position, buffer) + 2;
					token = buffer.ToArray();
				}
				else if (current == OpenParen) 
				{
					// Counts nesting depth so that only the ')' matching the opening '(' ends the
					// token. Quoted strings and literals inside are skipped whole, so any
					// parentheses they contain are not counted.
					int depth = 1;
					while (this.position < this.length) 
					{
						switch ((char)this.data[this.position++]) 
						{
							case Quote:
								// Jumps to the next quote. A quote preceded by an odd run of
								// backslashes is escaped, so the search continues. An even run
								// means the backslashes escape each other and the quote closes the
								// string. For example, a\\" has two backslashes and closes; a\"
								// has one and does not.
								this.position = this.IndexOf((byte)Quote, this.position);
								while (this.data[this.position - 1] == Backslash) 
								{
									if (this.data[this.position - 1] == Backslash) 
									{
										int backslashes = 1;
										for (; this.data[this.position - 1 - backslashes] == Backslash; backslashes++) 
										{}
										if (backslashes % 2 == 0) 
										{
											break;
										}
										this.position = this.IndexOf((byte)Quote, this.position + 1);
									}
								}
								this.position++;
								break;
							case OpenBrace:
								// Inside a list, the digits run from the byte after '{' up to '}'.
								// The skip covers the CRLF and that many literal bytes, which may
								// contain any bytes at all.
								int literalEnd = this.IndexOf((byte)CloseBrace, this.position);
								int size = ImapSession.ParseIntSafe(CodecUtilities.DecodeLatin1Range(this.data, this.position, literalEnd - this.position));
								this.position = literalEnd + 1 + ImapTokenizer.LineBreak.Length + size;
								break;
							case OpenParen:
								depth++;
								break;
							case CloseParen:
								depth--;
								break;
						}
						if (depth == 0) 
						{
							break;
						}
					}
					// The token keeps its outer parentheses. Callers can pass it to a new
					// tokenizer with stripParentheses set to read its members.
					end = this.position;
					if (this.position < this.length && this.data[this.position] == Space) 
					{
						this.position++;
					}
					token = this.Slice(start, end);
				}
				else 
				{
					// IndexOf returns -1 when there is no further space, which makes position 0.
					// It is then set to length + 1 so the slice ends at length and HasMore reports
					// false. For "FLAGS" with length 5 this gives Slice(0, 5).
					this.position = this.IndexOf((byte)Space, this.position) + 1;
					if (this.position == 0) 
					{
						this.position = this.length + 1;
					}
					token = this.Slice(start, this.position - 1);
				}
				return token;
			}
			catch (Exception) 
			{
				this.position = this.length;
				return EmptyBytes.Value;
			}
		}

		/// <summary>
		/// Returns the contents of the last quoted string in the buffer. It scans backward from the
		/// end and ignores position, which it leaves unchanged. The opening quote is the nearest
		/// earlier quote that is not directly preceded by a backslash. With no quotes, the -1
		/// indexes throw and an empty array is returned.
		/// </summary>
		internal byte[] ReadLastQuoted() 
		{
			if (!this.HasMore()) 
			{
				return EmptyBytes.Value;
			}
			try 
			{
				int end = this.LastIndexOf((byte)Quote);
				int start = this.LastIndexOfFrom((byte)Quote, end - 1);
				while ((char)this.data[start - 1] == Backslash) 
				{
					start = this.LastIndexOfFrom((byte)Quote, start - 1);
				}
				return this.Slice(start + 1, end);
			}
			catch (Exception) 
			{
				return EmptyBytes.Value;
			}
		}

		/// <summary>
		/// Copies bytes from index up to the next unescaped quote into output and returns that
		/// quote's index, or source.Length if no quote is found. \" and \\ produce only the escaped
		/// byte. Any other escape keeps both the backslash and the byte, so a\"b\n gives a"b\n. A
		/// backslash in the last byte is copied as is.
		/// </summary>
		internal static int ReadQuotedString(byte[] source, int index, ByteBuffer output) 
		{
			while (index < source.Length) 
			{
				byte current = source[index];
				if ((char)current == Quote) 
				{
					break;
				}
				if ((char)current == Backslash && index < source.Length - 1) 
				{
					index++;
					byte escaped = source[index];
					switch ((char)escaped) 
					{
						case Quote:
							break;
						case Backslash:
							break;
						default:
							output.Append(current);
							break;
					}
					current = escaped;
				}
				output.Append(current);
				index++;
			}
			return index;
		}

		/// <summary>
		/// Wraps text in double quotes and puts a backslash before each quote or backslash inside
		/// it, so a"b becomes "a\"b". With keepOuterQuotes, a quote or backslash at the first or
		/// last position is dropped rather than escaped, so "ab" stays "ab" instead of gaining
		/// escaped quotes.
		/// </summary>
		internal static string QuoteString(string text, bool keepOuterQuotes) 
		{
			Support.TextBuilder builder = new Support.TextBuilder();
			for (int index = 0; index < text.Length; index++) 
			{
				char current = text[index];
				if (current == Backslash || current == Quote) 
				{
					if (keepOuterQuotes && (index == 0 || index + 1 == text.Length)) 
					{
						continue;
					}
					builder.Append(Backslash);
				}
				builder.Append(current);
			}
			return "\"" + builder.GetText() + "\"";
		}

		internal bool HasMore() 
		{
			return (this.position < this.length);
		}

		/// <summary>
		/// Searches only up to length, so a ')' excluded by the constructor is never matched.
		/// Returns -1 when the byte is not found.
		/// </summary>
		private int IndexOf(byte value, int startIndex) 
		{
			for (int index = startIndex; index < this.length; index++) 
			{
				if (this.data[index] == value) 
				{
					return index;
				}
			}
			return -1;
		}

		private int LastIndexOf(byte value) 
		{
			return this.LastIndexOfFrom(value, this.length - 1);
		}

		/// <summary>
		/// Scans toward index 0 and returns -1 when nothing matches. A negative startIndex returns
		/// -1 at once.
		/// </summary>
		private int LastIndexOfFrom(byte value, int startIndex) 
		{
			for (int index = startIndex; index >= 0; index--) 
			{
				if (this.data[index] == value) 
				{
					return index;
				}
			}
			return -1;
		}

		/// <summary>
		/// Copies data[start..end) into a new array, so the token does not share storage with the
		/// tokenizer's buffer.
		/// </summary>
		private byte[] Slice(int start, int end) 
		{
			byte[] result = new byte[end - start];
			ArrayUtil.Copy(this.data, start, result, 0, end - start);
			return result;
		}
	}	
	
	
	
	
	
		
	internal class TcpServer : TcpServerBase 
	{
		public const int ErrorInvalidConnectionId = 126;
		public const int ErrorNotActive = 105;
		public const int ErrorAlreadyActive = 108;
		/// <summary>
		/// Set while DisconnectAll runs, so a nested or concurrent call returns at once instead of
		/// starting a second shutdown.
		/// </summary>
		private bool disconnecting;
		protected internal bool Enabled;
		protected internal ISslConnectionEvents SslEvents;
		private bool logEnabled;
		private int noDelayValue;
		private int defaultConnectionTimeout;
		private int defaultIdleTimeout;
		private ISslMultiConnectionEvents events;
		protected internal int MaxConnections = 100000;
		protected internal CertificateCache ConnectionSettings = new CertificateCache();
		private int preferredDhGroupBits = 1024;
		/// <summary>
		/// Maps a connection ID, the string form of the accepted socket's hash code, to its
		/// TcpClientControl. Entries are added in HandleAccepted and removed by the connect-failure
		/// and disconnect handlers.
		/// </summary>
		public System.Collections.Hashtable Connections = new System.Collections.Hashtable();
		/// <summary>
		/// Holds the IDs of connections that have reported a successful connect (code 0) and not
		/// yet disconnected. DisconnectAll compares its count with Connections to know when every
		/// pending connect has finished.
		/// </summary>
		public ObjectList ClosingConnections = new ObjectList();
		private byte[] certificate = EmptyBytes.Value;
		private int maxLineLength = 2048;
		private string allowedClients = "*";
		
		/// <summary>
		/// The owner receives per-connection events only if it implements
		/// ISslMultiConnectionEvents, and TLS events only if it implements ISslConnectionEvents. In
		/// the second case the server switches to server-side TLS and tries SSL mode 3, ignoring a
		/// MailException if that mode is refused.
		/// </summary>
		public TcpServer(object owner, object context):base (owner, context) 
		{
			if (owner is ISslMultiConnectionEvents) 
			{
				this.events = ((ISslMultiConnectionEvents)owner);
			}
			this.InitializeDefaults();
			if (owner is ISslConnectionEvents) 
			{
				this.SslEvents = ((ISslConnectionEvents)owner);
				this.SetSslClientMode(false);
				try 
				{
					this.SetSslMode(3);
				}
				catch (MailException) 
				{
				}
			}
		}
		public override void Reset() 
		{
			this.InitializeDefaults();
		}

		/// <summary>
		/// Used by both the constructor and Reset. Buffer sizes are changed only when PlatformInfo
		/// reports an OS major version of 6 or higher.
		/// </summary>
		private void InitializeDefaults() 
		{
			this.MaxConnections = 100000;
			this.disconnecting = false;
			this.Enabled = false;
			this.ConnectionSettings = new CertificateCache();
			this.preferredDhGroupBits = 1024;
			this.Connections = new System.Collections.Hashtable();
			this.ClosingConnections = new ObjectList();
			this.certificate = EmptyBytes.Value;
			this.logEnabled = false;
			this.noDelayValue = 0;
			this.defaultConnectionTimeout = 0;
			this.maxLineLength = 2048;
			this.SetTimeoutCount(0);
			if (PlatformInfo.GetOsMajorVersion() >= 6) 
			{
				this.SetInBufferSize(65536);
				this.SetOutBufferSize(this.DefaultBufferSize);
			}
			this.UseHostFallback = false;
			this.UseDefaultAddress = true;
		}
		/// <summary>
		/// When interrupted, all connections are closed before the base class handles the
		/// interrupt. A disposed server skips the disconnect.
		/// </summary>
		public override void HandleInterruptRequest(bool interrupt) 
		{
			if (interrupt && !this.Disposed) 
			{
				this.DisconnectAll();
			}
			base.HandleInterruptRequest(interrupt);
		}

		/// <summary>
		/// Each Send method looks up the connection first, so an unknown ID throws MailException
		/// 126 before anything is sent.
		/// </summary>
		public void SendText(object connectionId, string text) 
		{
			this.GetConnection(connectionId).SendFile(text);
		}

		public void SendEncoded(object connectionId, StreamAdapter stream) 
		{
			this.GetConnection(connectionId).SetSendStream(stream);
		}

		public void SendBytes(object connectionId, byte[] data) 
		{
			this.GetConnection(connectionId).SendBytesChecked(data);
		}

		public void SendStream(object connectionId, StreamAdapter stream) 
		{
			this.GetConnection(connectionId).SendStream(stream);
		}

		/// <summary>
		/// Adds LineTerminator before encoding, so the peer receives exactly one terminator per
		/// call.
		/// </summary>
		public void SendLine(object connectionId, string text) 
		{
			this.GetConnection(connectionId).SendBytesChecked(TextEncoder.GetBytes(text + this.LineTerminator));
		}

		public void CloseConnection(object connectionId) 
		{
			this.GetConnection(connectionId).ConnectInternal(false);
		}
		public void FlushConnection(string connectionId) 
		{
			this.GetConnection(connectionId).RaiseInterrupt();
		}
		public void Stop() 
		{
			this.DisconnectAll();
		}
		/// <summary>
		/// Stops listening under the lock, then waits without holding it. This lets connection
		/// threads take SyncRoot in HandleDisconnected while this method waits.
		/// </summary>
		public virtual void DisconnectAll() 
		{
			lock (this.SyncRoot) 
			{
				if (this.disconnecting) 
				{
					return;
				}
				this.disconnecting = true;
				try 
				{
					this.SetListening(false);
				}
				catch (MailException) 
				{
				}
			}
			try 
			{
				// First waits until every registered connection has reported its connect outcome,
				// so none is left half-open when the disconnects are sent.
				while (this.ClosingConnections.GetCount() < SystemUtil.GetDictionaryCount(this.Connections)) 
				{
					this.WaitRemaining();
				}
				// Iterates a copy because disconnect handlers remove entries from Connections
				// during the loop; a connection is read once, and one already gone is skipped.
				System.Collections.IEnumerator enumerator = SystemUtil.GetDictionaryKeyEnumerator((System.Collections.Hashtable) this.Connections.Clone());
				while (enumerator.MoveNext()) 
				{
					TcpClientControl connection = (TcpClientControl) SystemUtil.GetDictionaryValue(this.Connections, enumerator.Current);
					if (connection != null) 
					{
						connection.DisconnectInternal(false, false);
					}
				}
				// Each disconnect handler removes its entry, so the count reaching zero means
				// every connection has finished closing.
				while (SystemUtil.GetDictionaryCount(this.Connections) > 0) 
				{
					this.WaitRemaining();
				}
				this.ClosingConnections.Clear();
			}
			finally 
			{
				// Cleared even if a wait or disconnect throws, so a later call can start a new
				// shutdown.
				this.disconnecting = false;
			}
		}
			
		public void ResetConnection(object connectionId) 
		{
			TcpClientControl connection = this.GetConnection(connectionId);
			// Starts TLS on the existing connection, using that connection's own timeout count.
			connection.StartSslWithTimeout(connection.GetTimeoutCount());
		}
		public void PurgeConnection(object connectionId) 
		{
			this.GetConnection(connectionId).Purge();
		}
		public override void SetEnabled(bool value) 
		{
			this.Enabled = value;
		}
		public override bool IsEnabled() 
		{
			return this.Enabled;
		}
			
		/// <summary>
		/// Handles configuration by name. A query returns the current value as text; a set stores
		/// the value and falls through to return an empty string. Names not listed here go to the
		/// base class. Options that take a connection ID use GetConnection, so an unknown ID throws
		/// MailException 126.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) 
		{
			if (request.Matches("MaxConnections"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetMaxConnections())) ?? "";
				}
				else
				{
					this.SetMaxConnections(request.GetInt());
				}

			}
			else if (request.Matches("MaxLineLength") || request.Matches("DefaultMaxLineLength"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetMaxLineLength2())) ?? "";
				}
				else
				{
					this.SetMaxLineLength2(request.GetInt());
				}

			}
			else if (request.Matches("PreferredDHGroupBits"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.preferredDhGroupBits)) ?? "";
				}
				else
				{
					this.preferredDhGroupBits = request.GetInt();
				}

			}
			else if (request.Matches("SSLProvider"))
			{
				if (request.IsQuery())
				{
					return this.GetUserName() ?? "";
				}
				else
				{
					this.SetUserName(request.GetValue());
				}

			}
			else if (request.Matches("SSLCipherStrength"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetPort())) ?? "";
				}
				else
				{
					this.SetPort(request.GetInt());
				}

			}
			else if (request.Matches("SSLEnabledProtocols"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetTimeout())) ?? "";
				}
				else
				{
					this.SetTimeout(request.GetInt());
				}

			}
			else if (request.Matches("SSLEnabledCipherSuites") || request.Matches("DefaultSSLEnabledCipherSuites"))
			{
				// With a connection ID the option applies to that one connection; without one it
				// applies to the server default, which HandleAccepted copies to every new
				// connection.
				if (!CodecUtilities.IsNullOrEmpty(request.GetConnectionId()))
				{
					ClientConnection connection = (ClientConnection) this.GetConnection(request.GetConnectionId());
					if (request.IsQuery())
					{
						return connection.GetRemoteUser();
					}
					else
					{
						connection.Send(request.GetValue());
					}

				}
				else
				{
					if (request.IsQuery())
					{
						return this.GetSslEnabledCipherSuites();
					}
					else
					{
						this.SetSslEnabledCipherSuites(request.GetValue());
					}
				}

			}
			else if (request.Matches("SSLSecurityFlags"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetBufferSize())) ?? "";
				}
				else
				{
					this.SetBufferSize(request.GetInt());
				}

			}
			else if (request.Matches("SSLClientMode"))
			{
				if (request.IsQuery())
				{
					return (this.IsConnected().ToString()) ?? "";
				}
				else
				{
					this.SetSslClientMode(request.GetBool());
				}

			}
			else if (request.Matches("KeepAlive"))
			{
				if (request.IsQuery())
				{
					return (this.GetTcpKeepAlive().ToString()) ?? "";
				}
				else
				{
					this.SetTcpKeepAlive(request.GetBool());
				}
			}
			else if (request.Matches("Linger"))
			{
				if (request.IsQuery())
				{
					return (this.GetLinger().ToString()) ?? "";
				}
				else
				{
					this.SetLinger(request.GetBool());
				}

			}
			else if (request.Matches("DefaultConnectionTimeout"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetDefaultConnectionTimeout())) ?? "";
				}
				else
				{
					this.SetDefaultConnectionTimeout(request.GetInt());
				}
			}
			else if (request.Matches("AllowedClients"))
			{
				if (request.IsQuery())
				{
					return this.GetAllowedClients();
				}
				else
				{
					this.SetAllowedClients(request.GetValue());
				}
			}
			else if (request.Matches("DefaultIdleTimeout"))
			{
				if (request.IsQuery())
				{
					return string.Concat((this.GetDefaultIdleTimeout())) ?? "";
				}
				else
				{
					this.SetDefaultIdleTimeout(request.GetInt());
				}
			}
			else if (request.Matches("IdleTimeout"))
			{
				// Without a connection ID this option does nothing and returns an empty string.
				// DefaultIdleTimeout sets the value for future connections.
				if (!CodecUtilities.IsNullOrEmpty(request.GetConnectionId()))
				{
					TcpClientControl connection = this.GetConnection(request.GetConnectionId());
					if (request.IsQuery())
					{
						return string.Concat((connection.GetInterval())) ?? "";
					}
					else
					{
						connection.SetInterval(request.GetInt());
					}

				}

			}
			else if (request.Matches("SSLNegotiatedVersion") || request.Matches("SSLNegotiatedCipher") || request.Matches("SSLNegotiatedCipherSuite") || request.Matches("SSLNegotiatedKeySize") || request.Matches("SSLNegotiatedKeyExchange") || request.Matches("SSLNegotiatedKeyExchangeSize"))
			{
				// These values exist only per connection. A query without an ID returns an empty
				// string, and setting them is passed to the base class.
				if (request.IsQuery())
				{
					if (!CodecUtilities.IsNullOrEmpty(request.GetConnectionId()))
					{
						return this.GetConnection(request.GetConnectionId()).GetNegotiatedInfo(request.GetName());
					}
				}
				else
				{
					return base.ApplyOption(request);
				}
			}
			else
			{
				return base.ApplyOption(request);
			}
			return "";
		}
			
		public byte[] GetCertificate() 
		{
			return this.certificate;
		}
			
		public void SetCertificate(byte[] value) 
		{
			this.certificate = value;
		}
			
		public bool GetLogEnabled() 
		{
			return this.logEnabled;
		}
			
		public void SetLogEnabled(bool value) 
		{
			this.logEnabled = value;
		}
			
		public string GetAllowedClients() 
		{
			return this.allowedClients;
		}
			
		public void SetAllowedClients(string value) 
		{
			this.allowedClients = value;
		}
			
		public int GetNoDelayValue() 
		{
			return this.noDelayValue;
		}
			
		/// <summary>
		/// Any positive value turns on the transport's no-delay option; zero or a negative value
		/// turns it off.
		/// </summary>
		public virtual void SetNoDelayValue(int value) 
		{
			this.noDelayValue = value;
			this.transport.SetNoDelay(value > 0);
		}
		public int GetDefaultConnectionTimeout() 
		{
			return this.defaultConnectionTimeout;
		}
			
		public void SetDefaultConnectionTimeout(int value) 
		{
			this.defaultConnectionTimeout = value;
		}
			
		public virtual int GetDefaultIdleTimeout() 
		{
			return this.defaultIdleTimeout;
		}
			
		public virtual void SetDefaultIdleTimeout(int value) 
		{
			this.defaultIdleTimeout = value;
		}
			
		public int GetMaxLineLength2() 
		{
			return this.maxLineLength;
		}
			
		public void SetMaxLineLength2(int value) 
		{
			this.maxLineLength = value;
		}
		/// <summary>
		/// The base class asks this before accepting, so once Connections reaches MaxConnections
		/// further clients are not accepted.
		/// </summary>
		protected internal override bool HasFreeSlot() 
		{
			return (this.Connections.Count < this.MaxConnections);
		}
			
		/// <summary>
		/// Before TLS listening starts, it checks that state is present, throwing the
		/// certificate-required error otherwise, and that the configured cipher suites are valid. A
		/// bad setup fails here rather than at the first handshake.
		/// </summary>
		public override void SetListening(bool value) 
		{
			if (value && this.IsSslEnabled()) 
			{
				if (this.GetState() == null) 
				{
					string message = "A valid certificate is required before the server can be activated.";
					throw new MailException(this.CertificateRequiredError, message);
				}
				TcpClientControl.ValidateCipherSuites(this.GetSslStrictMode(), this.GetSslEnabledCipherSuites());
			}
			base.SetListening(value);
		}
			
		/// <summary>
		/// The allow-list result is only the default. ConnectionRequest handlers can change
		/// accept[0] through the one-element array, and false rejects the socket before any
		/// connection object is created. An accepted socket gets a copy of every server setting, is
		/// registered in Connections, and is then passed to ReleaseConnection on a pool thread so
		/// the accept path does not block.
		/// </summary>
		protected internal override bool HandleAccepted(System.Net.Sockets.Socket socket) 
		{ 
			string address = SystemUtil.GetRemoteAddress(socket);
			bool[] accept = new bool[]
			{this.IsAllowedClient(address)};
			this.OnConnectionRequest(address, SystemUtil.GetRemotePort(socket), accept);
			if (!accept[0]) 
			{
				return false;
			}
			string hashCode = string.Concat((socket.GetHashCode())) ?? "";
			TcpClientControl scktConnection = this.CreateConnection(socket, hashCode);
			scktConnection.SetAcceptMode(false);
			scktConnection.SetTimeoutCount(this.GetNoDelayValue());
			scktConnection.SetConnectionTimeout(this.GetDefaultConnectionTimeout());
			scktConnection.SetCustomData(this.GetCertificate());
			scktConnection.SetSingleLineMode(this.GetLogEnabled());
			scktConnection.SetMaxLineLength(this.GetMaxLineLength2());
			scktConnection.SetLinger(this.GetLinger());
			scktConnection.SetLingerTime(this.GetLingerTime());
			scktConnection.SetKeepAliveInterval(this.GetKeepAliveInterval());
			scktConnection.SetKeepAliveTime(this.GetKeepAliveTime());
			scktConnection.SetTcpKeepAlive(this.GetTcpKeepAlive());
			scktConnection.SetOutBufferSize(this.GetOutBufferSize());
			scktConnection.SetInBufferSize(this.GetInBufferSize());
			scktConnection.SetCloseStreamAfterTransfer(this.GetCloseStreamAfterTransfer());
			scktConnection.SetMaxTransferRate(this.GetMaxTransferRate());
			scktConnection.SetEncodingMode(this.GetEncodingMode());
			scktConnection.SetCharset(this.GetCharset());
			scktConnection.SetThreadCulture(this.GetThreadCulture());
			scktConnection.SetThreadUiCulture(this.GetThreadUiCulture());
			scktConnection.SetBlockingMode(this.IsBlocking());
			scktConnection.SetProxySettings(this.ProxySettings);
			scktConnection.SetCertStore(this.GetCertStore());
			scktConnection.SetPort(this.GetPort());
			scktConnection.SetSslEnabledCipherSuites(this.GetSslEnabledCipherSuites());
			scktConnection.SetTimeout(this.GetTimeout());
			scktConnection.SetTls12SupportedGroups(this.GetTls12SupportedGroups());
			scktConnection.SetTls13SupportedGroups(this.GetTls13SupportedGroups());
			scktConnection.SetTls13KeyShareGroups(this.GetTls13KeyShareGroups());
			scktConnection.SetTls13SignatureAlgorithms(this.GetTls13SignatureAlgorithms());
			scktConnection.SetBufferSize(this.GetBufferSize());
			scktConnection.SetReuseSslSession(this.GetReuseSslSession());
			scktConnection.SetSslMode(this.GetSslMode());
			scktConnection.SetCertStore(this.GetCertStore());
			scktConnection.SetSslClientMode(false);
			scktConnection.SetState(this.GetState());
			scktConnection.SetSslServerCaCerts(this.GetSslServerCaCerts());
			scktConnection.SetEnabled(this.IsEnabled());
			scktConnection.SetServer(this);
			scktConnection.SetSslEnableRenegotiation(this.GetSslEnableRenegotiation());
			scktConnection.PreferredDhGroupBits = this.preferredDhGroupBits;
			scktConnection.SetInterval(this.GetDefaultIdleTimeout());
			scktConnection.SetSslOptions(this.GetSslOptions());
			scktConnection.SetSslExtensions(this.GetSslExtensions());
			scktConnection.SetAllowWeakDhKeys(this.GetAllowWeakDhKeys());
			// Registered before the task starts, so events raised by the connection find their ID
			// in Connections.
			SystemUtil.SetDictionaryValue(this.Connections, hashCode, scktConnection);
			System.Threading.Tasks.Task.Run(() => { this.ReleaseConnection(scktConnection); });
			return true;
		} 
		
		/// <summary>
		/// Runs on a pool thread for each accepted connection and holds that connection's lock
		/// while DisconnectInternal(true, false) runs.
		/// </summary>
		protected internal virtual void ReleaseConnection(object value) 
		{
			ClientConnection connection = (ClientConnection) value;
			lock (connection.GetSyncRoot()) 
			{
				connection.DisconnectInternal(true, false);
			}
		}
			
		/// <summary>
		/// Every connection shares the server's SyncRoot and its CertificateCache, so the cached
		/// certificate settings are shared across all connections.
		/// </summary>
		protected internal virtual TcpClientControl CreateConnection(System.Net.Sockets.Socket socket, string connectionId) 
		{
			ClientConnection connection = new ClientConnection(this, socket, this.SyncRoot, connectionId);
			connection.SetCertificateCache(this.ConnectionSettings);
			return connection;
		}
			
		public void SetMaxConnections(int value) 
		{
			lock (this.SyncRoot) 
			{
				this.MaxConnections = value;
			}
		}
		public int GetMaxConnections() 
		{
			lock (this.SyncRoot) 
			{
				return this.MaxConnections;
			}
		}
		public System.Collections.Hashtable GetConnections() 
		{
			return this.Connections;
		}
			
		/// <summary>
		/// Reads under SyncRoot because connection threads add and remove entries. A missing ID
		/// throws MailException 126, "Invalid connectionID."
		/// </summary>
		protected internal TcpClientControl GetConnection(object connectionId) 
		{
			object connection = null;
			lock (this.SyncRoot) 
			{
				connection = SystemUtil.GetDictionaryValue(this.Connections, connectionId);
			}
			if (connection == null) 
			{
				throw new MailException(ErrorInvalidConnectionId, "Invalid connectionID.");
			}
			return (TcpClientControl) connection;
		}
			
		public bool IsHostname(string value) 
		{
			if (value.Contains(":")) 
			{
				return false;
			}
			for (int index = 0; index < value.Length; index++) 
			{
				if ((value[index] >= 'a' && value[index] <= 'z') || (value[index] >= 'A' && value[index] <= 'Z') || value[index] == '-') 
				{
					return true;
				}
			}
			return false;
		}
			
		/// <summary>
		/// Null, "*" or a blank list allows every address. Otherwise the list is split on commas
		/// and each trimmed entry is tried as a wildcard pattern against the address. Entries that
		/// look like hostnames are also checked by comparing the string form of each item from
		/// SystemUtil.EmptyStringArray(entry) with the address.
		/// </summary>
		public bool IsAllowedClient(string address) 
		{
			if (this.allowedClients == null || this.allowedClients.Equals("*") || this.allowedClients.Trim().Equals("")) 
			{
				return true;
			}
			System.Collections.IList entries = CodecUtilities.SplitByChars(this.allowedClients, ",");
			foreach (string entry in entries) 
			{
				string text = entry.Trim();
				if (WildcardMatcher.Matches(address, text)) 
				{
					return true;
				}
				if (this.IsHostname(text)) 
				{
					object[] array = SystemUtil.EmptyStringArray(text);
					for (int i = 0; i < array.Length; i++) 
					{
						object resolved = array[i];
						if (resolved.ToString().Equals(address)) 
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		protected internal virtual void OnConnectionRequest(string address, int port, bool[] accept) 
		{
			if (this.events != null) 
			{
				this.events.FireConnectionRequest(address, port, accept);
			}
		}
		/// <summary>
		/// IDs no longer in Connections are ignored. A successful connect adds the ID to
		/// ClosingConnections. A failed one fires Connected with the error and then drops the
		/// connection, because it will never disconnect normally.
		/// </summary>
		public void HandleConnected(object connectionId, int code, string description) 
		{
			if (this.Connections.ContainsKey(connectionId)) 
			{
				if (code == 0) 
				{
					this.ClosingConnections.Add(connectionId);
				}
				this.OnConnected((string) connectionId, code, description);
				if (code != 0 && this.Connections.ContainsKey(connectionId)) 
				{
					this.Connections.Remove(connectionId);
				}
			}
		}
		protected internal virtual void OnConnected(string connectionId, int code, string description) 
		{
			if (this.events != null) 
			{
				this.events.FireConnected(connectionId, code, description);
			}
		}
		public void HandleDataIn(object connectionId, byte[] text, bool endOfLine) 
		{
			this.OnDataIn((string) connectionId, text, endOfLine);
		}
			
		protected internal virtual void OnDataIn(string connectionId, byte[] text, bool endOfLine) 
		{
			if (this.events != null) 
			{
				this.events.FireDataIn(connectionId, text, endOfLine);
			}
		}
		/// <summary>
		/// The event fires before the entry is removed, so handlers can still look the connection
		/// up. Removal from both collections happens under SyncRoot so DisconnectAll's counts stay
		/// consistent.
		/// </summary>
		public void HandleDisconnected(object connectionId, int code, string description) 
		{
			if (this.Connections.ContainsKey(connectionId)) 
			{
				this.OnDisconnected((string) connectionId, code, description);
				lock (this.SyncRoot) 
				{
					if (this.ClosingConnections.Contains(connectionId)) 
					{
						this.ClosingConnections.Remove(connectionId);
					}
					this.Connections.Remove(connectionId);
				}
			}
		}
		protected internal virtual void OnDisconnected(string connectionId, int code, string description) 
		{
			if (this.events != null) 
			{
				this.events.FireDisconnected(connectionId, code, description);
			}
		}
		public void HandleReadyToSend(object connectionId) 
		{
			this.OnReadyToSend((string) connectionId);
		}
		public virtual void OnReadyToSend(string connectionId) 
		{
			if (this.events != null) 
			{
				this.events.FireReadyToSend(connectionId);
			}
		}
		public void HandleError(object connectionId, int code, string description) 
		{
			this.OnError((string) connectionId, code, description);
		}
		/// <summary>
		/// The connection ID is also put at the front of the description, so messages can be told
		/// apart even where only the text is shown.
		/// </summary>
		protected internal virtual void OnError(string connectionId, int code, string description) 
		{
			if (this.events != null) 
			{
				this.events.FireError(connectionId, code, connectionId + ": " + description);
			}
		}
		/// <summary>
		/// Server-level status has no connection, so it is reported as an error for connection ID
		/// "0".
		/// </summary>
		public override void OnStatus(int code, string description) 
		{
			this.OnError("0", code, description);
		}
		public virtual void OnSslStatus(object connectionId, string message) 
		{
			if (this.SslEvents != null) 
			{
				this.SslEvents.FireSSLStatus((string) connectionId, message);
			}
		}
		public virtual void OnSslClientAuthentication(object connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) 
		{
			if (this.SslEvents != null) 
			{
				this.SslEvents.FireSSLClientAuthentication((string) connectionId, certEncoded, certSubject, certIssuer, status, accept);
			}
		}
		public virtual void OnSslConnectionRequest(object connectionId, string supportedCipherSuites, string supportedSignatureAlgs, int[] certStoreType, string[] certStore, string[] certPassword, string[] certSubject) 
		{
			if (this.SslEvents != null) 
			{
				this.SslEvents.FireSSLConnectionRequest((string) connectionId, supportedCipherSuites, supportedSignatureAlgs, certStoreType, certStore, certPassword, certSubject);
			}
		}
		/// <summary>
		/// Iterates a snapshot because connections can be removed during the wait. Only connections
		/// with a positive idle interval are given the timeout.
		/// </summary>
		internal override void WaitFor(int timeout) 
		{
			base.WaitFor(timeout);
			System.Collections.Hashtable snapshot = (System.Collections.Hashtable) this.Connections.Clone();
			System.Collections.IEnumerator enumerator = SystemUtil.GetDictionaryKeyEnumerator(snapshot);
			while (enumerator.MoveNext()) 
			{
				object @object = enumerator.Current;
				TcpClientControl connection = (TcpClientControl) SystemUtil.GetDictionaryValue(snapshot, @object);
				if (connection != null && connection.GetInterval() > 0) 
				{
					connection.WaitFor(timeout);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Values for a server flag field: None is 0 and Enabled is 1.
	/// </summary>
	internal class ServerFlags 
	{
		internal const int None = 0;
		internal const int Enabled = 1;
	}
}
