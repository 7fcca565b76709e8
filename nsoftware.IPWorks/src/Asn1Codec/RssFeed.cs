/*
 * Holds an RSS document as a channel, an ordered item list and a namespace list, and moves it
 * between raw bytes and that tree. Input comes from a URL through the HTTP base class, from a file
 * or from a string, and lands in `feed`. ParseFeed then decodes those bytes, resets all state,
 * runs LenientXmlReader with DOM building on, and walks the tree with ParseTree. For output, ToXml
 * rebuilds `feed` through WriteFeed only when `formatChanged` is set or an item is dirty. Property
 * paths such as "item[1]/link@source" are split by ParsePropName and resolved by GetElement, and
 * transfer events go to the container when it implements IFeedReaderEvents.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using Support;

namespace Asn1Codec {

	/// <summary>
	/// The RssFeed class builds and parses RSS data streams and files.
	/// </summary>
	/// <remarks>
	/// The structure of the RSS document is held in the channel, and the feed items are held in the items collection.
	/// Call ToXml to get the RSS data stream built from the channel and the items.
	/// </remarks>
	internal class RssFeed : HttpRequestClient2, IContactEvents, IFileCommands {
		/// <summary>
		/// Error codes carried by MailException: ErrIndexOutOfRange comes from EnsureIndex,
		/// EnsureNamespace and GetElement, and ErrInvalidProperty from the property-path methods.
		/// </summary>
		public const int ErrInvalidVersion = 230;
		public const int ErrInvalidValue = 231;
		public const int ErrIndexOutOfRange = 232;
		public const int ErrInvalidProperty = 233;
		private const int ERR_PARSING = 230;
		/// <summary>
		/// ParseFeed removes this prefix from the decoded text before handing the text to the
		/// parser.
		/// </summary>
		private const string BOM_TEXT = "ȹƇƑ";
		private const int STATE_NONE = 0;
		private const int STATE_CHANNEL = 1;
		private const int STATE_ITEM = 2;
		/// <summary>
		/// Reset restores ValueRaw, and SetValueFormat accepts only ValueRaw and ValueText.
		/// </summary>
		public const int ValueRaw = 0;
		public const int ValueText = 1;
		public const int ValueNumeric = 2;
		public const int ValueExtended = 4;
		/// <summary>
		/// These are indices into VERSIONS. RSS_AUTO writes no version attribute, and RSS_200 is
		/// the version Reset and ParseFeed start from.
		/// </summary>
		private const int RSS_AUTO = 0;
		private const int RSS_091 = 1;
		private const int RSS_092 = 2;
		private const int RSS_200 = 3;
		/// <summary>
		/// Indexed by the version number from SetVersion. ParseFeed maps a parsed version attribute
		/// back to its index by exact string comparison.
		/// </summary>
		private static string[] VERSIONS;
		private static int[] VALUE_FORMATS;
		private static Hashtable CHANNEL_ELEMENTS;
		private static Hashtable EXTRA_CHANNEL_ELEMENTS;
		private static Hashtable EXTRA_ITEM_ELEMENTS;
		private static Hashtable ITEM_ELEMENTS;
		/// <summary>
		/// Index into VERSIONS, kept within 0..3 by SetVersion.
		/// </summary>
		private int _ver;
		/// <summary>
		/// Set by the mutators so ToXml rebuilds the output; cleared by WriteFeed, Reset and
		/// ParseFeed.
		/// </summary>
		private bool formatChanged;
		private LenientXmlReader parser;
		private OpmlReader opml;
		/// <summary>
		/// Event sink for the callbacks below; it stays null when the container does not implement
		/// IFeedReaderEvents, and then every callback is dropped.
		/// </summary>
		private IFeedReaderEvents _entities;
		/// <summary>
		/// WriteFeed passes this value to SetIndentLevel on each dirty item.
		/// </summary>
		public int ValueFormat;
		public const int FormatTextOnly = 0;
		public const int FormatXmlOnly = 1;

		static RssFeed() {
			// Entry 0 is empty so that RSS_AUTO adds no version text, and entry 3 takes its value
			// from the base class's Http20Version.
			VERSIONS = new string[] { "", "0.91", "0.92", Http20Version };
			VALUE_FORMATS = new int[] { 0, 1, 2, 4 };
			CHANNEL_ELEMENTS = new Hashtable();
			EXTRA_CHANNEL_ELEMENTS = new Hashtable();
			EXTRA_ITEM_ELEMENTS = new Hashtable();
			ITEM_ELEMENTS = new Hashtable();
			// Element tables keyed by element name or by parent/child path, in the same
			// "image/url" form Channel uses for its values.
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "title", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "link", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "description", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "language", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "copyright", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "managingEditor", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "webMaster", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "pubDate", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "lastBuildDate", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "docs", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "ttl", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "generator", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "rating", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "skipHours", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "skipDays", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "category", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "cloud", new IntRange(2, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "image/description", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "image/url", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "image/title", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "image/link", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "image/width", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "image/height", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "textInput/title", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "textInput/description", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "textInput/name", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(CHANNEL_ELEMENTS, "textInput/link", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "title", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "description", new IntRange(1, 1));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "link", new IntRange(1, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "author", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "comments", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "pubDate", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "source", new IntRange(2, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "category", new IntRange(2, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "guid", new IntRange(4, 0));
			SystemUtil.SetDictionaryValue(ITEM_ELEMENTS, "enclosure", new IntRange(2, 0));
		}

		/// <summary>
		/// The channel replaced by SetChannel is stored by reference, so later edits to the passed
		/// object affect this feed.
		/// </summary>
		private Channel channel = new Channel();
		private ObjectList namespaces = new ObjectList();
		private ObjectList items = new ObjectList();
		/// <summary>
		/// A value of -1 means no limit; ParseTree consults it only while parsing.
		/// </summary>
		private int maxItems = -1;
		/// <summary>
		/// When non-empty, WriteFeed writes this text in place of the default XML declaration.
		/// </summary>
		private string prolog = "";
		/// <summary>
		/// Bytes of the current document; ParseFeed reads from it and ToXml decodes it.
		/// </summary>
		private byte[] feed = EmptyBytes.Value;
		/// <summary>
		/// Holds the CheckContentType option, which LoadAndValidate uses to reject Atom responses.
		/// </summary>
		private bool _validfmt = true;

		/// <summary>
		/// The parser and the OPML reader must exist before Reset runs, because Reset resets both;
		/// a MailException from Reset is swallowed here.
		/// </summary>
		public RssFeed(object container, object instance) : base(container, instance) {
			if(container is IFeedReaderEvents) {
				this._entities = (IFeedReaderEvents)container;
			}
			SetTransferredDataLimit(0L);
			parser = new LenientXmlReader(this, instance);
			TextEncoder.SetCharset("UTF-8");
			opml = new OpmlReader(this, instance);
			try {
				Reset();
			} catch(MailException) {}
		}

		/// <summary>
		/// Disposes both readers before the base class handles the request.
		/// </summary>
		public override void HandleInterruptRequest(bool disposing) {
			if(parser != null) {
				parser.Dispose();
			}
			if(opml != null) {
				opml.Dispose();
			}
			base.HandleInterruptRequest(disposing);
		}

		/// <summary>
		/// Sets the raw RSS text and parses it.
		/// </summary>
		/// <param name="data">The RSS data stream.</param>
		public void SetRawText(string data) {
			// The text is stored in the charset its prolog declares, so ParseFeed decodes it with
			// that same charset; without a declaration it is stored as UTF-8 bytes.
			string charset = DeclaredCharset(data);
			// Switching TextEncoder here also sets the charset that ParseFeed and ToXml later use
			// for decoding.
			if (charset != null) {
				TextEncoder.SetCharset(charset);
				feed = TextEncoder.GetBytes(data);
			} else {
				feed = CodecUtilities.EncodeUtf8Bytes(data);
			}
			ParseFeed();
		}

		/// <summary>
		/// Example: for `&lt;?xml version="1.0" encoding="ISO-8859-1"?&gt;`, prologStart is 0 and
		/// `encoding="` starts at 20. The value therefore starts at 30, before the first '&gt;',
		/// and the substring up to the next quote gives ISO-8859-1. Only a double-quoted encoding
		/// is recognized, and null text yields null.
		/// </summary>
		private static string DeclaredCharset(string dataStr) {
			if (dataStr == null) {
				return null;
			}
			int prologStart = dataStr.IndexOf("<?xml", StringComparison.Ordinal);
			int encodingValueStart = dataStr.IndexOf("encoding=\"", StringComparison.Ordinal);
			// 10 is the length of `encoding="`, so the index moves to the value's first character;
			// a miss (-1) stays as it is.
			encodingValueStart = encodingValueStart>0? encodingValueStart+10:encodingValueStart;
			// The encoding is honored only when it appears inside the first '<?xml ... >'
			// declaration.
			if(prologStart>=0 && encodingValueStart>0 && encodingValueStart<dataStr.IndexOf(">", prologStart, StringComparison.Ordinal)) {
				// Returns the text between the opening quote and the next quote.
				return CodecUtilities.SubstringRange(dataStr, encodingValueStart, dataStr.IndexOf("\"", encodingValueStart, StringComparison.Ordinal));
			}
			return null;
		}

		/// <summary>
		/// Returns the RSS data stream as a string.
		/// </summary>
		/// <returns>The text contents of the data stream.</returns>
		/// <remarks>
		/// If the channel or any item has changed, the data stream is rebuilt first.
		/// </remarks>
		public string ToXml() {
			// If WriteFeed throws a MailException, `feed` is set to the error description, so
			// ToXml returns that message instead of throwing.
			if (IsFormatChanged()) {
				try {
					WriteFeed();
				} catch(MailException e) {
					feed = CodecUtilities.EncodeUtf8Bytes(e.GetDescription());
				}
			}
			return TextEncoder.GetString(feed);
		}

		/// <summary>
		/// One dirty item is enough to force a rebuild, even when no feed-level change was
		/// recorded.
		/// </summary>
		private bool IsFormatChanged() {
			if (formatChanged) {
				return true;
			} else {
				for (int i=0;i<items.GetCount();i++) {
					if (GetItem(i).IsDirty) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		///	Sets the RSS version.
		/// </summary>
		/// <param name="val">The version of RSS to generate.</param>
		/// <remarks>
		/// <list type="table">
		/// <item><term>0</term><description>Automatic, no version attribute is written.</description></item>
		/// <item><term>1</term><description>RSS 0.91.</description></item>
		/// <item><term>2</term><description>RSS 0.92.</description></item>
		/// <item><term>3</term><description>RSS 2.0.</description></item>
		/// </list>
		/// </remarks>		
		public
		void SetVersion(int val) {
			// The accepted range matches the four entries of VERSIONS.
			if (val < 0 || val > 3) {
				throw(new MailException(230, "Invalid RSS version."));
			}
			_ver = val;
			formatChanged = true;			
		}

		/// <summary>
		/// Gets the RSS version.
		/// </summary>
		/// <returns>The version of RSS that is generated.</returns>
		public
		int GetVersion() {
			return _ver;
		}

		/// <summary>
		/// Returns the namespace for a given index. 
		/// </summary>
		/// <param name="index">The index of the namespace.</param>
		/// <returns>The namespace at the given index.</returns>
		public NamespaceNode GetNamespace(int index) {
			// Any valid slot that is still null is first filled with an empty NamespaceNode, so
			// this never returns null for a valid index.
			EnsureNamespace(index);
			return (NamespaceNode)namespaces.GetItem(index);
		}

		internal void EnsureNamespace(int index) {
			if (index < 0 || index >= namespaces.GetCount()) {
				throw new MailException(ErrIndexOutOfRange, "Invalid array index.");
			}
			if (namespaces.GetItem(index) == null) {
				namespaces.SetItem(new NamespaceNode(), index);
			}
		}

		/// <summary>
		/// Provides access to the namespaces collection.
		/// </summary>
		/// <returns>The collection of namespaces.</returns>
		public ObjectList GetNamespaces() {
			return namespaces;
		}

		/// <summary>
		/// Returns the live channel object, not a copy.
		/// </summary>
		public Channel GetChannel() {
			return channel;
		}

		public void SetChannel(Channel value) {
			channel = value;
		}

		/// <summary>
		/// Provides access to the items collection.
		/// </summary>
		/// <returns>The collection of items.</returns>
		public ObjectList GetItems() {
			return items;
		}

		/// <summary>
		/// Returns the number of items held by this object.
		/// </summary>
		/// <returns>The number of items.</returns>
		public int GetItemCount() {
			return items.GetCount();
		}
		
		private void EnsureIndex(int itemIndex) {
			if (itemIndex<0 || itemIndex>=items.GetCount()) {
				throw new MailException(ErrIndexOutOfRange, "Invalid array index.");
			}			
		}
		
		/// <summary>
		/// The cast assumes every entry is an RssItem, which holds for the items added by
		/// InsertItem and ParseTree.
		/// </summary>
		private RssItem GetItem(int itemIndex) {
			EnsureIndex(itemIndex);
			return (RssItem)items.GetItem(itemIndex);
		}
		
		/// <summary>
		///	Sets the value format of the RSS feed.
		/// </summary>
		/// <param name="val">The value format; only 0 and 1 are accepted.</param>
		public
		void SetValueFormat(int val) {
			// Only 0 and 1 are accepted; ValueNumeric and ValueExtended are rejected with code
			// 202.
			if (val == 0 || val == 1) {
				ValueFormat = val;
			} else {
				throw(new MailException(202, "Invalid value for ValueFormat."));
			}
		}

		/// <summary>
		///  Returns the current value format.
		/// </summary>
		/// <returns>The current value format.</returns>
		public
		int GetValueFormat() {
			return ValueFormat;
		}

		/// <summary>
		/// Handles options by name. Queries return the current value as a string, and sets return
		/// an empty string. Names not handled here go to the base class.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest config) {
			if (config.Matches("ValueFormat")) {
				if(config.IsQuery()) {
					return GetValueFormat()+"";
				}
				SetValueFormat(config.ReadInt());
				return "";
			} else if(config.Matches("GetPropertyCount")) {
				return GetPropertyCount(config.ReadName());
			} else if(config.Matches("MaxItems")) {
				if (config.IsQuery()) {
					return maxItems + "";
				}
				// No range check is made here; the value takes effect on the next parse.
				maxItems = config.ReadInt();
				return "";
			} else if(config.Matches("XMLProlog")) {
				if(config.IsQuery()) {
					return prolog;
				}
				prolog = config.ReadString();
				// A new prolog changes the output, so the next ToXml rebuilds it.
				formatChanged = true;
				return "";
			} else if(config.Matches("ItemAdditionalData")) {
				// Only a set is handled here, and an index outside the item list is ignored. A
				// query falls through to base.ApplyOption.
				if(!config.IsQuery()) {
					int itemIndex = config.ReadIndex();
					if (itemIndex >= 0 && itemIndex < items.GetCount()) {
						((RssItem)items.GetItem(itemIndex)).SetTrailingText(config.ReadString());
					}
					return "";
				}
				// fall thru
			} else if(config.Matches("CheckContentType")) {
				if(config.IsQuery()) {
					return _validfmt + "";
				}
				_validfmt = config.ReadBool();
				return "";
			}
			return base.ApplyOption(config);
		}

		/// <summary>
		/// Example: "item[2]/category" splits into "item[2]" and "category", and the result is the
		/// count of children with that name in the second item.
		/// </summary>
		private string GetPropertyCount(string name) {
			string[] result = ParsePropName(name);
			return GetElement(result[0]).CountChildNamed(result[1]);			
		}

		/// <summary>
		/// Example: "item[1]/link@source" gives {"item[1]", "link", "source"}, and "title" gives
		/// {"channel", "title", ""}. Only the first slash splits, so "channel/image/url" keeps
		/// "image/url" as the child path. A leading slash selects the channel but stays part of the
		/// name.
		/// </summary>
		private string[] ParsePropName(string propertyName) {
			string[] result = new string[3];
			int dex = propertyName.IndexOf("/", StringComparison.Ordinal);
			if (dex <= 0) {
				result[0] = "channel";
				dex = 0;
			} else if (dex>0) {
				result[0] = CodecUtilities.SubstringRange(propertyName, 0, dex);
				propertyName = CodecUtilities.SubstringFrom(propertyName, dex+1);
			}
			dex = propertyName.IndexOf("@", StringComparison.Ordinal);
			if (dex<0) {
				result[1] = propertyName;
				result[2] = "";
			} else {
				result[1] = CodecUtilities.SubstringRange(propertyName, 0, dex);
				result[2] = CodecUtilities.SubstringFrom(propertyName, dex+1);
			}
			return result;
		}

		/// <summary>
		///  Provides access to RSS properties through a property path.
		/// </summary>
		/// <param name="propertyPath">property path: channel/title, item[1]/link@source</param>
		/// <returns>The value of the requested property.</returns>
		public string GetProperty(string propertyPath) {
			// Paths starting with image or textInput get a "channel/" prefix. ParsePropName then
			// yields the channel plus "image/url"; without the prefix, "image" would be read as
			// the element name and GetElement would throw.
			if(propertyPath.ToLower(CultureInfo.InvariantCulture).StartsWith("image", StringComparison.Ordinal) || propertyPath.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput", StringComparison.Ordinal)) {
				propertyPath = "channel/"+propertyPath;
			}
			string[] result = ParsePropName(propertyPath);
			// The named child must already exist; this method never creates nodes.
			FeedElement node = GetElement(result[0]).FindChild(result[1]);
			if (node == null) {
				throw(new MailException(ErrInvalidProperty, "Invalid property name ("+propertyPath+")."));
			}
			
			// A missing attribute (null) is an error, but an attribute holding an empty string is
			// returned as "".
			if(result[2].Length>0) {
				String attrValue = node.GetAttribute(result[2]);
				if (attrValue == null) {
					throw(new MailException(ErrInvalidProperty, "Invalid attribute name ("+propertyPath+")."));
				}
				return attrValue;
			} 
			return node.GetText();
		}

		/// <summary>
		///  Sets the property specified by the property path to the specified value.
		/// </summary>
		/// <param name="propertyPath">property path: channel/title, item[1]/link@source</param>
		/// <param name="value">property value</param>
		public void SetProperty(string propertyPath, string value) {
			if(propertyPath.ToLower(CultureInfo.InvariantCulture).StartsWith("image", StringComparison.Ordinal) || propertyPath.ToLower(CultureInfo.InvariantCulture).StartsWith("textinput", StringComparison.Ordinal)) {
				propertyPath = "channel/"+propertyPath;
			}

			string[] result = ParsePropName(propertyPath);
			// As in GetProperty, the node must already exist. The value replaces either its text
			// or the named attribute.
			FeedElement node = GetElement(result[0]).FindChild(result[1]);
			if (node == null) {
				throw(new MailException(ErrInvalidProperty, "Invalid property name ("+propertyPath+")."));
			}
			if(result[2].Length>0) {
				node.SetAttribute(result[2], value);
			} else {
				node.SetText(value);
			}
			// The changed value only reaches the output through a rebuild, so the feed is marked
			// changed.
			formatChanged = true;			
		}

		/// <summary>
		/// Fetches an RSS data stream from the given URL.
		/// </summary>
		/// <param name="url">The URL of the feed.</param>
		public void LoadText(string url) {
			// Stores the response body without parsing it, so the channel and items keep their
			// previous state until ParseFeed runs.
			Get(url);
			feed = CodecUtilities.CopyBytesOrEmpty(GetTransferredData());
		}

		public override void Put(string url) {
			// The request body is ToXml encoded with the current TextEncoder charset.
			SetPostData(TextEncoder.GetBytes(ToXml()));
			base.Put(url);
			// Afterwards `feed` holds the server's response body, not the document that was sent.
			feed = CodecUtilities.CopyBytesOrEmpty(GetTransferredData());
		}

		/// <summary>
		/// Fetches an RSS data stream from the given URL and parses it.
		/// </summary>
		/// <param name="url">The URL of the feed.</param>
		public void LoadAndValidate(string url) {
			LoadText(url);
			// With CheckContentType on, which is the default, an Atom content type is refused
			// before parsing is tried.
			if(_validfmt && CodecUtilities.EqualsIgnoreCase(GetResponseContentType(), "application/atom+xml")) {
				throw(new MailException(ERR_PARSING, "Cannot parse Atom data."));
			}
			ParseFeed();	
		}

		/// <summary>
		/// Adds an item at the start of the items collection.
		/// </summary>
		/// <param name="title">The item's title.</param>
		public void AddItem(string title) {
			// Inserts at index 0, so each new item comes before the existing ones.
			this.InsertItem(0, title, "", "");
		}

		/// <summary>
		/// Adds an item with the given fields at the start of the items collection.
		/// </summary>
		public void AddItemWithFields(string title, string link, string description) {
			this.InsertItem(0, title, link, description);
		}

		/// <summary>
		/// Adds an item to the items collection at the index provided.
		/// </summary>
		/// <param name="itemIndex">Position in the items collection at which the item is added.</param>
		public void InsertItem(int itemIndex, string title, string link, string description) {
			// An empty list accepts only index 0. Otherwise the index must be between 0 and
			// count-1, and the new item goes before the item at that index. Example: with 3 items,
			// indices 0..2 are valid and 3 throws code 202.
			if (itemIndex <0  ||  (GetItemCount()>0 && itemIndex >= GetItemCount())) {
				throw(new MailException(202, "Index must be between 0 and ItemCount."));
			}
			items.Insert(new RssItem(title, link, description), itemIndex);
			formatChanged = true;
		}
	
		/// <summary>
		/// Removes an item from the items collection.
		/// </summary>
		/// <param name="itemIndex">The index of the item to be removed from the collection.</param>
		public void RemoveItem(int itemIndex) {
			EnsureIndex(itemIndex);
			items.RemoveAt(itemIndex);
			formatChanged = true;
		}

		public void AddNamespace(string prefix, string uri) {
			// No duplicate check is made here; SetNamespace looks up an existing prefix first.
			namespaces.Add(new NamespaceNode(uri, prefix));
			formatChanged = true;
		}

		internal int FindNamespaceIndex(string prefix) {
			for (int i=0;i<namespaces.GetCount();i++) {
				// Returns the first ordinal prefix match; GetNamespace fills any null slot along
				// the way.
				if (GetNamespace(i).GetPrefix().Equals(prefix)) {
					return i;
				}
			}
			return -1;
		}

		public void SetNamespace(string prefix, string uri) {
			// An empty prefix always updates slot 0, whatever its prefix. If no namespaces exist,
			// this throws ErrIndexOutOfRange.
			if (prefix.Length == 0) {
				GetNamespace(0).SetNamespaceUri(uri);
			} else {
				int index = 0;
				if ((index = FindNamespaceIndex(prefix)) >= 0) {
					GetNamespace(index).SetNamespaceUri(uri);
				} else {
					AddNamespace(prefix, uri);
				}
			}
			formatChanged = true;
		}
		
		public override void Reset() {
			// Discards the channel values, items, namespaces, prolog and stored bytes, and returns
			// to RSS 2.0 and ValueRaw.
			this.channel.Reset();
			this.items.Clear();
			feed = EmptyBytes.Value;
			this._ver = RSS_200;
			this.namespaces.Clear();
			this.parser.Reset();
			// DOM building must stay on, because ParseFeed walks parser.ElementTree after parsing.
			this.parser.SetBuildDom(true);
			prolog = "";
			// With the flag cleared and `feed` empty, ToXml returns empty text until something
			// changes.
			this.formatChanged = false;
			this.SetValueFormat(ValueRaw);
			opml.Reset();
		}

		public string GetBufferText(string name) {
			// Both buffer-text methods delegate to the OPML reader and leave the RSS state alone.
			return opml.ReadAttribute(name);
		}

		public void SetBufferText(string text) {
			opml.Load(text);
		}

		/// <summary>
		/// Loads and parses a file in the filesystem.
		/// </summary>
		/// <param name="inFile">The input filename.</param>
		public void LoadFile(string inFile) {
			// Reads the file in DefaultBufferLength chunks until Read returns 0. Any IOException
			// becomes ErrFileRead, errors on close are ignored, and the bytes are then parsed.
			ByteBuffer buffer = new ByteBuffer();
			StreamAdapter input = null;
			try {
				input = StreamAdapter.Create(new BufferedReadStream(StreamAdapter.Unwrap(new FileReadStream(inFile))));
				byte[] chunk = new byte[DefaultBufferLength];
				int read = 0;
				while ((read = input.Read(chunk, 0, chunk.Length)) > 0) {
					buffer.Append(chunk, 0, read);
				}
			} catch (IOException) {
				throw(new MailException(ErrFileRead, "Can't read file \""+inFile+"\"."));
			} finally {
				if (input != null)
					try {input.Close();} catch (IOException) {}
			}
			feed = buffer.ToArray();
			ParseFeed();
		}

		/// <summary>
		/// Writes the RSS data stream to a file.
		/// </summary>
		/// <param name="file">The filename to save to.</param>
		public void SaveFile(string file) {
			// Writes ToXml encoded with the current TextEncoder charset. An IOException becomes
			// ErrFileWrite, and errors on close are ignored.
			StreamAdapter output = null;
			try {
				output = StreamAdapter.Create(new BufferedReaderAdapter(StreamAdapter.Unwrap(new FileSource(file))));
				output.Write(TextEncoder.GetBytes(ToXml()));
			} catch (IOException ) {
				throw(new MailException(ErrFileWrite,"Can't write to file \""+file+"\"."));
			} finally {
				if (output != null)
					try {output.Close();} catch (IOException) {}
			}
		}		

		/* Returns the channel or the item named by 'propertyName'. */
		private FeedElement GetElement(string propertyName) {
			// "channel" and the "item" prefix are matched case-insensitively.
			if(CodecUtilities.EqualsIgnoreCase(propertyName, "channel")) {
				return channel;
			} else if(propertyName.ToLower(CultureInfo.InvariantCulture).StartsWith("item", StringComparison.Ordinal)) {
				int itemIndex = -1;
				if(propertyName.Length>"item".Length) {
					if(propertyName[4] != '[') {
						throw(new MailException(ErrInvalidProperty, "Invalid property name ("+propertyName+")."));
					}
					// Example: for "item[2]", ']' is found at 6, the substring from 5 to 6 is "2",
					// and the zero-based index is 1. A bare "item" leaves the index at -1 and
					// throws, and a non-numeric index makes int.Parse throw FormatException.
					itemIndex = propertyName.IndexOf("]", "item".Length, StringComparison.Ordinal);
				}
				if(itemIndex > -1) {
					itemIndex = int.Parse(CodecUtilities.SubstringRange(propertyName, 5, itemIndex)) - 1;
				} else {
					throw(new MailException(ErrIndexOutOfRange, "Invalid array index."));
				}

				return (FeedElement)items.GetItem(itemIndex);
		    } else {
				throw(new MailException(ErrInvalidProperty, "Invalid property name ("+propertyName+")."));
			}
		}		

		private void WriteFeed() {
			// Example: _ver 1 gives version="0.91"; RSS_AUTO gives an empty attribute text.
			string versionString = _ver!=RSS_AUTO? "version=\"" + VERSIONS[_ver] + "\"":"";

			/* Make sure some basic information is available. */
			if (channel.GetGenerator().Equals("")) {
				channel.SetGenerator("IPWorks Version 7.0 RSS Component");
			}
			TextBuilder sb = new TextBuilder();
			// A custom prolog replaces the standard declaration, and CRLF is added when the prolog
			// does not end with one.
			if(prolog!=null && prolog.Length>0) {
				sb.Append(prolog);
				if(!prolog.EndsWith(CrLf, StringComparison.Ordinal)) {
					sb.Append(CrLf);
				}
			} else {
				sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			}
			
			sb.Append("<rss " + versionString);
			// An empty prefix writes xmlns="uri", and prefix "dc" writes xmlns:dc="uri".
			for(int i=0; i<namespaces.GetCount(); i++) {
				NamespaceNode xmlns = GetNamespace(i);
				sb.Append(" xmlns");
				if(xmlns.GetPrefix().Length>0) {
					sb.Append(":");
					sb.Append(xmlns.GetPrefix());
				}
				sb.Append("=\"");
				sb.Append(xmlns.GetNamespaceUri());
				sb.Append("\"");
			}
			sb.Append(">\r\n");
			// Order of output: the channel's open tag, body, image and text input, then every
			// item, then the channel's close tag, so the items sit inside the channel element.
			this.channel.WriteOpenTag(sb);
			this.channel.WriteBody(sb);
			this.channel.WriteImage(sb);
			this.channel.WriteTextInput(sb);
			for (int i=0;i<items.GetCount();i++) {
				// Dirty items are serialized again with the ValueFormat indent level. Clean items
				// reuse their stored XML from parsing, which keeps their original formatting.
				if (GetItem(i).IsDirty) {
					((FeedElement)items.GetItem(i)).SetIndentLevel(GetValueFormat());
					((FeedElement)items.GetItem(i)).WriteTo(sb);
				} else {
					sb.Append(GetItem(i).GetXml());
				}
			}
			this.channel.WriteCloseTag(sb);
			sb.Append("</rss>\r\n");
			// The rebuilt feed is stored as UTF-8 bytes, and the flag is cleared.
			feed = CodecUtilities.EncodeUtf8Bytes(sb.GetText());
			formatChanged = false;
		}

		private void ParseFeed() {
			// The bytes are first decoded with the current charset, only to find a declared
			// encoding; when one is present, they are decoded again with it.
			string dataStr = TextEncoder.GetString(feed);

			// After switching to a declared charset, the bytes are decoded again.
			string encodingValue = DeclaredCharset(dataStr);
			if(encodingValue != null) {
				TextEncoder.SetCharset(encodingValue);
				dataStr = TextEncoder.GetString(feed);
			}
			// Reset empties `feed`, so the bytes are copied first and restored after it.
			byte[] fd = CodecUtilities.CopyBytesOrEmpty(feed);
			Reset();
			feed = fd;

			// Empty or null text leaves the feed in its reset state.
			if(dataStr!=null && dataStr.Length>0) {

				if(dataStr.StartsWith(BOM_TEXT, StringComparison.Ordinal)) {
					dataStr = CodecUtilities.SubstringFrom(dataStr, BOM_TEXT.Length);
				}
				parser.SetText(dataStr);
				// Starts from RSS 2.0, and the loop keeps the last matching index, so an unknown
				// version string leaves 2.0.
				_ver = RSS_200;
				parser.SetXPath("/");
				// The namespace list is replaced by the one the parser collected.
				this.namespaces = parser.GetNamespaceList();
				string verString = parser.GetAttribute("version");
				for(int i=0; i<VERSIONS.Length; i++) {
					if(VERSIONS[i].Equals(verString)) {
						_ver = i;
					}
				}
				// The walk starts with no parent, so unrecognized top-level elements are created
				// but not attached anywhere.
				ParseTree(null, parser.ElementTree);
			}
			formatChanged = false;
		}
	
		/// <summary>
		/// Recursive walk that matches on the value of GetPrefix. A channel node loads into the
		/// channel and its children are walked with the channel as parent. For image and textInput,
		/// the children are attached directly to the channel. Each item becomes an RssItem whose
		/// children are walked into it. Any other node becomes a FeedElement added to the current
		/// parent, if there is one.
		/// </summary>
		private void ParseTree(FeedElement data, XPathNode parent) {
			for(XPathNode n = parent.GetFirstChild(); n!=null; n=n.GetNextSibling()) {
				string elementName = n.GetPrefix();
				FeedElement newEntry = null;
				if(CodecUtilities.EqualsIgnoreCase(elementName, "channel")) {
					this.channel.LoadFrom(this.parser, n, false);
					this.ParseTree(this.channel, n);
					continue;
				} else if(CodecUtilities.EqualsIgnoreCase(elementName, "image") ) {
					this.ParseTree(this.channel, n);
					continue;
				} else if(CodecUtilities.EqualsIgnoreCase(elementName, "textInput")  ) {
					this.ParseTree(this.channel, n);
					continue;
				} else if(CodecUtilities.EqualsIgnoreCase(elementName, "item")) {
					newEntry = new RssItem(this.parser, n, false);
					// Example: with maxItems 2, the first two items in document order are kept.
					// Later items are still parsed into their own RssItem, but they are never
					// added to the list.
					if(maxItems==-1 || items.GetCount()<maxItems) {
						items.Add(newEntry);
					}
					this.ParseTree(newEntry, n);
				} else {
					newEntry = new FeedElement(this.parser, n, true);
					if(data!=null) {
						data.Add(newEntry);
					}
				}
			}
		}
	
		/*
		**************************
		** virtual client callbacks
		**************************
		*/
		
		public override void RaiseConnected(int statusCode, string description ) {
			// Each callback below forwards to the sink only when one is present.
			if (_entities!=null) {
				_entities.FireConnected(statusCode, description );
			}
		}
		
		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string detail ) {
			if (_entities!=null) {
				// The detail argument is not passed on to the sink.
				_entities.FireConnectionStatus(connectionEvent, statusCode, description );
			}
		}
		
		public override void RaiseDisconnected(int statusCode, string description ) {
			if (_entities!=null) {
				_entities.FireDisconnected(statusCode, description );
			}
		}
		
		public override void OnProgress( int direction ) {
			if (_entities!=null) {
				// The base class's progress notice is forwarded as the start of a transfer.
				_entities.FireStartTransfer( direction );
			}
		}
		
		public override void OnData(int direction, long bytesTransferred, byte[] data ) {
			if (_entities!=null) {
				// Adds the text tracked for this direction up to bytesTransferred, taken from
				// ProgressTrackers.
				_entities.FireTransfer( direction, bytesTransferred, ProgressTrackers[direction].GetTextUpTo(bytesTransferred), data );
			}
		}
		
		public override void OnFinished(int direction ) {
			if (_entities!=null) {
				_entities.FireEndTransfer( direction );
			}
		}

		public override void OnError(int errorCode, string description ) {
			if (_entities!=null) {
				_entities.FireError(errorCode, description );
			}
		}
		
		public override void FireHeader(string headerField, string headerValue ) {
			if (_entities!=null) {
				_entities.FireHeader(headerField, headerValue );
			}
		}
		
		public override void FireRedirect(string location, bool[] cancel ) {
			if (_entities!=null) {
				_entities.FireRedirect(location, cancel );
			}
		}
		
		public override void FireSetCookie(string name, string value1, string expires, string domain, string path, bool secure ) {
			if (_entities!=null) {
				_entities.FireSetCookie(name, value1, expires, domain, path, secure );
			}
		}
		
		public override void FireStatus(string httpVersion, int statusCode, string description ) {
			if (_entities!=null) {
				_entities.FireStatus(httpVersion, statusCode, description );
			}
		}
		
		public override void RaiseLog(int logLevel, string message, string logType ) {
			if (_entities!=null) {
				_entities.FireLog(logLevel, message, logType );
			}
		}
		
		public void OnOpmlHeader(string propertyName, string propertyValue ) {
			if(_entities!=null) {
				_entities.FireOPMLHeader(propertyName, propertyValue);
			}
		}

		public void OnOpmlOutline(int level, string text, string type, string url, string title, string tagName, string description, string id,  string parentId, string isBreakPoint) {
			if(_entities!=null) {
				_entities.FireOPMLOutline(level, text, type, url, title, tagName, description, id, parentId, isBreakPoint);
			}
		}

		public void CreateFolder(string name) {
		}

		public void DeleteFolder(string name) {
		}

		public void Upload(string localFile, string remoteFile, string options, bool overwrite) {
		}

		public void DeleteItem(string name) {
		}

		public void MultiDelete(string folder, string[] names) {
		}

		public void ListItems(string folder) {
		}

		public void ChangeFolder(string folder) {
		}

		public void GoToParent(string localName) {
			// Appends a `<?localName?>` processing instruction with CRLF to the prolog that
			// WriteFeed writes at the top.
			prolog = prolog + "<?" + localName + "?>\r\n";
		}

		public void RenameItem(string oldName, string newName) {
		}

		public void CopyItem(string source, string destination, string options, bool overwrite) {
		}

		public void MoveItem(string source, string destination) {
		}

	}	
}	
