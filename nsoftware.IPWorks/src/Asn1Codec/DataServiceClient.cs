/*
 * Implements an OData-style client on top of an HTTP transfer base class, keeping two kinds of
 * state: a schema read from a metadata document, and the entries from the last feed or entry
 * response. The schema is entity sets, entity types and complex types, browsed through cursor
 * indices. Each request URL joins the service root, the resource path and any query options, then
 * goes through SendRequest. SendRequest decodes the body and hands it to ParseJson or ParseXml,
 * which refill the schema or the entries and raise events. Version headers seen in responses
 * change effectiveVersion, which in turn picks the Accept header, the version headers and the body
 * format of later requests.
 */
namespace Asn1Codec
{

  /// <summary>
  /// Adds OData schema, entry and query handling to the inherited request machinery, and adds its
  /// own options in ApplyOption.
  /// </summary>
  internal class DataServiceClient : HttpRequestClient2
  {
    /// <summary>
    /// Error codes carried by the MailException instances this class throws; ErrorIndexOutOfRange
    /// is also used for lookups by name that fail.
    /// </summary>
    public const int ErrorIndexOutOfRange = 432;
    public const int ErrorRootUriNotSet = 901;
    public const int ErrorServerMessage = 902;
    public const int ErrorEntityNotFound = 903;
    public const int ErrorInvalidNameFormat = 905;
    public const int ErrorUnspecified = 906;
	
    /// <summary>
    /// Values held by configuredVersion and effectiveVersion: UpdateVersionFromHeader maps a "4.0"
    /// header to VersionV4 and "3.0" to VersionV3. VersionAuto makes AddEntry and UpdateProperty
    /// fetch metadata before they send.
    /// </summary>
    public const int VersionV2 = 0;
    public const int VersionV3 = 1;
    public const int VersionV4 = 2;
    public const int VersionAuto = 3;
	
    /// <summary>
    /// Values for requestFormat: FormatDefault lets JSON be requested and sent under VersionV4, and
    /// FormatAlternate forces the Atom/XML Accept list.
    /// </summary>
    public const int FormatDefault = 0;
    public const int FormatAlternate = 1;
	
    /// <summary>
    /// Allowed values for nameAndEmailFormat; SetNameAndEmailFormat rejects anything outside 0..2,
    /// and the value is passed to the current entry's author accessors.
    /// </summary>
    public const int NameAndEmailNone = 0;
    public const int NameAndEmailNameOnly = 1;
    public const int NameAndEmailFull = 2;
	
    public const string AtomNamespace = "http://www.w3.org/2005/Atom";
    public const string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
    public const string DataServicesMetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
    public const string DataServicesSchemeNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
	
    public const string ODataDataNamespace = "http://docs.oasis-open.org/odata/ns/data";
    public const string ODataMetadataNamespace = "http://docs.oasis-open.org/odata/ns/metadata";
    public const string ODataSchemeNamespace = "http://docs.oasis-open.org/odata/ns/scheme";


    /// <summary>
    /// Stays null unless the constructor's first argument implements IFeedEntryEvents; every event
    /// method below checks it before forwarding.
    /// </summary>
    private IFeedEntryEvents   events = null;

    /// <summary>
    /// Cursor indices into entitySets, the current entity type's properties, the current complex
    /// type's properties, the navigation properties and complexTypes. ResetState and ParseMetadata
    /// set them all back to 0.
    /// </summary>
    private int                entitySetIndex = 0;
    private int                entityPropertyIndex = 0;
    private int                complexPropertyIndex = 0;
    private int                navigationPropertyIndex = 0;
    private int                complexTypeIndex = 0;
    /// <summary>
    /// Index of the selected entry; it may lie past the end of entries, in which case
    /// GetCurrentEntry serves emptyEntry.
    /// </summary>
    private int                entryIndex = 0;
    private int                nameAndEmailFormat = 0;
    /// <summary>
    /// Base of every request URL; FetchMetadata and ExecuteQuery throw ErrorRootUriNotSet while it
    /// is blank.
    /// </summary>
    private string             serviceRootUri = "";
    /// <summary>
    /// Appended to the root for queries, adds, updates and deletes; SelectEntry overwrites it with
    /// the selected entry's edit link, so selecting an entry retargets later writes.
    /// </summary>
    private string             resourcePath = "";
    /// <summary>
    /// Query options kept as raw text; ExecuteQuery appends them in a fixed order, and all but
    /// customQueryString are encoded first.
    /// </summary>
    private string             customQueryString = "";
    private string             filterExpression = "";
    private string             orderByExpression = "";
    private string             selectExpression = "";
    private string             skipCount = "";
    private string             topCount = "";
    /// <summary>
    /// Paging token taken from the last response's next link; each feed or collection parse clears
    /// it, and ExecuteQuery sends it back as $skiptoken.
    /// </summary>
    private string             skipToken = "";
    /// <summary>
    /// After an XML feed is parsed, holds that feed's root node.
    /// </summary>
    private AtomFeed           queryState = new AtomFeed();
    private Support.ObjectList entries = new Support.ObjectList(); //List<Entry>
    /// <summary>
    /// Placeholder entry returned whenever entryIndex is out of range, so reads and writes on the
    /// current entry with no entries loaded go to it rather than failing.
    /// </summary>
    private AtomEntry2         emptyEntry = new AtomEntry2();
    /// <summary>
    /// Holds the DOM of the last XML response or file; UpdateProperty, HasXmlPath and the Atom
    /// serializers also read its node tree and namespaces.
    /// </summary>
    private LenientXmlReader   xmlReader = null;
    private Support.ObjectList entitySets = new Support.ObjectList(); //List<EntitySet>
    private Support.ObjectList entityTypes = new Support.ObjectList(); //List<EntityType>
    private Support.ObjectList complexTypes = new Support.ObjectList(); //List<ComplexType>
    /// <summary>
    /// Holds the DOM of the last JSON response; UpdateProperty looks paths up in it.
    /// </summary>
    private JsonDomParser      jsonParser = null;
    /// <summary>
    /// Caller-supplied headers, kept apart from the base class headers; SendRequest merges them in
    /// for one request only.
    /// </summary>
    private string             otherHeaders = "";
    /// <summary>
    /// Set only from a count element in an XML feed; JSON parsing leaves it unchanged.
    /// </summary>
    private int                totalCount = 0;
    /// <summary>
    /// configuredVersion is what the caller chose, while effectiveVersion starts equal to it and
    /// can be moved by response headers; both start at VersionAuto.
    /// </summary>
    private int                configuredVersion = 3;
    private int                effectiveVersion = 3;
    private int                requestFormat = 0;
    /// <summary>
    /// When true, AppendPath encodes the resource path before adding it to the root.
    /// </summary>
    private bool               encodeResourcePath = true;

    /// <summary>
    /// Both parsers must exist before ResetState runs, because ResetState calls Reset on each of
    /// them.
    /// </summary>
    public DataServiceClient(object e, object o) : base(e, o)
    {
      if (e is IFeedEntryEvents)
      {
        this.events = (IFeedEntryEvents) e;
      }

      xmlReader          = new LenientXmlReader(null, o);            
      jsonParser         = new JsonDomParser(null, o);            
      ResetState();
    }

    /// <summary>
    /// Disposes both parsers before passing the interrupt to the base class.
    /// </summary>
    public override void HandleInterruptRequest(bool e)
    {
      if(this.xmlReader != null) {
           this.xmlReader.Dispose();
      }
      if(this.jsonParser != null) {
           this.jsonParser.Dispose();
      }
      base.HandleInterruptRequest(e);
    }    

    /// <summary>
    /// Stores the trimmed headers on this class instead of the base, so SendRequest can add them to
    /// each request and strip them again afterwards.
    /// </summary>
    public override void SetOtherHeaders(string e) 
    {
      otherHeaders = TransferSession.TrimToHeader(e);
    }

    public override string GetOtherHeaders()
    {
      return otherHeaders;
    }
        
    public int GetTotalCount()
    {
      return this.totalCount;
    }

    public bool IsEncodeResourcePath()
    {
       return this.encodeResourcePath;
    }

    public void SetEncodeResourcePath(bool e)
    {
       this.encodeResourcePath = e;
    }

    public void SetSkipToken(string e)
    {
      this.skipToken = e;
    }

    public string GetSkipToken()
    {
      return this.skipToken;
    }

    public AtomFeed GetQueryState()
    {
      return this.queryState;
    }

    public void SetQueryState(AtomFeed e)
    {
      this.queryState = e;
    }

    /// <summary>
    /// All current-entry accessors go through GetCurrentEntry, so with no entries loaded they read
    /// and write emptyEntry.
    /// </summary>
    public string GetCurrentEntryId()
    {
      return this.GetCurrentEntry().GetId();
    }

    public void SetCurrentEntryId(string e)
    {
      this.GetCurrentEntry().SetId(e);
    }

    /// <summary>
    /// The author value is read and written in the form selected by nameAndEmailFormat.
    /// </summary>
    public string GetCurrentEntryName()
    {
      return this.GetCurrentEntry().GetAuthorValue(this.nameAndEmailFormat);
    }

