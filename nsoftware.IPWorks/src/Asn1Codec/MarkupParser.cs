/*
 * An HTTP client that, after each GET, POST or PUT, parses the response body as XML or JSON by its
 * content type, or else raises the characters event with the decoded text. useXmlParser records
 * which parser handled the last body, and most query methods answer from that parser, returning
 * empty strings or lists where the JSON side has no counterpart. Transfer and parse events reach
 * the owner only if it implements IXmlHttpEvents. Both parsers share this client's SyncRoot.
 */
using System;
using System.IO;

using Asn1Codec.Support;

namespace Asn1Codec {
	internal class MarkupParser : HttpRequestClient2, IFileCommands, IPathOperations
	{
	protected internal const int OptionNone = 0;
	protected internal const int OptionSkipWhitespace = 1;
	protected internal const int OptionKeepWhitespace = 2;
	protected internal const int OptionFullText = 3;
	protected internal LenientXmlReader xmlParser;
	private JsonDomParser jsonParser;
	private IXmlHttpEvents events= null;
	/// <summary>
	/// Used as a path, not fetched. If it is non-empty and the active parser reports it (PathExists
	/// for JSON, _aYB for XML), parsing ends by selecting it and throwing a code-0 MailException
	/// that carries its value.
	/// </summary>
	private string schemaUrl;
	/// <summary>
	/// Ranges from 0 to 3. The JSON parser gets it unchanged as its string mode; the XML parser
	/// gets 0 for values up to 1 and 1 for higher ones.
	/// </summary>
	private int stringProcessingOptions;
	protected internal bool useXmlParser = true;

	/// <summary>
	/// Both parsers must exist before Reset, because Reset clears them. A MailException from Reset
	/// is ignored, so construction still completes.
	/// </summary>
	public MarkupParser(object owner, object context) : base(owner, context) {
		if (owner is IXmlHttpEvents) { events = (IXmlHttpEvents)owner; }
		xmlParser = new LenientXmlReader(this, SyncRoot);
		jsonParser = new JsonDomParser(this, SyncRoot);
		try { Reset(); }
		catch (MailException) { } }

	/// <summary>
	/// Disposes both parsers before the base handles the interrupt.
	/// </summary>
	public override void HandleInterruptRequest(bool value) {
		if (xmlParser != null) { xmlParser.Dispose(); }
		if (jsonParser != null) { jsonParser.Dispose(); }
		base.HandleInterruptRequest(value); }

	/// <summary>
	/// Handles named settings. A query returns the current value as a string; otherwise the
	/// request's value is applied and "" is returned. Setting ParseJSON reparses the last
	/// transferred data as JSON, and unlisted names go to the base class.
	/// </summary>
	protected internal override string ApplyOption(PropertyRequest request) {
		if (request.Matches("From")) {
			if (request.IsQuery()) { return GetFromHeader() != null ? GetFromHeader() : ""; }
			SetFromHeader(request.GetValue());
		} else 
		if (request.Matches("CacheContent")) {
			if (request.IsQuery()) { return xmlParser._lVC().ToString() != null ? xmlParser._lVC().ToString() : ""; }
			xmlParser._hHc(request.GetBool());
		} else 
		if (request.Matches("ParseJSON")) {		
			if (!request.IsQuery()) { ParseJson(); }
		} else 
		if (request.Matches("AttachedFile")) {
			if (request.IsQuery()) { return GetFileName(); }
			SetFileName(request.GetValue());
		} else 
		if (request.Matches("StringProcessingOptions")) {
			if (request.IsQuery()) { return (GetStringProcessingOptions() + "") != null ? (GetStringProcessingOptions() + "") : ""; }
			SetStringProcessingOptions(request.GetInt());
		} else {
			return base.ApplyOption(request); }
		return "";
	}

	/// <summary>
	/// Restores defaults: transfer limit -1, empty schema path and post data, option 0, and content
	/// type text/xml. Base action 4 runs before the content type is set, and both parsers are
	/// cleared last.
	/// </summary>
	public override void Reset() {
		SetTransferredDataLimit(-1);
		schemaUrl = "";
		stringProcessingOptions = 0;
		SetPostData(EmptyBytes.NoBytes);
		base.ExecuteAction(4);
		SetContentType("text/xml");

		xmlParser._LMA();
		jsonParser.Reset(); }

	public override void Get(string url) { SendRequest(url, 1); }

	public override void Post(string url) { SendRequest(url, 2); }

	public override void Put(string url) { SendRequest(url, 5); }

	/// <summary>
	/// Runs the action, then parses whatever data arrived even if the action failed. The content
	/// type is searched case-sensitively for "xml" before "json", so "application/json" goes to
	/// ParseJson and "text/html" is decoded with the current charset and raised as characters. A
	/// request error wins and is thrown after parsing; a parse error is thrown only when the
	/// request succeeded.
	/// </summary>
	private void SendRequest(string url, int action) {
		MailException requestError = null;
		SetUrl(url);
		try { ExecuteAction(action); }
		catch (MailException actionError) { requestError = actionError; }
		try {
			if (GetResponseContentType().IndexOf("xml", StringComparison.Ordinal) >= 0) { ParseXml(); }
			else if (GetResponseContentType().IndexOf("json", StringComparison.Ordinal) >= 0) { ParseJson(); }
			else OnCharacters(CodecUtilities.DecodeBytesCharsetChecked(GetTransferredData(), CurrentCharset()));
		} catch (MailException parseError) {
			if (requestError == null) {
				throw parseError; } }
		if (requestError != null) { throw requestError; }
	}

