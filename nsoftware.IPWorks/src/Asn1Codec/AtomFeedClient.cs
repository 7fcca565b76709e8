/*
 * Wraps an HTTP client so it can fetch, parse, edit, rebuild and publish Atom feed and entry XML.
 * Loading parses the bytes into FeedTree; entries found under the feed root are wrapped in an
 * EntryCollection, which keeps the list in step with the XML children. Edits raise dirty flags on
 * the feed and its entries, and GetOutput rebuilds the document only when one of them is set.
 * Publishing sends either a file from disk or the serialized current entry, then parses the
 * server's reply into EntryTree. Transfer and connection callbacks are forwarded to the owner when
 * it implements IHttpRequestEvents.
 */
namespace Asn1Codec {
using System;
using System.IO;
using System.Globalization;
using Support;

internal class AtomFeedClient : HttpRequestClient2 {
  public const int InvalidArgumentCode = 501;


  private static byte[] utf8Bom = {(byte)239, (byte)187, (byte)191};
  private static string xmlnsPrefix = "xmlns";

  private const string EntryElementName = "entry";
  private const string AtomNamespace = "http://www.w3.org/2005/Atom";

  private EntryCollection entries;

  private ObjectList namespaces = new ObjectList();
  private AtomFeed feed = new AtomFeed();
  private AtomEntry3 currentEntry = new AtomEntry3();

  private byte[] output = EmptyBytes.Value;
  private string filePath = "";
  private string slug = "";
  private string otherHeaders = "";
  private string contentType = "";
  private int maxEntries = -1;  // MaxEntries

  protected internal LenientXmlReader FeedTree;
  protected internal LenientXmlReader EntryTree;


  private IHttpRequestEvents eventSink;
  /// <summary>
  /// The owner becomes the event sink only if it implements IHttpRequestEvents; otherwise every
  /// event override below does nothing. Both readers must exist before Reset runs, because Reset
  /// reconfigures them.
  /// </summary>
  public AtomFeedClient(object owner, object context) : base(owner, context) {
    if (owner is IHttpRequestEvents)
      eventSink = (IHttpRequestEvents) owner;
    SetTransferredDataLimit(0L);
    FeedTree = new LenientXmlReader(this, context);
    EntryTree = new LenientXmlReader(this, context);
    TextEncoder.SetDefaultEncoding("UTF-8");
    try {
      Reset();
    } catch (MailException) { }
  }
  public override void HandleInterruptRequest(bool disposing) {
    if (FeedTree != null) FeedTree.Dispose();
    if (FeedTree != null) EntryTree.Dispose();
    base.HandleInterruptRequest(disposing);
  }
  /// <summary>
  /// Each call starts an empty feed and a new EntryCollection over its root, and clears namespaces
  /// and output. Both readers are set to build a DOM and to use the Atom namespace as their
  /// default, which later XPath lookups rely on.
  /// </summary>
  public override void Reset() {
    feed = new AtomFeed();
    entries = new EntryCollection(feed.GetRoot());
    currentEntry = new AtomEntry3();
    output = EmptyBytes.Value;
    namespaces.Clear();
    FeedTree.Reset();
    FeedTree.SetBuildDom(true);
    EntryTree.Reset();
    EntryTree.SetBuildDom(true);
    FeedTree.SetDefaultNamespace(AtomNamespace);
    EntryTree.SetDefaultNamespace(AtomNamespace);
  }