    public void SetCurrentEntryName(string e)
    {
      this.GetCurrentEntry().SetAuthorValue(this.nameAndEmailFormat, e);
    }

    public int GetEntryCount()
    {
      return this.entries.Count();
    }

    public string GetCurrentEntryEtag()
    {
      return this.GetCurrentEntry().GetEtag();
    }

    public void SetCurrentEntryEtag(string e)
    {
      this.GetCurrentEntry().SetEtag(e);
    }

    public int GetEntryIndex()
    {
      return this.entryIndex;
    }

    /// <summary>
    /// An index of -1 clears entries and starts a fresh emptyEntry, which is then the current entry
    /// AddEntry sends. Any other out-of-range value throws ErrorIndexOutOfRange. DeleteEntry relies
    /// on -1: deleting the last of one entry leaves a count of 0, and it calls this with 0 - 1.
    /// </summary>
    public void SetEntryIndex(int e)
    {
      if (e == -1)
      {
        this.entryIndex = 0;
        this.entries.Clear();
        this.emptyEntry = new AtomEntry2();
      }
      else if (e < 0 || e >= this.GetEntryCount())
      {
        throw new MailException(ErrorIndexOutOfRange, "Invalid index (out of bounds).");
      }
      else
      {
        this.SelectEntry(e);
      }
    }

    /// <summary>
    /// Besides moving the cursor, sets resourcePath to the entry's edit link, so UpdateEntry,
    /// DeleteEntry and UpdateProperty address that entry.
    /// </summary>
    private void SelectEntry(int e)
    {
      this.entryIndex = e;
      this.resourcePath = this.GetCurrentEntry().GetEditLink();
    }

    /// <summary>
    /// Returns emptyEntry when the index is out of range; for example, index 0 with zero entries
    /// gives emptyEntry rather than an exception.
    /// </summary>
    private AtomEntry2 GetCurrentEntry()
    {
      if (this.entryIndex < 0 || this.entryIndex >= this.GetEntryCount())
      {
        return this.emptyEntry;
      }
      return (AtomEntry2) this.entries.GetItem(this.entryIndex);
    }

    public Support.ObjectList GetCurrentEntryLinks()
    {
      return this.GetCurrentEntry().GetLinks();
    }

    public Support.ObjectList GetCurrentEntryProperties()
    {
      return this.GetCurrentEntry().GetProperties();
    }

    public string GetCurrentEntryType()
    {
      return this.GetCurrentEntry().GetSummary();
    }

    public void SetCurrentEntryType(string e)
    {
      this.GetCurrentEntry().SetSummary(e);
    }

    public string GetCurrentEntryEditLink()
    {
      return this.GetCurrentEntry().GetTitle();
    }

    public void SetCurrentEntryEditLink(string e)
    {
      this.GetCurrentEntry().SetTitle(e);
    }

    public string GetCurrentEntryTypeName()
    {
      return this.GetCurrentEntry().GetCategoryTerm();
    }

    public void SetCurrentEntryTypeName(string e)
    {
      this.GetCurrentEntry().SetCategoryTerm(e);
    }

    public string GetCurrentEntryMediaResource()
    {
      return this.GetCurrentEntry().GetUpdated();
    }

    /// <summary>
    /// The setter reloads the current entry from the given XML through LoadXml.
    /// </summary>
    public string GetCurrentEntryContentSource()
    {
      return this.GetCurrentEntry().GetXml();
    }

    public void SetCurrentEntryContentSource(string e)
    {
      this.GetCurrentEntry().LoadXml(e);
    }

    public string GetCustomQueryString()
    {
      return this.customQueryString;
    }

    public void SetCustomQueryString(string e)
    {
      this.customQueryString = e;
    }

    public string GetFilterExpression()
    {
      return this.filterExpression;
    }

    public void SetFilterExpression(string e)
    {
      this.filterExpression = e;
    }

    public string GetOrderByExpression()
    {
      return this.orderByExpression;
    }

    public void SetOrderByExpression(string e)
    {
      this.orderByExpression = e;
    }

    public string GetSelectExpression()
    {
      return this.selectExpression;
    }

    public void SetSelectExpression(string e)
    {
      this.selectExpression = e;
    }

    public string GetSkipCount()
    {
      return this.skipCount;
    }

    public void SetSkipCount(string e)
    {
      this.skipCount = e;
    }

    public string GetTopCount()
    {
      return this.topCount;
    }

    public void SetTopCount(string e)
    {
      this.topCount = e;
    }

    public string GetResourcePath()
    {
      return this.resourcePath;
    }

    public void SetResourcePath(string e)
    {
      this.resourcePath = e;
    }

    public int GetConfiguredVersion()
    {
      return this.configuredVersion;
    }

    /// <summary>
    /// Sets both fields, which also undoes any version change that came from earlier response
    /// headers.
    /// </summary>
    public void SetConfiguredVersion(int e)
    {
      this.configuredVersion = e;
      this.effectiveVersion = e;
    }

    /// <summary>
    /// Returns null when the cursor is out of range; the count is 0 when no entity set is selected,
    /// so with no schema loaded this is always null.
    /// </summary>
    public Association2 GetCurrentNavigationProperty()
    {
      if (this.navigationPropertyIndex < 0 || this.navigationPropertyIndex >= this.GetNavigationPropertyCount())
      {
        return null;
      }
      return (Association2) this.GetCurrentEntityType().NavigationProperties().GetItem(this.navigationPropertyIndex);
    }

    public int GetNavigationPropertyCount()
    {
      // GetCurrentEntityType can throw ErrorEntityNotFound when the selected set names a type that
      // was never parsed.
      KeyedEntityType entityType = this.GetCurrentEntityType();
      if (entityType == null)
      {
        return 0;
      }
      return entityType.NavigationProperties().Count();
    }

    public int GetNavigationPropertyIndex()
    {
      return this.navigationPropertyIndex;
    }

    /// <summary>
    /// Only moves the cursor; a value outside the current entity type's navigation properties
    /// throws.
    /// </summary>
    public void SetNavigationPropertyIndex(int e)
    {
      if (e < 0 || e >= this.GetNavigationPropertyCount())
      {
        throw new MailException(ErrorIndexOutOfRange, "Invalid index (out of bounds).");
      }
      this.SelectNavigationProperty(e);
    }

    private void SelectNavigationProperty(int e)
    {
      this.navigationPropertyIndex = e;
    }

    /// <summary>
    /// Returns null when the schema is empty or the cursor is out of range.
    /// </summary>
    public EntitySet GetCurrentEntitySet()
    {
      if (this.entitySetIndex < 0 || this.entitySetIndex >= this.GetEntitySetCount())
      {
        return null;
      }
      return (EntitySet) this.entitySets.GetItem(this.entitySetIndex);
    }

    /// <summary>
    /// Resolves the selected entity set's type by its qualified name. FindByName compares it with
    /// OwnerName + "." + Name, ignoring case; a set typed "NS.Product" matches an entity type with
    /// owner "NS" and name "Product". A missing type throws, while no selected set returns null.
    /// </summary>
    private KeyedEntityType GetCurrentEntityType()
    {
      EntitySet entitySet = this.GetCurrentEntitySet();
      if (entitySet == null)
      {
        return null;
      }
      int i = this.FindByName(this.entityTypes, entitySet.EntityType(), true);
      if (i < 0)
      {
        throw new MailException(ErrorEntityNotFound, "Cannot find entity type: " + entitySet.EntityType() + ".");
      }
      return (KeyedEntityType) this.entityTypes.GetItem(i);
    }

    public int GetEntitySetCount()
    {
      return this.entitySets.Count();
    }

    public int GetEntitySetIndex()
    {
      return this.entitySetIndex;
    }

    public void SetEntitySetIndex(int e)
    {
      if (e < 0 || e >= this.GetEntitySetCount())
      {
        throw new MailException(ErrorIndexOutOfRange, "Invalid index (out of bounds).");
      }
      this.SelectEntitySet(e);
    }

    /// <summary>
    /// Order matters: set the index, reset the property cursor (which also picks the complex type
    /// of property 0), fire OnPropertyParsed for each property of the set's type, then reset the
    /// navigation cursor.
    /// </summary>
    private void SelectEntitySet(int e)
    {
      this.entitySetIndex = e;
      this.SelectEntityProperty(0);
      KeyedEntityType entityType = this.GetCurrentEntityType();
      if (entityType != null)
      {
        for (int i = 0; i < entityType.Properties().Count(); i++)
        {
          SchemaProperty property = (SchemaProperty) this.GetCurrentEntityType().Properties().GetItem(i);
          this.OnPropertyParsed(property.Name(), property.TypeName(), property.IsNullable());
        }
      }
      this.SelectNavigationProperty(0);
    }

    /// <summary>
    /// Returns null when no entity set is selected.
    /// </summary>
    public string[] GetCurrentEntityKeys()
    {
      KeyedEntityType entityType = this.GetCurrentEntityType();
      if (entityType == null)
      {
        return null;
      }
      return entityType.KeyNames();
    }