	/// <summary>
	/// Clears the XML parser and then feeds it the transferred bytes decoded as UTF-8. Options 0
	/// and 1 give _GJb the value 0; options 2 and 3 give it 1.
	/// </summary>
	protected internal void ParseXml() {
		useXmlParser = true;
		xmlParser._LMA();
		xmlParser._GJb(stringProcessingOptions <= OptionSkipWhitespace ? 0 : 1);
		xmlParser.Process(CodecUtilities.DecodeUtf8Bytes(GetTransferredData()));
		if (schemaUrl.Length > 0 && xmlParser._aYB(schemaUrl)) {
			xmlParser.SetXPath(schemaUrl);
			throw new MailException(0, xmlParser.GetCurrentText()); } }

	/// <summary>
	/// Same flow for JSON: the parser is reset, given the option value as its string mode, and fed
	/// the UTF-8 text.
	/// </summary>
	private void ParseJson() {
		useXmlParser = false;
		jsonParser.Reset();
		jsonParser.SetStringMode(stringProcessingOptions);
		jsonParser.FeedText(CodecUtilities.DecodeUtf8Bytes(GetTransferredData()));
		if (schemaUrl.Length > 0 && jsonParser.PathExists(schemaUrl)) {
			jsonParser.ValidatePath(schemaUrl);
			throw new MailException(0, jsonParser.GetSelectedRawValue()); } }

	/// <summary>
	/// From here on, accessors branch on useXmlParser, so their results change meaning after
	/// ParseJson. For example, GetNodeName then returns the JSON parser's selected value.
	/// </summary>
	public string GetPathValue(string path) {
		if (!useXmlParser) { return ""; }
		return xmlParser._W1c(path); }

	public bool HasNode(string path) {
		if (!useXmlParser) { return jsonParser.PathExists(path); }
		return xmlParser._bS(path); }

	public bool HasNodeValue(string path) {
		if (!useXmlParser) { return jsonParser.TrySelectNode(path); }
		return xmlParser._EAA(path); }

	/// <summary>
	/// HasContent and SetStrict use the XML parser whatever was parsed last.
	/// </summary>
	public bool HasContent() { return xmlParser._SBc(); }

	public void SetStrict(bool value) { xmlParser._yK(value); }

	public bool HasMoreNodes() {
		if (!useXmlParser) { return jsonParser.GetBuildDom(); }
		return xmlParser._WT(); }

	/// <summary>
	/// Sets both parsers, so the value holds across a switch between XML and JSON.
	/// </summary>
	public void SetIgnoreWhitespace(bool value) {
		xmlParser.SetBuildDom(value);
		jsonParser.SetBuildDom(value); }

	public int GetStringProcessingOptions() { return stringProcessingOptions; }

	/// <summary>
	/// Rejects values outside 0–3 with error 202 and keeps the previous value.
	/// </summary>
	public void SetStringProcessingOptions(int value) {
		if (value < OptionNone || value > OptionFullText) {
			throw new MailException(202, "StringProcessingOptions may be set to 0, 1, 2, or 3."); }
		stringProcessingOptions = value; }

	public ObjectList GetNodes() {
		if (!useXmlParser) { return new ObjectList(); }
		return xmlParser._L8(); }

	/// <summary>
	/// After a JSON parse, builds one XPathNode per selected location, carrying only its name and
	/// its text; the other node fields are empty.
	/// </summary>
	public ObjectList GetEntries() {
		if (useXmlParser) { return xmlParser._mTC(); }
		ObjectList locations = jsonParser.GetSelectedLocation();
		ObjectList entries = new ObjectList();
		for (int i = 0; i < locations.GetCount(); i++) {
			PathNode p = (PathNode)locations.GetItem(i);
			XPathNode node = new XPathNode(null, "", p.GetName(), "", "", new ObjectList(), new ObjectList(), 0, 0);
			node.SetText(p.GetNameText());
			entries.Add(node); }
		return entries; }

	public string GetNodeName() {
		if (!useXmlParser) { return jsonParser.GetSelectedValue(); }
		return xmlParser._8g(); }

	public string GetCurrentText() {
		if (!useXmlParser) { return ""; }
		return xmlParser._Muc(); }

	public string GetTagName() {
		if (!useXmlParser) { return jsonParser.GetSelectedParentValue(); }
		return xmlParser._JY(); }

	public string GetElementText() {
		if (!useXmlParser) { return jsonParser.GetSelectedPath(); }
		return xmlParser._TnA(); }