  public void LoadBytes(byte[] data) {
    LoadContent(CodecUtilities.CopyBytesOrEmpty(data));
  }
  /// <summary>
  /// Output is rebuilt only when the feed or an entry is dirty; otherwise the last loaded or
  /// received bytes come back unchanged. If the rebuild fails with a MailException, the output
  /// holds the error description as bytes instead of XML.
  /// </summary>
  public byte[] GetOutput() {
    if (IsModified()) {
      try {
        BuildOutput();
      }
      catch (MailException ex) {
        output = TextEncoder.GetBytes(ex.GetDescription());
      }
    }
    return output;
  }
  private bool IsModified() {
    if (feed.HasChanges) return true;
    for (int i = 0; i < entries.GetCount(); i++) {
      if (((AtomEntry3) entries.GetItem(i)).IsDirty) return true;
    }
    return false;
  }  
  /// <summary>
  /// Clears or sets the dirty flag on the feed and on every entry currently in the collection
  /// together, so that IsModified sees one consistent state.
  /// </summary>
  private void SetModified(bool modified) {
    feed.HasChanges = modified;
    for (int i = 0; i < entries.GetCount(); i++) {
      ((AtomEntry3) entries.GetItem(i)).IsDirty = modified;
    }
  }
  public ObjectList GetNamespaces() {
    return namespaces;
  }
  public int GetNamespaceCount() {
    return namespaces.GetCount();
  }
  public AtomFeed GetDocument() {
    return feed;
  }
  /// <summary>
  /// Marking the new document as changed makes the next GetOutput serialize it.
  /// </summary>
  public void SetDocument(AtomFeed value) {
    feed = value;
    feed.HasChanges = true;
  }
  /// <summary>
  /// The content type is only stored here; it is copied to the base client when a request is built.
  /// </summary>
  public override void SetContentType(string value) { 
    contentType = value; 
  }
  public override string GetContentType() { 
    return contentType; 
  }
  protected internal void SetContentTypeBase(string value) {
    base.SetContentType(value);
  }
  protected internal string GetContentTypeBase() {
    return base.GetContentType();
  }
  public ObjectList GetEntries() {
    return entries;
  }
  public int GetEntryCount() {
    return entries.GetCount();
  }

  /// <summary>
  /// Trailing newlines are trimmed so BuildHeaders can join a Slug header with exactly one CRLF.
  /// </summary>
  public override void SetOtherHeaders(string value) { 
    otherHeaders = CodecUtilities.TrimTrailingNewlines(value); 
  }
  public override string GetOtherHeaders() { 
    return otherHeaders; 
  }
  protected internal void SetHeadersBase(string value) {
    base.SetOtherHeaders(value);
  }
  protected internal string GetHeadersBase() {
    return base.GetOtherHeaders();
  }

  public string GetSlug() { 
    return slug; 
  }
  public void SetSlug(string value) { 
    slug = value; 
  }
  public AtomEntry3 GetCurrentEntry() { 
    return currentEntry; 
  }
  public void SetCurrentEntry(AtomEntry3 value) { 
    currentEntry = value; 
  }
  public string GetFilePath2() { 
    return filePath; 
  }
  public void SetFilePath2(string value) { 
    filePath = value; 
  }


  /// <summary>
  /// Handles the MaxEntries option, where -1 means no limit when parsing. A query returns the
  /// current value as text, a set parses an int and returns an empty string, and any other name
  /// goes to the base class.
  /// </summary>
  protected internal override string ApplyOption(PropertyRequest request) {
    if (request.IsName("MaxEntries")) {
      if (request.IsQuery()) return maxEntries + "";
      maxEntries = request.GetInt();      
    }
    else {
      return base.ApplyOption(request);
    }
    return "";   
  }


  public void AddNamespace(string prefix, string namespaceUri) {
    namespaces.Add(new NamespaceNode(namespaceUri, prefix));
  }
  /// <summary>
  /// Builds headers, applies the stored content type, and sends an empty body in a Delete call to
  /// the given url.
  /// </summary>
  public void SetTextContent(string url) {
    BuildHeaders();
    base.SetContentType(contentType);
    SetPostData(EmptyBytes.Value);
    Delete(url);
  }
  /// <summary>
  /// Writes the combined headers to the base client and leaves otherHeaders untouched, so repeated
  /// requests do not pile up Slug lines. For example, "X-A: 1" with slug "post" gives "X-A:
  /// 1\r\nSlug: post\r\n".
  /// </summary>
  private void BuildHeaders() {
    TextBuilder headers = new TextBuilder(otherHeaders);
    if (slug.Length > 0) headers.Append((otherHeaders.Length > 0 ? Crlf : "") + "Slug: " + slug + Crlf);
    base.SetOtherHeaders(headers.GetText());
  }