    /// <summary>
    /// Returns null when the schema is empty or the cursor is out of range.
    /// </summary>
    public SchemaProperty GetCurrentEntityProperty()
    {
      if (this.entityPropertyIndex < 0 || this.entityPropertyIndex >= this.GetEntityPropertyCount())
      {
        return null;
      }
      return (SchemaProperty) this.GetCurrentEntityType().Properties().GetItem(this.entityPropertyIndex);
    }

    public int GetEntityPropertyCount()
    {
      KeyedEntityType entityType = this.GetCurrentEntityType();
      if (entityType == null)
      {
        return 0;
      }
      return entityType.Properties().Count();
    }

    public int GetEntityPropertyIndex()
    {
      return this.entityPropertyIndex;
    }

    public void SetEntityPropertyIndex(int e)
    {
      if (e < 0 || e >= this.GetEntityPropertyCount())
      {
        throw new MailException(ErrorIndexOutOfRange, "Invalid index (out of bounds).");
      }
      this.SelectEntityProperty(e);
    }

    /// <summary>
    /// An out-of-range value quietly falls back to 0 and leaves complexTypeIndex as it was. An
    /// in-range value finds the complex type whose qualified name equals the property's type name.
    /// A property typed "NS.Address" selects complex type Address in NS, while a type not among
    /// complexTypes yields -1, so GetCurrentComplexType returns null.
    /// </summary>
    private void SelectEntityProperty(int e)
    {
      if (e < 0 || e >= this.GetEntityPropertyCount())
      {
        this.entityPropertyIndex = 0;
        return; 	
      }
      this.entityPropertyIndex = e;
      this.complexTypeIndex = this.FindByName(this.complexTypes, this.GetCurrentEntityProperty().TypeName(), true);
      this.SelectComplexProperty(0);
    }

    /// <summary>
    /// Complex types are stored as EntityType objects; returns null when the index is -1 or past
    /// the end.
    /// </summary>
    public EntityType GetCurrentComplexType()
    {
      if (this.complexTypeIndex < 0 || this.complexTypeIndex >= this.complexTypes.Count())
      {
        return null;
      }
      return (EntityType) this.complexTypes.GetItem(this.complexTypeIndex);
    }

    /// <summary>
    /// Null when no complex type is selected or the property cursor is out of range.
    /// </summary>
    public SchemaProperty GetCurrentComplexProperty()
    {
      EntityType complexType = this.GetCurrentComplexType();
      if (complexType == null)
      {
        return null;
      }
      if (this.complexPropertyIndex < 0 || this.complexPropertyIndex >= complexType.Properties().Count())
      {
        return null;
      }
      return (SchemaProperty) complexType.Properties().GetItem(this.complexPropertyIndex);
    }

    /// <summary>
    /// Zero when the selected property has no matching complex type.
    /// </summary>
    public int GetComplexPropertyCount()
    {
      EntityType complexType = this.GetCurrentComplexType();
      if (complexType == null)
      {
        return 0;
      }
      return complexType.Properties().Count();
    }

    public int GetComplexPropertyIndex()
    {
      return this.complexPropertyIndex;
    }

    /// <summary>
    /// Throws when the value is outside the selected complex type's properties, including every
    /// value when no complex type is selected.
    /// </summary>
    public void SetComplexPropertyIndex(int e)
    {
      if (e < 0 || e >= this.GetComplexPropertyCount())
      {
        throw new MailException(ErrorIndexOutOfRange, "Invalid index (out of bounds).");
      }
      this.SelectComplexProperty(e);
    }

    /// <summary>
    /// No bounds check here; public callers check first, and SelectEntityProperty passes 0 even
    /// when the complex type has no properties.
    /// </summary>
    private void SelectComplexProperty(int e)
    {
      this.complexPropertyIndex = e;
    }
 
    public string GetServiceRootUri()
    {
      return this.serviceRootUri;
    }

    public void SetServiceRootUri(string e)
    {
      this.serviceRootUri = e;
    }

    private int GetNameAndEmailFormat()
    {
      return this.nameAndEmailFormat;
    }

    /// <summary>
    /// Reached through the NameAndEmailFormat option in ApplyOption.
    /// </summary>
    private void SetNameAndEmailFormat(int e)
    {
      if (e < 0 || e > 2)
      { 
        throw new MailException(ErrorInvalidNameFormat, "NameAndEmailFormat must be between 0 and 2.");
      }
      this.nameAndEmailFormat = e;
    }        

    /// <summary>
    /// Clears the schema, the cursors, the entries, the extra headers and both parsers, restores
    /// resource path encoding and VersionAuto, then calls Cancel. serviceRootUri, resourcePath, the
    /// query options, skipToken, requestFormat and nameAndEmailFormat are left as they are.
    /// </summary>
    private void ResetState()
    {
      this.entitySets.Clear();
      this.entityTypes.Clear();
      this.complexTypes.Clear();
      this.entitySetIndex = 0;
      this.entityPropertyIndex = 0;
      this.complexPropertyIndex = 0;
      this.navigationPropertyIndex = 0;
      this.complexTypeIndex = 0;
      this.otherHeaders = "";
      this.queryState = new AtomFeed();
      this.emptyEntry = new AtomEntry2();
      this.entryIndex = 0;
      this.entries.Clear();
      this.xmlReader.Reset();
      this.jsonParser.Reset();
      this.totalCount = 0;
      this.encodeResourcePath = true;
      this.SetConfiguredVersion(3);
      this.Cancel();
    }

    /// <summary>
    /// Only null or zero length counts as blank; a string of spaces does not.
    /// </summary>
    internal static bool IsBlank(string e)
    {
      return (e == null ||
        !(e.Length > 0));
    }

