/*
 * Parses XML or loose HTML-like markup incrementally. Input is appended to a StringBuilder and a
 * hand-written character state machine advances bufferPos through it, keeping the token,
 * pending-text, value and entity spans as offsets into that buffer. Each construct it recognises
 * (start and end tags, attributes, text, entities, comments, processing instructions,
 * declarations, CDATA) goes to virtual hooks that forward to an optional IFileCommands sink. In
 * strict mode it keeps element and namespace scope stacks and resolves prefixes. With BuildDom set
 * it builds an XPathNode tree whose current node is then moved with slash-separated paths. Without
 * content caching, the buffer is compacted before each new chunk, dropping consumed characters and
 * shifting every stored offset down.
 */
using System;
using System.IO;
using System.Text;

using Support;
namespace Asn1Codec
{
	internal partial class LenientXmlReader : EmptyBytes
	{
		public const int BufferSize = 10000;
		/// <summary>
		/// Codes thrown with MailException: 201 for an end tag that does not match the innermost
		/// open element, 202 for a bad child or namespace index and an unknown element prefix, 203
		/// for an unknown attribute prefix, 204 for bad characters or markup, 205 for a bad final
		/// state, 206 for elements left open at the end, 207 for a path that matches nothing, and
		/// 210 when no tree is available.
		/// </summary>
		public const int ErrorUnbalancedTag = 201;
		public const int ErrorInvalidIndex = 202;
		public const int ErrorInvalidPrefix = 203;
		public const int ErrorInvalidCharacter = 204;
		public const int ErrorInvalidEndState = 205;
		public const int ErrorUnbalancedElements = 206;
		public const int ErrorInvalidXPath = 207;
		public const int ErrorReserved208 = 208;
		public const int ErrorReserved209 = 209;
		public const int ErrorDomUnavailable = 210;
		/// <summary>
		/// Thrown by GetAttribute when errorOnEmptyAttr is set and no attribute has the requested
		/// name.
		/// </summary>
		public const int ErrorAttributeMissing = 107;
		public const int ErrorCodeGeneric = 10201;
		/// <summary>
		/// ParseUntil switches on literal state numbers, so its code defines what they mean: 0
		/// reads text, 2 follows a '&lt;', 1 reads a tag name, 3 sits between attributes, 4 reads
		/// an attribute name, 5 follows whitespace after a name, 6 follows '=', 7 reads an unquoted
		/// value, 11 and 12 read quoted values, 13 follows '&lt;/', 29 ends an end-tag name, and 8
		/// skips whitespace after a '&gt;'.
		/// </summary>
		private const int StateStart = 0;
		private const int StateInTag = 1;
		private const int StateInEndTag = 2;
		private const int StateInText = 3;
		private const int StateNone = 0;
		private const int StateAttributeName = 1;
		private const int StateAttributeEquals = 2;
		private const int StateAttributeValue = 3;
		private const int StateEntityInValue = 4;
		private const int StateAfterAttribute = 5;
		private const int StateQuotedValue = 6;
		private const int StateCommentStart = 7;
		private const int StateComment = 8;
		private const int StateDeclaration = 9;
		private const int StateDoctype = 10;
		private const int StateSingleQuotedValue = 11;
		private const int StateDoubleQuotedValue = 12;
		private const int StateProcessingInstruction = 13;
		private const int StateEndTagName = 29;
		/// <summary>
		/// States 14 to 17 read an entity name after '&amp;' in text, in an unquoted value, in a
		/// single-quoted value and in a double-quoted value, and return to states 0, 7, 11 and 12
		/// respectively once a non-name character ends the name.
		/// </summary>
		private const int StateTextEntity = 14;
		private const int StateUnquotedValueEntity = 15;
		private const int StateSingleQuotedEntity = 16;
		private const int StateDoubleQuotedEntity = 17;
		private const int StateEndTagTrailer = 18;
		/// <summary>
		/// Comment states: 19 expects the second '-' of '&lt;!--', 20 scans the body for '-', 30
		/// checks for a second '-', and 31 expects the closing '&gt;'.
		/// </summary>
		private const int StateCommentDash = 19;
		private const int StateCommentBody = 20;
		private const int StateCommentEndDash = 30;
		private const int StateCommentClose = 31;
		/// <summary>
		/// State 21 scans a processing instruction until '?&gt;' is seen.
		/// </summary>
		private const int StatePiBody = 21;
		/// <summary>
		/// State 22 follows '&lt;!'. State 23 scans a declaration body and branches to 26, 27 and
		/// 28 to skip single-quoted, double-quoted and bracketed sections. State 25 reads the
		/// keyword after '&lt;![', and state 24 scans that section's content up to ']]&gt;'.
		/// </summary>
		private const int StateMarkupDeclaration = 22;
		private const int StateDeclarationBody = 23;
		private const int StateCDataContent = 24;
		private const int StateCDataOpen = 25;
		private const int StateDeclarationSingleQuote = 26;
		private const int StateDeclarationDoubleQuote = 27;
		private const int StateDeclarationSubset = 28;
		/// <summary>
		/// Bits kept per character in the class tables: 1 marks whitespace, 2 marks a character
		/// that may start a name, and 4 marks a character allowed inside a name. Name-start
		/// characters are given 6, so they carry both name bits.
		/// </summary>
		private const byte FlagWhitespace = 1;
		private const byte FlagNameStart = 2;
		private const byte FlagNameChar = 4;
		private const int OptionAllowLeadingDigit = 1;
		private const int OptionIgnoreCase = 2;
		protected internal const int FlagDefaultLow = 0;
		protected internal const int FlagDefaultHigh = 1;
		/// <summary>
		/// Finds name=value pairs in a processing instruction. Group 1 is the name, group 2 the
		/// optional quote, and group 3 the value, which runs to the matching quote when quoted and
		/// over word characters otherwise. The trailing \2 consumes the closing quote.
		/// </summary>
		private static PatternMatcher attributePattern;
		private const string ScriptElementName = "SCRIPT";
		private const string XmlnsPrefix = "xmlns";
		private const string UnbalancedTagMessage = "Unbalanced element tag: ";
		/// <summary>
		/// Shared table with one entry per UTF-16 code unit (65536), filled once by the static
		/// constructor. Instances read it through charClasses until they need changes of their own.
		/// </summary>
		public static byte[] CharClassTable;
		/// <summary>
		/// Parser state number. It is kept between chunks, so a token cut off at the end of one
		/// chunk resumes where it stopped on the next call.
		/// </summary>
		private int state;
		/// <summary>
		/// Interns element and attribute names cut from the buffer; ResetParser replaces it.
		/// </summary>
		private StringAtomizer nameTable;
		private string currentElementName;
		private string currentAttributeName;
		/// <summary>
		/// Input received so far, or, without caching, the input from the oldest unfinished span
		/// onward. Every position field below is an index into it.
		/// </summary>
		protected internal StringBuilder buffer;
		/// <summary>
		/// Turns on balance checks, namespace scopes and prefix resolution; SetBuildDom also sets
		/// it.
		/// </summary>
		private bool strictMode;
		private bool buildDom;
		private bool allowReservedChars;
		private bool htmlComments;
		/// <summary>
		/// Names of elements still open, pushed in EndElementName and removed in HandleEndTag, in
		/// strict mode only.
		/// </summary>
		protected internal Support.ObjectList elementStack;
		private NamespaceScopeStack namespaceStack;
		/// <summary>
		/// Declarations taken from xmlns attributes and AddCustomNamespace when addNamespaceDecls
		/// is set. MoveToXPath swaps in the current node's list.
		/// </summary>
		protected internal Support.ObjectList namespaceDecls;
		/// <summary>
		/// Attributes of the tag being read. A new list is created at each '&lt;' unless
		/// customNamespaceMode is on, so every XPathNode keeps the list it was built with.
		/// </summary>
		protected internal Support.ObjectList attributes;
		/// <summary>
		/// Root of the built tree, and the node that navigation and text appends act on. While
		/// parsing, currentNode follows the innermost open element.
		/// </summary>
		protected internal XPathNode rootNode;
		protected internal XPathNode currentNode;
		private string extraNameChars;
		private string extraWhitespaceChars;
		/// <summary>
		/// Cache for SelectNode: an absolute path equal to lastXPath returns lastXPathResult
		/// without a search. New input and tree edits clear lastXPath.
		/// </summary>
		private XPathNode lastXPathResult;
		private string lastXPath;
		/// <summary>
		/// Set between a SCRIPT start tag and its end tag, in any case. While it is set, a '&lt;'
		/// followed by a name is read back as text instead of as a tag.
		/// </summary>
		private bool inScriptElement;
		private bool preserveWhitespace;
		private bool errorOnEmptyAttr;
		/// <summary>
		/// Index of the next buffer character to scan.
		/// </summary>
		private int bufferPos;
		/// <summary>
		/// Span of the raw text of the latest token, returned by GetRawText. CompactBuffer keeps
		/// the characters from tokenStart onward.
		/// </summary>
		private int tokenStart;
		private int tokenEnd;
		/// <summary>
		/// Characters removed from the front of the buffer by CompactBuffer. Without caching, the
		/// CurrentElementOffset query adds them back.
		/// </summary>
		private int discardedCount;
		/// <summary>
		/// Span of character data read but not yet reported; FlushText reports it.
		/// </summary>
		private int textStart;
		private int textEnd;
		/// <summary>
		/// Span of the item being read: a tag or attribute name, an attribute value, a comment, a
		/// processing instruction, a declaration or a CDATA keyword.
		/// </summary>
		private int valueStart;
		private int valueEnd;
		/// <summary>
		/// Span of an entity name, from after the '&amp;' to its terminator.
		/// </summary>
		private int entityStart;
		private int entityEnd;
		/// <summary>
		/// Set once an attribute value contains an entity. The value is then built in valueBuilder
		/// from literal runs and resolved entity text, instead of being cut straight from the
		/// buffer.
		/// </summary>
		private bool usesValueBuffer;
		/// <summary>
		/// Buffer index of the '&lt;' that opened the latest tag, stored by state 2 as bufferPos -
		/// 2.
		/// </summary>
		private int elementOffset;
		/// <summary>
		/// Optional receiver of parse events; each hook checks it for null before forwarding.
		/// </summary>
		private IFileCommands eventSink;
		private bool allowLeadingDigit;
		private bool treatEntityAsText;
		private bool disableEntityEvents;
		/// <summary>
		/// When set, attributes go to OnCustomAttribute instead of the attribute list, and that
		/// list is neither replaced nor cleared per tag.
		/// </summary>
		private bool customNamespaceMode;
		/// <summary>
		/// The value 1 makes entities decode even when no tree is being built; see
		/// ResolveEntityText.
		/// </summary>
		private int stringProcessingOptions;