  /// <summary>
  /// Looks up a value by XPath in the loaded feed. An attribute may be named after "@", and
  /// FeedTree is returned to "/" once a value or a missing-attribute error comes back.
  /// </summary>
  public string GetPropertyValue(string name) {
    if (FeedTree.Node == null) FeedTree.SetRootNode(feed.GetRoot());
    // Absolute paths must start with /feed/ or /entry/; relative paths pass through to SetXPath.
    if (name.StartsWith("/", StringComparison.Ordinal) && !name.StartsWith("/feed/", StringComparison.Ordinal) && !name.StartsWith("/entry/", StringComparison.Ordinal)) throw new MailException(InvalidArgumentCode, "Invalid property name");
    String attributeName = "";
    // Only an "@" past the first character counts. For "/feed/link@href" the path becomes
    // "/feed/link" and the attribute "href". If the "@" follows "[", as in a predicate, the split
    // uses the next "@" instead; with none, the whole string is used as the path.
    if (name.IndexOf("@", StringComparison.Ordinal) > 0) {
      int atIndex = name.IndexOf("@", StringComparison.Ordinal);
      if (CodecUtilities.SubstringRange(name, atIndex - 1, atIndex) == "[") {
        if (name.IndexOf("@", atIndex + 1, StringComparison.Ordinal) > atIndex) {
          atIndex = name.IndexOf("@", atIndex + 1, StringComparison.Ordinal);
          attributeName = CodecUtilities.SubstringFrom(name, atIndex + 1);
          name = CodecUtilities.SubstringRange(name, 0, atIndex);
        }
      }
      else {
        attributeName = CodecUtilities.SubstringFrom(name, atIndex + 1);
        name = CodecUtilities.SubstringRange(name, 0, atIndex);
      }
    }
    try {
      FeedTree.SetXPath(name);
    }catch (System.Exception) {
      throw new MailException(InvalidArgumentCode, "Invalid property name");
    }
    String value = "";
    if (attributeName.Length > 0) {
      PrefixedAttribute attribute = FindAttribute(FeedTree.Attributes, attributeName);
      if (attribute == null) {
        FeedTree.SetXPath("/");
        throw new MailException(InvalidArgumentCode, "Invalid property name");
      }
      value = attribute.GetValue();
    }else {
      value = FeedTree.GetCurrentText();
    }
    FeedTree.SetXPath("/");
    return value;
  }
  /// <summary>
  /// Matches on local name only, so any prefix on the attribute is ignored. The first match is
  /// returned, and null means none was found.
  /// </summary>
  private PrefixedAttribute FindAttribute(ObjectList attributes, string localName) {
    for (int i = 0; i < attributes.GetCount(); i++) {
      if (((PrefixedAttribute) attributes.GetItem(i)).GetLocalName().Equals(localName))
        return (PrefixedAttribute) attributes.GetItem(i);
    }
    return null;
  }


