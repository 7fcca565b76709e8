/*
 * Turns parenthesised LDAP-style filter text into a tree of BER-encoded nodes. It also holds
 * directory attribute values with optional GUID and SID text conversion, runs a TCP listening
 * socket with its accept thread, and defines several plain value records that clone by member-wise
 * copy. FilterParser works recursively: GetParsedNode parses lazily, a compound filter spawns one
 * child parser per parenthesised operand, and a byte-level state machine decodes each leaf item.
 * DirectoryAttribute converts values only through an attached LdapSession whose friendly GUID or
 * SID flag is set. TcpServerBase shares Listening, listenSocket and ListenerThread between the
 * caller's thread and the listener thread under SyncRoot, and SetListening(true) returns only
 * after the listener thread has marked itself running.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Asn1Codec {
	// -----------------------------

	internal class FilterParser {

		/// <summary>
		/// The whole buffer is shared by a parser and every child parser it spawns; each parser
		/// keeps its own cursor into it, and parsing methods advance that cursor past what they
		/// consume.
		/// </summary>
		private byte[] filter;
		private int position;
		/// <summary>
		/// Cached result; it stays null until GetParsedNode first runs Parse, and later calls
		/// return the same node.
		/// </summary>
		private BerCodec node;

		private const byte And = 38;
		private const byte Or = 124;
		private const byte Not = 33;
		private const byte Asterisk = 42;
		private const byte Tilde = 126;
		private const byte EqualsSign = 61;
		private const byte GreaterThan = 62;
		private const byte LessThan = 60;
		private const byte OpenParen = 40;
		private const byte CloseParen = 41;
		private const byte Backslash = 92;
		private const byte Colon = 58;

		/// <summary>
		/// Choice tags written onto the node built for each filter kind; EncodeExtensibleMatch also
		/// reuses the substring part tags.
		/// </summary>
		private const int TagAnd = 160;
		private const int TagOr = 161;
		private const int TagNot = 162;
		private const int TagEqualityMatch = 163;
		private const int TagSubstrings = 164;
		private const int TagGreaterOrEqual = 165;
		private const int TagLessOrEqual = 166;
		private const int TagPresent = 135;
		private const int TagApproxMatch = 168;
		private const int TagExtensibleMatch = 169;
		private const int TagSubInitial = 128;
		private const int TagSubAny = 129;
		private const int TagSubFinal = 130;

		/// <summary>
		/// offset must index the filter's opening parenthesis; Parse rejects any other byte there
		/// with error 335.
		/// </summary>
		internal FilterParser( byte[] line, int offset ) {
			filter = line;
			position = offset;
		}

		/// <summary>
		/// Skips whitespace, then, at an opening parenthesis, scans to its matching close and
		/// returns a child parser that starts at that opening parenthesis. The whitespace skip has
		/// no end check, so text that runs out raises an index exception, which Parse wraps as
		/// error 335.
		/// </summary>
		private FilterParser NextNestedFilter() {
			// Skip whitespace
			while (filter[position] == 32 || (filter[position] >= 0x09 && filter[position] <= 0x0d))
				position++;

			// stmp is the parenthesis depth; lp remembers where the child filter starts so the
			// child re-reads it from its own opening parenthesis.
			int stmp = 0;
			int lp = position;
			if (filter[position] == OpenParen) {
				while (position < filter.Length) {
					switch (filter[position++]) {
					case ( OpenParen ):
						stmp++;
						break;

					case ( CloseParen ):
						stmp--;
						break;

					// A backslash skips the following byte, so an escaped parenthesis does not
					// change the depth.
					case ( Backslash ):
						position++;
						break;
					}

					// Depth back at zero means the matching close parenthesis was just consumed,
					// and position now sits after it, ready for the next sibling.
					if (stmp == 0) {
						return new FilterParser( this.filter, lp );
					}
				}

				// Unbalanced parentheses
				throw new MailException( 335, "Error in filter." );
			}

			// Any other byte, such as the close parenthesis of the enclosing compound filter, ends
			// the operand list.
			return null;
		}

		/// <summary>
		/// Splits the attribute text at ':dn' (skipping four characters, ':dn:') or else at the
		/// first ':'. Example 'cn:dn:rule' gives type 'cn', rule 'rule' and dnAttributes true,
		/// while 'cn:rule' gives the same parts with dnAttributes false. Text with no colon is all
		/// type.
		/// </summary>
		private void EncodeExtensibleMatch( BerCodec item, string attribute, string value ) {
			int index = attribute.IndexOf( ":dn", StringComparison.Ordinal );
			string rule = "";
			string type = "";

			bool dnAttributes = (index >= 0);
			if (dnAttributes) {
				type = CodecUtilities.SubstringRange( attribute, 0, index );
				rule = CodecUtilities.SubstringFrom( attribute, index + 4 );
			}
			else {
				index = attribute.IndexOf( ":", StringComparison.Ordinal );
				if (index > -1) {
					type = CodecUtilities.SubstringRange( attribute, 0, index );
					rule = CodecUtilities.SubstringFrom( attribute, index + 1 );
				}
				else {
					type = attribute;
				}
			}

			// Empty parts are left out. The rule goes under the TagSubAny value and the type under
			// the TagSubFinal value, followed by the value and the dn flag in that order.
			if (rule.Length > 0) {
				item.WriteBytesWithLength( CodecUtilities.EncodeLatin1Bytes( rule ), TagSubAny );
			}

			if (type.Length > 0) {
				item.WriteBytesWithLength( CodecUtilities.EncodeLatin1Bytes( type ), TagSubFinal );
			}

			item.WriteBytesWithLength( CodecUtilities.EncodeLatin1Bytes( value ), 131 );
			item.WriteBoolWithTag( dnAttributes, 132 );
			// SetOffset receives the extensible-match tag for the whole item.
			item.SetOffset( TagExtensibleMatch );
		}

		/// <summary>
		/// Starts at the first attribute byte and consumes through the item's closing parenthesis.
		/// mtype is the state: 0 until the first value byte, then the tag the item will carry.
		/// Example 'cn=Jo*hn*son)': the attribute is 'cn'. 'Jo' makes an equality match, the first
		/// '*' turns it into substrings with initial 'Jo', the second adds any 'hn', and ')' adds
		/// final 'son'.
		/// </summary>
		private BerCodec ParseItem() {
			int btmp = position;
			int mtype = 0;
			BerCodec caPTMP = new BerCodec();
			BerCodec caSTmp = null;

			try {
				// The scan has no bound, so a missing '=' ends in an index exception, which the
				// catch below turns into error 335.
				while (filter[position] != EqualsSign)
					position++;

				// The byte before '=' selects the operator. '~', '>' or '<' fix the tag now, ':'
				// switches to extensible matching, and anything else leaves mtype 0 for equality,
				// presence or substrings.
				switch (filter[position - 1]) {
				case Tilde:
					mtype = TagApproxMatch;
					break;

				case GreaterThan:
					mtype = TagGreaterOrEqual;
					break;

				case LessThan:
					mtype = TagLessOrEqual;
					break;

				case Colon: {
						// The attribute text excludes the colon. The value runs from after '=' up
						// to the first ')' in the rest of the buffer, its escapes are not decoded,
						// and position is not moved.
						string attr = CodecUtilities.DecodeLatin1Range( filter, btmp, position - 1 - btmp );
						string val = CodecUtilities.DecodeLatin1Range( filter, position + 1, filter.Length - (position + 1) );
						if (val.IndexOf( ")", StringComparison.Ordinal ) > 0)
							val = CodecUtilities.SubstringRange( val, 0, val.IndexOf( ")", StringComparison.Ordinal ) );
						EncodeExtensibleMatch( caPTMP, attr, val );
						caSTmp = new BerCodec();
						caSTmp.AppendReader( caPTMP );
						return caSTmp;
					}
				}

				// en drops the operator byte, so vd holds only the attribute, e.g. 'age>=3' gives
				// 'age'.
				int en = mtype == 0 ? position : position - 1;
				byte[] vd = new byte[en - btmp];
				Support.ArrayUtil.Copy( filter, btmp, vd, 0, en - btmp );
				caPTMP.WriteOctetStringValue( vd );
				// Step past '=' to the first value byte.
				position++;

				// pb collects the current value segment and is replaced after every '*'.
				Support.MemoryBuffer pb = new Support.MemoryBuffer();
				while (true) {
					byte c = filter[position++];
					if (c == Asterisk) {
						// At the start, '*' means presence. After text it closes the initial
						// segment, and inside substrings it closes an any segment, where empty
						// ones such as in 'x**y' are dropped. After an ordering or approximate
						// operator it is an error.
						switch (mtype) {
						case 0:
							mtype = TagPresent;
							break;

						case TagPresent:
							mtype = TagSubstrings;
							break;

						case TagEqualityMatch:
							mtype = TagSubstrings;
							caSTmp = new BerCodec();
							caSTmp.WriteBytesWithLength( pb.ToArray(), TagSubInitial );
							break;

						case TagSubstrings: {
								byte[] vtmp = pb.ToArray();
								if (vtmp.Length != 0)
									caSTmp.WriteBytesWithLength( vtmp, TagSubAny );
							}
							break;

						default:
							throw new MailException( 335, "Error in filter." );
						}
						pb = new Support.MemoryBuffer();
					}
					else if (c == CloseParen) {
						switch (mtype) {
						// A lone '*' gives a presence filter whose content is just the attribute
						// bytes under tag 135; the node built so far is discarded.
						case TagPresent:
							caPTMP = new BerCodec();
							caPTMP.WriteBytesWithLength( vd, mtype );
							return caPTMP;

						// A final segment is written only when text follows the last '*'; the
						// parts then go after the attribute as one sequence.
						case TagSubstrings: {
								byte[] vtmp = pb.ToArray();
								if (vtmp.Length != 0) caSTmp.WriteBytesWithLength( vtmp, TagSubFinal );
								caSTmp.MarkAsSequence();
								caPTMP.AppendReader( caSTmp );
							}
							break;

						case TagEqualityMatch:
						case TagGreaterOrEqual:
						case TagLessOrEqual:
						case TagApproxMatch:
							// The collected bytes, with escapes decoded, become the assertion
							// value after the attribute.
							caPTMP.WriteOctetStringValue( pb.ToArray() );
							break;

						case 167:
							break;
						}

						caPTMP.SetOffset( mtype );
						return caPTMP;
					}
					else {
						// A first value byte makes an equality match; after a leading '*' it makes
						// substrings with no initial segment, as in 'cn=*son)'.
						switch (mtype) {
						case 0:
							mtype = TagEqualityMatch;
							break;

						case TagPresent:
							mtype = TagSubstrings;
							caSTmp = new BerCodec();
							break;
						}

						if (c == Backslash) {
							// Only the first byte after the backslash is tested for a hex digit,
							// then HexToByte reads two bytes from there. An escaped byte is always
							// appended as data and never acts as '*' or ')'.
							if ((filter[position] >= '0' && filter[position] <= '9') || (filter[position] >= 'A' && filter[position] <= 'F') || (filter[position] >= 'a' && filter[position] <= 'f')) {
								c = ByteStream.HexToByte( filter, position );
								position += 2;
							}
							else {
								// A backslash before a non-hex byte takes that byte literally.
								c = filter[position++];
							}
						}

						pb.Append( c );
					}
				}
			}
			catch (Exception bx) {
				// Every failure, including reading past the buffer end when ')' is missing,
				// surfaces as error 335 with the inner message appended.
				string s = "Error in filter: " + MailException.GetMessageText( bx );
				throw new MailException( 335, s );
			}
		}

		/// <summary>
		/// Chooses between a compound filter and a leaf from the byte after '('. Example
		/// '(&amp;(a=1)(b=2))': '&amp;' picks TagAnd, and NextNestedFilter yields child parsers at
		/// '(a=1)' and '(b=2)', each parsed recursively. The final ')' then stops the loop.
		/// </summary>
		private void Parse() {
			try {
				if (filter[position++] != OpenParen)
					throw new MailException( 335, "Error in filter." );

				node = new BerCodec();
				int token;
				switch (filter[position]) {
				case And:
					token = TagAnd;
					break;

				case Or:
					token = TagOr;
					break;

				case Not:
					token = TagNot;
					break;

				default:
					// A leaf filter's node just wraps the item, and no tag of its own is set here.
					BerCodec item = ParseItem();
					node.AppendReader( item );
					return;
				}

				// Step past the operator so NextNestedFilter starts at the first operand.
				position++;

				FilterParser f;
				// Every parenthesised operand is appended in order, for '!' as for '&' and '|'.
				// Child parsers keep their own cursors, so only NextNestedFilter moves this one.
				while ((f = NextNestedFilter()) != null) {
					node.AppendReader( f.GetParsedNode() );
				}

				node.SetOffset( token );
			}
			catch (Exception a) {
				string s = "Error in filter: " + MailException.GetMessageText( a );
				throw new MailException( 335, s );
			}
		}

		/// <summary>
		/// Parses on the first call and caches the result.
		/// </summary>
		internal BerCodec GetParsedNode() {
			if (node == null)
				Parse();
			return node;
		}

	}

	// -----------------------------

	internal class DirectoryAttribute : CloneableBase {

		/// <summary>
		/// Modify operation codes; SetModOp accepts only 0 to 2, matching these three.
		/// </summary>
		public const int ModOpAdd = 0;
		public const int ModOpReplace = 1;
		public const int ModOpDelete = 2;

		private int modOp;
		private string name;
		private byte[] rawValue;
		/// <summary>
		/// Text form of the value, kept only by the string constructors; byte-based constructors
		/// and SetRawValue leave it null.
		/// </summary>
		private string stringValue;

		/// <summary>
		/// Supplies the friendly GUID and SID flags and the string coding used for conversion;
		/// without it, values pass through unchanged.
		/// </summary>
		private LdapSession provider;

		public DirectoryAttribute() : this( "", "", ModOpAdd ) {
		}

		public DirectoryAttribute( string attr ) : this( attr, PlatformInfo.DefaultText, 0 ) {
		}

		public DirectoryAttribute( string attr, string v ) : this( attr, v, 0 ) {
		}

		/// <summary>
		/// Stores the UTF-8 bytes of v as the raw value and keeps v itself as the string value.
		/// </summary>
		public DirectoryAttribute( string attr, string v, int op ) : this( attr, CodecUtilities.EncodeUtf8Bytes( v ), op ) {
			stringValue = v;
		}

		public DirectoryAttribute( string attr, byte[] v, int op ) : this(null, attr, v, op ) {
		}

		public DirectoryAttribute( LdapSession con, string attr, byte[] v, int op ) {
			provider = con;
			modOp = op;
			name = attr;
			rawValue = v;
		}

		public int GetModOp() {
			return modOp;
		}

		public string GetName() {
			return name;
		}

		public byte[] GetRawValue() {
			return rawValue;
		}

		/// <summary>
		/// Returns the raw value, turned into text bytes when the name and the session settings
		/// call for GUID or SID display.
		/// </summary>
		public byte[] GetValue() {
			return ToFriendlyValue( GetRawValue() );
		}

		public string GetStringValue() {
			return stringValue;
		}

		/// <summary>
		/// Values outside 0 to 2 are rejected with error 202 and leave the current value unchanged.
		/// </summary>
		public void SetModOp( int v ) {
			if (v < 0 || v > 2) {
				throw new MailException( 202, "Invalid ModOp value." );
			}
			modOp = v;
		}

		public void SetName( string v ) {
			name = v;
		}

		public void SetRawValue( byte[] v ) {
			rawValue = v;
			stringValue = null; // if Value was set in binary format, then cleared the character format
		}

		/// <summary>
		/// Takes a value in display form, converts it back to raw bytes, and clears the string form
		/// through SetRawValue.
		/// </summary>
		public void SetEncodedValue( byte[] v ) {
			SetRawValue( FromFriendlyValue( v ) );
		}

		public void SetValueSegment( byte[] n, int o, int p ) {
			SetEncodedValue( CodecUtilities.SliceBytes( n, o, p ) );
		}

		public void SetProvider( LdapSession v ) {
			provider = v;
		}

		// Encode/Decode for GUID and SID
		private byte[] ToFriendlyValue( byte[] tmp ) {
			// Conversion needs a session, a non-empty name and a non-empty value; names are
			// matched by case-sensitive suffix. Any exception, or no match, returns the input
			// array itself.
			byte[] res = tmp;
			try {
				if (provider != null && !CodecUtilities.IsNullOrEmpty( name ) && tmp != null && tmp.Length != 0) {
					if (provider.GetFriendlyGuid() && name.EndsWith( "GUID", StringComparison.Ordinal )) {
						res = provider.EncodeString( CodecUtilities.GuidBytesToText( tmp ) );
					}
					else if (provider.GetFriendlySid() && name.EndsWith( "Sid", StringComparison.Ordinal ) && tmp.Length >= 28) {
						int ntmp = 0;
						string sstmp = "S";
						sstmp += "-" + tmp[ntmp++];
						sstmp += "-" + tmp[ntmp++];
						ntmp += 6;
						sstmp += "-" + CodecUtilities.ReadLittleEndianValue( tmp, ntmp, 4 );
						ntmp += 4;
						sstmp += "-" + CodecUtilities.ReadLittleEndianValue( tmp, ntmp, 4 );
						ntmp += 4;
						sstmp += "-" + CodecUtilities.ReadLittleEndianValue( tmp, ntmp, 4 );
						ntmp += 4;
						sstmp += "-" + CodecUtilities.ReadLittleEndianValue( tmp, ntmp, 4 );
						ntmp += 4;
						sstmp += "-" + CodecUtilities.ReadLittleEndianValue( tmp, ntmp, 4 );

						res = provider.EncodeString( sstmp );
					}
				}
			}
			catch (Exception) {
			}

			return res;
		}

		private byte[] FromFriendlyValue( byte[] tmp ) {
			byte[] res = tmp;
			try {
				if (provider != null && !CodecUtilities.IsNullOrEmpty( name ) && tmp != null && tmp.Length != 0) {
					// GUID text from the session's decoding is turned back into raw bytes.
					if (provider.GetFriendlyGuid() && name.EndsWith( "GUID", StringComparison.Ordinal )) {
						res = CodecUtilities.GuidTextToBytes( provider.DecodeString( tmp ) );
					}
					else if (provider.GetFriendlySid() && name.EndsWith( "Sid", StringComparison.Ordinal )) {
						// Needs 'S' plus at least seven more fields after splitting on '-'; fields
						// past the eighth are ignored.
						string[] stmp = CodecUtilities.SplitByAnyChar( provider.DecodeString( tmp ), "-", true, true );
						if (stmp != null && stmp.Length >= 8 && stmp[0].Equals( "S" )) {
							int ntmp = 0;
							// Rebuilds a fixed 28-byte value. Field 1 goes to byte 0, field 2 to
							// both byte 1 and byte 7 with bytes 2 to 6 left zero, and fields 3 to
							// 7 are written as 4-byte little-endian values at offsets 8, 12, 16,
							// 20 and 24. Single-byte fields keep only their low byte, e.g. 257
							// becomes 1.
							res = new byte[28];
							for (int i = 1; i < 8; i++) {
								if (i == 1)
									res[ntmp++] = (byte)(int.Parse( stmp[i] ) & 0xFF);
								else if (i == 2) {
									res[ntmp++] = (byte)(int.Parse( stmp[i] ) & 0xFF);
									ntmp += 5;
									res[ntmp++] = (byte)(int.Parse( stmp[i] ) & 0xFF);
								}
								else {
									CodecUtilities.WriteLittleEndian( long.Parse( stmp[i] ), res, ntmp, 4 );
									ntmp += 4;
								}
							}
						}
					}
				}
			}
			catch (Exception) {
			}

			return res;
		}

		/// <summary>
		/// Shallow copy, so the clone shares the raw value array and the session with this
		/// instance.
		/// </summary>
		public override object Clone() {
			return MemberwiseClone();
		}

		/// <summary>
		/// Reports UTF-8 when the attached session uses protocol version 3 or later, otherwise the
		/// base text.
		/// </summary>
		public override string ToDisplayString() {
			if (provider != null && provider.GetProtocolVersion() >= 3)
				return "UTF-8";

			return base.ToDisplayString();
		}
	}

	// -----------------------------

	internal class StringValue : CloneableBase {

		private string text;

		public StringValue( string s ) {
			text = s;
		}

		/// <summary>
		/// Starts with the empty string rather than null.
		/// </summary>
		public StringValue() {
			text = "";
		}

		public string GetText() {
			return text;
		}

		public void SetText( string s ) {
			text = s;
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}

	// -----------------------------

	internal abstract class TcpServerBase : TcpClientControl {

		/// <summary>
		/// Set by SetListening and cleared by ListenLoop as it exits; ShutdownListener waits for it
		/// to become null.
		/// </summary>
		public Thread ListenerThread;
		private Socket listenSocket;
		/// <summary>
		/// Accept queue length; 0 makes Listen use 50.
		/// </summary>
		protected internal int Backlog;
		/// <summary>
		/// True from the moment ListenLoop starts until a shutdown. SetListening polls for it, and
		/// LocalHost and LocalPort may not change while it is set.
		/// </summary>
		protected internal bool Listening;
		protected internal bool UseHostFallback;
		protected internal bool UseDefaultAddress;

		/// <summary>
		/// True asks for ReuseAddress off; false turns it on so the port can be shared.
		/// </summary>
		protected internal bool ExclusiveBind = true;
		private string portRange = "";
		/// <summary>
		/// Last port tried or bound from portRange; -1 makes the next search start at the range's
		/// first port.
		/// </summary>
		private int boundPort = -1;

		private bool useBackgroundThread;

		/// <summary>
		/// Subclass hooks called under SyncRoot for each accepted socket: HasFreeSlot first, then
		/// HandleAccepted, which returns false to have the base close the socket.
		/// </summary>
		protected internal abstract bool HasFreeSlot();
		protected internal abstract bool HandleAccepted( Socket s );

		internal TcpServerBase( object m, object e ) : base( m, e ) {
		}

		internal TcpServerBase( object e ) : this( null, e ) {
		}

		/// <summary>
		/// A query returns the current setting as text, a set returns the empty string, and unknown
		/// names go to the base. ShareLocalPort is the inverse view of BindExclusively.
		/// </summary>
		protected internal override string ApplyOption( PropertyRequest config ) {
			if (config.Matches( "BindExclusively" ))
			{
				if (config.IsQuery()) {
					return GetBindExclusively().ToString();
				}
				SetBindExclusively( config.GetBool() );
			}
			else if (config.Matches( "ShareLocalPort" ))
			{
				if (config.IsQuery()) {
					return GetBindExclusively() ? "false" : "true";
				}
				SetBindExclusively( !config.GetBool() );
			}
			else if (config.Matches( "UseBackgroundThread" )) {
				if (config.IsQuery()) {
					return useBackgroundThread.ToString();
				}
				useBackgroundThread = config.GetBool();
			}
			else {
				return base.ApplyOption( config );
			}
			return "";
		}

		/// <summary>
		/// Rejected with error 106 while listening, since the socket is already bound.
		/// </summary>
		public override void SetLocalPort( int v ) {
			lock (SyncRoot) {
				if (Listening)
					throw new MailException( 106, "Cannot change LocalPort when Listening is true." );
				base.SetLocalPort( v );
			}
		}

		/// <summary>
		/// Rejected with error 107 while listening; otherwise the host is stored and passed to the
		/// transport, with null passed as empty.
		/// </summary>
		public override void SetLocalHost( string v ) {
			lock (SyncRoot) {
				if (Listening)
					throw new MailException( 107, "Cannot change LocalHost when Listening is true." );
				this.localHost = v;
				transport.SetLocalHost( CodecUtilities.NullToEmptyString( v ) );
			}
		}

		/// <summary>
		/// While listening, the port is read from the bound socket, so a configured 0 reads back as
		/// the port actually in use.
		/// </summary>
		public override int GetLocalPort() {
			lock (SyncRoot) {
				return !Listening ? base.GetLocalPort() : SystemUtil.GetLocalPort( listenSocket );
			}
		}

		/// <summary>
		/// Precedence is the listening socket's address, then the configured host, then
		/// GetDefaultHost when UseHostFallback is set. Otherwise it returns the empty string, which
		/// SetListening treats as the any address.
		/// </summary>
		public override string GetLocalHost() {
			lock (SyncRoot) {
				if (Listening) {
					return SystemUtil.GetLocalAddress( listenSocket );
				}
				if (localHost != null && localHost.Length > 0) {
					return localHost;
				}
				if (UseHostFallback) {
					return GetDefaultHost();
				}
				return "";
			}
		}

		protected internal virtual string GetDefaultHost() {
			return SystemUtil.GetHostName();
		}

		/// <summary>
		/// Negative values are stored as 0, which Listen turns into 50.
		/// </summary>
		public void SetBacklog( int v ) {
			Backlog = (v > 0 ? v : 0);
		}

		public int GetBacklog() {
			return Backlog;
		}

		public void SetBindExclusively( bool v ) {
			ExclusiveBind = v;
		}

		public bool GetBindExclusively() {
			return ExclusiveBind;
		}

		public string GetPortRange() {
			return portRange;
		}

		/// <summary>
		/// Resets boundPort so the next start begins at the range's first port; null is stored as
		/// empty, meaning no range.
		/// </summary>
		public void SetPortRange( string v ) {
			boundPort = -1;
			portRange = (v == null ? "" : v);
		}

		public int GetBoundPort() {
			return boundPort;
		}

		public void SetBoundPort( int v ) {
			boundPort = v;
		}

		public bool IsListening() {
			return Listening;
		}

		/// <summary>
		/// Turning on restarts a running server, checks the certificate and cipher suites for SSL
		/// modes 0 and 1, and resolves an address. It then creates the socket, sets address reuse,
		/// binds, walking portRange on failure, and starts ListenLoop. Turning off stops a running
		/// server and otherwise does nothing.
		/// </summary>
		public virtual void SetListening( bool v ) {
			if (v == true) {
				int ptmp;

				if (Listening) {
					StopServer();
				}
				UpdateState();

				if (GetSslMode() == 0 || GetSslMode() == 1)
				{
					if (GetState() == null) {
						string str = "A valid certificate is required before the server can be activated.";
						throw new MailException( CertificateError, str );
					}
					ValidateCipherSuites( GetSslStrictMode(), GetSslEnabledCipherSuites() );
				}

				IPAddress address = null;
				string host = GetLocalHost();
				int port = GetLocalPort();

				Exception ex = null;
				try {
					// Starts from the any address of the chosen family. A host that is not an
					// address literal is resolved by DNS, preferring the first result in that
					// family and otherwise the first result.
					address = GetUseIPv6() ? IPAddress.IPv6Any : IPAddress.Any;
					if (host.Length > 0) {
						IPHostEntry hostEntry = null;
						// TryParse sets address to null when it fails. A name whose lookup returns
						// no addresses therefore leaves it null, reading its family throws, and
						// that exception lands in ex.
						if (!IPAddress.TryParse( host.Trim(), out address )) {
							hostEntry = Dns.GetHostEntry( host );
						}
						if (hostEntry != null && hostEntry.AddressList.Length != 0) {
							address = hostEntry.AddressList[0];
							for (int i = 0; i < hostEntry.AddressList.Length; i++) {
								if (hostEntry.AddressList[i].AddressFamily == (GetUseIPv6() ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
									address = hostEntry.AddressList[i];
									break;
								}
							}
						}
					}

					listenSocket = new Socket( address.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
				}
				catch (Exception ez) {
					listenSocket = null;
					ex = ez;
				}

				try {
					// A second attempt is made only when no host was configured and
					// UseDefaultAddress is set; otherwise the first error is reported.
					if (listenSocket == null && (host == null || host.Length == 0) && UseDefaultAddress) {
						address = Support.IpAddressCodec.GetFallbackAnyAddress();
						listenSocket = new Socket( address.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
					}
				}
				catch (Exception ez) {
					listenSocket = null;
					ex = ez;
				}

				// The error code is taken from a SocketException, and is 0 for anything else.
				if (listenSocket == null) {
					throw new MailException( ex is SocketException ? MailException.GetErrorCode( ex ) : 0,
						"Could not create server socket" + (ex != null ? ": " + MailException.GetMessageText( ex ) : ".") );
				}

				try {
					// The current option reads 1 when reuse is on; it is changed only when that
					// state differs from what ExclusiveBind asks for.
					if (((int)listenSocket.GetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress ) != 1) != ExclusiveBind) {
						listenSocket.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ExclusiveBind ? 0 : 1 );
					}
				}
				catch (Exception ex2) {
					listenSocket = null;
					throw new MailException(
						(ex2 is SocketException ? MailException.GetErrorCode( ex2 ) : 0),
						"Could not configure server socket: " + MailException.GetMessageText( ex2 ) );
				}

				// With a range, the first port comes from the range rather than LocalPort; ptmp
				// remembers it so the retry loop can tell when the search has wrapped around.
				if (portRange != null && portRange.Length > 0) {
					boundPort = NextPortInRange( portRange, boundPort );
					port = boundPort;
				}
				ptmp = boundPort;

				// Each bind failure moves on to the next range port and raises a status event.
				// Example: with '5000-5002' and every port busy, 5000, 5001 and 5002 fail, and the
				// next lookup wraps to 5000. That equals ptmp, so the last error is thrown.
				while (true) {
					try {
						listenSocket.Bind( new IPEndPoint( address, port ) );
						listenSocket.Listen( Backlog == 0 ? 50 : Backlog );
						boundPort = port;
					}
					catch (Exception e) {
						int code = MailException.GetErrorCode( e );
						string s = "Could not bind server socket: " + MailException.GetMessageText( e );
						if (portRange == null || portRange.Length == 0 || (boundPort = NextPortInRange( portRange, boundPort )) == -1) {
							listenSocket = null;
							throw new MailException( code, s );
						}
						if (boundPort == ptmp) {
							listenSocket = null;
							throw new MailException( code, s );
						}
						port = boundPort;
						OnStatus( code, s );
						continue;
					}
					break;
				}

				try {
					// ListenLoop sets Listening itself, so this poll returns only once the thread
					// runs; a MailException here stops the server and is rethrown.
					ListenerThread = new Thread( ListenLoop );
					ListenerThread.IsBackground = useBackgroundThread;
					ListenerThread.Start();

					while (!Listening)
						WaitFor( 1 );
				}
				catch (MailException cebc) {
					StopServer();
					throw cebc;
				}
			}
			else if (Listening) {
				StopServer();
			}
		}

		/// <summary>
		/// Returns the next port after hp from a comma-separated list of single ports and
		/// 'low-high' spans, where a trailing '-' means up to 65535. Entries are checked in listed
		/// order, and entries that do not parse are skipped. The first entry whose start exceeds hp
		/// wins, or hp + 1 when hp is below an entry's end. Failing both, it wraps to the first
		/// entry's start, or -1 if none parse. Example '80,8000-': -1 gives 80, 80 gives 8000, 8000
		/// gives 8001 and 65535 gives 80.
		/// </summary>
		private static int NextPortInRange( string fp, int hp ) {

			string[] stmp = CodecUtilities.SplitByCharsTrimmed( fp, ",", true );
			int dp = -1;

			for (int i = 0; i < stmp.Length; i++) {
				if (stmp[i].Length == 0) continue;
				if (stmp[i].Trim().EndsWith( "-", StringComparison.Ordinal ))
					stmp[i] += "65535";

				string[] ss = CodecUtilities.SplitByCharsTrimmed( stmp[i], "-", true );
				int bp = 0, ep = 0;
				try {
					if (ss.Length != 0) {
						bp = int.Parse( ss[0] );
						if (dp < 0) dp = bp; // remember 1st port
						if (bp > hp) return bp;
					}

					if (ss.Length > 1) {
						ep = int.Parse( ss[1] );
						if (hp < ep)
							return hp + 1;
					}
				}
				catch (Exception) {
					// Ignore
				}
			}

			return dp;
		}

		/// <summary>
		/// Stops the server and waits for the listener thread to finish.
		/// </summary>
		protected internal void StopServer() {
			ShutdownListener( true );
		}

		/// <summary>
		/// b chooses whether to wait until ListenerThread is cleared. Closing the socket makes a
		/// blocked Accept in ListenLoop throw; the loop swallows that and then sees Listening is
		/// false. PulseAll wakes threads waiting on SyncRoot.
		/// </summary>
		protected internal virtual void ShutdownListener( bool b ) {
			lock (SyncRoot) {
				if (!Listening && ListenerThread == null)
					return;

				Listening = false;

				if (listenSocket != null) {
					try {
						if (!EmptyBytes.IsShutdownUnsupported())
							listenSocket.Shutdown( SocketShutdown.Both );
						listenSocket.Close();
					}
					catch (IOException) {
					}
				}

				SystemUtil.PulseAll( SyncRoot );

				if (b) {
					while (ListenerThread != null) {
						WaitRemaining();
					}
				}
			}
		}

		/// <summary>
		/// Runs on ListenerThread. Accept blocks outside the lock so setters and shutdown can take
		/// SyncRoot meanwhile, and each accepted socket is then handled under the lock.
		/// </summary>
		protected internal virtual void ListenLoop() {
			Listening = true;

			while (Listening) {
				lock (SyncRoot)
					if (!Listening) {
						break;
					}
				try {
					Socket cfd = listenSocket.Accept();
					lock (SyncRoot) {
						// Over capacity, the connection is closed at once after a status event,
						// and the loop keeps accepting.
						if (!HasFreeSlot()) {
							OnStatus( 0, "Out of connection slots." );
							try {
								cfd.Shutdown( SocketShutdown.Both );
							}
							catch (Exception) {
							}
							try {
								cfd.Close();
							}
							catch (Exception) {
							}
							continue;
						}
						try {
							// false means the subclass did not keep the socket, so it is closed
							// here; true hands ownership to the subclass.
							if (!HandleAccepted( cfd ))
							{
								try {
									cfd.Shutdown( SocketShutdown.Both );
								}
								catch (Exception) {
								}
								try {
									cfd.Close();
								}
								catch (Exception) {
								}
							}
							// When a handler has stopped listening, the loop ends here, clearing
							// the thread and socket and waking waiters itself.
							if (!Listening) {
								listenSocket = null;
								ListenerThread = null;
								SystemUtil.PulseAll( SyncRoot );
								return;
							}
						}
						catch (Exception e) {
							// Handler failures close the socket and are reported through OnStatus
							// and OnError without stopping the loop.
							try {
								cfd.Shutdown( SocketShutdown.Both );
							}
							catch (Exception) {
							}
							try {
								cfd.Close();
							}
							catch (Exception) {
							}
							string s = "Listening error: " + MailException.GetMessageText( e );
							OnStatus( 0, s );
							OnError( e );
						}
					}
				}
				catch (SocketException) {
				}
				catch (IOException) {
				}
				catch (Exception e) {
					// Socket and I/O errors, such as Accept failing once a shutdown closes the
					// socket, are caught silently just above; anything else is only reported here.
					// In both cases the loop then re-checks Listening.
					OnStatus( 0, MailException.GetMessageText( e ) );
				}
			}

			// On normal exit the socket is cleared under the lock and waiters are woken.
			// ListenerThread is cleared last, which releases ShutdownListener's wait loop.
			lock (SyncRoot) {
				listenSocket = null;
				SystemUtil.PulseAll( SyncRoot );
			}
			ListenerThread = null;
		}
	}

	// -----------------------------

	internal class StringTriple : CloneableBase {

		private string third;
		private string first;
		private string second;

		public StringTriple() {
			first = "";
			second = "";
			third = "";
		}

		/// <summary>
		/// Stores the arguments as given, including null; the parameterless form uses empty
		/// strings.
		/// </summary>
		public StringTriple( string l, string s, string e ) {
			first = l;
			second = s;
			third = e;
		}

		public string GetFirst() {
			return first;
		}

		public string GetSecond() {
			return second;
		}

		public string GetThird() {
			return third;
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}

	// -----------------------------

	internal class EntryRecord2 : CloneableBase {

		private string type;
		private string hash;
		private string owner;
		private string name;
		private long size;
		private string path;

		private string comment;
		private string tag;
		private string extra;

		/// <summary>
		/// The six-argument form sets comment, tag and extra to empty strings; the nine-argument
		/// form stores every argument as given.
		/// </summary>
		public EntryRecord2( string name, string path, string type, string owner, string hash, long size ) {
			this.name = name;
			this.path = path;
			this.type = type;
			this.owner = owner;
			this.hash = hash;
			this.size = size;

			comment = "";
			tag = "";
			extra = "";
		}

		public EntryRecord2( string name, string path, string type, string owner, string hash, long size, string comment, string tag, string extra ) {
			this.name = name;
			this.path = path;
			this.type = type;
			this.owner = owner;
			this.hash = hash;
			this.size = size;

			this.comment = comment;
			this.tag = tag;
			this.extra = extra;
		}

		public EntryRecord2() {
			name = "";
			path = "";
			type = "";
			owner = "";
			hash = "";
			size = 0;

			comment = "";
			tag = "";
			extra = "";
		}

		public string GetName() {
			return name;
		}

		public string GetPath() {
			return path;
		}

		/// <summary>
		/// new hides object.GetType, so a call through an object-typed reference returns the
		/// System.Type, not this string.
		/// </summary>
		public new string GetType() {
			return type;
		}

		public string GetOwner() {
			return owner;
		}

		public string GetHash() {
			return hash;
		}

		public long GetSize() {
			return size;
		}

		public string GetComment() {
			return comment;
		}

		public string GetTag() {
			return tag;
		}

		public string GetExtra() {
			return extra;
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}

	// -----------------------------

	internal class DocumentRecord : CloneableBase {

		private string url;
		private string summary;
		private string author;
		private string title;
		private string region;
		private string source;
		private long length;
		private string version;
		private string note;

		/// <summary>
		/// Parameter order differs from field order: title, length, summary, author, url, source,
		/// region, version, note.
		/// </summary>
		public DocumentRecord( string title, long length, string summary, string author, string url, string source, string region,
				 string version, string note ) {
			this.url = url;
			this.summary = summary;
			this.author = author;
			this.title = title;
			this.region = region;
			this.source = source;
			this.length = length;
			this.version = version;
			this.note = note;
		}

		public DocumentRecord() {
			url = "";
			summary = "";
			author = "";
			title = "";
			region = "";
			source = "";
			length = 0;
			version = "";
			note = "";
		}

		public string GetUrl() {
			return url;
		}

		public string GetSummary() {
			return summary;
		}

		public string GetAuthor() {
			return author;
		}

		public string GetTitle() {
			return title;
		}

		public string GetRegion() {
			return region;
		}

		public string GetSource() {
			return source;
		}

		public long GetLength() {
			return length;
		}

		public string GetVersion() {
			return version;
		}

		public string GetNote() {
			return note;
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}

	// -----------------------------

	internal class NamedAddress : CloneableBase {

		public const int KindNone = 0;
		public const int KindQuoted = 1;
		public const int KindBracketed = 2;

		private string displayName = "";
		private string address = "";
		private string note = "";
		/// <summary>
		/// Meant to hold one of the Kind constants; SetKind stores any value unchecked.
		/// </summary>
		private int kind;

		public NamedAddress() : this( "", "", "", KindNone ) {
		}

		public NamedAddress( string address ) : this( "", address, "", KindNone ) {
		}

		public NamedAddress( string address, int kind ) : this( "", address, "", kind ) {
		}

		public NamedAddress( string displayName, string address, string note, int kind ) {
			this.displayName = displayName;
			this.address = address;
			this.note = note;
			this.kind = kind;
		}

		public string GetDisplayName() {
			return displayName;
		}

		public string GetAddress() {
			return address;
		}

		public string GetNote() {
			return note;
		}

		public int GetKind() {
			return kind;
		}

		public void SetDisplayName( string v ) {
			displayName = v;
		}

		public void SetAddress( string v ) {
			address = v;
		}

		public void SetNote( string v ) {
			note = v;
		}

		public void SetKind( int v ) {
			kind = v;
		}

		/// <summary>
		/// With a display name, the result is the name in double quotes followed by the address in
		/// angle brackets, e.g. N and A give "N" &lt;A&gt;; otherwise it is the bare address.
		/// displayName must not be null here.
		/// </summary>
		public string FormatAddress() {
			if (displayName.Length > 0)
				return "\"" + displayName + "\" <" + address + ">";
			return address;
		}

		/// <summary>
		/// Equal when the addresses match by ordinal string comparison and the kinds match; the
		/// display name and note are ignored.
		/// </summary>
		public override bool Equals2( object e ) {
			if (e is NamedAddress) {
				NamedAddress h = (NamedAddress)e;
				return this.address.Equals( h.GetAddress() )
					&& this.kind == h.GetKind();
			}
			return false;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public override object Clone() {
			return MemberwiseClone();
		}
	}

}