		static LenientXmlReader()
		{
			
			// Builds the pattern and the character class table once for all instances.
			attributePattern = new PatternMatcher("(\\w*)=(\"|\')?((?:(?<=\')[^\']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
			CharClassTable = new byte[65536];
			// Space, tab, line feed and carriage return are whitespace. The next line indexes with
			// a constant equal to 12, which marks character code 12 as whitespace as well.
			CharClassTable[32] |= 1;
			CharClassTable[9] |= 1;
			CharClassTable[10] |= 1;
			CharClassTable[13] |= 1;
			CharClassTable[StateDoubleQuotedValue] |= 1;
			// Colon, underscore, the ASCII letters and each range below get both name bits (6), so
			// they may start or continue a name.
			CharClassTable[58] |= 6;
			CharClassTable[95] |= 6;
			int num = 65;
			while (num <= 90)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 97;
			while (num <= 122)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 192;
			while (num <= 214)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 216;
			while (num <= 246)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 248;
			while (num <= 767)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 880;
			while (num <= 893)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 895;
			while (num <= 8191)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 8204;
			while (num <= 8205)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 8304;
			while (num <= 8591)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 11264;
			while (num <= 12271)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 12289;
			while (num <= 55295)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 63744;
			while (num <= 64975)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			num = 65008;
			while (num <= 65533)
			{
				CharClassTable[num] |= 6;
				num++;
			}
			// Hyphen, period, code 183, the digits and the ranges below get only bit 4: they may
			// appear inside a name but not start it.
			CharClassTable[45] |= 4;
			CharClassTable[46] |= 4;
			CharClassTable[183] |= 4;
			num = 48;
			while (num <= 57)
			{
				CharClassTable[num] |= 4;
				num++;
			}
			num = 768;
			while (num <= 879)
			{
				CharClassTable[num] |= 4;
				num++;
			}
			num = 8255;
			while (num <= 8256)
			{
				CharClassTable[num] |= 4;
				num++;
			}
		}
		/// <summary>
		/// Reads the shared table, so changes made on one instance, such as extra name characters
		/// or leading digits, do not show here.
		/// </summary>
		internal static bool IsDefaultNameStart(char c)
		{
			return (CharClassTable[(int)c] & 2) != 0;
		}
		internal static bool IsDefaultNameChar(char c)
		{
			return (CharClassTable[(int)c] & 4) != 0;
		}
		/// <summary>
		/// Starts as a reference to the shared table. EnsureOwnCharClasses swaps in a private copy,
		/// and SetExtraNameChars, SetExtraWhitespaceChars and SetAllowLeadingDigit(true) call it
		/// before writing.
		/// </summary>
		private byte[] charClasses = CharClassTable;
		private bool cacheContent = true;
		private bool validateLessThanSign = true;
		private bool addNamespaceDecls = true;
		private string currentXPath = "";
		private bool resolveXPathOnSet = true;
		/// <summary>
		/// Bit 1 ignores unknown attribute prefixes and bit 2 unknown element prefixes, raising a
		/// warning instead of throwing. The default 3 ignores both.
		/// </summary>
		private int badPrefixFlags = 3;
		/// <summary>
		/// When set, each newline in text reports the pending line through FlushText mode 3.
		/// </summary>
		private bool normalizeNewlines = true;
		/// <summary>
		/// Collects the pieces of an attribute value that contains entities.
		/// </summary>
		private Support.TextBuilder valueBuilder = new Support.TextBuilder();
		/// <summary>
		/// When set, Parse and ParseFile call ThrowPendingError after each chunk.
		/// </summary>
		private bool checkPendingException = true;
		/// <summary>
		/// When cleared, names passed to StartElement and EndElement outside strict mode lose their
		/// prefix.
		/// </summary>
		private bool useNamespaceNames = true;
		/// <summary>
		/// Set by DetectEncoding, and overwritten by an encoding pair found in a processing
		/// instruction.
		/// </summary>
		private string documentEncoding = "";
		/// <summary>
		/// Resolved names of open elements in strict mode, so an end tag can reuse the namespace
		/// resolved at its start tag. AddCustomNamespace fills in entries that have no URI yet.
		/// </summary>
		private System.Collections.Generic.Stack<QualifiedName> openElementStack = new System.Collections.Generic.Stack<QualifiedName>();
		/// <summary>
		/// A sink that is not an IFileCommands is ignored, and events then go nowhere.
		/// </summary>
		public LenientXmlReader(object sink, object owner) : base(owner)
		{
			if (sink is IFileCommands)
			{
				this.eventSink = (IFileCommands)sink;
			}
			this.Initialize();
		}
		/// <summary>
		/// Drops the stacks, lists, tree and buffer before the base cleanup runs.
		/// </summary>
		public override void Cleanup(bool disposing)
		{
			this.elementStack = null;
			this.namespaceStack = null;
			this.attributes = null;
			this.namespaceDecls = null;
			this.nameTable = null;
			this.rootNode = null;
			this.currentNode = null;
			this.buffer = null;
			base.Cleanup(disposing);
		}
		public void SetEventSink(object sink)
		{
			if (sink is IFileCommands)
			{
				this.eventSink = (IFileCommands)sink;
			}
		}
		public XPathNode GetRootNode()
		{
			return this.rootNode;
		}
		public void SetRootNode(XPathNode node)
		{
			this.rootNode = node;
		}
		public XPathNode GetCurrentNode()
		{
			return this.currentNode;
		}
		public Support.ObjectList GetAttributes()
		{
			return this.attributes;
		}
		/// <summary>
		/// Handles named settings. A query returns the value as text; a set applies it and returns
		/// an empty string. Names not listed here fall through to the base class.
		/// </summary>
		protected internal override string Config(PropertyRequest request)
		{
			if (request.Matches("IgnoreBadAttributePrefixes"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.GetIgnoreBadAttributePrefixes());
				}
				this.SetIgnoreBadAttributePrefixes(request.GetBool());
			}
			else if (request.Matches("IgnoreBadElementPrefixes"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.GetIgnoreBadElementPrefixes());
				}
				this.SetIgnoreBadElementPrefixes(request.GetBool());
			}
			else if (request.Matches("CacheContent"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.GetCacheContent());
				}
				this.SetCacheContent(request.GetBool());
			}
			else if (request.Matches("DisableEvalEntityEvent"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.GetDisableEntityEvents());
				}
				this.SetDisableEntityEvents(request.GetBool());
			}
			else if (request.Matches("HTMLComments"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.htmlComments);
				}
				this.htmlComments = request.GetBool();
			}
			else if (request.Matches("ResolveXPathOnSet"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.resolveXPathOnSet);
				}
				this.resolveXPathOnSet = request.GetBool();
			}
			else if (request.Matches("CustomNamespace"))
			{
				if (request.IsQuery())
				{
					// A query has no value to report and gets an empty string; a set adds the
					// prefix:uri pair through AddCustomNamespace.
					return "";
				}
				this.AddCustomNamespace(request.GetValue());
			}
			else if (request.Matches("PreserveWhitespace"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.preserveWhitespace);
				}
				this.preserveWhitespace = request.GetBool();
			}
			else if (request.Matches("ErrorOnEmptyAttr"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.errorOnEmptyAttr);
				}
				this.errorOnEmptyAttr = request.GetBool();
			}
			else if (request.Matches("HasXPath") && !request.IsQuery())
			{
				// Only a set request reaches here, and its value is the path to test. A HasXPath
				// query matches no branch and ends at the base class.
				return Convert.ToString(this.XPathExists(request.GetValue()));
			}
			else if (request.Matches("CheckPendingException"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.checkPendingException);
				}
				this.checkPendingException = request.GetBool();
			}
			else if (request.Matches("AllowLeadingDigit"))
			{
				if (request.IsQuery())
				{
					return Convert.ToString(this.GetAllowLeadingDigit());
				}
				this.SetAllowLeadingDigit(request.GetBool());
			}
			else
			{
				// XContents and RawText are answered only for queries; a set of either passes
				// through to the base class.
				if (request.Matches("XContents") && request.IsQuery())
				{
					return this.GetInnerXml();
				}
				if (request.Matches("RawText") && request.IsQuery())
				{
					return this.GetRawText();
				}
				if (request.Matches("StringProcessingOptions"))
				{
					if (request.IsQuery())
					{
						return Convert.ToString(this.GetStringProcessingOptions());
					}
					this.SetStringProcessingOptions(request.GetInt());
				}
				else
				{
					if (request.Matches("CurrentElementOffset") && request.IsQuery())
					{
						if (!this.cacheContent)
						{
							// Without caching, the removed characters are added back so the offset
							// counts from the start of the input: for example, 4000 discarded plus
							// an offset of 12 gives 4012.
							return Convert.ToString(this.discardedCount + this.elementOffset);
						}
						return Convert.ToString(this.elementOffset);
					}
					else if (request.Matches("ValidateLessThanSign"))
					{
						if (request.IsQuery())
						{
							return Convert.ToString(this.validateLessThanSign);
						}
						this.validateLessThanSign = request.GetBool();
					}
					else if (request.Matches("AllowReservedCharacters"))
					{
						if (request.IsQuery())
						{
							if (!this.allowReservedChars)
							{
								return "False";
							}
							return "True";
						}
						else
						{
							this.allowReservedChars = request.GetBool();
						}
					}
					else if (request.Matches("TreatEntityAsText"))
					{
						if (request.IsQuery())
						{
							return Convert.ToString(this.GetTreatEntityAsText());
						}
						this.SetTreatEntityAsText(request.GetBool());
					}
					else
					{
						return base.Config(request);
					}
				}
			}
			return "";
		}
		protected internal bool GetPreserveWhitespace()
		{
			return this.preserveWhitespace;
		}
		protected internal void SetPreserveWhitespace(bool value)
		{
			this.preserveWhitespace = value;
		}
		protected internal bool GetTreatEntityAsText()
		{
			return this.treatEntityAsText;
		}
		protected internal void SetTreatEntityAsText(bool value)
		{
			this.treatEntityAsText = value;
		}
		protected internal bool GetUseNamespaceNames()
		{
			return this.useNamespaceNames;
		}
		protected internal void SetUseNamespaceNames(bool value)
		{
			this.useNamespaceNames = value;
		}
		protected internal bool GetDisableEntityEvents()
		{
			return this.disableEntityEvents;
		}
		protected internal void SetDisableEntityEvents(bool value)
		{
			this.disableEntityEvents = value;
		}
		protected internal bool GetCustomNamespaceMode()
		{
			return this.customNamespaceMode;
		}
		protected internal void SetCustomNamespaceMode(bool value)
		{
			this.customNamespaceMode = value;
		}
		protected internal int GetStringProcessingOptions()
		{
			return this.stringProcessingOptions;
		}
		protected internal void SetStringProcessingOptions(int value)
		{
			this.stringProcessingOptions = value;
		}
		/// <summary>
		/// Expects prefix:uri text split at the first colon; for example "a:urn:x" gives prefix "a"
		/// and URI "urn:x". Text without a colon is ignored. While strict-mode elements are open,
		/// it fills in the URI of open names that use this prefix and have no URI yet, then returns
		/// without adding a scope declaration. Otherwise the declaration goes onto the namespace
		/// stack.
		/// </summary>
		public void AddCustomNamespace(string value)
		{
			int num = value.IndexOf(":", StringComparison.Ordinal);
			if (num > -1)
			{
				string prefix = CodecUtilities.SubstringRange(value, 0, num);
				string uri = CodecUtilities.SubstringFrom(value, num + 1);
				NamespaceNode node = new NamespaceNode(uri, prefix);
				if (this.addNamespaceDecls)
				{
					this.namespaceDecls.Add(node);
				}
				if (this.openElementStack.Count > 0)
				{
					System.Collections.IEnumerator enumerator = this.openElementStack.GetEnumerator();
					while (enumerator.MoveNext())
					{
						QualifiedName name = (QualifiedName)enumerator.Current;
						if (name.prefix.Equals(prefix) && name.namespaceUri.Equals(""))
						{
							name.namespaceUri = uri;
						}
					}
					return;
				}
				this.namespaceStack.AddDeclaration(node);
			}
		}
		public bool GetResolveXPathOnSet()
		{
			return this.resolveXPathOnSet;
		}
		public void SetResolveXPathOnSet(bool value)
		{
			this.resolveXPathOnSet = value;
		}
		public void Ignore(string value)
		{
		}
		/// <summary>
		/// Sets or clears only bit 1; masking with -2 keeps every other bit.
		/// </summary>
		public void SetIgnoreBadAttributePrefixes(bool value)
		{
			this.badPrefixFlags = (value ? (this.badPrefixFlags | 1) : (this.badPrefixFlags & -2));
		}
		public bool GetIgnoreBadAttributePrefixes()
		{
			return (this.badPrefixFlags & 1) != 0;
		}
		/// <summary>
		/// Sets or clears only bit 2; masking with -3 keeps every other bit.
		/// </summary>
		public void SetIgnoreBadElementPrefixes(bool value)
		{
			this.badPrefixFlags = (value ? (this.badPrefixFlags | 2) : (this.badPrefixFlags & -3));
		}
		public bool GetIgnoreBadElementPrefixes()
		{
			return (this.badPrefixFlags & 2) != 0;
		}
		public void SetAddNamespaceDecls(bool value)
		{
			this.addNamespaceDecls = value;
		}
		public string GetRawText()
		{
			return this.buffer.ToString(this.tokenStart, this.tokenEnd - this.tokenStart);
		}
		public string GetPendingText()
		{
			return this.buffer.ToString(this.textStart, this.textEnd - this.textStart);
		}
		public string GetValueText()
		{
			return this.buffer.ToString(this.valueStart, this.valueEnd - this.valueStart);
		}
		/// <summary>
		/// When the value contained entities, the literal tail after the last entity is appended to
		/// valueBuilder before its text is returned. For example, a="x&amp;amp;y" with decoding on
		/// has "x" and "&amp;" in the builder already, and this adds "y". Otherwise the value is
		/// the buffer span, or an empty string when the span is empty or reversed.
		/// </summary>
		public string GetAttributeValue()
		{
			if (this.usesValueBuffer)
			{
				if (this.valueStart < this.valueEnd)
				{
					this.valueBuilder.Append(this.buffer.ToString(this.valueStart, this.valueEnd - this.valueStart));
				}
				return this.valueBuilder.GetText();
			}
			if (this.valueEnd > this.valueStart)
			{
				return this.buffer.ToString(this.valueStart, this.valueEnd - this.valueStart);
			}
			return "";
		}
		public string GetRange(int start, int end)
		{
			return this.buffer.ToString(start, end - start);
		}
		private void Initialize()
		{
			this.elementStack = new Support.ObjectList();
			this.namespaceStack = new NamespaceScopeStack();
			this.attributes = new Support.ObjectList();
			this.namespaceDecls = new Support.ObjectList();
			this.ResetParser();
		}
		/// <summary>
		/// Sets every offset and the state to zero, empties the stacks and lists, discards the
		/// tree, starts a new buffer and name table, and sets the charset back to utf-8.
		/// Configuration flags are left as they are.
		/// </summary>
		private void ResetParser()
		{
			this.state = 0;
			this.inScriptElement = false;
			this.currentElementName = "";
			this.currentAttributeName = "";
			this.bufferPos = 0;
			this.elementOffset = 0;
			this.tokenStart = 0;
			this.tokenEnd = 0;
			this.discardedCount = 0;
			this.textStart = 0;
			this.textEnd = 0;
			this.valueStart = 0;
			this.valueEnd = 0;
			this.entityStart = 0;
			this.entityEnd = 0;
			this.elementStack.Clear();
			this.namespaceStack.Reset();
			this.rootNode = null;
			this.currentNode = null;
			this.attributes.Clear();
			this.namespaceDecls.Clear();
			this.nameTable = new StringAtomizer();
			this.buffer = new StringBuilder();
			this.SetCharset("utf-8");
		}
		internal int GetAttributeCount()
		{
			return this.attributes.GetCount();
		}
		internal string GetAttributeName(int index)
		{
			return ((PrefixedAttribute)this.attributes.GetItem(index)).GetLocalName();
		}
		internal string GetAttributeValueAt(int index)
		{
			return ((PrefixedAttribute)this.attributes.GetItem(index)).GetValue();
		}
		/// <summary>
		/// Searches by local name with exact case. The first match wins, so with a duplicate name
		/// the earlier value is returned. A miss gives an empty string, or throws 107 when
		/// errorOnEmptyAttr is set.
		/// </summary>
		internal string GetAttribute(string name)
		{
			for (int i = 0; i < this.attributes.GetCount(); i++)
			{
				PrefixedAttribute attribute = (PrefixedAttribute)this.attributes.GetItem(i);
				if (attribute.GetLocalName().Equals(name))
				{
					return attribute.GetValue();
				}
			}
			if (this.errorOnEmptyAttr)
			{
				throw new MailException(107, "Attribute does not exist.");
			}
			return "";
		}
		/// <summary>
		/// Same search, but compares names without regard to case when asked to.
		/// </summary>
		internal string GetAttribute(string name, bool ignoreCase)
		{
			if (!ignoreCase)
			{
				return this.GetAttribute(name);
			}
			for (int i = 0; i < this.attributes.GetCount(); i++)
			{
				PrefixedAttribute attribute = (PrefixedAttribute)this.attributes.GetItem(i);
				if (CodecUtilities.EqualsIgnoreCase(attribute.GetLocalName(), name))
				{
					return attribute.GetValue();
				}
			}
			if (this.errorOnEmptyAttr)
			{
				throw new MailException(107, "Attribute does not exist.");
			}
			return "";
		}
		/// <summary>
		/// With removeElement set, the current node is unlinked and its parent becomes current.
		/// Removing the root only clears currentNode and leaves rootNode. Without the flag, only
		/// the children are cleared. The path cache is reset in both cases because a cached result
		/// may lie in the removed part.
		/// </summary>
		public void RemoveNode(bool removeElement)
		{
			if (!this.buildDom || this.currentNode == null)
			{
				throw new MailException(210, "BuildDOM must have been enabled when parsing the file");
			}
			if (removeElement)
			{
				if (this.currentNode.GetParent() == null)
				{
					this.currentNode = null;
				}
				else
				{
					XPathNode parent = this.currentNode.GetParent();
					parent.Unlink(this.currentNode);
					this.currentNode = parent;
				}
			}
			else
			{
				this.currentNode.ClearChildren();
			}
			this.lastXPathResult = null;
			this.lastXPath = "";
		}
		public string Attr(string name)
		{
			return this.GetAttribute(name);
		}
		/// <summary>
		/// Ends the document with requireMarkup set, so a tree-building parse that found no element
		/// throws 210.
		/// </summary>
		public void Flush()
		{
			this.Finish(true);
		}
		public void Input(string text)
		{
			this.ProcessText(text);
		}
		public void InputChars(char[] chars, int offset, int length)
		{
			this.ProcessChars(chars, offset, length);
		}
		/// <summary>
		/// Looks the prefix up from the current node, or from the root when no node is current. An
		/// empty string means there is no tree.
		/// </summary>
		public string ResolveNamespace(string prefix)
		{
			if (this.currentNode != null)
			{
				return this.currentNode.LookupNamespace(prefix);
			}
			if (this.rootNode != null)
			{
				return this.rootNode.LookupNamespace(prefix);
			}
			return "";
		}
		/// <summary>
		/// Reads the first bytes to choose an encoding. A three-byte UTF-8 mark, or a four-byte
		/// UTF-32 mark, is consumed and the method returns at once. After a two-byte UTF-16 mark,
		/// the two bytes that follow it are kept for parsing.
		/// </summary>
		private void DetectEncoding(Support.StreamAdapter stream)
		{
			this.documentEncoding = "";
			bool keepTail = false;
			ByteBuffer bytes = new ByteBuffer();
			int num = stream.ReadByte() & 255;
			int num2 = stream.ReadByte() & 255;
			int num3 = stream.ReadByte() & 255;
			if (num == 239 && num2 == 187 && num3 == 191)
			{
				this.documentEncoding = "UTF-8";
				return;
			}
			int num4 = stream.ReadByte() & 255;
			if (num == 0 && num2 == 0 && num3 == 254 && num4 == 255)
			{
				this.documentEncoding = "UTF-32BE";
			}
			else if (num == 255 && num2 == 254 && num3 == 0 && num4 == 0)
			{
				this.documentEncoding = "UTF-32LE";
			}
			else if (num == 254 && num2 == 255)
			{
				this.documentEncoding = "UTF-16BE";
				keepTail = true;
			}
			else if (num == 255 && num2 == 254)
			{
				this.documentEncoding = "UTF-16LE";
				keepTail = true;
			}
			if (!CodecUtilities.IsNullOrEmpty(this.documentEncoding))
			{
				if (!keepTail)
				{
					return;
				}
				bytes.Append(new byte[] { (byte)num3, (byte)num4 });
			}
			else
			{
				// Without a mark, the first four bytes decide between UTF-16BE, UTF-16LE and UTF-8
				// by where the zero bytes fall around '<?', and all four are kept.
				if (num == 0 && num2 == 60 && num3 == 0 && num4 == 63)
				{
					this.documentEncoding = "UTF-16BE";
				}
				else if (num == 60 && num2 == 0 && num3 == 63 && num4 == 0)
				{
					this.documentEncoding = "UTF-16LE";
				}
				else
				{
					this.documentEncoding = "UTF-8";
				}
				bytes.Append(new byte[] { (byte)num, (byte)num2, (byte)num3, (byte)num4 });
			}
			// More bytes are added up to the first byte 62 ('>'). Then, while the decoded text
			// does not end in '>' and input remains, one byte at a time is added and decoded
			// again, before the text is parsed.
			byte b;
			do
			{
				b = (byte)(stream.ReadByte() & 255);
				bytes.Append(b);
			}
			while (b != 62 && stream.Available() > 0);
			string text = CodecUtilities.DecodeBytesWithCharset(bytes.ToArray(), this.documentEncoding);
			while (!text.EndsWith(">", StringComparison.Ordinal) && stream.Available() > 0)
			{
				bytes.Append((byte)(stream.ReadByte() & 255));
				text = CodecUtilities.DecodeBytesWithCharset(bytes.ToArray(), this.documentEncoding);
			}
			this.ProcessText(text);
		}
		/// <summary>
		/// Detects the encoding, then reads the rest of the stream in 4096-character blocks through
		/// a StreamReader in that charset. IOExceptions are rethrown as MailException. Finish is
		/// not called here, so the caller completes the parse.
		/// </summary>
		public void ParseStream(Support.StreamAdapter stream)
		{
			try
			{
				this.DetectEncoding(stream);
				this.SetCharset(this.documentEncoding);
				StreamReader reader = new StreamReader(Support.StreamAdapter.ToStream(stream), Encoding.GetEncoding(this.GetEncoding()));
				char[] chars = new char[4096];
				int count = 0;
				while ((count = reader.Read(chars, 0, chars.Length)) > 0)
				{
					this.ProcessChars(chars, 0, count);
				}
			}
			catch (IOException ex)
			{
				throw new MailException(ex, ErrorReadStream, MailException.GetMessageText(ex));
			}
		}
		/// <summary>
		/// Works like ParseStream but reads 10000-character blocks and appends them itself,
		/// compacting first when caching is off, and checks for a pending error after each block.
		/// When a tree was built, the current node is moved to the root at the end.
		/// </summary>
		public void ParseFile(string fileName)
		{
			Support.StreamAdapter stream = null;
			TextReader reader = null;
			this.lastXPath = "";
			try
			{
				stream = new Support.FileReadStream(fileName);
				this.DetectEncoding(stream);
				this.SetCharset(this.documentEncoding);
				reader = SystemUtil.CreateTextReaderWithEncoding(Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(stream))), this.GetEncoding());
				char[] chars = new char[10000];
				int num = 0;
				while ((num = reader.Read(chars, 0, chars.Length)) > 0)
				{
					if (this.cacheContent)
					{
						this.buffer.Append(chars, 0, num);
					}
					else
					{
						this.CompactBuffer();
						this.buffer.Append(chars, 0, num);
					}
					this.Parse(this.bufferPos + num);
					if (this.checkPendingException)
					{
						this.ThrowPendingError();
					}
				}
				if (this.rootNode != null)
				{
					this.SetXPath("/");
				}
			}
			catch (IOException ex)
			{
				throw new MailException(ex, ErrorReadFile, "Could not parse XML file: " + MailException.GetMessageText(ex));
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						reader.Close();
					}
					catch (IOException)
					{
					}
				}
				// The stream is closed here only when no reader was created; otherwise closing the
				// reader is left to handle it.
				if (reader == null && stream != null)
				{
					try
					{
						stream.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}
		public virtual void Reset()
		{
			this.ResetState();
		}
		/// <summary>
		/// Hands this reader to a BinaryTreeReader, which loads a tree from the file.
		/// </summary>
		public void LoadDomFromFile(string fileName)
		{
			BinaryTreeReader reader = new BinaryTreeReader();
			reader.LoadFromFile(this, fileName);
		}
		public void LoadDomFromStream(Support.StreamAdapter stream)
		{
			BinaryTreeReader reader = new BinaryTreeReader();
			reader.ReadFromStream(this, stream, false);
		}
		public bool HasXPath(string xpath)
		{
			return this.XPathExists(xpath);
		}
		/// <summary>
		/// Unlike SetXPath, this returns false instead of throwing when there is no tree or no node
		/// matches. Null, empty and "." are refused.
		/// </summary>
		public bool TryMoveToXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				return false;
			}
			return this.MoveToXPath(xpath);
		}
		/// <summary>
		/// Writing a tree needs one built during parsing; otherwise it throws 210.
		/// </summary>
		public void SaveDomToFile(string fileName)
		{
			if (!this.buildDom || this.rootNode == null)
			{
				throw new MailException(210, "BuildDOM must have been enabled when parsing the file");
			}
			BinaryTreeWriter writer = new BinaryTreeWriter();
			writer.SaveToFile(this, fileName);
		}
		public void SetCacheContent(bool value)
		{
			this.cacheContent = value;
		}
		public bool GetCacheContent()
		{
			return this.cacheContent;
		}
		public Support.ObjectList GetAttributeList()
		{
			return this.attributes;
		}
		internal void AddAttribute(string localName, string namespaceUri, string prefix, string value)
		{
			this.attributes.Add(new PrefixedAttribute(localName, namespaceUri, prefix, value));
		}
		/// <summary>
		/// Throws 202 unless index lies between 0 and the child count minus one. A current node
		/// must exist.
		/// </summary>
		public XPathNode GetChild(int index)
		{
			this.CheckChildIndex(index);
			return this.currentNode.GetChildAt(index);
		}
		internal void CheckChildIndex(int index)
		{
			if (index < 0 || index >= this.currentNode.GetChildCount())
			{
				throw new MailException(202, "Invalid ElementIndex.");
			}
		}
		/// <summary>
		/// With no current node, a fresh empty list is returned instead of null.
		/// </summary>
		public Support.ObjectList GetChildren()
		{
			if (this.currentNode == null)
			{
				return new Support.ObjectList();
			}
			return this.currentNode.GetChildList();
		}
		public int GetChildCount()
		{
			if (this.currentNode == null)
			{
				return 0;
			}
			return this.currentNode.GetChildCount();
		}
		/// <summary>
		/// Throws 202 unless index lies between 0 and the namespace count minus one.
		/// </summary>
		public NamespaceNode GetNamespace(int index)
		{
			this.CheckNamespaceIndex(index);
			return (NamespaceNode)this.namespaceDecls.GetItem(index);
		}
		internal void CheckNamespaceIndex(int index)
		{
			if (index < 0 || index >= this.namespaceDecls.GetCount())
			{
				throw new MailException(202, "Invalid NamespaceIndex.");
			}
		}
		public Support.ObjectList GetNamespaces()
		{
			return this.namespaceDecls;
		}
		public int GetNamespaceCount()
		{
			return this.namespaceDecls.GetCount();
		}
		public string GetExtraNameChars()
		{
			if (this.extraNameChars != null)
			{
				return this.extraNameChars;
			}
			return "";
		}
		/// <summary>
		/// Gives each listed character both name bits in this instance's private table; null or
		/// empty input changes nothing. Bits are only ever added, so later calls extend the earlier
		/// set, while the getter returns only the last string.
		/// </summary>
		public void SetExtraNameChars(string chars)
		{
			if (chars == null || chars.Length == 0)
			{
				return;
			}
			this.EnsureOwnCharClasses();
			for (int i = 0; i < chars.Length; i++)
			{
				this.charClasses[(int)chars[i]] |= 6;
			}
			this.extraNameChars = chars;
		}
		public string GetExtraWhitespaceChars()
		{
			if (this.extraWhitespaceChars != null)
			{
				return this.extraWhitespaceChars;
			}
			return "";
		}
		/// <summary>
		/// Marks each listed character as whitespace in this instance's private table, adding to
		/// earlier calls; null or empty input changes nothing.
		/// </summary>
		public void SetExtraWhitespaceChars(string chars)
		{
			if (chars == null || chars.Length == 0)
			{
				return;
			}
			this.EnsureOwnCharClasses();
			for (int i = 0; i < chars.Length; i++)
			{
				this.charClasses[(int)chars[i]] |= 1;
			}
			this.extraWhitespaceChars = chars;
		}
		public bool GetAllowLeadingDigit()
		{
			return this.allowLeadingDigit;
		}
		public void SetAllowLeadingDigit(bool value)
		{
			if (value)
			{
				this.EnsureOwnCharClasses();
			}
			// Digits get the name-start bit, so names such as "1a" are accepted, or lose it when
			// disabled.
			for (int i = 48; i < 58; i++)
			{
				this.charClasses[i] = (byte)(value ? (this.charClasses[i] | 2) : (this.charClasses[i] & ~2));
			}
			this.allowLeadingDigit = value;
		}
		public int GetBadPrefixFlags()
		{
			return this.badPrefixFlags;
		}
		public void SetBadPrefixFlags(int value)
		{
			this.badPrefixFlags = value;
		}
		public bool GetNormalizeNewlines()
		{
			return this.normalizeNewlines;
		}
		public void SetNormalizeNewlines(bool value)
		{
			this.normalizeNewlines = value;
		}
		public bool GetBuildDom()
		{
			return this.buildDom;
		}
		/// <summary>
		/// A tree needs strict mode and cached content, because nodes record buffer offsets that
		/// GetElementXml and GetInnerXml read back. Turning the tree off also turns caching off but
		/// leaves strict mode on.
		/// </summary>
		public void SetBuildDom(bool value)
		{
			this.buildDom = value;
			if (value)
			{
				this.strictMode = true;
				this.cacheContent = true;
				return;
			}
			this.cacheContent = false;
		}
		public bool GetStrictMode()
		{
			return this.strictMode;
		}
		public void SetStrictMode(bool value)
		{
			this.strictMode = value;
		}
		public int GetBufferPosition()
		{
			return this.bufferPos;
		}
		public void ParseText(string text, bool requireMarkup)
		{
			this.ParseText(text, requireMarkup, true);
		}
		/// <summary>
		/// Parses a complete string in one call: optional reset, tree building on, parse, Finish,
		/// then a move to the root. With reset false, the text continues the earlier input.
		/// </summary>
		public void ParseText(string text, bool requireMarkup, bool reset)
		{
			if (reset)
			{
				this.ResetState();
			}
			this.SetBuildDom(true);
			this.ProcessText(text);
			this.Finish(requireMarkup);
			this.SetXPath("/");
		}
		public virtual void ProcessText(string text)
		{
			// Drops the cached path result, since new input can add nodes that the path might
			// match.
			this.lastXPath = "";
			if (this.cacheContent)
			{
				this.buffer.Append(text);
			}
			else
			{
				this.CompactBuffer();
				this.buffer.Append(text);
			}
			// The scan end is bufferPos plus the chunk length, so scanning stops exactly at the
			// end of the appended text.
			int length = text.Length;
			this.Parse(this.bufferPos + length);
		}
		/// <summary>
		/// Null arrays and negative offsets are ignored. A count that runs past the array is cut to
		/// what remains: for example, length 10, offset 8 and count 5 give 2.
		/// </summary>
		public virtual void ProcessChars(char[] chars, int offset, int count)
		{
			if (chars == null || offset < 0)
			{
				return;
			}
			this.lastXPath = "";
			if (offset + count > chars.Length)
			{
				count = chars.Length - offset;
			}
			if (this.cacheContent)
			{
				this.buffer.Append(chars, offset, count);
			}
			else
			{
				this.CompactBuffer();
				this.buffer.Append(chars, offset, count);
			}
			this.lastXPath = "";
			this.Parse(this.bufferPos + count);
		}
		public void FlushPendingText(bool flush)
		{
			if (flush)
			{
				this.FlushText(0);
			}
		}
		/// <summary>
		/// Optionally reports pending text as characters, then clears all parse state. Unlike
		/// ResetState, it keeps the current path and any pending error.
		/// </summary>
		public void ResetBuffer(bool flush)
		{
			if (flush)
			{
				this.FlushText(0);
			}
			this.ResetParser();
		}
		/// <summary>
		/// With no text pending in state 0, 8 or 14, the text span is stretched to bufferPos so
		/// trailing input is reported before the reset. The path, the cache and any pending error
		/// are then cleared.
		/// </summary>
		public virtual void ResetState()
		{
			if (this.textStart >= this.textEnd && (this.state == 8 || this.state == 0 || this.state == 14))
			{
				this.textEnd = this.bufferPos;
			}
			this.FlushText(0);
			this.ResetParser();
			this.currentXPath = "";
			this.lastXPath = "";
			this.lastXPathResult = null;
			this.SetPendingError(null);
		}
		/// <summary>
		/// Reports the final text with trailing whitespace split off as ignorable. It then checks
		/// that strict mode has no open elements, that a tree exists when markup was required, and
		/// that scanning ended in state 0 or 8, not inside a tag, comment or other construct. An
		/// entity at the very end (state 14) fails this last check.
		/// </summary>
		internal void Finish(bool requireMarkup)
		{
			this.tokenEnd = this.bufferPos;
			if (this.textStart >= this.textEnd && (this.state == 8 || this.state == 0 || this.state == 14))
			{
				this.textEnd = this.bufferPos;
			}
			this.FlushText(2);
			if (this.strictMode && this.elementStack.GetCount() > 0)
			{
				throw new MailException(206, "Document contains unbalanced elements.");
			}
			if (this.buildDom)
			{
				if (requireMarkup && this.currentNode == null)
				{
					throw new MailException(210, "DOM tree unavailable: no XML markup was found in input text.");
				}
			}
			if (this.state != 0 && this.state != 8)
			{
				throw new MailException(205, "Invalid end state for parser.");
			}
		}
		/// <summary>
		/// Index is set in HandleEndTag to the position just after the element's closing '&gt;'.
		/// Without caching, the buffer no longer holds the whole element, so an empty string is
		/// returned.
		/// </summary>
		public string GetElementXml()
		{
			if (this.currentNode == null || !this.cacheContent)
			{
				return "";
			}
			return this.GetBufferText(this.currentNode.Start, this.currentNode.Index);
		}
		/// <summary>
		/// Line holds the '&lt;' of the closing tag, or End for a self-closing element, which gives
		/// an empty string.
		/// </summary>
		public string GetInnerXml()
		{
			if (this.currentNode == null || !this.cacheContent)
			{
				return "";
			}
			return this.GetBufferText(this.currentNode.End, this.currentNode.Line);
		}
		public string GetBufferText(int start, int end)
		{
			return this.buffer.ToString(start, end - start);
		}
		public string GetCurrentSortKey()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetSortKey();
		}
		public string GetCurrentPrefix()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetPrefix();
		}
		public string GetCurrentBaseUri()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetBaseUri();
		}
		public string GetCurrentLocalName()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetLocalName();
		}
		public string GetParentPrefix()
		{
			if (this.currentNode == null || this.currentNode.GetParent() == null)
			{
				return "";
			}
			return this.currentNode.GetParent().GetPrefix();
		}
		public int GetCurrentChildCount()
		{
			if (this.currentNode == null)
			{
				return 0;
			}
			return this.currentNode.CountChildren();
		}
		public string GetCurrentNamespaceUri()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetNamespaceUri();
		}
		public string GetCurrentText()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.Text.ToString();
		}
		public string GetCurrentXPath()
		{
			return this.currentXPath;
		}
		public bool XPathExists(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				return false;
			}
			return this.SelectNode(xpath) != null;
		}
		public XPathNode GetCurrentElement()
		{
			return this.currentNode;
		}
		/// <summary>
		/// Only absolute paths come from the cache, since a relative path depends on currentNode. A
		/// leading '/' starts the search at the root; otherwise it starts at currentNode, or at the
		/// root when none is set. The rest is split on '/' and walked by SelectNodeCore, so "/"
		/// alone has no steps and returns the root.
		/// </summary>
		public XPathNode SelectNode(string xpath)
		{
			if (xpath.Equals(this.lastXPath) && this.lastXPath.StartsWith("/", StringComparison.Ordinal))
			{
				return this.lastXPathResult;
			}
			this.lastXPath = xpath;
			bool absolute = false;
			if (xpath.StartsWith("/", StringComparison.Ordinal))
			{
				absolute = true;
				xpath = CodecUtilities.SubstringFrom(xpath, 1);
			}
			XPathNode node = null;
			if (absolute || this.currentNode == null)
			{
				node = this.rootNode;
			}
			else
			{
				node = this.currentNode;
			}
			Support.StringTokenizer tokenizer = new Support.StringTokenizer(xpath, "/");
			if (tokenizer.HasMoreTokens() && node != null)
			{
				node = node.SelectNodeCore(tokenizer, absolute);
			}
			this.lastXPathResult = node;
			return node;
		}
		/// <summary>
		/// Null, empty and "." leave the position unchanged. Any other path that matches nothing
		/// throws 207.
		/// </summary>
		public void SetXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return;
			}
			if (!this.MoveToXPath(xpath))
			{
				throw new MailException(207, "Invalid XPath.");
			}
		}
		/// <summary>
		/// On a match the node becomes current, and the reader's attribute and namespace lists
		/// switch to that node's lists, so attribute getters then read that element. With
		/// resolveXPathOnSet, currentXPath stores the node's own path instead of the text given.
		/// With no tree this throws 210 instead of returning false.
		/// </summary>
		public bool MoveToXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				throw new MailException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			XPathNode node = this.SelectNode(xpath);
			if (node != null)
			{
				this.currentNode = node;
				this.attributes = this.currentNode.Attributes;
				this.namespaceDecls = this.currentNode.Namespaces;
				if (this.resolveXPathOnSet)
				{
					xpath = node.GetPath();
				}
				this.currentXPath = xpath;
			}
			return node != null;
		}
		/// <summary>
		/// Any failure, including a thrown MailException, leaves result cleared. On success, the
		/// current node has also moved to xpath.
		/// </summary>
		public void ReadAttribute(string xpath, string name, TextBuilder2 result)
		{
			try
			{
				result.Clear();
				if (this.XPathExists(xpath))
				{
					this.SetXPath(xpath);
					result.SetText(this.GetAttribute(name));
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Same pattern as ReadAttribute, but returns the node's text.
		/// </summary>
		public void ReadText(string xpath, TextBuilder2 result)
		{
			try
			{
				result.Clear();
				if (this.XPathExists(xpath))
				{
					this.SetXPath(xpath);
					result.SetText(this.GetCurrentText());
				}
			}
			catch (Exception)
			{
			}
		}
		protected internal bool IsWhitespaceChar(char c)
		{
			return (this.charClasses[(int)c] & 1) != 0;
		}
		protected internal bool IsNameChar(char c)
		{
			return (this.charClasses[(int)c] & 4) != 0;
		}
		protected internal bool IsNameStartChar(char c)
		{
			return (this.charClasses[(int)c] & 2) != 0;
		}
		/// <summary>
		/// True unless strict mode is on and reserved characters are disallowed; it decides whether
		/// the character checks that throw 204 apply.
		/// </summary>
		private bool IsLenient()
		{
			return !this.strictMode || this.allowReservedChars;
		}
		/// <summary>
		/// Reports resolved entity text as character data and appends it to the current node, then
		/// marks the token and the pending text as consumed.
		/// </summary>
		private void HandleEntityText(string text)
		{
			if (text.Length <= 0)
			{
				return;
			}
			this.AppendCharacters(text);
			if (this.buildDom && this.currentNode != null)
			{
				this.currentNode.Text += text;
			}
			this.tokenStart = this.tokenEnd;
			this.textStart = this.textEnd;
		}
		/// <summary>
		/// Reports the pending span from textStart to textEnd. Mode 0 sends it as characters, mode
		/// 1 as ignorable whitespace, mode 2 as characters with trailing whitespace split off as
		/// ignorable unless preserveWhitespace is set, and mode 3 as characters with trailing
		/// whitespace left pending. With nothing pending, it only moves textStart to bufferPos,
		/// except in state 8 without preserveWhitespace.
		/// </summary>
		private void FlushText(int mode)
		{
			if (this.textStart >= this.textEnd)
			{
				if (this.preserveWhitespace || this.state != 8)
				{
					this.textStart = this.bufferPos;
				}
				return;
			}
			switch (mode)
			{
			case 0:
			{
				string text = this.GetPendingText();
				this.AppendCharacters(text);
				if (this.buildDom && this.currentNode != null)
				{
					this.currentNode.Text += text;
				}
				break;
			}
			case 1:
				this.OnIgnorableWhitespace(this.GetPendingText());
				break;
			// Example: pending "ab \n" gives "ab" as characters and " \n" as ignorable whitespace.
			case 2:
			{
				int num = this.textEnd;
				if (!this.preserveWhitespace)
				{
					while (num > this.textStart && (this.charClasses[(int)this.buffer[num - 1]] & 1) != 0)
					{
						num--;
					}
				}
				if (num > this.textStart)
				{
					string text2 = this.buffer.ToString(this.textStart, num - this.textStart);
					this.AppendCharacters(text2);
					if (this.buildDom && this.currentNode != null)
					{
						this.currentNode.Text += text2;
					}
				}
				if (num < this.textEnd)
				{
					this.OnIgnorableWhitespace(this.buffer.ToString(num, this.textEnd - num));
				}
				break;
			}
			// Runs at each newline: "ab\n" reports "ab" and leaves "\n" pending, so it is reported
			// with the next flush. The early return keeps textStart at that point.
			case 3:
			{
				int num;
				for (num = this.textEnd; num > this.textStart && (this.charClasses[(int)this.buffer[num - 1]] & 1) != 0; num--)
				{
				}
				if (num > this.textStart)
				{
					string text3 = this.buffer.ToString(this.textStart, num - this.textStart);
					this.AppendCharacters(text3);
					this.tokenStart = this.tokenEnd;
					if (this.buildDom && this.currentNode != null)
					{
						this.currentNode.Text += text3;
					}
				}
				this.textStart = num;
				return;
			}
			}
			this.tokenStart = this.tokenEnd;
			this.textStart = this.textEnd;
		}
		/// <summary>
		/// Decodes the five predefined entity names and numeric references found between start and
		/// end. Anything else appends nothing, which ResolveEntityText treats as an unknown name.
		/// </summary>
		private void DecodeEntity(StringBuilder source, int start, int end, Support.TextBuilder result)
		{
			int num = end - start;
			if (num == 2 && source[start] == 'l' && source[start + 1] == 't')
			{
				result.Append('<');
				return;
			}
			if (num == 2 && source[start] == 'g' && source[start + 1] == 't')
			{
				result.Append('>');
				return;
			}
			if (num == 3 && source[start] == 'a' && source[start + 1] == 'm' && source[start + 2] == 'p')
			{
				result.Append('&');
				return;
			}
			if (num == 4 && source[start] == 'a' && source[start + 1] == 'p' && source[start + 2] == 'o' && source[start + 3] == 's')
			{
				result.Append('\'');
				return;
			}
			if (num == 4 && source[start] == 'q' && source[start + 1] == 'u' && source[start + 2] == 'o' && source[start + 3] == 't')
			{
				result.Append('"');
				return;
			}
			// "#x41" is read as hexadecimal 41, which is 65, and "#65" as decimal 65. A number
			// that fails to parse appends nothing.
			if (num > 0 && source[start] == '#')
			{
				try
				{
					if (source[start + 1] == 'x')
					{
						result.Append((char)CodecUtilities.ParseHexInt(source.ToString(start + 2, end - (start + 2))));
					}
					else
					{
						result.Append((char)int.Parse(source.ToString(start + 1, end - (start + 1))));
					}
					return;
				}
				catch (Exception)
				{
					return;
				}
			}
		}
		/// <summary>
		/// Decodes only when building a tree or when stringProcessingOptions is 1. Otherwise, or
		/// for an unknown name, it rebuilds the raw form: '&amp;' plus the name, plus ';' only when
		/// ';' was the terminator. For example, "&amp;lt;" gives "&lt;" with a tree and "&amp;lt;"
		/// without one.
		/// </summary>
		private string ResolveEntityText(char terminator)
		{
			Support.TextBuilder builder = new Support.TextBuilder(16);
			if (this.buildDom || this.stringProcessingOptions == 1)
			{
				this.DecodeEntity(this.buffer, this.entityStart, this.entityEnd, builder);
			}
			if (builder.Length == 0)
			{
				string text = this.GetRange(this.entityStart, this.entityEnd);
				// In non-lenient mode an empty name, as in "& ", throws 204, naming the '&' before
				// it.
				if (!this.IsLenient() && CodecUtilities.IsNullOrEmpty(text))
				{
					throw new MailException(204, "Unescaped character " + this.buffer[this.entityStart - 1].ToString() + " in the XML");
				}
				builder.Append('&');
				builder.Append(text);
				if (terminator == ';')
				{
					builder.Append(terminator);
				}
			}
			// Unless entity events are off, the sink may replace the result through ResolveEntity.
			if (!this.disableEntityEvents)
			{
				string name = this.GetRange(this.entityStart, this.entityEnd);
				this.ResolveEntity(name, builder);
			}
			return builder.GetText();
		}
		/// <summary>
		/// Interns the tag name. In strict mode it also opens a namespace scope and records the
		/// name for the end-tag balance check. The scope must exist before EndAttribute reads this
		/// tag's xmlns attributes, which follow the name.
		/// </summary>
		private void EndElementName()
		{
			this.currentElementName = this.nameTable.Intern(this.buffer, this.valueStart, this.valueEnd);
			this.valueStart = this.bufferPos;
			this.currentAttributeName = "";
			if (this.strictMode)
			{
				this.namespaceStack.PushScope();
				this.elementStack.Push(this.currentElementName);
			}
		}
		private void EndAttributeName()
		{
			this.currentAttributeName = this.nameTable.Intern(this.buffer, this.valueStart, this.valueEnd);
			this.valueStart = this.bufferPos;
		}
		/// <summary>
		/// In strict mode an attribute whose name starts with "xmlns" is a declaration. Its prefix
		/// is the text after the first colon, empty for a default declaration. It is added to the
		/// current scope, attributes already read with that prefix get the URI, a prefix-mapping
		/// event fires, and it is not stored as an attribute.
		/// </summary>
		private void EndAttribute()
		{
			if (this.strictMode && this.currentAttributeName.StartsWith("xmlns", StringComparison.Ordinal))
			{
				string text = "";
				int num = this.currentAttributeName.IndexOf(":", StringComparison.Ordinal);
				if (num > 0)
				{
					text = CodecUtilities.SubstringFrom(this.currentAttributeName, num + 1);
				}
				string text2 = this.GetValueText();
				NamespaceNode node = new NamespaceNode(text2, text);
				if (this.addNamespaceDecls)
				{
					this.namespaceDecls.Add(node);
				}
				this.namespaceStack.AddDeclaration(node);
				for (int i = 0; i < this.attributes.GetCount(); i++)
				{
					PrefixedAttribute attribute = (PrefixedAttribute)this.attributes.GetItem(i);
					if (attribute != null && text.Equals(attribute.GetPrefix()))
					{
						attribute.SetNamespaceUri(text2);
					}
				}
				this.OnStartPrefixMapping(text, text2);
			}
			else if (this.customNamespaceMode)
			{
				this.OnCustomAttribute(this.currentAttributeName, this.GetAttributeValue());
			}
			else
			{
				// The name is split into prefix and local name. An unknown prefix that throws
				// falls back to the whole name as a plain attribute.
				QualifiedName name;
				try
				{
					name = this.ParseAttributeName(this.currentAttributeName);
				}
				catch (MailException)
				{
					name = new QualifiedName(this.currentAttributeName);
				}
				this.AddAttribute(name.localName, name.namespaceUri, name.prefix, this.GetAttributeValue());
			}
			// Clearing valueStart and usesValueBuffer lets the next attribute start with a fresh
			// value span.
			this.currentAttributeName = "";
			this.valueStart = this.bufferPos;
			this.usesValueBuffer = false;
		}
		/// <summary>
		/// A self-closing tag is reported as a start tag followed at once by an end tag, both with
		/// isEmpty set.
		/// </summary>
		private void HandleEmptyElement()
		{
			this.HandleStartTag(true);
			this.HandleEndTag(true);
		}
		/// <summary>
		/// Strict mode resolves the name's prefix against the scopes and pushes the result onto
		/// openElementStack. Otherwise the raw or prefix-stripped name is used with no namespace.
		/// With a tree, a new node becomes a child of currentNode, or the root when none is
		/// current, and becomes the current node.
		/// </summary>
		private void HandleStartTag(bool isEmpty)
		{
			if (this.currentElementName.Length == 6 && CodecUtilities.EqualsIgnoreCase("SCRIPT", this.currentElementName))
			{
				this.inScriptElement = true;
			}
			if (this.buildDom || this.strictMode)
			{
				QualifiedName name;
				if (this.strictMode)
				{
					name = this.ResolveElementName(this.currentElementName, true);
				}
				else
				{
					name = new QualifiedName(this.useNamespaceNames ? this.currentElementName : this.StripPrefix(this.currentElementName));
				}
				this.StartElement(name.namespaceUri, name.localName, this.currentElementName, isEmpty);
				if (this.buildDom)
				{
					this.currentNode = new XPathNode(this.currentNode, name, this.attributes, this.namespaceDecls, this.elementOffset, this.bufferPos);
					if (this.currentNode.GetParent() == null)
					{
						this.rootNode = this.currentNode;
					}
					else
					{
						this.currentNode.GetParent().AppendChild(this.currentNode);
					}
					// A cached path that matched nothing is dropped, since the new node may match
					// it now.
					if (this.lastXPathResult == null && this.lastXPath != null && this.lastXPath.Length > 0)
					{
						this.lastXPath = "";
					}
				}
			}
			else
			{
				this.StartElement("", this.useNamespaceNames ? this.currentElementName : this.StripPrefix(this.currentElementName), this.currentElementName, isEmpty);
			}
			this.tokenStart = this.tokenEnd;
		}
		/// <summary>
		/// Flushes pending text and resolves the closing name. It stores the node's end offsets
		/// before EndElement, then moves currentNode up to the parent. In strict mode the name must
		/// equal the innermost open element, else it throws 201: for example,
		/// &lt;a&gt;&lt;b&gt;&lt;/a&gt; fails at &lt;/a&gt; because b is on top. The scope's
		/// end-prefix events then fire and the scope is popped.
		/// </summary>
		private void HandleEndTag(bool isEmpty)
		{
			this.FlushText(0);
			string text = isEmpty ? this.currentElementName : this.nameTable.Intern(this.buffer, this.valueStart, this.valueEnd);
			if (this.inScriptElement && CodecUtilities.EqualsIgnoreCase(text, "SCRIPT"))
			{
				this.inScriptElement = false;
			}
			if (this.buildDom || this.strictMode)
			{
				QualifiedName name;
				if (this.strictMode)
				{
					name = this.ResolveElementName(text, false);
				}
				else
				{
					name = new QualifiedName(this.useNamespaceNames ? text : this.StripPrefix(text));
				}
				XPathNode parent = null;
				if (this.buildDom && this.currentNode != null)
				{
					this.currentNode.Index = this.bufferPos;
					if (isEmpty)
					{
						this.currentNode.Line = this.currentNode.End;
					}
					else
					{
						this.currentNode.Line = this.elementOffset;
					}
					// With preserveWhitespace, an element with no text whose content span holds
					// only whitespace gets that whitespace as its text.
					if (this.preserveWhitespace && this.currentNode.GetText().Length == 0 && this.currentNode.Line > this.currentNode.End)
					{
						bool allWhitespace = true;
						int num = this.currentNode.End;
						while (allWhitespace && num < this.currentNode.Line)
						{
							if ((this.charClasses[(int)this.buffer[num]] & 1) == 0)
							{
								allWhitespace = false;
							}
							num++;
						}
						string text2 = this.GetBufferText(this.currentNode.End, this.currentNode.Line);
						if (allWhitespace)
						{
							this.currentNode.SetText(text2);
						}
					}
				}
				// The root has no parent, so currentNode stays on it after its end tag and the
				// finished tree stays reachable.
				parent = ((this.currentNode != null) ? this.currentNode.GetParent() : null);
				this.EndElement(name.namespaceUri, name.localName, text, isEmpty);
				if (this.buildDom && parent != null)
				{
					this.currentNode = parent;
				}
				if (this.strictMode)
				{
					if (this.elementStack.IsEmpty() || !text.Equals(this.elementStack.Peek()))
					{
						throw new MailException(201, "Unbalanced element tag: " + text);
					}
					this.elementStack.RemoveAt(this.elementStack.GetCount() - 1);
					System.Collections.Generic.List<NamespaceNode> scope = this.namespaceStack.GetCurrentScope();
					if (scope != null)
					{
						NamespaceNode node = null;
						for (int i = 0; i < scope.Count; i++)
						{
							node = scope[i];
							this.OnEndPrefixMapping(node.GetPrefix());
						}
					}
					this.namespaceStack.PopScope();
				}
			}
			else
			{
				this.EndElement("", this.useNamespaceNames ? text : this.StripPrefix(text), text, isEmpty);
			}
			this.valueStart = this.bufferPos;
			this.tokenStart = this.tokenEnd;
		}
		/// <summary>
		/// Flushes text first so character data and the comment arrive in document order.
		/// </summary>
		private void HandleComment()
		{
			this.FlushText(0);
			this.OnComment(this.GetValueText());
			this.tokenStart = this.tokenEnd;
		}
		/// <summary>
		/// Takes the text between '&lt;?' and '?&gt;'. After the first space, name=value pairs are
		/// pulled out with attributePattern; for example 'xml version="1.0" encoding="utf-8"' gives
		/// version and encoding, and an encoding pair replaces documentEncoding. The pairs are
		/// attributes only for the event and are cleared afterwards, unless customNamespaceMode
		/// sends them to OnCustomAttribute.
		/// </summary>
		private void HandleProcessingInstruction()
		{
			this.FlushText(0);
			string text;
			if (this.valueStart < this.valueEnd)
			{
				text = this.GetRange(this.valueStart, this.valueEnd);
			}
			else
			{
				text = "";
			}
			int num = text.IndexOf(" ", StringComparison.Ordinal);
			if (num > -1)
			{
				string rest = CodecUtilities.SubstringFrom(text, num + 1);
				MatchCursor cursor = LenientXmlReader.attributePattern.FindMatches(rest);
				if (cursor.HasAnyMatch())
				{
					do
					{
						string text2 = cursor.GetGroupValue(1);
						string text3 = cursor.GetGroupValue(3);
						if (CodecUtilities.EqualsIgnoreCase(text2, "encoding"))
						{
							this.documentEncoding = text3;
						}
						if (this.customNamespaceMode)
						{
							this.OnCustomAttribute(text2, text3);
						}
						else
						{
							this.attributes.Add(new PrefixedAttribute(text2, "", "", text3));
						}
					}
					while (cursor.MoveNextMatch());
				}
			}
			this.OnProcessingInstruction(text);
			if (!this.customNamespaceMode)
			{
				this.attributes.Clear();
			}
			this.tokenStart = this.tokenEnd;
			this.valueStart = this.bufferPos;
		}
		private void HandleDeclaration()
		{
			this.FlushText(0);
			this.OnDeclaration(this.GetValueText());
			this.tokenStart = this.tokenEnd;
		}
		/// <summary>
		/// Serves both '&lt;![KEYWORD[content]]&gt;', where the value is the keyword and the
		/// content is the pending text, and '&lt;![...]&gt;' with no inner '['. The name passed on
		/// is trimmed.
		/// </summary>
		private void HandleCData()
		{
			string text = this.GetValueText();
			string text2 = "";
			if (this.textEnd > this.textStart)
			{
				text2 = this.GetPendingText();
			}
			this.OnCData(text.Trim(), text2);
			// Only content under the exact keyword CDATA is added to the node text.
			if (this.buildDom && text.Equals("CDATA") && this.currentNode != null)
			{
				this.currentNode.Text += text2;
			}
			this.tokenStart = this.tokenEnd;
			this.textStart = this.bufferPos;
			this.valueStart = this.bufferPos;
		}
		/// <summary>
		/// At a start tag the parsed name is pushed. At an end tag the top entry is reused and
		/// popped when its qualified name matches, so the namespace resolved at the start is kept.
		/// A mismatched end name is parsed afresh and nothing is popped, and an empty stack throws
		/// 201.
		/// </summary>
		private QualifiedName ResolveElementName(string elementName, bool isStart)
		{
			QualifiedName name = null;
			if (isStart)
			{
				name = this.ParseElementName(elementName);
				this.openElementStack.Push(name);
			}
			else
			{
				try
				{
					name = this.openElementStack.Peek();
				}
				catch (Exception)
				{
					throw new MailException(201, "Unbalanced element tag: " + elementName);
				}
				if (name.qualifiedName.Equals(elementName))
				{
					this.openElementStack.Pop();
				}
				else
				{
					name = this.ParseElementName(elementName);
				}
			}
			return name;
		}
		/// <summary>
		/// Splits at the first colon only when it is not the first character. For example
		/// "soap:Body" gives prefix "soap" and local name "Body", while ":x" stays whole with an
		/// empty prefix. The empty prefix is looked up like any other.
		/// </summary>
		private QualifiedName ParseElementName(string elementName)
		{
			string text = elementName;
			int num = text.IndexOf(':');
			string localName;
			string prefix;
			if (num > 0)
			{
				localName = CodecUtilities.SubstringFrom(text, num + 1);
				prefix = CodecUtilities.SubstringRange(text, 0, num);
			}
			else
			{
				localName = text;
				prefix = "";
			}
			string namespaceUri = this.GetElementNamespace(prefix);
			return new QualifiedName(prefix, localName, namespaceUri, elementName);
		}
		/// <summary>
		/// An unknown prefix throws 202 unless bit 2 of badPrefixFlags is set; in that case a
		/// warning is raised and the namespace is empty.
		/// </summary>
		private string GetElementNamespace(string prefix)
		{
			NamespaceNode node = this.namespaceStack.FindDeclaration(prefix);
			if (node == null)
			{
				string message = "Unknown element prefix (can't find namespace).";
				if (!this.GetIgnoreBadElementPrefixes())
				{
					throw new MailException(202, message);
				}
				this.OnWarning(202, message);
				return "";
			}
			else
			{
				return node.GetNamespaceUri();
			}
		}
		/// <summary>
		/// Unprefixed attributes get no namespace without any lookup. Unknown prefixes throw 203,
		/// or raise a warning when bit 1 is set.
		/// </summary>
		private string GetAttributeNamespace(string prefix)
		{
			if (prefix == null || prefix.Length == 0)
			{
				return "";
			}
			NamespaceNode node = this.namespaceStack.FindDeclaration(prefix);
			if (node == null)
			{
				string message = "Unknown attribute prefix (can't find namespace).";
				if (!this.GetIgnoreBadAttributePrefixes())
				{
					throw new MailException(203, message);
				}
				this.OnWarning(203, message);
				return "";
			}
			else
			{
				return node.GetNamespaceUri();
			}
		}
		private string StripPrefix(string name)
		{
			int num = name.IndexOf(':');
			if (num > 0)
			{
				return CodecUtilities.SubstringFrom(name, num + 1);
			}
			return name;
		}
		/// <summary>
		/// Runs before new input when caching is off, and removes consumed characters from the
		/// front of the buffer.
		/// </summary>
		private void CompactBuffer()
		{
			// In state 0, pending text that starts before the token is kept by cutting only up to
			// textStart. Otherwise everything before tokenStart goes, up to the buffer length.
			if (this.state == 0 && this.textStart < this.tokenStart)
			{
				this.buffer.Remove(0, this.textStart);
				this.tokenStart = this.textStart;
				this.discardedCount += this.textStart;
			}
			else if (this.tokenStart > 0)
			{
				int num = (this.tokenStart < this.buffer.Length) ? this.tokenStart : this.buffer.Length;
				this.buffer.Remove(0, num);
				this.discardedCount += num;
			}
			// Each offset is shifted down by tokenStart and clamped at 0: for example, tokenStart
			// 120 and bufferPos 150 give bufferPos 30.
			if (this.tokenStart > 0)
			{
				this.valueStart = ((this.valueStart < this.tokenStart) ? 0 : (this.valueStart - this.tokenStart));
				this.valueEnd = ((this.valueEnd < this.tokenStart) ? 0 : (this.valueEnd - this.tokenStart));
				this.textStart = ((this.textStart < this.tokenStart) ? 0 : (this.textStart - this.tokenStart));
				this.textEnd = ((this.textEnd < this.tokenStart) ? 0 : (this.textEnd - this.tokenStart));
				this.tokenEnd = ((this.tokenEnd < this.tokenStart) ? 0 : (this.tokenEnd - this.tokenStart));
				this.bufferPos = ((this.bufferPos < this.tokenStart) ? 0 : (this.bufferPos - this.tokenStart));
				this.elementOffset = ((this.elementOffset < this.tokenStart) ? 0 : (this.elementOffset - this.tokenStart));
				this.entityStart = ((this.entityStart < this.tokenStart) ? 0 : (this.entityStart - this.tokenStart));
				this.entityEnd = ((this.entityEnd < this.tokenStart) ? 0 : (this.entityEnd - this.tokenStart));
				// A node's End offset is shifted only under preserveWhitespace while its Line is
				// still 0, because HandleEndTag reads End then to recover whitespace-only content.
				if (this.preserveWhitespace && this.buildDom && this.currentNode != null && this.currentNode.Line == 0 && this.currentNode.End >= this.tokenStart)
				{
					this.currentNode.End -= this.tokenStart;
				}
				this.tokenStart = 0;
			}
		}
		/// <summary>
		/// Splits the prefix from the local name at the first colon after position 0 and resolves
		/// it through GetAttributeNamespace, which may throw; EndAttribute catches that.
		/// </summary>
		private QualifiedName ParseAttributeName(string attributeName)
		{
			string text = attributeName;
			string text2 = "";
			string text3 = "";
			int num = attributeName.IndexOf(':');
			if (num > 0)
			{
				text3 = CodecUtilities.SubstringRange(attributeName, 0, num);
				if (text3.Equals("xml"))
				{
					text2 = "http://www.w3.org/XML/1998/namespace";
				}
				text = CodecUtilities.SubstringFrom(attributeName, num + 1);
			}
			text2 = this.GetAttributeNamespace(text3);
			return new QualifiedName(text3, text, text2, attributeName);
		}
		/// <summary>
		/// Scans up to end, then surfaces any error recorded during the scan when
		/// checkPendingException is set.
		/// </summary>
		private void Parse(int end)
		{
			this.ParseUntil(end);
			if (this.checkPendingException)
			{
				this.ThrowPendingError();
			}
		}
		/// <summary>
		/// Scans from bufferPos to end one state step at a time. The inner loops consume runs of
		/// characters and return at end with the state saved, so a token split across chunks
		/// carries on at the next call. States 8, 2 and 13 are handled before the switch because
		/// they may change state and let the same character fall through into it.
		/// </summary>
		private void ParseUntil(int end)
		{
			while (this.bufferPos != end)
			{
				char c = this.buffer[this.bufferPos];
				this.bufferPos++;
				// State 8 follows a '>'. Whitespace is skipped. Unless preserveWhitespace is on
				// and text follows, the whitespace is reported as ignorable, and this character is
				// then read in state 0.
				if (this.state == 8)
				{
					while ((this.charClasses[(int)c] & 1) != 0)
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					if (c == '<' || !this.preserveWhitespace)
					{
						this.tokenEnd = this.bufferPos - 1;
						this.textEnd = this.bufferPos - 1;
						this.valueStart = this.bufferPos - 1;
						this.FlushText(1);
					}
					this.state = 0;
				}
				else if (this.state == 2)
				{
					// State 2 follows a '<', which sits at bufferPos - 2. A character that cannot
					// start a name and is not '/', '?' or '!' means the '<' was text: text
					// restarts at the '<' and the character is read again in state 0. When not
					// lenient and ValidateLessThanSign is on, that stray '<' throws 204.
					this.elementOffset = this.bufferPos - 2;
					if ((this.charClasses[(int)c] & 2) == 0 && c != '/' && c != '?' && c != '!')
					{
						this.textStart = this.bufferPos - 2;
						this.state = 0;
						this.bufferPos--;
						if (!this.IsLenient() && this.validateLessThanSign && this.buffer[this.bufferPos - 1] == '<')
						{
							throw new MailException(204, "Unescaped character < in the XML");
						}
						continue;
					}
					this.state = 1;
				}
				else if (this.state == 13)
				{
					// State 13 follows '</'. A character that cannot start a name turns the '</'
					// back into text. Otherwise name characters are consumed, and the name's end
					// sets valueEnd and state 29.
					if (this.buffer[this.bufferPos - 2] == '/' && (this.charClasses[(int)c] & 2) == 0)
					{
						this.textStart--;
						this.state = 0;
						this.bufferPos--;
						continue;
					}
					while ((this.charClasses[(int)c] & 4) != 0)
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.state = StateEndTagName;
					this.valueEnd = this.bufferPos - 1;
				}
				switch (this.state)
				{
				// Text: '&' starts an entity unless entities are read as text. '<' ends the text,
				// reporting it with trailing whitespace as ignorable, and starts a tag with a
				// fresh attribute list. With normalizeNewlines, each newline reports the line.
				case 0:
					while (true)
					{
						if (c == '&')
						{
							if (!this.treatEntityAsText)
							{
								this.textEnd = this.bufferPos - 1;
								this.entityStart = this.bufferPos;
								this.state = StateTextEntity;
								break;
							}
						}
						else if (c == '<')
						{
							this.tokenEnd = this.bufferPos - 1;
							this.textEnd = this.bufferPos - 1;
							this.valueStart = this.bufferPos;
							this.FlushText(2);
							this.state = 2;
							if (!this.customNamespaceMode)
							{
								this.attributes = new Support.ObjectList();
							}
							break;
						}
						else if (c == '\n' && this.normalizeNewlines)
						{
							this.tokenEnd = this.bufferPos;
							this.textEnd = this.bufferPos;
							this.FlushText(3);
						}
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					break;
				// State 1 reads a tag name, and the character after it decides what follows. '!'
				// leads to a comment or declaration, '?' to a processing instruction, and '/'
				// straight after '<' to an end tag. '>' ends the start tag, as an empty element
				// when '/' precedes it; anything else leads to attributes.
				case 1:
					while ((this.charClasses[(int)c] & 4) != 0)
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					if (c == '!')
					{
						this.valueStart = this.bufferPos;
						this.FlushText(0);
						this.state = StateMarkupDeclaration;
						break;
					}
					if (c == '?')
					{
						this.valueStart = this.bufferPos;
						this.FlushText(0);
						this.state = StatePiBody;
						break;
					}
					if (c == '/' && this.buffer[this.bufferPos - 2] == '<')
					{
						this.state = 13;
						this.valueStart = this.bufferPos;
						break;
					}
					// Inside SCRIPT, start tags go back to text, while end tags were already taken
					// above.
					if (this.inScriptElement)
					{
						this.textStart--;
						this.state = 0;
						this.bufferPos--;
						break;
					}
					this.valueEnd = this.bufferPos - 1;
					this.EndElementName();
					if (c == '>')
					{
						this.textStart = this.bufferPos;
						if (this.buffer[this.bufferPos - 2] == '/')
						{
							this.HandleEmptyElement();
						}
						else
						{
							this.HandleStartTag(false);
						}
						this.state = 8;
						break;
					}
					this.state = 3;
					break;
				// Between attributes, whitespace and '/' are skipped. '>' closes the tag; any
				// other character starts the next name, and outside lenient mode it must be a
				// name-start character.
				case 3:
					while ((this.charClasses[(int)c] & 1) != 0 || c == '/')
					{
						this.textStart = this.bufferPos;
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					if (c == '>')
					{
						this.tokenEnd = this.bufferPos;
						this.textStart = this.bufferPos;
						if (this.buffer[this.bufferPos - 2] == '/')
						{
							this.HandleEmptyElement();
						}
						else
						{
							this.HandleStartTag(false);
						}
						this.state = 8;
						break;
					}
					if (!this.IsLenient() && (this.charClasses[(int)c] & 2) == 0)
					{
						throw new MailException(204, "Invalid character " + c.ToString() + " used as the Attribute Name");
					}
					this.valueStart = this.bufferPos - 1;
					this.state = 4;
					break;
				// Reads an attribute name up to whitespace, '=', '>' or '/'. A name that ends
				// without '=' becomes an attribute with an empty value, as in <input checked>.
				case 4:
					while ((this.charClasses[(int)c] & 1) == 0 && c != '>' && c != '=' && c != '/')
					{
						if (!this.IsLenient() && (this.charClasses[(int)c] & 4) == 0)
						{
							throw new MailException(204, "Invalid character " + c.ToString() + " used as the Attribute Name");
						}
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.valueEnd = this.bufferPos - 1;
					this.EndAttributeName();
					if ((this.charClasses[(int)c] & 1) != 0)
					{
						this.state = 5;
						this.valueStart = this.bufferPos;
						break;
					}
					if (c == '=')
					{
						this.state = 6;
						break;
					}
					this.valueEnd = this.bufferPos - 1;
					this.EndAttribute();
					if (c == '>')
					{
						this.textStart = this.bufferPos;
						if (this.buffer[this.bufferPos - 2] == '/')
						{
							this.HandleEmptyElement();
						}
						else
						{
							this.HandleStartTag(false);
						}
						this.state = 8;
						break;
					}
					this.state = 5;
					break;
				// After whitespace that follows a name, '=' leads to the value and '>' closes the
				// tag. Any other character ends the current attribute with an empty value and
				// starts a new name at that character.
				case 5:
					while ((this.charClasses[(int)c] & 1) != 0)
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.valueStart = this.bufferPos - 1;
					if (c == '=')
					{
						this.state = 6;
						break;
					}
					if (c == '>')
					{
						this.tokenEnd = this.bufferPos;
						this.valueEnd = this.bufferPos - 1;
						this.EndAttribute();
						if (this.buffer[this.bufferPos - 2] == '/')
						{
							this.HandleEmptyElement();
						}
						else
						{
							this.HandleStartTag(false);
						}
						this.state = 8;
						break;
					}
					this.valueEnd = this.bufferPos - 1;
					this.EndAttribute();
					this.valueStart = this.bufferPos - 1;
					this.state = 4;
					break;
				// After '=', whitespace is skipped. A quote opens a quoted value, '&' starts an
				// unquoted value with an entity, '>' gives an empty value (an error in strict
				// mode), and any other character starts an unquoted value.
				case 6:
					while ((this.charClasses[(int)c] & 1) != 0)
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					switch (c)
					{
					case '>':
						if (this.strictMode)
						{
							throw new MailException(204, "Invalid XML markup.");
						}
						this.tokenEnd = this.bufferPos;
						this.valueEnd = this.bufferPos - 1;
						this.EndAttribute();
						if (this.buffer[this.bufferPos - 2] == '/')
						{
							this.HandleEmptyElement();
						}
						else
						{
							this.HandleStartTag(false);
						}
						this.state = 8;
						break;
					case '\'':
						this.state = 11;
						this.valueStart = this.bufferPos;
						break;
					case '"':
						this.state = 12;
						this.valueStart = this.bufferPos;
						break;
					case '&':
						this.state = StateUnquotedValueEntity;
						this.entityStart = this.bufferPos;
						this.usesValueBuffer = true;
						this.valueBuilder.SetLength(0);
						break;
					default:
						this.valueStart = this.bufferPos - 1;
						this.state = 7;
						break;
					}
					break;
				// An unquoted value ends at whitespace or '>', and '&' switches to state 15.
				case 7:
					while (c != '&' && (this.charClasses[(int)c] & 1) == 0 && c != '>')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					if (c == '&')
					{
						if (!this.usesValueBuffer)
						{
							this.usesValueBuffer = true;
							this.valueBuilder.SetLength(0);
						}
						this.valueEnd = this.bufferPos - 1;
						this.state = StateUnquotedValueEntity;
						this.entityStart = this.bufferPos;
						break;
					}
					{
						this.valueEnd = this.bufferPos - 1;
						// A '/' right before '>' is left out of the value and makes the element
						// empty: <a b=c/> gives b the value "c".
						bool selfClosing = this.buffer[this.bufferPos - 2] == '/';
						if (c == '>' && selfClosing)
						{
							this.valueEnd = this.bufferPos - 2;
						}
						this.tokenEnd = this.bufferPos;
						this.EndAttribute();
						if (c == '>')
						{
							this.textStart = this.bufferPos;
							if (selfClosing)
							{
								this.HandleEmptyElement();
							}
							else
							{
								this.HandleStartTag(false);
							}
							this.state = 8;
							break;
						}
						this.state = 3;
					}
					break;
				// A quoted value ends at its matching quote. An '&' marks the end of the literal
				// run and switches to an entity state, which comes back here.
				case 11:
					while (true)
					{
						if (c == '\'')
						{
							this.valueEnd = this.bufferPos - 1;
							this.EndAttribute();
							this.state = 3;
							break;
						}
						if (c == '&' && !this.treatEntityAsText)
						{
							if (!this.usesValueBuffer)
							{
								this.usesValueBuffer = true;
								this.valueBuilder.SetLength(0);
							}
							this.valueEnd = this.bufferPos - 1;
							this.entityStart = this.bufferPos;
							this.state = StateSingleQuotedEntity;
							break;
						}
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					break;
				case 12:
					while (true)
					{
						if (c == '"')
						{
							this.valueEnd = this.bufferPos - 1;
							this.EndAttribute();
							this.state = 3;
							break;
						}
						if (c == '&' && !this.treatEntityAsText)
						{
							if (!this.usesValueBuffer)
							{
								this.usesValueBuffer = true;
								this.valueBuilder.SetLength(0);
							}
							this.valueEnd = this.bufferPos - 1;
							this.entityStart = this.bufferPos;
							this.state = StateDoubleQuotedEntity;
							break;
						}
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					break;
				// Entity in text: name characters and '#' are consumed. Text before the '&' is
				// flushed, the resolved entity is reported as text, and a terminator other than
				// ';' is read again as text. For example "a&lt;b" gives "a", "<", "b" when
				// decoding is on.
				case 14:
					while ((this.charClasses[(int)c] & 4) != 0 || c == '#')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					this.entityEnd = this.bufferPos - 1;
					this.FlushText(0);
					{
						string entityText = this.ResolveEntityText(c);
						this.textEnd = this.bufferPos;
						this.HandleEntityText(entityText);
					}
					this.state = 0;
					if (c != ';')
					{
						this.textStart--;
						this.bufferPos--;
					}
					break;
				// Entity in an unquoted value: the literal run before it and the resolved text go
				// into valueBuilder. Scanning resumes in state 7 after a ';', or at the terminator
				// itself.
				case 15:
					while ((this.charClasses[(int)c] & 4) != 0 || c == '#')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					this.entityEnd = this.bufferPos - 1;
					{
						string entityText = this.ResolveEntityText(c);
						if (this.valueEnd > this.valueStart)
						{
							this.valueBuilder.Append(this.GetRange(this.valueStart, this.valueEnd));
						}
						this.valueBuilder.Append(entityText);
					}
					this.state = 7;
					if (c != ';')
					{
						this.valueStart = this.entityEnd;
						this.bufferPos--;
					}
					else
					{
						this.valueStart = this.bufferPos;
					}
					break;
				// Same as state 15 for single-quoted values. A terminator other than ';' is read
				// again and may be the closing quote itself.
				case 16:
					while ((this.charClasses[(int)c] & 4) != 0 || c == '#')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					this.entityEnd = this.bufferPos - 1;
					{
						string entityText = this.ResolveEntityText(c);
						this.valueBuilder.Append(this.GetRange(this.valueStart, this.valueEnd));
						this.valueBuilder.Append(entityText);
					}
					this.valueEnd = (this.valueStart = this.entityEnd);
					this.state = 11;
					if (c != ';')
					{
						this.bufferPos--;
					}
					else
					{
						this.valueStart = this.bufferPos;
					}
					break;
				// Same as state 16 for double-quoted values.
				case 17:
					while ((this.charClasses[(int)c] & 4) != 0 || c == '#')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					this.entityEnd = this.bufferPos - 1;
					{
						string entityText = this.ResolveEntityText(c);
						this.valueBuilder.Append(this.GetRange(this.valueStart, this.valueEnd));
						this.valueBuilder.Append(entityText);
					}
					this.valueEnd = (this.valueStart = this.entityEnd);
					this.state = 12;
					if (c != ';')
					{
						this.bufferPos--;
					}
					else
					{
						this.valueStart = this.bufferPos;
					}
					break;
				// Characters between an end-tag name and '>': strict mode rejects them, otherwise
				// they are skipped up to '>'.
				case 18:
					if (this.strictMode)
					{
						throw new MailException(204, "Invalid XML markup.");
					}
					if (c == '>')
					{
						this.state = 0;
					}
					break;
				// After '<!-': a second '-' starts the comment body, and anything else is read as
				// a declaration.
				case 19:
					if (c == '-')
					{
						this.valueStart = this.bufferPos;
						this.state = StateCommentBody;
					}
					else
					{
						this.state = StateDeclarationBody;
					}
					break;
				// Comment body: '-' leads to state 30, which needs a second '-' to reach state 31,
				// so a single '-' such as in "a-b" stays inside the comment.
				case 20:
					while (c != '-')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.state = StateCommentEndDash;
					break;
				case 30:
					if (c == '-')
					{
						this.state = StateCommentClose;
					}
					else
					{
						this.state = StateCommentBody;
					}
					break;
				// After '--' the comment must close with '>', else it throws 204; the value span
				// stops before '-->'. With HTML comments allowed, a further '-' goes back to state
				// 19, and whitespace right after '--' reports the comment while scanning
				// continues.
				case 31:
					if (this.htmlComments)
					{
						if (c == '-')
						{
							this.state = StateCommentDash;
							break;
						}
						if (Char.IsWhiteSpace(c))
						{
							if (this.buffer[this.bufferPos - 3] == '-' && this.buffer[this.bufferPos - 2] == '-')
							{
								this.tokenEnd = this.bufferPos;
								this.valueEnd = this.bufferPos - 3;
								this.HandleComment();
							}
							break;
						}
					}
					if (c != '>')
					{
						throw new MailException(204, "Invalid XML: extra characters in comment declaration.");
					}
					this.tokenEnd = this.bufferPos;
					this.valueEnd = this.bufferPos - 3;
					this.HandleComment();
					this.textStart = this.bufferPos;
					this.state = 8;
					break;
				// A processing instruction ends at '?>', and its value excludes the '?'.
				case 21:
					while (c != '>' || this.buffer[this.bufferPos - 2] != '?')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					this.valueEnd = this.bufferPos - 2;
					this.HandleProcessingInstruction();
					this.state = 8;
					break;
				// After '<!': '-' may start a comment, '>' ends an empty declaration with no
				// event, '[' starts a bracketed section, and anything else starts a declaration.
				case 22:
					if (c == '-')
					{
						this.state = StateCommentDash;
					}
					else if (c == '>')
					{
						this.textStart = this.bufferPos;
						this.state = 8;
					}
					else if (c == '[')
					{
						this.valueStart = this.bufferPos;
						this.state = StateCDataOpen;
					}
					else
					{
						this.state = StateDeclarationBody;
					}
					break;
				// A declaration runs to '>'. Quoted strings and a bracketed subset, such as a
				// DOCTYPE internal subset, are skipped, so a '>' inside them does not end it.
				case 23:
					while (c != '>' && c != '[' && c != '"' && c != '\'')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					switch (c)
					{
					case '>':
						this.tokenEnd = this.bufferPos;
						this.valueEnd = this.bufferPos - 1;
						this.HandleDeclaration();
						this.state = 8;
						break;
					case '[':
						this.state = StateDeclarationSubset;
						break;
					case '"':
						this.state = StateDeclarationDoubleQuote;
						break;
					default:
						this.state = StateDeclarationSingleQuote;
						break;
					}
					break;
				// Content runs until ']]>', and the text span ends before the ']]'.
				case 24:
					while (c != '>' || this.buffer[this.bufferPos - 2] != ']' || this.buffer[this.bufferPos - 3] != ']')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.tokenEnd = this.bufferPos;
					this.textEnd = this.bufferPos - 3;
					this.HandleCData();
					this.state = 0;
					break;
				// Reads the keyword after '<![' up to the second '['. A ']>' before any '[' ends
				// the section with no content.
				case 25:
					while (true)
					{
						if (c == '[')
						{
							this.state = StateCDataContent;
							this.textStart = this.bufferPos;
							this.valueEnd = this.bufferPos - 1;
							break;
						}
						if (c == '>' && this.buffer[this.bufferPos - 2] == ']')
						{
							this.tokenEnd = this.bufferPos;
							this.valueEnd = this.bufferPos - 2;
							this.HandleCData();
							this.state = 0;
							break;
						}
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					break;
				case 26:
					while (c != '\'')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.state = StateDeclarationBody;
					break;
				case 27:
					while (c != '"')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.state = StateDeclarationBody;
					break;
				case 28:
					while (c != ']')
					{
						if (this.bufferPos == end)
						{
							return;
						}
						c = this.buffer[this.bufferPos++];
					}
					this.state = StateDeclarationBody;
					break;
				// Whitespace after an end-tag name is skipped. The first other character ends the
				// tag: '>' returns to state 8, and anything else goes to state 18.
				case 29:
					if ((this.charClasses[(int)c] & 1) == 0)
					{
						this.tokenEnd = this.bufferPos;
						this.HandleEndTag(false);
						this.state = ((c == '>') ? 8 : StateEndTagTrailer);
					}
					break;
				}
			}
		}
		/// <summary>
		/// Copies the shared table the first time; later calls find the private copy and do
		/// nothing.
		/// </summary>
		private void EnsureOwnCharClasses()
		{
			if (this.charClasses == LenientXmlReader.CharClassTable)
			{
				this.charClasses = new byte[LenientXmlReader.CharClassTable.Length];
				Buffer.BlockCopy(LenientXmlReader.CharClassTable, 0, this.charClasses, 0, LenientXmlReader.CharClassTable.Length);
			}
		}
		/// <summary>
		/// Event hooks: subclasses can override them, and the base versions forward to the sink
		/// when one is set.
		/// </summary>
		public virtual void AppendCharacters(string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.CreateFolder(text);
			}
		}
		public virtual void OnStartPrefixMapping(string prefix, string uri)
		{
			if (this.eventSink != null)
			{
				this.eventSink.MoveItem(prefix, uri);
			}
		}
		public virtual void OnEndPrefixMapping(string prefix)
		{
			if (this.eventSink != null)
			{
				this.eventSink.DeleteItem(prefix);
			}
		}
		public virtual void OnIgnorableWhitespace(string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.ListItems(text);
			}
		}
		/// <summary>
		/// Passes the current replacement in a one-element array; whatever the sink leaves in that
		/// slot replaces the builder contents.
		/// </summary>
		public virtual void ResolveEntity(string name, Support.TextBuilder value)
		{
			if (this.eventSink != null)
			{
				string[] array = new string[]
				{
					value.GetText()
				};
				this.eventSink.MultiDelete(name, array);
				value.SetLength(0);
				value.Append(array[0]);
			}
		}
		public virtual void StartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.eventSink != null)
			{
				this.eventSink.CopyItem(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}
		public virtual void EndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.eventSink != null)
			{
				this.eventSink.Upload(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}
		/// <summary>
		/// Does nothing here. In customNamespaceMode attributes reach only this hook, so a subclass
		/// has to override it to see them.
		/// </summary>
		public virtual void OnCustomAttribute(string name, string value)
		{
		}
		public virtual void OnProcessingInstruction(string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.GoToParent(text);
			}
		}
		public virtual void OnComment(string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.DeleteFolder(text);
			}
		}
		public virtual void OnCData(string name, string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.RenameItem(name, text);
			}
		}
		public virtual void OnDeclaration(string text)
		{
			if (this.eventSink != null)
			{
				this.eventSink.ChangeFolder(text);
			}
		}
		public override void OnWarning(int code, string message)
		{
			if (this.eventSink != null)
			{
				this.eventSink.ReportWarning(code, message);
			}
		}
	}
}