    /// <summary>
    /// Returns false when either side is blank, so two empty strings do not count as equal.
    /// </summary>
    internal static bool EqualsIgnoreCase(string e, string o)
    {
      if (IsBlank(e) || IsBlank(o))
      {
        return false;
      }
      return e.ToLower(System.Globalization.CultureInfo.InvariantCulture).Equals(o.ToLower(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Joins with exactly one slash: "svc" + "Products" and "svc/" + "Products" both give
    /// "svc/Products". A blank segment returns the base unchanged, and a blank base returns the
    /// segment without encoding. Otherwise, when a is true, only the segment passes through
    /// GetEncodedQuery.
    /// </summary>
    private string AppendPath(string e, string o, bool a)
    {
      if (IsBlank(o))
      {
        return e;
      }
      if (IsBlank(e))
      {
        return o;
      }
      if (a)
      {
        o = GetEncodedQuery(o, false);
      }
      return e + (e.EndsWith("/", System.StringComparison.Ordinal) ? "" : "/") + o;
    }

    /// <summary>
    /// Uses "?" for the first option and "&amp;" after that: "svc/P" + "$top=5" gives
    /// "svc/P?$top=5", then + "$skip=10" gives "svc/P?$top=5&amp;$skip=10". Values are not encoded
    /// here.
    /// </summary>
    private string AppendQuery(string e, string o)
    {
      if (IsBlank(o))
      {
        return e;
      }
      return e + (e.IndexOf("?", System.StringComparison.Ordinal) < 0 ? "?" : "&") + o;
    }

    /// <summary>
    /// A blank body is sent as EmptyBytes.Value; anything else is encoded with TextEncoder.
    /// </summary>
    private void SendTextRequest(int e, string o, string a)
    {
      if (IsBlank(a))
      {
        this.SendRequest(e, o, EmptyBytes.Value);
      }
      else
      {
        this.SendRequest(e, o, TextEncoder.GetBytes(a));
      }
    }

    /// <summary>
    /// Sends one request, decodes the response and dispatches it to a parser. A blank body returns
    /// without touching the entries, as for a typical DELETE, and an error body becomes an
    /// exception.
    /// </summary>
    private void SendRequest(int e, string o, byte[] a)
    {
      MailException requestError = null;
      this.SetFollowRedirects(1);
      this.SetUrl(o);
      this.SetPostData(a);
      // Adds this class's extra headers to whatever callers already placed on the base, such as
      // If-Match or version headers, for this request only.
      if (this.GetOtherHeaders().Length > 0)
      {
        base.SetOtherHeaders(base.GetOtherHeaders() + this.GetOtherHeaders());
      }
      // The failure is held back so the response body can still be read and, where present,
      // reported in place of the transport error.
      try
      {
        this.ExecuteAction(e);
      }
      catch (MailException error)
      {
        requestError = error;
      }      
      // Clears the base headers after every request, so merged headers and headers added with
      // AddHeaderIfMissing or If-Match do not carry over to the next one.
      base.SetOtherHeaders("");
      byte[] responseBytes = this.GetTransferredData();
      string responseText = "";
      // A leading Utf8Bom prefix is skipped before decoding, so parsers see the document text from
      // its first character.
      if (ByteBuffer.StartsWith(responseBytes, Asn1Codec.DataServiceClient.Utf8Bom))
      {
        responseText = TextEncoder.GetString(responseBytes, Asn1Codec.DataServiceClient.Utf8Bom.Length, responseBytes.Length - Asn1Codec.DataServiceClient.Utf8Bom.Length);
      }
      else
      {
        responseText = TextEncoder.GetString(responseBytes);
      }
      if (requestError != null)
      {
        // The original error is rethrown when the body is blank, or when its code is 151 and the
        // status code begins with "4". Any other failure with a body throws ErrorServerMessage
        // carrying the body text.
        if (IsBlank(responseText) || (requestError.ErrorCode() == 151 && this.GetStatusCode(this.GetStatusLine()).StartsWith("4", System.StringComparison.Ordinal)))
        {
          throw requestError;
        }
        else
        {
          throw new MailException(ErrorServerMessage, responseText);
        }
      }
      if (IsBlank(responseText))
      {
        return;
      }
      // Only a content type equal to "application/json" goes to the JSON parser, along with the
      // Content-Type argument used to detect the metadata level. Every other type, including a
      // missing one, is parsed as XML.
      if (this.GetResponseContentType().Equals("application/json"))
      {
        string contentType = Asn1Codec.HeaderParser.FindHeader(this.responseHeaders, "Content-Type").GetArgument();
        this.ParseJson(responseText, contentType);
      }
      else
      {
        this.ParseXml(responseText);
      }
    }

    private void ParseJson(string e, string o)
    {
      this.jsonParser.Reset();
      this.jsonParser.SetFullStringMode(true);
      this.jsonParser.SetBuildDom(true);
      this.jsonParser.FeedText(e);
      this.jsonParser.ValidatePath("/");
      int metadataLevel = AtomEntry2.DetectMetadataLevel(o);
      if (this.jsonParser.TrySelectNode("/json/@odata.context"))
      {
        string contextUri = this.jsonParser.GetSelectedRawValue();
        if (this.jsonParser.TrySelectNode("/json/value"))
        {
          // When value is not at depth 1, entries are not cleared or refilled, but SelectEntry(0)
          // still runs below.
          if (this.jsonParser.GetCurrentDepth() == 1)
          {
            this.entries.Clear();
            this.skipToken = "";
            int childIndex = 1;
            // Walks the root's children by 1-based position, for the value array and the nextLink
            // member.
            while (this.jsonParser.TrySelectNode("/json/[" + (childIndex++) + "]"))
            {
              string childName = this.jsonParser.GetSelectedValue();
              if (EqualsIgnoreCase("value", childName))
              {
                int valueIndex = 1;
                // The first item is selected by "[1]", and each later one by "../[n]" relative to
                // the previous item, so the loop stops at the first missing sibling.
                string itemPath = "[1]";
                while (this.jsonParser.TrySelectNode(itemPath))
                {
                  // Each entry gets the source path "/json/value/[n]/", with n its 1-based
                  // position in entries; FindEntryByPath reads that number back out of such paths.
                  AtomEntry2 entry = new AtomEntry2(this.jsonParser.SelectedNode, valueIndex, this.jsonParser.GetSelectedJson(), "/json/value/[" + (this.entries.Count() + 1) + "]/", metadataLevel, contextUri, this.resourcePath);
                  this.entries.Add((object) entry);
                  this.FireEntryEvent(entry);
                  itemPath = "../[" + (++valueIndex) + "]";
                }
              }
              else
              {
                if (EqualsIgnoreCase("@odata.nextLink", childName))
                {
                  string nextLink = this.jsonParser.GetSelectedRawValue();
                  // The token is everything after "$skiptoken=" up to the end of the link: a link
                  // ending "Products?$skiptoken=42" yields "42".
                  int tokenIndex = nextLink.IndexOf("$skiptoken=", System.StringComparison.Ordinal);
                  if (tokenIndex >= 0)
                  {
                    int startIndex = tokenIndex + "$skiptoken=".Length;
                    this.skipToken = CodecUtilities.SubstringRange(nextLink, startIndex, nextLink.Length);
                  }
                }
              }
            }
          }
          this.SelectEntry(0);
          return;
        }
        else
        {
          // A single entity is built from the document root, and its etag comes from @odata.etag
          // when that is present and not blank.
          this.entries.Clear();
          this.jsonParser.ValidatePath("/json");
          AtomEntry2 entry = new AtomEntry2(this.jsonParser.DocumentRoot, 1, this.jsonParser.GetSelectedJson(), "/json/", metadataLevel, contextUri, this.resourcePath);
          if (this.jsonParser.TrySelectNode("/json/@odata.etag"))
          {
            string str = this.jsonParser.GetSelectedRawValue();
            if (!IsBlank(str))
            {
              entry.SetEtag(str);
            }
          }
          this.entries.Add((object) entry);
          this.FireEntryEvent(entry);
          this.SelectEntry(0);
          return;
        }
      }
      else
      {
        // Builds the text as "Code: X, Message: Y". The code is added whenever the node exists,
        // and the message only when it is not blank.
        if (this.jsonParser.TrySelectNode("/json/error"))
        {
          string str1 = "";
          if (this.jsonParser.TrySelectNode("/json/error/code"))
          {
            str1 += "Code: " + this.jsonParser.GetSelectedRawValue();
          }          
          if (this.jsonParser.TrySelectNode("/json/error/message") && !IsBlank(this.jsonParser.GetSelectedRawValue()))
          {
            if (!IsBlank(str1))
            {
              str1 += ", ";
            }
            str1 += "Message: " + this.jsonParser.GetSelectedRawValue();
          }
          throw new MailException(ErrorServerMessage, str1);
        }
      }
    }

    /// <summary>
    /// The root element name picks the branch: edmx parses metadata, feed fills entries and paging
    /// state, entry loads one entry, and error throws. Any other root leaves all state unchanged.
    /// </summary>
    private void ParseXml(string e)
    {
      this.xmlReader.Reset();
      this.xmlReader.SetValidate(false);
      this.xmlReader.SetBuildDom(true);
      this.xmlReader.ProcessText(e);
      this.xmlReader.SetXPath("/");

      string rootName = this.xmlReader.GetXElement();
      if (EqualsIgnoreCase(rootName, "edmx"))
      {
        this.ParseMetadata();
      }
      else
      {
        if (EqualsIgnoreCase(rootName, "feed"))
        {
          this.entries.Clear();
          this.skipToken = "";
          this.xmlReader.SetXPath("/feed");
          this.queryState.SetRoot(this.xmlReader.CurrentNode);
          // Each child of feed is classified through GetPrefix(): entry children become entries, a
          // link with rel next gives the skip token, and count gives totalCount.
          XPathNode current = this.xmlReader.CurrentNode.GetFirstChild();
          // num counts every child, not only entries, and is passed as the entry's position. With
          // children title, id, entry, entry, the entries get 2 and 3 but the source paths
          // entry[1] and entry[2].
          int num = 0;
          for (; current != null; current = current.GetNextSibling())
          {
            if (EqualsIgnoreCase("entry", current.GetPrefix()))
            {
              AtomEntry2 entry = new AtomEntry2(current, this.xmlReader.CurrentNode, num, "", "/feed/entry[" + (this.entries.Count() + 1) + "]");
              this.entries.Add((object) entry);
              this.FireEntryEvent(entry);
            }
            else
            {
              if (EqualsIgnoreCase("link", current.GetPrefix()) && current.HasAttribute("rel", "next"))
              {
                for (int i1 = 0; i1 < current.Attributes.Count(); i1++)
                {
                  PrefixedAttribute attribute = (PrefixedAttribute) current.Attributes.GetItem(i1);
                  if (EqualsIgnoreCase(attribute.GetLocalName(), "href"))
                  {
                    string str = attribute.GetValue();
                    int num1 = str.IndexOf("$skiptoken=", System.StringComparison.Ordinal);
                    if (num1 < 0)
                    {
                      break;
                    }
                    int startIndex = num1 + "$skiptoken=".Length;
                    this.skipToken = CodecUtilities.SubstringRange(str, startIndex, str.Length);
                    break;
                  }
                }
              }
              else
              {
                if (EqualsIgnoreCase("count", current.GetPrefix()))
                {
                  // A count that fails to parse sets totalCount to 0, and the XPath is moved back
                  // to /feed so later reads start from the feed again.
                  try
                  {
                    this.xmlReader.SetXPath("/feed/count");
                    this.totalCount = CodecUtilities.ParseTrimmedInt(this.xmlReader.GetXText());
                  }
                  catch (System.Exception)
                  {
                    this.totalCount = 0;
                  }
                  this.xmlReader.SetXPath("/feed");
                }
              }
            }
            num++;
          }
          // With no entry children this still runs; resourcePath then comes from emptyEntry's edit
          // link.
          this.SelectEntry(0);
        }
        else
        {
          if (EqualsIgnoreCase(rootName, "entry"))
          {
            this.entries.Clear();
            this.xmlReader.SetXPath("/entry");
            AtomEntry2 entry = new AtomEntry2(this.xmlReader.CurrentNode, this.xmlReader.CurrentNode, 0, "", "/entry");
            // The etag attribute is preferred; when it is blank, the ETag response header is used
            // instead.
            string str = this.xmlReader.GetAttribute("etag");
            if (IsBlank(str))
            {
              str = this.GetEtagHeader();
            }
            if (!IsBlank(str))
            {
              entry.SetEtag(str);
            }
            this.entries.Add((object) entry);
            this.FireEntryEvent(entry);
            this.SelectEntry(0);
          }
          else
          {
            if (EqualsIgnoreCase(rootName, "error"))
            {
              string str = "";
              if (this.xmlReader.TrySetXPath("/error/code") && !IsBlank(this.xmlReader.GetXText())) 
              {
                str += "Code: " + this.xmlReader.GetXText();
              }              
              if (this.xmlReader.TrySetXPath("/error/message") && !IsBlank(this.xmlReader.GetXText()))
              {
                if (!IsBlank(str))
                {
                  str += ", ";
                }
                str += "Message: " + this.xmlReader.GetXText();
              }
              throw new MailException(ErrorServerMessage, str);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the argument of the first response header named etag, ignoring case, or "" when
    /// there is none.
    /// </summary>
    private string GetEtagHeader()
    {
      for (int i = 0; i < this.responseHeaders.Count(); i++) 
      {
        FtpCommand header = (FtpCommand) this.responseHeaders.GetItem(i);
        if (EqualsIgnoreCase(header.GetCommand(), "etag"))
        {
          return header.GetArgument();
        }
      }
      return "";
    }

    /// <summary>
    /// Returns VersionV4 only for the newer edmx namespace together with Version "4.0"; every other
    /// pairing is treated as VersionV3.
    /// </summary>
    private static int DetectSchemaVersion(string e, string o)
    {
      if (e.Equals("http://docs.oasis-open.org/odata/ns/edmx") && o.Equals("4.0"))
      {
        return 2;
      }
      return 1;
    }
    
    /// <summary>
    /// Walks each Schema under DataServices by 1-based index until one is missing, sorting its
    /// children into entity sets, entity types, complex types and, for older schemas, associations.
    /// Older schemas then have their navigation properties filled in from the associations. Any
    /// lookup failure throws and leaves the lists partly filled. The final SetEntitySetIndex(0)
    /// throws ErrorIndexOutOfRange when no entity set was found.
    /// </summary>
    private void ParseMetadata()
    {
      this.entitySets.Clear();
      this.entityTypes.Clear();
      this.complexTypes.Clear();
      Support.ObjectList associations = new Support.ObjectList();
      this.entitySetIndex = this.entityPropertyIndex = this.complexTypeIndex = this.navigationPropertyIndex = this.complexPropertyIndex = 0;
      this.xmlReader.SetXPath("/Edmx");
      int schemaVersion = DetectSchemaVersion(this.xmlReader.GetXNamespace(), this.xmlReader.GetAttribute("Version"));
      this.xmlReader.SetXPath("/Edmx/DataServices");
      int schemaIndex = 1;
      while (this.xmlReader.SelectIfExists("/Edmx/DataServices/Schema[" + schemaIndex + "]")) 
      {
        string schemaNamespace = this.xmlReader.GetAttribute("Namespace");
        // The child count is read once, while positioned on the Schema element, because SetXPath
        // inside the loop moves the reader to a child.
        for (int i2 = this.xmlReader.GetXChildCount(), i3 = 1; i3 <= i2; i3++)
        {
          string childPath = "/Edmx/DataServices/Schema[" + schemaIndex + "]/[" + i3 + "]";
          this.xmlReader.SetXPath(childPath);
          if (EqualsIgnoreCase(this.xmlReader.GetXElement(), "EntityContainer"))
          {
            int i4 = 1;
            while (this.xmlReader.SelectIfExists(childPath + "/EntitySet[" + i4 + "]"))
            {
              // Each entity set is raised through OnEntityParsed as soon as it is read.
              EntitySet entitySet = new EntitySet(schemaNamespace, this.xmlReader, schemaVersion);
              this.OnEntityParsed(entitySet.Name());
              this.entitySets.Add((object) entitySet);
              i4++;
            }
          }
          else
          {
            if (EqualsIgnoreCase(this.xmlReader.GetXElement(), "EntityType"))
            {
              this.entityTypes.Add((object) new KeyedEntityType(schemaNamespace, this.xmlReader, schemaVersion));
            }
            else
            {
              if (EqualsIgnoreCase(this.xmlReader.GetXElement(), "ComplexType"))
              {
                this.complexTypes.Add((object) new EntityType(schemaNamespace, this.xmlReader, schemaVersion));
              }
              else
              {
                if (schemaVersion < 2)
                {
                  if (EqualsIgnoreCase(this.xmlReader.GetXElement(), "Association"))
                  {
                    associations.Add((object) new Association(schemaNamespace, this.xmlReader));
                  }
                }
              }
            }
          }
        }
        ++schemaIndex;
      }
      // Older schemas keep relationship details in Association elements. Each navigation
      // property's Relationship is resolved to one by qualified name, and its from and to roles to
      // that association's ends.
      if (schemaVersion < 2)
      { 
        for (int i = 0; i < this.entityTypes.Count(); i++)
        {
          KeyedEntityType entityType = (KeyedEntityType) this.entityTypes.GetItem(i);
          for (int i2 = 0; i2 < entityType.NavigationProperties().Count(); i2++)
          {
            Association2 navigation = (Association2) entityType.NavigationProperties().GetItem(i2);
            int i3 = this.FindByName(associations, navigation.Relationship(), true);
            if (i3 < 0)
            {
              throw new MailException(ErrorEntityNotFound, "Cannot find relationship: " + navigation.Relationship() + ".");
            }
            Association association = (Association) associations.GetItem(i3);
            navigation.SetLongDescription(association.LongDescription());
            navigation.SetSummary(association.Summary());
            AssociationEnd fromEnd = association.FindEnd(navigation.FromRole());
            if (fromEnd == null)
            {
              throw new MailException(ErrorEntityNotFound, "Cannot find from role: " + navigation.FromRole() + ".");
            }
            navigation.SetFromRoleType(fromEnd.LongDescription());
            navigation.SetToRoleType(fromEnd.TypeName());
            navigation.SetFromMultiplicity(fromEnd.Multiplicity());
            navigation.SetToRoleLabel(fromEnd.Summary());
            // A delete action of 0 counts as unset; since the to end is applied after the from
            // end, its nonzero value wins when both are set.
            if (fromEnd.DeleteAction() != 0)
            {
              navigation.SetDeleteAction(fromEnd.DeleteAction());
            }
            AssociationEnd toEnd = association.FindEnd(navigation.ToRole());
            if (toEnd == null)
            {
              throw new MailException(ErrorEntityNotFound, "Cannot find to role: " + navigation.ToRole() + ".");
            }
            navigation.SetFromRoleLabel(toEnd.LongDescription());
            navigation.SetFromRoleName(toEnd.TypeName());
            navigation.SetToMultiplicity(toEnd.Multiplicity());
            navigation.SetToRoleName(toEnd.Summary());
            if (toEnd.DeleteAction() != 0)
            {
              navigation.SetDeleteAction(toEnd.DeleteAction());
            }
          }
        }
      }
      this.SetEntitySetIndex(0);
    }

    /// <summary>
    /// Returns the first index whose name matches, ignoring case, or -1 for a blank name or no
    /// match. With a set to true, names are compared qualified as OwnerName + "." + Name.
    /// </summary>
    private int FindByName(Support.ObjectList e, string o, bool a)
    {
      if (IsBlank(o))
      {
        return -1;
      }
      for (int i = 0; i < e.Count(); i++)
      {
        SchemaItem item = (SchemaItem) e.GetItem(i);
        if (EqualsIgnoreCase(o, (a ? item.OwnerName() + "." : "") + item.Name()))
        {
          return i;
        }
      }
      return -1;
    }

    //parse the xPath to get the Entry
    private AtomEntry2 FindEntryByPath(string e)
    {
      // Works on a lowercased copy and looks for an indexed entry, "entry[" for Atom or
      // "/json/value/[" for JSON. It reads the 1-based number between that bracket and the first
      // "]/". For "/feed/entry[2]/content/properties/Name" the text is "2", giving entries[1].
      // Non-numeric text, an out-of-range number, or an index with no "]/" after it gives null.
      if (IsBlank(e))
      { 
        return null;
      }
      else
      {
        string str1 = e.ToLower(System.Globalization.CultureInfo.InvariantCulture);
        bool b = false;
        int num1 = str1.IndexOf("entry[", System.StringComparison.Ordinal);
        if (num1 < 0)
        {
          num1 = str1.IndexOf("/json/value/[", System.StringComparison.Ordinal);
          b = true;
        }
        else
        {
          b = false;
        }
        if (num1 >= 0)
        {
          int num2 = str1.IndexOf("]/", System.StringComparison.Ordinal);
          if (num2 != -1)
          {
            string str2;
            if (!b)
            {
              str2 = CodecUtilities.SubstringRange(str1, num1 + 6, num2);
            }
            else
            {
              str2 = CodecUtilities.SubstringRange(str1, num1 + 13, num2);
            }
            int index = 0;
            try
            {
              index = int.Parse(str2);
            }
            catch (System.Exception)
            {
              return null;
            }
            if (b && index > 0 && index <= this.GetEntryCount())
            {
              return (AtomEntry2) this.entries.GetItem(index - 1);
            }
            else if (!b && index > 0 && index <= this.GetEntryCount())
            {
              return (AtomEntry2) this.entries.GetItem(index - 1);
            }
            else
            {
              return null;
            }
          }
        }
        else
        {
          // Paths with no index but containing "entry/" or "json/" refer to the first entry, or to
          // emptyEntry when none is loaded.
          bool succeeded1 = str1.IndexOf("entry/", System.StringComparison.Ordinal) >= 0;
          bool succeeded2 = str1.IndexOf("json/", System.StringComparison.Ordinal) >= 0;
          if (succeeded1 || succeeded2)
          {
            if (this.GetEntryCount() > 0)
            {
              return (AtomEntry2) this.entries.GetItem(0);
            }
            else
            {
              return this.emptyEntry;
            }
          }
          if (e[0] != '/') //a relative path such as "content/properties/..." belongs to the current entry
          {
            return this.GetCurrentEntry();
          }
        }
      }

      return null;
    }

    //parse the xPath to get the path of the property
    private string GetPropertyPath(string e, AtomEntry2 o)
    {
      if (IsBlank(e))
      {
        return "";
      }

      if (o != null && o.IsAtomSource())
      {
        int num1 = e.IndexOf("entry[", System.StringComparison.Ordinal);
        if (num1 >= 0)
        {
          int startIndex = e.IndexOf("]/", num1, System.StringComparison.Ordinal) + 2;
          return CodecUtilities.SubstringFrom(e, startIndex);
        }
        else
        {
          bool succeeded1 = e.IndexOf("entry/", System.StringComparison.Ordinal) >= 0;
          if (succeeded1)
          {
            // Drops the first six characters, the length of "entry/", as though the path starts
            // with it.
            return CodecUtilities.SubstringFrom(e, 6);
          }
          else
          {
            bool succeeded2 = e.IndexOf("json/value/[", System.StringComparison.Ordinal) >= 0;
            if (succeeded2)
            {
              int num2 = e.IndexOf("]/", 12, System.StringComparison.Ordinal);
              if (num2 < 0)
              {
                return "";
              }
              else
              {
                return CodecUtilities.SubstringFrom(e, num2 + 2);
              }
            }
            if (e.IndexOf("json/", System.StringComparison.Ordinal) >= 0)
            {
              // Drops the first five characters, the length of "json/", as though the path starts
              // with it.
              return CodecUtilities.SubstringFrom(e, 5);
            }
            else
            {
            return  e; 
            }
          }
        }
      }

      int num = e.IndexOf("properties/", System.StringComparison.Ordinal);
      if (num >= 0)
      {
        if (e.IndexOf("content/properties/", System.StringComparison.Ordinal) >= 0)
        {
          num = e.IndexOf("content/properties/", System.StringComparison.Ordinal);
        }
        return CodecUtilities.SubstringFrom(e, num);
      }

      string str1 = null;
      if (o != null && o.GetProperties().Count() != 0)
      {
        str1 = ((EntityProperty) o.GetProperties().GetItem(0)).SourcePath();
      }
      if (str1 != null)
      {
        int num1 = str1.IndexOf("properties/", System.StringComparison.Ordinal);
        // 11 is the length of "properties/", so the kept prefix ends just after it.
        string path = CodecUtilities.SubstringRange(str1, 0, num1 + 11) + e;
        return this.GetPropertyPath(path, o);
      }

      //property not found, no entry found, or not in entry.
      return "";
    }

    /// <summary>
    /// Maps a version header value by its prefix: "4.0" to VersionV4, "3.0" to VersionV3,
    /// Http20Version or Http10Version to VersionV2, and "auto" to VersionAuto. Unrecognised values
    /// keep the current version, and a log entry is raised only when the value actually changes.
    /// </summary>
    void UpdateVersionFromHeader(string e)
    {
      if(!CodecUtilities.IsNullOrEmpty(e))
      {
        int version = this.effectiveVersion;

        if(e.StartsWith("4.0", System.StringComparison.Ordinal))
        {
          version = 0x02;
        }
        else
        {
          if(e.StartsWith("3.0", System.StringComparison.Ordinal))
          {
            version = 0x01;
          }
          else
          {
            if(e.StartsWith(Asn1Codec.DataServiceClient.Http20Version, System.StringComparison.Ordinal))
            {
              version = 0x00;
            }
            else
            {
              if(e.StartsWith(Asn1Codec.DataServiceClient.Http10Version, System.StringComparison.Ordinal))
              {
                version = 0x00;
              }
              else
              {
                if(CodecUtilities.EqualsIgnoreCase(e, "auto"))
                {
                  version = 0x00000003;
                }
              }
            }
          }
        }

        if(version != this.effectiveVersion)
        {
          this.RaiseLog(1, "Changing OData Version to " + e, Asn1Codec.DataServiceClient.LogTypeInfo);
          this.effectiveVersion = version;
        }
      }
    }

    /// <summary>
    /// Picks the Accept list from effectiveVersion and requestFormat. Below VersionV4, or with
    /// format 1, it asks for Atom/XML; VersionV4 with format 0 asks for full-metadata JSON.
    /// VersionAuto with format 0 asks for verbose JSON, and other combinations leave the Accept
    /// list as it was.
    /// </summary>
    private void SetAcceptHeader()
    {
      if (this.effectiveVersion < 2 || this.requestFormat == 1)
      {
        this.SetAcceptTypes("application/atom+xml,application/atomsvc+xml,application/xml");
      }
      else
      {
        if (this.effectiveVersion == 2 && this.requestFormat == 0)
        {
          this.SetAcceptTypes("application/json;odata.metadata=full");
        }
        else
        {
          if (this.requestFormat == 0)
          {
            this.SetAcceptTypes("application/json;odata=verbose");
          }
        }
      }
    }

    /// <summary>
    /// Adds the version headers for effectiveVersion; VersionAuto sends both the newer and the
    /// older maximum-version headers. Each header is skipped when a header of that name is already
    /// present.
    /// </summary>
    private void AddVersionHeaders()
    {
      switch (this.effectiveVersion)
      {
        case 0x02:
          {
            this.AddHeaderIfMissing("OData-MaxVersion", "4.0");
          }
          break;
        case 0x01:
          {
            this.AddHeaderIfMissing("MinDataServiceVersion", "3.0");
            this.AddHeaderIfMissing("MaxDataServiceVersion", "3.0");
          }
          break;
        case 0x00:
          {
            this.AddHeaderIfMissing("MinDataServiceVersion", Asn1Codec.DataServiceClient.Http20Version);
            this.AddHeaderIfMissing("MaxDataServiceVersion", Asn1Codec.DataServiceClient.Http20Version);
          }
          break;
        default:
          {
            this.AddHeaderIfMissing("OData-MaxVersion", "4.0");
            this.AddHeaderIfMissing("MaxDataServiceVersion", "3.0");
          }
          break;
      }
    }

    /// <summary>
    /// The header is put in front of the base headers, which SendRequest clears after the request.
    /// </summary>
    private void AddHeaderIfMissing(string e, string o)
    {
      if (!this.HasHeader(e))
      {
        string str1 = e + ": " + o + Asn1Codec.DataServiceClient.LineBreak + base.GetOtherHeaders();
        base.SetOtherHeaders(str1);
      }
    }
    
    /// <summary>
    /// JSON bodies are sent only under VersionV4 with format 0; every other combination sends Atom.
    /// </summary>
    private bool UsesJson()
    {
      return (this.effectiveVersion == 0x02 && this.requestFormat == 0);
    }

    //add entity to server
    public void AddEntry()
    {
      if (this.effectiveVersion == 0x00000003)
      {
        this.FetchMetadata();
      }

      AtomEntry2 entry = this.GetCurrentEntry();
      string str1 = this.serviceRootUri;
      str1 = this.AppendPath(str1, this.resourcePath, this.IsEncodeResourcePath());
      str1 = this.AppendQuery(str1, this.customQueryString);
      this.SetAcceptHeader();
      this.AddVersionHeaders();
      if (this.UsesJson())
      {
        this.SetContentType("application/json");
        this.SendRequest(2, str1, entry.SerializeToJson());
      }
      else
      {
        this.SetContentType("application/atom+xml");
        this.SendRequest(2, str1, entry.SerializeToAtom(this.xmlReader.GetNamespaces(), false, this.effectiveVersion));
      }
    }

    //makes OData request to server using the given HTTP method
    public void ExecuteRequest(string e, string o, string a)
    {
      if (IsBlank(e))
      {
        e = "GET";
      }
      e = e.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
      int action = 1;
      if (EqualsIgnoreCase(e, "GET"))
      {
        action = 1;
      }
      else
      {
        if (EqualsIgnoreCase(e, "DELETE"))
        {
          action = 6;
        }
        else
        {
          if (EqualsIgnoreCase(e, "HEAD"))
          {
           action = 3;
          }
          else
          {
            if (EqualsIgnoreCase(e, "POST"))
            {
              action = 2;
            }
            else
            {
              if (EqualsIgnoreCase(e, "PUT"))
              {
                action = 5;
              }
              else
              {
                if (EqualsIgnoreCase(e, "MERGE"))
                {
                  this.SetHttpMethod(e);
                  action = 5;
                }
                else
                {
                  this.SetHttpMethod(e);
                }
              }
            }
          }
        }
      }
      try
      {
        this.SendTextRequest(action, o, a);
      }
      finally
      {
        // A method name override set above applies to this request only.
        if (EqualsIgnoreCase(e, "MERGE") || (action == 1 && !EqualsIgnoreCase(e, "GET")))
        {
          this.SetHttpMethod("");
        }
      }
    }

    //delete entity from server
    public void DeleteEntry()
    {
      if (!IsBlank(this.GetCurrentEntryEtag()) && !this.HasHeader("If-Match"))
      {
        base.SetOtherHeaders("If-Match:" + this.GetCurrentEntryEtag() + Asn1Codec.DataServiceClient.LineBreak + base.GetOtherHeaders());
      }

      string str1 = this.serviceRootUri;
      str1 = this.AppendPath(str1, this.resourcePath, this.IsEncodeResourcePath());
      str1 = this.AppendQuery(str1, this.customQueryString);
      this.SendTextRequest(6, str1, "");
      if (this.entryIndex < this.entries.Count())
      {
        this.entries.RemoveAt(this.entryIndex);
      }
      if (this.entryIndex >= this.entries.Count())
      {
          this.SetEntryIndex(this.entries.Count() - 1);
      }
    }

    /// <summary>
    /// Searches both header sets, ignoring case, for the name as a substring, so the name also
    /// counts when it occurs inside another header's text.
    /// </summary>
    private bool HasHeader(string e)
    {
      string str = base.GetOtherHeaders() + this.otherHeaders;
      if (IsBlank(str))
      {
        return false;
      }

      str = str.ToLower(System.Globalization.CultureInfo.InvariantCulture);
      return (str.IndexOf(e.ToLower(System.Globalization.CultureInfo.InvariantCulture), System.StringComparison.Ordinal) >= 0);
    }
    
    //Get a property's value from entry's XML using XPath
    public string GetValueByPath(string e)
    {
      AtomEntry2 a = this.FindEntryByPath(e);
      string propertyPath = this.GetPropertyPath(e, a);
      if (a != null && !IsBlank(propertyPath))
      {
        return a.GetValue(propertyPath);
      }
      else
      {
        throw new MailException(207, "Invalid xPath, please check if xPath is correct."); 
      }
    }

    //Set a property's value in Atom's XML using XPath
    public void SetValueByPath(string e, string o)
    {
      AtomEntry2 a = this.FindEntryByPath(e);
      string propertyPath = this.GetPropertyPath(e, a);
      if (a != null && !IsBlank(propertyPath))
      {
        a.SetValue(propertyPath, o);
      }
      else
      {
        throw new MailException(207, "Invalid xPath, please check if xPath is correct."); 
      }
    }

    //Get the metadata of entity from Server
    public void FetchMetadata()
    {   
      if (IsBlank(this.serviceRootUri))
      {
        throw new MailException(ErrorRootUriNotSet, "The ServiceRootURI must be set before get schema.");
      }

      string str1 = this.serviceRootUri;
      if (str1.IndexOf("$metadata", System.StringComparison.Ordinal) < 0) 
      {
        str1 = this.AppendPath(str1, "$metadata", false);
      }

      this.SendTextRequest(1, str1, "");
    }

    //Make an HTTP request to query the entries of the resource.
    public void ExecuteQuery()
    {
      string str1;
      if (IsBlank(this.serviceRootUri))
      { 
        throw new MailException(ErrorRootUriNotSet, "The ServiceRootURI must be set before do action.");
      }
      str1 = this.serviceRootUri;

      str1 = this.AppendPath(str1, this.resourcePath, this.IsEncodeResourcePath());
      str1 = this.AppendQuery(str1, this.customQueryString);
      if (!IsBlank(this.filterExpression))
      { 
        str1 = this.AppendQuery(str1, "$filter=" + GetEncodedQuery(this.filterExpression,true));
      }
      if (!IsBlank(this.orderByExpression))
      {
        str1 = this.AppendQuery(str1, "$orderby=" + GetEncodedQuery(this.orderByExpression,true));
      }
      if (!IsBlank(this.selectExpression))
      {
        str1 = this.AppendQuery(str1, "$select=" + GetEncodedQuery(this.selectExpression,true));
      }
      if (!IsBlank(this.skipCount))
      {
        str1 = this.AppendQuery(str1, "$skip=" + GetEncodedQuery(this.skipCount,true));
      }
      if (!IsBlank(this.topCount))
      {
        str1 = this.AppendQuery(str1, "$top=" + GetEncodedQuery(this.topCount,true));
      }
      if (!IsBlank(this.skipToken))
      {
        str1 = this.AppendQuery(str1, "$skiptoken=" + GetEncodedQuery(this.skipToken, true));
      }

      this.SetAcceptHeader();
      this.AddVersionHeaders();

      this.SendTextRequest(1, str1, "");
    }    
    
    public override void Reset()
    {
      this.ResetState();
    }

    //Select an entity from the service schema. 
    public void SetEntitySetByName(string e)
    {
      int i = this.FindByName(this.entitySets, e, false);
      if (i < 0)  
      {
        throw new MailException(ErrorIndexOutOfRange, "Could not find schema entity: " + e + ".");
      }
      this.SetEntitySetIndex(i);
    }

    //Select a property from the entity
    public void SetEntityPropertyByName(string e)
    {
      KeyedEntityType entityType = this.GetCurrentEntityType();
      if (entityType == null)  
      {
        throw new MailException(ErrorIndexOutOfRange, "Could not find schema property: " + e + ".");
      }

      int i = this.FindByName(entityType.Properties(), e, false);
      if (i < 0) 
      {
        throw new MailException(ErrorIndexOutOfRange, "Could not find schema property: " + e + ".");
      }
      this.SetEntityPropertyIndex(i);
    }

    //Select a complex type from the service schema.
    public void SetComplexTypeByName(string e)
    {
      int i = this.FindByName(this.complexTypes, e, false);
      if (i < 0)         
      {
        throw new MailException(ErrorIndexOutOfRange, "Could not find schema complex type: " + e + ".");
      }
    
      this.complexTypeIndex = i;
      this.SetComplexPropertyIndex(0);
    }
    
    //update the entry on the server
    public void UpdateEntry()
    {
      AtomEntry2 entry = this.GetCurrentEntry();
      if (!IsBlank(this.GetCurrentEntryEtag()) && !this.HasHeader("If-Match"))
      {
        base.SetOtherHeaders("If-Match:" + this.GetCurrentEntryEtag() + Asn1Codec.DataServiceClient.LineBreak + base.GetOtherHeaders());
      }

      string str1 = this.serviceRootUri;
      str1 = this.AppendPath(str1, this.resourcePath, this.IsEncodeResourcePath());
      str1 = this.AppendQuery(str1, this.customQueryString);
      this.SetAcceptHeader();
      this.AddVersionHeaders();
      if (this.UsesJson())
      {
        this.SetContentType("application/json");
        this.SendRequest(5, str1, entry.SerializeToJson());
      }
      else
      {
        this.SetContentType("application/atom+xml");
        this.SendRequest(5, str1, entry.SerializeToAtom(this.xmlReader.GetNamespaces(), false, this.effectiveVersion));
      }
    }

    /// <summary>
    /// Prefix that SendRequest skips before decoding a response.
    /// </summary>
    private static byte[] Utf8Bom = new byte[]
    { 239, 187, 191 };


    //update a single property of the entry on the server
    public void UpdateProperty(string e, string o)
    {
      byte[] bytes;
      bool isAtomProperty = true;
      string method = "";

      if (this.effectiveVersion == 0x03)
      {
        this.FetchMetadata();
      }

      if (this.UsesJson())
      {
        int num;
        if (this.jsonParser.TrySelectNode(e))
        {
          num = this.jsonParser.GetCurrentDepth();
        }
        else
        {
          // A path not found in the JSON document is written at depth 2 and marked as not present,
          // so the local copy is not updated afterwards.
          num = 2;
          isAtomProperty = false;
        }

        string str1 = this.GetCurrentEntryTypeName();
        // The type name gets a leading "#" when it lacks one: "NS.Product" becomes "#NS.Product",
        // while "#NS.Product" stays as it is.
        if (!CodecUtilities.IsNullOrEmpty(str1) && str1[0] != '#')
        {
          str1 = "#" + str1;
        }

        Support.ObjectList values = new Support.ObjectList();
        if (!CodecUtilities.IsNullOrEmpty(str1))
        {
          values.Add((object) new NamedValue("@odata.type", str1, 2));
        }

        values.Add((object) new NamedValue(e, o, num));
      
        JsonWriter writer = new JsonWriter();

        bytes = writer.SerializeProperties(values);
        method = "PATCH";
        this.SetContentType("application/json");
      }
      else
      {
        this.xmlReader.SetXPath(e);
        XPathNode node = this.xmlReader.SelectedNode;
        XmlStreamWriter writer = new XmlStreamWriter(null, RuntimeContext);
        writer.SetIndentChars(" ");
        writer.WriteXmlDeclaration(Asn1Codec.DataServiceClient.Http10Version, true, true);
        // The element keeps its prefix and local name, takes every namespace declaration of the
        // document plus the node's own attributes, and holds the new value as its only text.
        writer.WriteStartElement(node.GetPrefix(), node.GetLocalName());

        for (int i2 = 0; i2 < this.xmlReader.GetNamespaces().Count(); i2++)
        {
          NamespaceNode ns = (NamespaceNode) this.xmlReader.GetNamespaces().GetItem(i2);
          string str1 = "xmlns";
          if(!IsBlank(ns.GetPrefix()))
          {
            str1 = str1 + ":" + ns.GetPrefix();
          }            
          writer.WriteAttributeString(str1, "", ns.GetNamespaceUri());
        }

        for (int i3 = 0; i3 < node.Attributes.Count(); i3++)
        {
          PrefixedAttribute attribute = (PrefixedAttribute) node.Attributes.GetItem(i3);
          string base1 = attribute.GetPrefix();
          if (!IsBlank(base1))
          {
            base1 = base1 + ":";
          }

          base1 = base1 + attribute.GetLocalName();
          writer.WriteAttributeString(base1, attribute.GetNamespaceUri(), attribute.GetValue());
        }
        writer.WriteString(o);
        writer.WriteEndElement();
        bytes = writer.GetOutputBytes();
        this.SetContentType("application/xml");
      }

      if (!IsBlank(this.GetCurrentEntryEtag()) && !this.HasHeader("If-Match"))
      {
        base.SetOtherHeaders("If-Match:" + this.GetCurrentEntryEtag() + Asn1Codec.DataServiceClient.LineBreak + base.GetOtherHeaders());
      }
      string url = this.serviceRootUri;
      url = this.AppendPath(url, this.resourcePath, this.IsEncodeResourcePath());
      url = this.AppendQuery(url, this.customQueryString);
      if (!CodecUtilities.IsNullOrEmpty(method))
      {
        this.SetHttpMethod(method);
      }
      // The override is cleared even when the request throws, so a later request does not inherit
      // PATCH.
      try
      {
        this.SendRequest(5, url, bytes);
      }
      finally
      {
        if (!CodecUtilities.IsNullOrEmpty(method))
        {
          this.SetHttpMethod("");
        }
      }
      if (isAtomProperty)
      {
        // SetValueByPath throws code 207 when the path does not map to a loaded entry, even though
        // the server update already succeeded.
        this.SetValueByPath(e, o);
      }
      string epTag = this.GetEtagHeader();
      if (!IsBlank(epTag))
      {
        this.SetCurrentEntryEtag(epTag);
      }
    }

    //check whether the XPath exists in the parsed document
    public bool HasXmlPath(string e)
    {
      return this.xmlReader.HasXPath(e);
    }
      
    //Get/Set property value.
    protected internal override string ApplyOption(PropertyRequest e) 
    {
      if (e.Matches("TransferredHeaders"))
      {
        if (e.IsQuery())
        {
          return this.GetTransferredHeaders();
        }
      }
      else
      {
        if (e.Matches("ReadFile") || e.Matches("ReadJSONFile"))
        {
          // Reads the whole file into a buffer and parses it as if it were a response body: XML
          // for ReadFile, and JSON with an empty content type for ReadJSONFile.
          if (!e.IsQuery())
          {
            ByteBuffer buffer1 = new ByteBuffer();

            Support.StreamAdapter stream = null;
            try
            {
              stream = Support.StreamAdapter.FromStream(new Support.BufferedReadStream(Support.StreamAdapter.ToStream(new Support.FileReadStream(e.GetValue()))));
              byte[] buffer = new byte[ReadBufferSize];
              int num = 0;
              while ((num = stream.Read(buffer, 0, buffer.Length)) > 0)
              {
                buffer1.Append(buffer, 0, num);
              }
            }
            catch (System.IO.IOException)
            {
              // Read failures become ErrorFileRead, while failures while closing the stream are
              // ignored.
              throw new MailException(ErrorFileRead, "Can't read file \"" + e.GetValue() + "\".");
            }
            finally
            {
              if (stream != null) 
              {
                try
                {
                  stream.Close();
                }
                catch (System.IO.IOException)
                {
                  //do nothing
                }
              }
            }

            if(e.Matches("ReadJSONFile"))
            {
              this.ParseJson(buffer1.GetText(), "");
            }
            else
            {
              this.ParseXml(buffer1.GetText());
            }
            return "";
          }
        }
        if (e.Matches("NameAndEmailFormat"))
        {
          if (e.IsQuery())
          {
            return this.GetNameAndEmailFormat().ToString() ?? "";
          }
          this.SetNameAndEmailFormat(e.GetInt());
        }
        else
        {
          if (e.Matches("GenerateEntryXML") && e.IsQuery())
          {
            // Returns the current entry serialized to Atom with the true flag set, so the text can
            // be checked without sending it.
            return CodecUtilities.DecodeUtf8Bytes(this.GetCurrentEntry().SerializeToAtom(this.xmlReader.GetNamespaces(), true, this.effectiveVersion));
          }
          if (e.Matches("EncodeResourcePath"))
          {
            if (e.IsQuery())
            {
              return this.IsEncodeResourcePath().ToString() ?? "";
            }
            this.SetEncodeResourcePath(e.GetBool());
          }
          else
          {
            if (e.Matches("RequestFormat"))
            {
              if (e.IsQuery())
              {
                return this.requestFormat.ToString() ?? "";
              }
              this.requestFormat = e.GetInt();
            }
            else
            {
              return  base.ApplyOption(e);
            }
          }
        }
      }
      return "";
    }

    //Fires when an entity set is found in the metadata.
    public virtual void OnEntityParsed(string e)
    {
      if (this.events != null)
      {
        this.events.FireEntity(e);
      }
    }

    //Fires for each entry
    private void FireEntryEvent(AtomEntry2 e)
    {
      this.OnEntryParsed(e.GetId(), e.GetTitle(), e.GetSummary(), e.GetEtag());
    }

    public virtual void OnEntryParsed(string e, string o, string a, string a1)
    {
      if (this.events != null)
      {
        this.events.FireEntry(e, o, a, a1);
      }
    }

    //Fires for each property of the selected entity type
    public virtual void OnPropertyParsed(string e, string o, bool a)
    {
      if (this.events != null)
      {
        this.events.FireProperty(e, o, a);
      }
    }
    
    /// <summary>
    /// Forwards only to the event sink; RaiseDisconnected below calls the base class first.
    /// </summary>
    public override void RaiseConnected(int e, string o)
    {
      if(this.events != null)
      {
        this.events.FireConnected(e, o);
      }
    }
    
    public override void RaiseDisconnected(int e, string o)
    {
      base.RaiseDisconnected(e, o);
      if(this.events != null) 
      {
        this.events.FireDisconnected(e, o);
      }
    }
    
    //Fires for every HTTP Header sent by the server.
    public override void FireHeader(string k, string v)
    {
      if (CodecUtilities.EqualsIgnoreCase(k, "OData-Version") || CodecUtilities.EqualsIgnoreCase(k, "DataServiceVersion")) 
      {
        this.UpdateVersionFromHeader(v);
      }

      if(this.events != null)
      {
        this.events.FireHeader(k, v);
      }
    }

    //Fires when a cookie is received in the response.
    public override void FireSetCookie(string e, string o, string a, string a1, string a2, bool a3)
    {
      if(this.events != null)
      {
        this.events.FireSetCookie(e, o, a, a1, a2, a3);
      }
    }
    
    //Fires when the response transfer starts.
    public override void OnProgress(int direction)
    {
      if (direction == 0x00000001 && this.events != null)
      {
        this.events.FireStartTransfer(direction);
      }
    }

    //Fires multiple times during the response.
    public override void RaiseTransfer(int direction, long e, int a, byte[] a1)
    {
      if(direction == 0x00000001 && this.events != null)
      {
        this.events.FireTransfer(direction, e, a, a1);
      }
    }

    //Fires after the response has been fully received.
    public override void OnFinished(int e)
    {
      if (e == 0x00000001 && this.events != null) 
      {
        this.events.FireEndTransfer(e);
      }
    }

    //Fires when an exception occurs during message processing.
    public override void OnError(int e, string o)
    {
      if(this.events != null)
      {
        this.events.FireError(e, o);
      }
    }

    //Fires throughout an operation to indicate the current status.
    public override void FireStatus(string e, int o, string a)
    {
      if(this.events != null)
      {
        this.events.FireStatus(e, o, a);
      }
    }

    //Fires once for each log message
    public override void RaiseLog(int e, string o, string a)
    {
      if(this.events != null)
      {
        this.events.FireLog(e, o, a);
      }
    }
  }
}