  /// <summary>
  /// Sends a Get and keeps the raw reply as output. The reply is parsed as a feed only when a
  /// Content-Type header equals "application/atom+xml" ignoring case; a value carrying parameters
  /// is not matched.
  /// </summary>
  public void SetEntryContent(string url) {
    BuildHeaders();
    base.SetContentType(contentType);
    Get(url);
    output = GetTransferredData();
    for (int i = 0; i < responseHeaders.GetCount(); i++) {
      FtpCommand header = (FtpCommand) responseHeaders.GetItem(i);
      if (header != null && CodecUtilities.EqualsIgnoreCase(header.GetCommand(), "content-type") && CodecUtilities.EqualsIgnoreCase(header.GetArgument(), "application/atom+xml")) {
        LoadContent(GetTransferredData());
      }
    }
  }
  /// <summary>
  /// An explicit content type always wins. Otherwise, for an existing file, the text after the last
  /// dot picks the type: "photo.JPG" gives "jpg" and "image/jpg". A name with no dot uses the whole
  /// path, and an unlisted extension leaves the base type as it was.
  /// </summary>
  private void ResolveContentType() {
    if (contentType.Length > 0) {
      base.SetContentType(contentType);
    }else if (filePath.Length > 0 && new FilePath(filePath).Exists()) {
      String extension = CodecUtilities.SubstringFrom(filePath, filePath.LastIndexOf('.') + 1).ToLower(CultureInfo.InvariantCulture);
      if (extension.Equals("htm")) {
        base.SetContentType("text/html");
      }else {
        if (extension.Equals("txt")) {
          base.SetContentType("text/plain");
        }else {
          if (extension.Equals("jpg")) {
            base.SetContentType("image/jpg");
          }else {
            if (extension.Equals("gif")) {
              base.SetContentType("image/gif");
            }else {
              if (extension.Equals("bmp")) {
                base.SetContentType("image/bmp");
              }else {
                if (extension.Equals("png")) {
                  base.SetContentType("image/png");
                }else {
                  if (extension.Equals("exe")) {
                    base.SetContentType("application/stream");
                  }
                }
              }
            }
          }
        }
      }
    }else {
      // This branch is reached only when contentType is empty. A file path that does not exist
      // sets an empty type, and with no file at all the type defaults to Atom XML.
      if (filePath.Length > 0) {
        base.SetContentType(contentType);
      }else {
        base.SetContentType("application/atom+xml");
      }
    }
  }
  /// <summary>
  /// With a file path, the file is uploaded by Post and the file name is cleared afterwards.
  /// Without one, the current entry is serialized with a copy of the namespace list, and the reply
  /// is parsed so that both currentEntry and a one-item entry list reflect what the server
  /// returned.
  /// </summary>
  public void PublishEntry(string url) {
    BuildHeaders();
    ResolveContentType();

    if (filePath.Length > 0) {
      if (!new FilePath(filePath).Exists()) throw new MailException(FileNotFoundCode, "Cannot find file \"" + filePath + "\".");
      SetFileName(filePath);
      SetPostData(EmptyBytes.Value);
      Post(url);
      SetFileName("");
    }else {
      EnsureAtomNamespace();

      currentEntry.SetNamespaceDeclarations((ObjectList) namespaces.Clone());
      ByteBuffer buffer = new ByteBuffer();
      currentEntry.WriteEntry(buffer);

      SetPostData(buffer.ToArray());
      Post(url);

      EntryTree.ParseText(TextEncoder.GetString(GetTransferredData()));
      currentEntry = new AtomEntry3(EntryTree.Node, EntryTree.Node.GetParent(), -1, EntryTree.GetOuterXml()); 
      // Clear also removes every entry element from the collection's root node, and Add then
      // appends the new entry element there.
      entries.Clear();
      entries.Add(new AtomEntry3(EntryTree.Node, EntryTree.Node.GetParent(), -1, EntryTree.GetOuterXml()));   
    }
    output = GetTransferredData();
  }
  /// <summary>
  /// Same flow as PublishEntry, but the request goes out with Put instead of Post.
  /// </summary>
  public void PublishMedia(string url) {
    BuildHeaders();
    ResolveContentType();
    if (filePath.Length > 0) {
      if (!new FilePath(filePath).Exists()) throw new MailException(FileNotFoundCode, "Cannot find file \"" + filePath + "\".");
      SetFileName(filePath);
      SetPostData(EmptyBytes.Value);
      Put(url);
      SetFileName("");
    }else {
      EnsureAtomNamespace();

      currentEntry.SetNamespaceDeclarations((ObjectList) namespaces.Clone());
      ByteBuffer buffer = new ByteBuffer();
      currentEntry.WriteEntry(buffer);

      SetPostData(buffer.ToArray());
      Put(url);

      EntryTree.ParseText(TextEncoder.GetString(GetTransferredData()));
      currentEntry = new AtomEntry3(EntryTree.Node, EntryTree.Node.GetParent(), -1, EntryTree.GetOuterXml()); 
      entries.Clear();
      entries.Add(new AtomEntry3(EntryTree.Node, EntryTree.Node.GetParent(), -1, EntryTree.GetOuterXml()));   
    }
    output = GetTransferredData();
  }