	/// <summary>
	/// Selects path in the active parser. For JSON this goes through ValidatePath.
	/// </summary>
	public void SetValue(string path) {
		if (useXmlParser) { xmlParser.SetXPath(path); return; }
		jsonParser.ValidatePath(path); }
	
	public string GetTagValue() {
		if (!useXmlParser) { return ""; }
		return xmlParser._MQC(); }

	public string GetDocumentUri() {
		if (!useXmlParser) { return jsonParser.GetSelectedJson(); }
		return xmlParser._6E(); }

	public string GetErrorMessage() {
		if (!useXmlParser) { return jsonParser.GetSelectedRawValue(); }
		return xmlParser.GetCurrentText(); }

	public ObjectList GetAttributes() {
		if (!useXmlParser) { return new ObjectList(); }
		return xmlParser.GetAttributes(); }

	public string GetSchemaUrl() { return schemaUrl; }
	public void SetSchemaUrl(string value) { schemaUrl = value; }

	/// <summary>
	/// Every event override forwards only when events is set, that is, when the owner implements
	/// IXmlHttpEvents.
	/// </summary>
	public override void RaiseConnected(int code, string description) { 
		if (events != null) events.FireConnected(code,description); }

	public override void OnProgress(int direction) { 
		if (events != null) events.FireStartTransfer(direction); }

	public override void RaiseTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) { 
		if (events != null) events.FireTransfer(direction,bytesTransferred,percentDone,text); }

	public override void OnFinished(int direction) { 
		if (events != null) events.FireEndTransfer(direction); }

	/// <summary>
	/// The extra argument is not passed on.
	/// </summary>
	public override void RaiseConnectionStatus(string eventName, int code, string description, string extra) { 
		if (events != null) events.FireConnectionStatus(eventName,code,description); }

	public override void FireRedirect(string location, bool[] accept) { 
		if (events != null) events.FireRedirect(location,accept); }

	public override void RaiseDisconnected(int code, string description) { 
		if (events != null) events.FireDisconnected(code,description); }
	
	/// <summary>
	/// Header and cookie events are suppressed once BackgroundError is set.
	/// </summary>
	public override void FireHeader(string field, string value) { 
		if (events != null && BackgroundError == null) { events.FireHeader(field,value); } }

	public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) { 
		if (events != null && BackgroundError == null) { events.FireSetCookie(name,value,expires,domain,path,secure); } }

	public override void OnError(int code, string description) { 
		if (events != null) events.FireError(code, description); }

	public override void FireStatus(string httpVersion, int statusCode, string description) { 
		if (events != null) events.FireStatus(httpVersion,statusCode, description); }

	public override void RaiseLog(int logLevel, string message, string logType) { 
		if (events != null) events.FireLog(logLevel,message,logType); }

	public virtual void OnCharacters(string text) { if (events != null) events.FireCharacters(text); }
	/// <summary>
	/// Both interfaces' members route to the characters event here, and to the ignorable-whitespace
	/// event further down.
	/// </summary>
	void IFileCommands.CreateFolder(string p0) { this.OnCharacters(p0); }
	void IPathOperations.CreateDirectory(string p0) { this.OnCharacters(p0); }

	public virtual void DeleteFolder(string text) { if (events != null) events.FireComment(text); }

	public virtual void Upload(string namespaceUri, string element, string qualifiedName, bool isEmpty) { if (events != null) events.FireEndElement(namespaceUri,element,qualifiedName,isEmpty); }

	/// <summary>
	/// Short form of the end-element event: only the element name is passed, with an empty
	/// namespace and qualified name and isEmpty false. ChangeDirectory does the same for the
	/// start-element event.
	/// </summary>
	public virtual void DeleteDirectory(string element) { if (events != null) events.FireEndElement("",element,"",false); }

	public virtual void DeleteItem(string prefix) { if (events != null) events.FireEndPrefixMapping(prefix); }

	public virtual void MultiDelete(string entity, string[] value) { if (events != null) events.FireEvalEntity(entity,value); }

	public virtual void OnIgnorableWhitespace(string text) { if (events != null) events.FireIgnorableWhitespace(text); }
	void IFileCommands.ListItems(string p0) { this.OnIgnorableWhitespace(p0); }
	void IPathOperations.DeleteFile(string p0) { this.OnIgnorableWhitespace(p0); }

	public virtual void ChangeFolder(string text) { if (events != null) events.FireMeta(text); }

	public virtual void GoToParent(string text) { if (events != null) events.FirePI(text); }

	public virtual void RenameItem(string sectionId, string text) { if (events != null) events.FireSpecialSection(sectionId,text); }

	public virtual void CopyItem(string namespaceUri, string element, string qualifiedName, bool isEmpty) { if (events != null) events.FireStartElement(namespaceUri,element,qualifiedName,isEmpty); }

	public virtual void ChangeDirectory(string element) { if (events != null) events.FireStartElement("",element,"",false); }

	public virtual void MoveItem(string prefix, string uri) { if (events != null) events.FireStartPrefixMapping(prefix,uri); }

	public void GoUp() { }
	public void GoHome() { }
}
}
