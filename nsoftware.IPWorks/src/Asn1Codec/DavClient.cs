/*
 * Implements a WebDAV client on top of the HTTP request client. It builds the extra headers and
 * XML bodies for PROPFIND, PROPPATCH, LOCK, UNLOCK, MKCOL, COPY, MOVE and DELETE, plus GET- and
 * PUT-style transfers, and hands each request to the base class to execute. Every request method
 * first calls PrepareRequest, which resets the base request state but keeps host, port, scheme,
 * credentials, proxy and cookies. It then sets the method, URL, headers and body, and clears the
 * method and body again in a finally block. The namespace and property lists feed the XML
 * builders, and SendXmlRequest empties them before the response arrives. OnData passes 2xx
 * response bytes of those XML requests to the multistatus parser, while OnDirectoryEntry and
 * OnResourceProperties store entries and raise events when called.
 */
using System;
namespace Asn1Codec {
  internal class DavClient:HttpRequestClient2{
    /// <summary>
    /// Codes thrown as MailException here: 471 when MKCOL, DELETE, COPY or MOVE gets a 207 reply,
    /// 472 from GetPropertyValue, 476 when a LOCK reply has no lock token, 477 for a PROPPATCH with
    /// no operations, and 9999 for any other LOCK status.
    /// </summary>
    public const int ServerErrorCode=471;
    public const int NoSuchPropertyCode=472;
    public const int UnsupportedOperationCode=473;
    public const int InvalidStateCode=474;
    public const int ConnectionErrorCode=475;
    public const int MissingLockTokenCode=476;
    public const int PatchWithoutOperationsCode=477;
    public const int UnknownResponseCode=9999;
    /// <summary>
    /// Values stored in depth. 0 sends no Depth header, 1 sends "Depth: 0", 2 sends "Depth: 1", and
    /// the unnamed value 3 sends "Depth: infinity". The numbers 0 to 2 are also reused as a
    /// property's patch operation index and as requestState.
    /// </summary>
    private const int DepthUnspecified=0;
    private const int DepthZero=1;
    private const int DepthOne=2;
    protected internal const string XmlHeader="<?xml version=\"1.0\" encoding=\"utf-8\"?>";
    private const string PropFindTag="propfind";
    private const string PropertyUpdateTag="propertyupdate";
    private const string PropTag="prop";
    private const string LockInfoTag="lockinfo";
    private const string LockScopeTag="lockscope";
    private const string LockTypeTag="locktype";
    private const string OwnerTag="owner";
    private const string HrefTag="href";
    private const string PropNameTag="propname";
    private const string AllPropTag="allprop";
    protected internal const string DavNamespace="DAV:";
    private const string XmlnsPrefix="xmlns";
    private const string ExclusiveScope="exclusive";
    private const string SharedScope="shared";
    private const string WriteLockType="write";
    /// <summary>
    /// StateActive is compared both with OnData's first argument and with requestState.
    /// </summary>
    private const int StateInactive=0;
    private const int StateActive=1;
    /// <summary>
    /// True only while FindAllProperties is running its request.
    /// </summary>
    public bool AllPropInProgress=false;
    private int depth=0;
    /// <summary>
    /// Set to 1 by SendXmlRequest for the duration of its request; OnData parses response bytes
    /// only in that state.
    /// </summary>
    private int requestState=0;
    private MultiStatusParser multiStatusParser=null;
    private bool overwrite=false;
    private IDavEvents events=null;
    private string otherHeaders="";
    private string copyBody="";
    private string lockToken="";
    private string lockScope="";
    private string lockType=WriteLockType;
    private string lockOwner="";
    private string lockTimeout="";
    protected internal Support.ObjectList Namespaces=new Support.ObjectList();
    private Support.ObjectList properties=new Support.ObjectList();
    private Support.ObjectList resources=new Support.ObjectList();
    public PropertyNameList PropertyNames=new PropertyNameList();
    /// <summary>
    /// -1 stores every directory entry, 0 stores none, and a positive n stores the first n (see
    /// OnDirectoryEntry).
    /// </summary>
    private int maxResources=-1;
    /// <summary>
    /// Holds the value exposed through GetFilePath and SetFilePath; Get2 passes it to the base as a
    /// file path, and PostResource passes it as a file name.
    /// </summary>
    protected internal string EntityTag="";
    private string username="";
    private string password="";
    public DavClient(object e,object o):base(e,o) {
      if(e is IDavEvents) {
        events=((IDavEvents)e);
      }
      // A MailException from Reset is swallowed so construction still completes. When Reset
      // succeeds it sets lockType to "", replacing the initial "write".
      try {
        Reset();
      }
      catch(MailException) {
      }
      SetTransferredDataLimit(0L);
      // The parser is created last and receives this client, so it exists before any request can
      // reach OnData.
      multiStatusParser=new MultiStatusParser(this,o);
    }
    public override void HandleInterruptRequest(bool e) {
      // The parser is disposed before the base class handles the interrupt.
      if(multiStatusParser!=null) {
        multiStatusParser.Dispose();
      }
      base.HandleInterruptRequest(e);
    }
    public override void SetOtherHeaders(string e) {
      // Stored locally and not passed to the base. CreateRequestBuffer puts these headers at the
      // start of every request's header block.
      otherHeaders=CodecUtilities.TrimTrailingNewlines(e);
    }
    protected internal void SetUrlBase(string e) {
      // Writes directly to the base headers and bypasses the local copy; each request method later
      // overwrites this value with its own header block.
      base.SetOtherHeaders(e);
    }
    public override string GetOtherHeaders() {
      return otherHeaders;
    }
    public void SetDepth(int e) {
      depth=e;
    }
    public int GetDepth() {
      return depth;
    }
    private void AppendDepthHeader(Support.TextBuilder e) {
      // Maps the stored depth to a header line. For example, depth 2 appends "Depth: 1\r\n".
      // Values outside 0 to 3 append nothing.
      switch(depth){case DepthUnspecified:return;case DepthZero:e.Append("Depth: 0\r\n");return;case DepthOne:e.Append("Depth: 1\r\n");
      return;case 3:e.Append("Depth: infinity\r\n");return;}
    }
    public override string GetUsername() {
      return username;
    }
    public override void SetUsername(string e) {
      username=CodecUtilities.NullToEmptyString(e);
    }
    public override string GetPassword() {
      return password;
    }
    public override void SetPassword(string e) {
      password=CodecUtilities.NullToEmptyString(e);
    }
    public override string GetFilePath() {
      return EntityTag;
    }
    public override void SetFilePath(string e) {
      // The write is made under SyncRoot.
      lock(SyncRoot) {
        EntityTag=CodecUtilities.NullToEmptyString(e);
      }
    }
    public override void SetDownloadStream(Support.StreamAdapter e) {
      base.SetDownloadStream(e);
      // After a non-null stream is set, Get2 and PostResource pass an empty path until SetFilePath
      // is called again.
      if(e!=null) {
        EntityTag="";
      }
    }
    public override void SetUploadStream2(Support.StreamAdapter e) {
      base.SetUploadStream2(e);
      // This checks the base class's LocalStream after the call, not the argument itself.
      if(LocalStream!=null) {
        EntityTag="";
      }
    }
    public void SetLockToken(string e) {
      // Null becomes empty. With an empty token, Lock sends a lockinfo body, and Unlock and
      // COPY/MOVE send no token header.
      lockToken=e!=null?e:"";
    }
    public string GetLockToken() {
      return lockToken;
    }
    public void SetLockScope(string e) {
      lockScope=e!=null?e:"";
    }
    public string GetLockScope() {
      return lockScope;
    }
    public void SetLockType(string e) {
      lockType=e!=null?e:"";
    }
    public string GetLockType() {
      return lockType;
    }
    public void SetLockOwner(string e) {
      lockOwner=e!=null?e:"";
    }
    public string GetLockOwner() {
      return lockOwner;
    }
    public void SetTimeout2(int e) {
      // Converts seconds to the header form: 0 gives "" (no Timeout header), -1 gives "Infinite",
      // and 300 gives "Second-300".
      lockTimeout=e==0?"":e==-1?"Infinite":"Second-"+e;
    }
    public int GetTimeoutSeconds() {
      // Reverses SetTimeout2 without regard to case. "Second-3600", as a LOCK reply may leave it,
      // yields 3600, "infinite" yields -1, and anything else yields 0. The digits are parsed as a
      // long and then cast to int.
      if(lockTimeout.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith("second-",StringComparison.Ordinal)) {
        return (int)long.Parse(CodecUtilities.SubstringFrom(lockTimeout,"second-".Length));
      }
      if(lockTimeout.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals("infinite")) {
        return -1;
      }
      return 0;
    }
    public Support.ObjectList GetNamespaces() {
      return Namespaces;
    }
    public int GetNamespaceCount() {
      return Namespaces.GetCount();
    }
    public void AddNamespace(NamespaceNode e) {
      Namespaces.Add((object)e);
    }
    public void RemoveNamespace(string e) {
      // Each entry's prefix is compared exactly, with case, against e.
      int o=0;
      for(o=0;o<Namespaces.GetCount();o++) {
        if(((NamespaceNode)Namespaces.GetItem(o)).GetPrefix().Equals(e)) {
          Namespaces.RemoveAt(o);
        }
      }
    }
    protected internal virtual void EnsureDavNamespace() {
      // Leaves the list unchanged if any entry already has the "DAV:" URI; otherwise it adds one
      // with the prefix "xmlns". GetDavPrefix skips that prefix, so such an entry leaves DAV
      // elements unprefixed.
      for(int e=0;e<Namespaces.GetCount();e++) {
        NamespaceNode o=(NamespaceNode)Namespaces.GetItem(e);
        if(DavNamespace.Equals(o.GetNamespaceUri())) {
          return;
        }
      }
      Namespaces.Add((object)new NamespaceNode(DavNamespace,XmlnsPrefix));
    }
    protected internal string BuildNamespaceDeclarations() {
      // Returns each namespace entry's text preceded by a space, ready to append right after an
      // element name. If a MailException occurs partway through, the text built so far is
      // returned.
      Support.TextBuilder e=new Support.TextBuilder();
      EnsureDavNamespace();
      try {
        for(int o=0;o<Namespaces.GetCount();o++) {
          NamespaceNode @as=(NamespaceNode)Namespaces.GetItem(o);
          e.Append(" "+@as.ToString());
        }
      }
      catch(MailException) {
      }
      return e.GetText();
    }
    public DavProperty GetProperty(int e) {
      // An index outside 0..count-1 throws code 202; a null slot inside the range is filled with a
      // new DavProperty before it is returned.
      EnsurePropertyAt(e);
      return (DavProperty)properties.GetItem(e);
    }
    internal void EnsurePropertyAt(int e) {
      if(e<0||e>=properties.GetCount()) {
        throw new MailException(202,"Invalid DAVPropertyIndex.");
      }
      if(properties.GetItem(e)==null) {
        properties.SetItem(new DavProperty(),e);
      }
    }
    internal void ClearProperties() {
      properties.Clear();
    }
    public Support.ObjectList GetPropertyList() {
      return properties;
    }
    public int GetPropertyCount() {
      return properties.GetCount();
    }
    internal void ResizeProperties(int e) {
      // Shrinking truncates the list, while growing appends fresh DavProperty objects up to size
      // e.
      if(e<=properties.GetCount()) {
        properties.SetSize(e);
      }
      else {
        for(int o=properties.GetCount();o<e;o++) {
          properties.AddItem(new DavProperty());
        }
      }
    }
    public void AddProperty(DavProperty e) {
      properties.Add((object)e);
    }
    public void RemoveProperty(int e) {
      properties.RemoveAt(e);
    }
    public LockInfo GetResource(int e) {
      EnsureResourceAt(e);
      return (LockInfo)resources.GetItem(e);
    }
    private void EnsureResourceAt(int e) {
      if(e<0||e>=GetResourceCount()) {
        throw new MailException(202,"Invalid DAVResourceIndex.");
      }
      if(resources.GetItem(e)==null) {
        resources.SetItem(new LockInfo(),e);
      }
    }
    public Support.ObjectList GetResourceList() {
      return resources;
    }
    public int GetResourceCount() {
      return resources.GetCount();
    }
    protected internal override string ApplyOption(PropertyRequest e) {
      // Handles three options and passes all others to the base. MaxResources is set or read as an
      // integer. IsDir can only be queried and returns the indexed resource's IsExclusive flag as
      // text. QueryPropertyNames replaces the name list from a comma-separated value; a query
      // joins the names back with commas and no spaces.
      if(e.Matches("MaxResources")) {
        if(!e.IsQuery()) {
          maxResources=e.GetInt();
          return "";
        }
        return maxResources+"";
      }
      if(e.Matches("IsDir")&&e.IsQuery()) {
        int o=e.GetIndex();
        EnsureResourceAt(o);
        return ((LockInfo)resources.GetItem(o)).IsExclusive()+"";
      }
      if(e.Matches("QueryPropertyNames")) {
        if(!e.IsQuery()) {
          PropertyNames.ClearAll();
          string[] by=CodecUtilities.SplitByCharsTrimmed(e.GetValue(),",",true);
          for(int ce=0;ce<by.Length;ce++) {
            PropertyNames.AddName(by[ce]);
          }
          return "";
        }
        System.Text.StringBuilder dn=new System.Text.StringBuilder();
        if(PropertyNames.GetCount()>0) {
          dn.Append(PropertyNames.GetName(0));
          for(int @do=1;@do<PropertyNames.GetCount();@do++) {
            dn.Append(",");
            dn.Append(PropertyNames.GetName(@do));
          }
        }
        return dn.ToString();
      }
      return base.ApplyOption(e);
    }
    public int IndexOfProperty(string e) {
      // Matches on href without regard to case and returns the first index found, or -1.
      // GetProperty fills any null slot it passes over.
      for(int o=0;o<properties.GetCount();o++) {
        if(CodecUtilities.EqualsIgnoreCase(e,GetProperty(o).GetHref())) {
          return o;
        }
      }
      return -1;
    }
    public int IndexOfEmptyProperty() {
      for(int e=0;e<properties.GetCount();e++) {
        if(CodecUtilities.EqualsIgnoreCase("",GetProperty(e).GetHref())) {
          return e;
        }
      }
      return -1;
    }
    public void SetProperty(string e,string o) {
      // Updates the property whose href matches e, ignoring case. If none matches, the first entry
      // with an empty href is reused only if its value is also empty. Otherwise a new property in
      // the DAV namespace is appended with value o.
      int @as=IndexOfProperty(e);
      if(@as==-1) {
        for(int by=0;by<properties.GetCount();by++) {
          by=IndexOfEmptyProperty();
          if(by==-1) {
            break;
          }
          if(GetProperty(by).GetItemType().Equals("")) {
            @as=by;
            break;
          }
        }
      }
      if(@as==-1) {
        properties.AddItem(new DavProperty(DavNamespace,e,0,"",o,""));
        return;
      }
      GetProperty(@as).SetHref(e);
      GetProperty(@as).SetItemType(o);
    }
    public void AddNamespaceDeclaration(string e,string o) {
      Namespaces.Add((object)new NamespaceNode(o,e));
    }
    public string GetPropertyValue(string e) {
      // Unlike IndexOfProperty, this match is case-sensitive. The first matching property's value
      // is returned, and if none matches, code 472 is thrown.
      for(int o=0;o<properties.GetCount();o++) {
        if(GetProperty(o).GetHref().Equals(e)) {
          return GetProperty(o).GetItemType();
        }
      }
      throw new MailException(NoSuchPropertyCode,"No such property: "+e+".");
    }
    public override void Reset() {
      ResetState5();
    }
    protected internal void ResetState5() {
      // Clears the base request state and all per-request settings. lockType becomes "" here, so a
      // later Lock omits the locktype element unless SetLockType is called.
      base.ResetRequestState();
      otherHeaders=copyBody=lockToken=lockScope=lockType=lockOwner=lockTimeout="";
      EntityTag="";
      depth=DepthUnspecified;
      overwrite=false;
      properties.Clear();
      Namespaces.Clear();
      PropertyNames.ClearAll();
    }
    public void SetOverwrite(bool e) {
      overwrite=e;
    }
    public bool GetOverwrite() {
      return overwrite;
    }
    public void Lock(string e) {
      // Headers are collected in a local buffer first, because PrepareRequest resets the base
      // state and the method, URL and headers must be applied after it. A non-empty lockToken adds
      // an If header and sends no body; an empty one sends a lockinfo XML body.
      Support.TextBuilder o=CreateRequestBuffer();
      AppendDepthHeader(o);
      if(lockTimeout.Length>0) {
        o.Append("Timeout: ").Append(lockTimeout).Append(LineEnd);
      }
      if(lockToken.Length>0) {
        o.Append("If: (<").Append(lockToken).Append(">)\r\n");
      }
      PrepareRequest();
      base.SetUrl(e);
      SetHttpMethod("LOCK");
      base.SetOtherHeaders(o.GetText());
      if(lockToken.Length==0) {
        SetPostData(CodecUtilities.EncodeUtf8Direct(BuildLockInfo()));
      }
      try {
        // The finally block clears the method and the body even if the request throws, so the next
        // request does not inherit them.
        base.ExecuteAction(2);
      }
      finally {
        SetHttpMethod("");
        SetPostData(EmptyBytes.Empty);
      }
      // Only 200 and 201 are accepted. The reply XML overwrites lockType and lockScope with the
      // element names found, and the owner href and timeout with their text. Each field becomes ""
      // when its path is absent.
      if(GetStatusCode(GetStatusLine()).Equals("200")||GetStatusCode(GetStatusLine()).Equals("201")) {
        LenientXmlReader @as=new LenientXmlReader(null,SyncRoot);
        @as.ParseText(TextEncoder.GetString(GetTransferredData()),true);
        if(@as.HasPath("/prop/lockdiscovery/activelock/locktype/[1]")) {
          @as.SelectPath("/prop/lockdiscovery/activelock/locktype/[1]");
          lockType=@as.GetElementName();
        }
        else {
          lockType="";
        }
        if(@as.HasPath("/prop/lockdiscovery/activelock/lockscope/[1]")) {
          @as.SelectPath("/prop/lockdiscovery/activelock/lockscope/[1]");
          lockScope=@as.GetElementName();
        }
        else {
          lockScope="";
        }
        if(@as.HasPath("/prop/lockdiscovery/activelock/owner/href")) {
          @as.SelectPath("/prop/lockdiscovery/activelock/owner/href");
          lockOwner=@as.GetCurrentText();
        }
        else {
          lockOwner="";
        }
        if(@as.HasPath("/prop/lockdiscovery/activelock/timeout")) {
          @as.SelectPath("/prop/lockdiscovery/activelock/timeout");
          lockTimeout=@as.GetCurrentText();
        }
        else {
          lockTimeout="";
        }
        // The token is stored only when the reply contains locktoken/href; a 2xx reply without it
        // throws code 476, and any other status throws code 9999.
        if(@as.HasPath("/prop/lockdiscovery/activelock/locktoken/href")) {
          @as.SelectPath("/prop/lockdiscovery/activelock/locktoken/href");
          lockToken=@as.GetCurrentText();
          return;
        }
        throw new MailException(MissingLockTokenCode,"Server did not return a locktokens value.");
      }
      throw new MailException(UnknownResponseCode,"Unknown server response: "+GetStatusLine()+".");
    }
    public void Unlock(string e) {
      // Sends the stored token in a Lock-Token header when one is set; the status is not checked
      // afterwards.
      Support.TextBuilder o=CreateRequestBuffer();
      if(lockToken.Length>0) {
        o.Append("Lock-Token: <").Append(lockToken).Append(">\r\n");
      }
      PrepareRequest();
      base.SetOtherHeaders(o.GetText());
      base.SetUrl(e);
      SetHttpMethod("UNLOCK");
      try {
        base.ExecuteAction(2);
      }
      finally {
        SetHttpMethod("");
      }
    }
    public void MakeCollection(string e) {
      PrepareRequest();
      base.SetOtherHeaders(CreateRequestBuffer().GetText());
      base.SetUrl(e);
      SetHttpMethod("MKCOL");
      try {
        base.ExecuteAction(2);
      }
      finally {
        SetHttpMethod("");
      }
      // A 207 reply is treated as failure and throws code 471.
      if(GetStatusCode(GetStatusLine()).Equals("207")) {
        throw new MailException(ServerErrorCode,"Server error: "+GetStatusLine());
      }
    }
    public void Get2(string e) {
      try {
        PrepareRequest();
        // EntityTag is passed as the base file path only for this call and is cleared in finally.
        base.SetFilePath(EntityTag);
        base.SetOtherHeaders(CreateRequestBuffer().GetText());
        base.SetUrl(e);
        base.ExecuteAction(1);
      }
      finally {
        base.SetFilePath("");
      }
    }
    public void Put(string e,byte[] o) {
      // The supplied bytes become the body of the base Post call and are cleared afterwards.
      PrepareRequest();
      SetPostData(o);
      base.SetOtherHeaders(CreateRequestBuffer().GetText());
      try {
        base.Post(e);
      }
      finally {
        SetPostData(EmptyBytes.Empty);
      }
    }
    public void PostResource(string e) {
      try {
        PrepareRequest();
        // EntityTag is passed as the base file name for the duration of the base Put call.
        SetFileName(EntityTag);
        base.SetOtherHeaders(CreateRequestBuffer().GetText());
        base.Put(e);
      }
      finally {
        SetFileName("");
      }
    }
    public void Copy(string e,string o) {
      SendCopyOrMove("COPY",e,o);
    }
    public void Move(string e,string o) {
      SendCopyOrMove("MOVE",e,o);
    }
    public void Delete2(string e) {
      PrepareRequest();
      base.SetOtherHeaders(CreateRequestBuffer().GetText());
      base.SetUrl(e);
      SetHttpMethod("DELETE");
      try {
        base.ExecuteAction(2);
      }
      finally {
        SetHttpMethod("");
      }
      if(GetStatusCode(GetStatusLine()).Equals("207")) {
        throw new MailException(ServerErrorCode,"Server error: "+GetStatusLine());
      }
    }
    public void GetPropertyNames(string e) {
      // With no prefixed DAV namespace, the body is an unprefixed propfind element holding an
      // empty propname element.
      string o=GetDavPrefix();
      string @as="<?xml version=\"1.0\" encoding=\"utf-8\"?><"+o+"propfind"+BuildNamespaceDeclarations()+"><"+o+"propname/></"+o+"propfind>";
      SendXmlRequest(e,"PROPFIND",@as);
    }
    public void FindProperties(string e) {
      SendXmlRequest(e,"PROPFIND",BuildPropFind());
    }
    public void PatchProperties(string e) {
      SendXmlRequest(e,"PROPPATCH",BuildPropertyUpdate());
    }
    public void FindAllProperties(string e) {
      // The resource list is emptied before the request. With no query property names the body is
      // an empty string; otherwise it is an allprop element followed by one empty element per
      // name, written exactly as given.
      AllPropInProgress=true;
      resources.Clear();
      string o="";
      if(PropertyNames.GetCount()>0) {
        Support.TextBuilder @as=new Support.TextBuilder();
        @as.Append(XmlHeader);
        string by=GetDavPrefix();
        @as.Append("<"+by+"propfind"+BuildNamespaceDeclarations()+">").Append("<"+by+"allprop/>");
        for(int ce=0;ce<PropertyNames.GetCount();ce++) {
          @as.Append("<").Append(PropertyNames.GetName(ce)).Append("/>");
        }
        @as.Append("</"+by+"propfind>");
        o=@as.GetText();
      }
      SendXmlRequest(e,"PROPFIND",o);
      AllPropInProgress=false;
    }
    protected internal Support.TextBuilder CreateRequestBuffer() {
      // Starts from the user's extra headers and adds "Cache-Control: no-cache" when a proxy host
      // is configured.
      Support.TextBuilder e=new Support.TextBuilder(otherHeaders);
      if(GetProxySettings().GetHost().Length>0) {
        e.Append("Cache-Control: no-cache\r\n");
      }
      return e;
    }
    private void SendCopyOrMove(string e,string o,string @as) {
      // Builds the Destination header, normalised when URL encoding is on, then the Depth header.
      // "Overwrite: T" is sent only when overwrite is true, and the lock token goes in an If
      // header. A non-empty copyBody is sent as Latin-1 bytes.
      Support.TextBuilder by=CreateRequestBuffer();
      by.Append("Destination: ").Append(GetEncodeUrl()?CodecUtilities.NormalizeUrlPath(@as):@as).Append(LineEnd);
      AppendDepthHeader(by);
      if(overwrite) {
        by.Append("Overwrite: ").Append("T").Append(LineEnd);
      }
      if(lockToken.Length>0) {
        by.Append("If: (<").Append(lockToken).Append(">)\r\n");
      }
      if(copyBody.Length>0) {
        SetPostData(CodecUtilities.EncodeLatin1Bytes(copyBody));
      }
      PrepareRequest();
      SetHttpMethod(e);
      base.SetUrl(o);
      base.SetOtherHeaders(by.GetText());
      try {
        base.ExecuteAction(2);
      }
      finally {
        SetHttpMethod("");
      }
      // A 207 reply throws code 471.
      if(GetStatusCode(GetStatusLine()).Equals("207")) {
        throw new MailException(ServerErrorCode,"Server error: "+GetStatusLine());
      }
    }
    private string BuildLockInfo() {
      Support.TextBuilder e=new Support.TextBuilder();
      string o=GetDavPrefix();
      // Writes lockscope only when lockScope is non-empty and locktype only when lockType is
      // non-empty. "exclusive", "shared" and "write" get the DAV prefix, while other values are
      // written as given. The owner href is always written, even when empty.
      e.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>").Append("<"+o+"lockinfo"+BuildNamespaceDeclarations()+">");
      if(lockScope.Length>0) {
        string @as=lockScope;
        if(@as.Equals(ExclusiveScope)||@as.Equals(SharedScope)) {
          @as=o+@as;
        }
        e.Append("<"+o+"lockscope>").Append("<").Append(@as).Append("/>").Append("</"+o+"lockscope>");
      }
      if(lockType.Length>0) {
        string by=lockType;
        if(by.Equals(WriteLockType)) {
          by=o+by;
        }
        e.Append("<"+o+"locktype>").Append("<").Append(by).Append("/>").Append("</"+o+"locktype>");
      }
      e.Append("<"+o+"owner>").Append("<"+o+"href>").Append(lockOwner).Append("</"+o+"href>").Append("</"+o+"owner>");
      e.Append("</"+o+"lockinfo>");
      return e.GetText();
    }
    protected internal virtual string GetDavPrefix() {
      // Uses the last entry with the URI "DAV:" and a non-empty prefix other than "xmlns". For
      // example, prefix "D" returns "D:", and with no such entry the result is "".
      string e="";
      for(int o=0;o<Namespaces.GetCount();o++) {
        NamespaceNode @as=(NamespaceNode)Namespaces.GetItem(o);
        if(@as.GetNamespaceUri().Equals(DavNamespace)&&@as.GetPrefix().Length>0&&!@as.GetPrefix().Equals(XmlnsPrefix)) {
          e=((NamespaceNode)Namespaces.GetItem(o)).GetPrefix()+":";
        }
      }
      return e;
    }
    private string BuildPropFind() {
      // With no properties the body asks for allprop. Otherwise each property is written as an
      // empty element prefixed by its own namespace, or by the DAV prefix when its namespace is
      // empty. For example, namespace "DAV:" with an entry "D" and href "getetag" gives
      // "<D:getetag/>".
      Support.TextBuilder e=new Support.TextBuilder();
      e.Append(XmlHeader);
      string o=GetDavPrefix();
      e.Append("<"+o+"propfind"+BuildNamespaceDeclarations()+">");
      if(properties.GetCount()==0) {
        e.Append("<"+o+"allprop/>");
      }
      else {
        e.Append("<"+o+"prop>");
        for(int @as=0;@as<properties.GetCount();@as++) {
          DavProperty by=GetProperty(@as);
          e.Append("<").Append(by.GetXmlNamespace().Length>0?GetPrefixForNamespace(by.GetXmlNamespace()):o).Append(by.GetHref()+"/>");
        }
        e.Append("</"+o+"prop>");
      }
      e.Append("</"+o+"propfind>");
      return e.GetText();
    }
    private string GetPrefixForNamespace(string e) {
      // Returns the first matching non-"xmlns" prefix with a colon, or "" if none matches;
      // GetDavPrefix instead takes the last match.
      for(int o=0;o<Namespaces.GetCount();o++) {
        NamespaceNode @as=(NamespaceNode)Namespaces.GetItem(o);
        if(@as.GetNamespaceUri().Equals(e)&&!@as.GetPrefix().Equals(XmlnsPrefix)) {
          return @as.GetPrefix()+":";
        }
      }
      return "";
    }
    /// <summary>
    /// Indexed by a property's GetDepth value: 1 gives "set" and 2 gives "remove", while 0 is
    /// skipped by BuildPropertyUpdate.
    /// </summary>
    private static string[] PatchOperationNames=new string[] { "","set","remove"};
    private string BuildPropertyUpdate() {
      Support.TextBuilder e=new Support.TextBuilder();
      string o=GetDavPrefix();
      e.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
      e.Append("<"+o+"propertyupdate"+BuildNamespaceDeclarations()+">");
      bool @as=false;
      // Each property with operation 1 or 2 becomes its own set or remove block. A non-empty value
      // is written as element content; an empty one gives a self-closing element. If no property
      // has an operation, code 477 is thrown and nothing is sent.
      for(int by=0;by<properties.GetCount();by++) {
        int ce=GetProperty(by).GetDepth();
        if(ce!=DepthUnspecified) {
          @as=true;
          DavProperty dn=GetProperty(by);
          e.Append("<"+o+PatchOperationNames[ce]+">").Append("<"+o+"prop>").Append("<").Append(dn.GetXmlNamespace().Length>0?GetPrefixForNamespace(dn.GetXmlNamespace()):o).Append(dn.GetHref());
          if(dn.GetItemType().Length>0) {
            e.Append(">"+dn.GetItemType()+"</").Append(dn.GetXmlNamespace().Length>0?GetPrefixForNamespace(dn.GetXmlNamespace()):o).Append(dn.GetHref()+">");
          }
          else {
            e.Append("/>");
          }
          e.Append("</"+o+"prop>").Append("</"+o+PatchOperationNames[ce]+">");
        }
      }
      if(!@as) {
        throw new MailException(PatchWithoutOperationsCode,"PatchProperties cannot be performed when no property operations are specified.");
      }
      e.Append("</"+o+"propertyupdate>");
      return e.GetText();
    }
    protected internal void SendXmlRequest(string e,string o,string @as) {
      // The XML body is already built by the caller when this runs. Properties are truncated to
      // size 0 and namespaces cleared before execution, so both start empty while the response is
      // processed. requestState is 1 during the request and returns to 0 in finally.
      PrepareRequest();
      Support.TextBuilder by=CreateRequestBuffer();
      AppendDepthHeader(by);
      base.SetOtherHeaders(by.GetText());
      SetContentType("text/xml; charset=\"utf-8\"");
      SetHttpMethod(o);
      base.SetUrl(e);
      SetPostData(CodecUtilities.EncodeUtf8Direct(@as));
      requestState=1;
      properties.SetSize(DepthUnspecified);
      Namespaces.Clear();
      multiStatusParser.ResetState();
      try {
        base.ExecuteAction(2);
      }
      finally {
        SetPostData(EmptyBytes.Empty);
        SetHttpMethod("");
        requestState=DepthUnspecified;
      }
    }
    protected internal void PrepareRequest() {
      ProxyConfiguration e=null;
      // Authorization, a proxy clone, port, scheme, host and cookies are captured before the base
      // reset and restored after it. If cloning the proxy throws, the proxy settings are not
      // restored.
      string o=GetAuthorizationString();
      try {
        e=(ProxyConfiguration)GetProxySettings().Clone();
      }
      catch(Exception) {
      }
      int @as=GetPort3();
      string by=GetScheme();
      string ce=GetHost();
      Support.ObjectList dn=new Support.ObjectList();
      dn.AddAll(GetCookies());
      base.ResetRequestState();
      SetAuthorizationString(o);
      base.SetUsername(username);
      base.SetPassword(password);
      SetPort3(@as);
      SetScheme(by);
      SetHost(ce);
      SetCookies(dn);
      if(e!=null) {
        SetProxySettings(e);
      }
    }
    public override void OnData(int e,long o,byte[] @as) {
      if(events!=null) {
        // Nothing happens without an event sink, and that includes parsing. Bytes are parsed only
        // for direction 1 during a SendXmlRequest with a 2xx status. Parser errors are passed to
        // ReportException, and the outer catch drops a MailException from reading the status.
        events.FireTransfer(e,o,ProgressTrackers[e].GetPercent(o),@as);
        try {
          if(e==StateActive&&requestState==StateActive&&GetStatusCode(GetStatusLine()).StartsWith("2",StringComparison.Ordinal)) {
            try {
              string by=CodecUtilities.DecodeUtf8TrimNull(@as);
              multiStatusParser.ProcessText(by);
            }
            catch(MailException ce) {
              ReportException(ce);
            }
          }
        }
        catch(MailException) {
        }
      }
    }
    public override void RaiseConnectionStatus(string e,int o,string @as,string by) {
      if(events!=null) {
        events.FireConnectionStatus(e,o,@as);
      }
    }
    public override void RaiseConnected(int e,string o) {
      if(events!=null) {
        events.FireConnected(e,o);
      }
    }
    public override void RaiseDisconnected(int e,string o) {
      base.RaiseDisconnected(e,o);
      if(events!=null) {
        events.FireDisconnected(e,o);
      }
    }
    public override void FireHeader(string e,string o) {
      // Headers and cookies are forwarded only when InnerRequest is null.
      if(events!=null&&InnerRequest==null) {
        events.FireHeader(e,o);
      }
    }
    public override void FireRedirect(string e,bool[] o) {
      if(events!=null) {
        events.FireRedirect(e,o);
      }
    }
    public override void FireStatus(string e,int o,string @as) {
      if(events!=null) {
        events.FireStatus(e,o,@as);
      }
    }
    public override void RaiseLog(int e,string o,string @as) {
      if(events!=null) {
        events.FireLog(e,o,@as);
      }
    }
    public override void OnProgress(int e) {
      if(events!=null) {
        events.FireStartTransfer(e);
      }
    }
    public override void OnFinished(int e) {
      if(events!=null) {
        events.FireEndTransfer(e);
      }
    }
    public override void OnError(int e,string o) {
      if(events!=null) {
        events.FireError(e,o);
      }
    }
    public override void FireSetCookie(string e,string o,string @as,string by,string ce,bool dn) {
      if(events!=null&&InnerRequest==null) {
        events.FireSetCookie(e,o,@as,by,ce,dn);
      }
    }
    public void OnResourceProperties(string e,string o) {
      if(events!=null) {
        events.FireResourceProperties(e,o);
      }
    }
    public virtual void OnDirectoryEntry(string e,string o,string @as,string by,string ce,string dn,bool @do) {
      // The entry is stored as a LockInfo only within the maxResources limit. For example, with a
      // limit of 2, the third entry is not stored, but the DirList event still fires for it.
      if(maxResources==-1||(maxResources>0&&resources.GetCount()<maxResources)) {
        LockInfo id=new LockInfo(e,o,@as,by,ce,dn,@do);
        resources.AddItem(id);
      }
      if(events!=null) {
        events.FireDirList(e,o,@as,by,ce,dn);
      }
    }
  }
}