  /// <summary>
  /// Accepts names with or without a leading "/feed/"; "/feed/title" becomes "title". Any other
  /// leading "/" is rejected before the feed is touched.
  /// </summary>
  public void SetProperty(string name, string value) {
    if (name.StartsWith("/", StringComparison.Ordinal)) {
      if (!name.StartsWith("/feed/", StringComparison.Ordinal)) throw new MailException(InvalidArgumentCode, "Invalid property name");
      name = CodecUtilities.SubstringFrom(name, "/feed/".Length);
    }
    feed.SetValue(name, value);
  }
  /// <summary>
  /// BuildOutput clears the dirty flags, so the GetOutput call that follows returns the freshly
  /// built bytes without building them again.
  /// </summary>
  public void SaveToFile(string fileName) {
    BuildOutput();
    try {
      StreamAdapter stream = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.Open(new FileSource(fileName))));
      byte[] data = GetOutput();
      stream.Write(data, 0, data.Length);
      stream.Close();
    } catch (IOException){
          throw new MailException(FileWriteErrorCode, "Can't write to file \"" + fileName + "\".");
    }
  }
  /// <summary>
  /// Parses from a source instead of bytes and follows the same entry scan as ParseFeed. It has no
  /// "entry"-root case, so the source must contain a /feed element.
  /// </summary>
  public void LoadFeed(string source) {
    Reset();
    SetModified(false);

    FeedTree.ParseSource(source);
    FeedTree.SetXPath("/");
    namespaces = FeedTree.GetNamespaces();
    FeedTree.SetXPath("/feed");

    feed.SetRoot(FeedTree.Node);
    entries = new EntryCollection(FeedTree.Node);
    XPathNode node = FeedTree.Node.GetFirstChild();
    for (int index = 0; node != null; node = node.GetNextSibling(), index++) {
      // The index counts every child node, not only entries, so each entry keeps its real position
      // under the feed element. AddRaw is used because these nodes are already in the tree.
      if (CodecUtilities.EqualsIgnoreCase(EntryElementName, node.GetPrefix())) {
        if (maxEntries == -1 || entries.GetCount() < maxEntries) {
          entries.AddRaw(new AtomEntry3(node, FeedTree.Node, index, ""));
        }
      }
    }
    // Wrapping nodes may mark entries dirty, so the flags are cleared again so that a fresh load
    // counts as unmodified.
    SetModified(false);
  }
  public void PostEntry(string url) {
    BuildHeaders();
    base.SetContentType(contentType);
    Get(url);
    output = GetTransferredData();
    if (output != null && output.Length > 0) {
      LoadContent(output);
    }
  }
  /// <summary>
  /// A leading 3-byte UTF-8 byte order mark is skipped before decoding. Output keeps the original
  /// bytes, including the mark.
  /// </summary>
  protected internal void LoadContent(byte[] data) {
    Reset();
    output = data;
    if (ByteBuffer.StartsWith(data, utf8Bom)) {
      ParseFeed(TextEncoder.ToTextRange(data, utf8Bom.Length, data.Length - utf8Bom.Length));
    }else {
      ParseFeed(TextEncoder.GetString(data));
    }
  }
  private void ParseFeed(string xml) {
    SetModified(false);
    FeedTree.ParseText(xml);

    FeedTree.SetXPath("/");
    namespaces = FeedTree.GetNamespaces();

    // A lone entry document is handled as a one-item collection rooted at that entry. The feed
    // root is left as the empty one that Reset created.
    if (FeedTree.GetRootName().Equals(EntryElementName)) {
      FeedTree.SetXPath("/entry");
      entries = new EntryCollection(FeedTree.Node);
      entries.AddRaw(new AtomEntry3(FeedTree.Node, FeedTree.Node, 0, ""));
    }else {
      try {
        FeedTree.SetXPath("/feed");
      }catch (System.Exception) {
        throw new MailException("Invalid feed: feed element not found.");
      }

      feed.SetRoot(FeedTree.Node);
      entries = new EntryCollection(FeedTree.Node);

      XPathNode node = FeedTree.Node.GetFirstChild();
      for (int index = 0; node != null; node = node.GetNextSibling(), index++) {
        if (CodecUtilities.EqualsIgnoreCase(EntryElementName, node.GetPrefix())) {
          if (maxEntries == -1 || entries.GetCount() < maxEntries) {
            entries.AddRaw(new AtomEntry3(node, FeedTree.Node, index, ""));
          }
        }
      }
    }
    SetModified(false);
  }
  /// <summary>
  /// Stops as soon as any namespace uses the Atom URI or the "xmlns" prefix. Otherwise it adds Atom
  /// as the default namespace, marked by the "xmlns" prefix.
  /// </summary>
  private void EnsureAtomNamespace() {
    for (int i = 0; i < namespaces.GetCount(); i++) {
      NamespaceNode ns = (NamespaceNode) namespaces.GetItem(i);
      if (AtomNamespace.Equals(ns.GetNamespaceUri()) || xmlnsPrefix.Equals(ns.GetPrefix())) return;
    }
    namespaces.Add(new NamespaceNode(AtomNamespace, xmlnsPrefix));
  }
  private void BuildOutput() {
    ByteBuffer buffer = new ByteBuffer();
    buffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<feed");

    EnsureAtomNamespace();
    for (int i = 0; i < namespaces.GetCount(); i++) {
      NamespaceNode ns = (NamespaceNode) namespaces.GetItem(i);
      buffer.Append(" xmlns");
      if (!ns.GetPrefix().Equals(xmlnsPrefix)) {
        buffer.Append(":");
        buffer.Append(ns.GetPrefix());
      }
      buffer.Append("=\"");
      buffer.Append(ns.GetNamespaceUri());
      buffer.Append("\"");
    }
    buffer.Append(">");

    feed.WriteFeed(buffer);

    buffer.Append("\r\n</feed>");
    output = buffer.ToArray();
    SetModified(false);
  }
  public override void RaiseConnected(int statusCode, string description) {
    if (eventSink != null) eventSink.FireConnected(statusCode, description);
  }
  /// <summary>
  /// The extra argument is not passed on to the sink.
  /// </summary>
  public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
    if (eventSink != null) eventSink.FireConnectionStatus(connectionEvent, statusCode, description);
  }
  /// <summary>
  /// The base handler runs before the owner is told of the disconnect.
  /// </summary>
  public override void RaiseDisconnected(int statusCode, string description) {
    base.RaiseDisconnected(statusCode, description);
    if (eventSink != null) eventSink.FireDisconnected(statusCode, description);
  }
  public override void OnProgress(int direction) {
    if (eventSink != null) eventSink.FireStartTransfer(direction);
  }
  /// <summary>
  /// The percentage comes from the progress tracker for the transfer's direction.
  /// </summary>
  public override void OnData(int direction, long bytesTransferred, byte[] text) {
    if (eventSink != null) eventSink.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercent(bytesTransferred), text);
  }
  public override void OnFinished(int direction) {
    if (eventSink != null) eventSink.FireEndTransfer(direction);
  }
  public override void OnError(int errorCode, string description) {
    if (eventSink != null) eventSink.FireError(errorCode, description);
  }
  public override void FireHeader(string field, string value) {
    if (eventSink != null) eventSink.FireHeader(field, value);
  }
  public override void FireRedirect(string location, bool[] accept) {
    if (eventSink != null) eventSink.FireRedirect(location, accept);
  }
  public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
    if (eventSink != null) eventSink.FireSetCookie(name, value, expires, domain, path, secure);
  }
  public override void FireStatus(string httpVersion, int statusCode, string description) { 
    if (eventSink != null) eventSink.FireStatus(httpVersion, statusCode, description);
  }
  public override void RaiseLog(int logLevel, string message, string logType) {
    if (eventSink != null) eventSink.FireLog(logLevel, message, logType); 
  }


}


/// <summary>
/// An entry list whose changes are mirrored onto the children of Root, so the list and the XML tree
/// stay in the same order. AddRaw is the only member that skips the tree.
/// </summary>
internal class EntryCollection : ObjectList, ICloneable {
  internal EntryCollection(XPathNode root) {
    Root = root;
  }


  internal XPathNode Root;

  /// <summary>
  /// Finds the child position where entries begin, because list indexes count from the first entry
  /// element. If no child is named "entry", it returns 0. For children [title, id, entry, entry] it
  /// returns 2.
  /// </summary>
  private int FindFirstEntryIndex() {
    int i = 0;
    int count = Root.GetChildCount();
    for (; i < count; i++) {
      if (Root.GetChildAt(i).GetPrefix().Equals("entry")) break;
    }
    if (i != count) return i;
    return 0;
  }


  public void SetNode(XPathNode node) {
    Root = node;
  }
  /// <summary>
  /// The list index is shifted by the first-entry offset. In the example above, list index 1 lands
  /// at child position 3.
  /// </summary>
  internal override void InsertInternal(int index, object item) {
    int offset = FindFirstEntryIndex();
    Root.InsertChildAt(((AtomEntry3) item).GetEntryElement(), offset + index);
    base.InsertInternal(index, item);
  }
  /// <summary>
  /// Appends at the very end of Root, which can be after non-entry children that follow the
  /// existing entries.
  /// </summary>
  public override int Add(object item) {
    Root.AppendChild(((AtomEntry3) item).GetEntryElement());
    return base.Add(item);
  }
  public void AddRaw(object item) {
    base.Add(item);
  }
  /// <summary>
  /// Removes entry children one at a time until none can be found by name, then empties the list.
  /// </summary>
  public override void Clear() {
    while (Root.FindByName("entry") != null) {
      Root.RemoveByPath("entry");
    }
    base.Clear();
  }
  internal override bool RemoveInternal(object item) {
    Root.Unlink(((AtomEntry3) item).GetEntryElement());
    return base.RemoveInternal(item);
  }
  /// <summary>
  /// Relies on entries being contiguous after the first one, since only the offset is added to the
  /// index.
  /// </summary>
  internal override void RemoveAtInternal(int index) {
    int offset = FindFirstEntryIndex();
    Root.RemoveAt(offset + index);
    base.RemoveAtInternal(index);
  }
  internal override void InsertItem(object item, int index) {
    int offset = FindFirstEntryIndex();
    Root.InsertChildAt(((AtomEntry3) item).GetEntryElement(), offset + index);
    base.Insert(item, index);
  }
}

}
