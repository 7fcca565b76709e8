/*
 * Reads and updates parts of a package archive laid out with a content-types part, relationship
 * parts in "_rels" folders and document-property parts. OpenPackage opens the archive at filePath
 * and loads three lists: content types first, then root relationships, then property entries found
 * through those relationships. Every part read goes through ExtractPart, which asks the archive
 * for one entry while SendData collects the bytes into an in-memory buffer. The shared xmlReader
 * holds the parsed current part for the GetXml accessors, while internal parts are parsed with
 * their own readers. The callback interface methods only forward to the owner when it implements
 * IMailCommands.
 */
using System;
using System.Collections.Generic;

using Support;

namespace Asn1Codec {
	// Platform-Specific Implementation of the Package Class
	internal class PackageManager : ScriptedSession, IBatchEvents, IMessageSink, IFileCommands {
		/// <summary>
		/// Both paths carry a leading slash; ToEntryName strips it before the archive entry list is
		/// searched.
		/// </summary>
		public const String RootRelationshipsPath = "/_rels/.rels";
		public const String ContentTypesPath = "/[Content_Types].xml";

		/// <summary>
		/// Codes passed to MailException when ReadPartData or ReplacePartData finds no entry, and
		/// when ReplacePartData has no bytes to write.
		/// </summary>
		public const int PartNotFoundErrorCode = 268;
		public const int EmptyPartDataErrorCode = 269;

		/// <summary>
		/// Created by OpenPackage and set back to null by ClosePackage, so the part methods need an
		/// open package.
		/// </summary>
		private ArchiveComponent archive;
		private String filePath;
		/// <summary>
		/// One list serves both LoadRootRelationships and LoadPartRelationships, so
		/// GetRootRelationships and FindRelationshipTarget see whichever ran last.
		/// </summary>
		private ObjectList relationships;
		private ObjectList propertyEntries;
		private ObjectList contentTypes;
		/// <summary>
		/// Non-null only while ExtractPart runs; SendData uses it to tell extraction data from data
		/// meant for the owner.
		/// </summary>
		private MemoryBuffer extractBuffer;
		private LenientXmlReader xmlReader; // XMLDocument object for parsing xml parts
		/// <summary>
		/// Stays null when the owner does not implement IMailCommands, and every forwarding method
		/// then does nothing.
		/// </summary>
		private IMailCommands commands;
		private String partName = "";
		private byte[] partData = EmptyBytes.Empty;
		private bool normalizePartNames = true;

		/// <summary>
		/// The reader gets this object in both roles, and whitespace skipping starts on.
		/// </summary>
		public PackageManager(object owner, object context) : base(context) {
			if (owner is IMailCommands) {
				commands = (IMailCommands) owner;
			}
			xmlReader = new LenientXmlReader(this, this);
			xmlReader.SetSkipWhitespace(true);
		}
		
		public String GetFilePath() {
			return filePath;
		}

		public void SetFilePath(String value) {
			this.filePath = value;
		}

		public ObjectList GetRootRelationships() {
			return this.relationships;
		}

		public ObjectList GetPropertyEntries() {
			return this.propertyEntries;
		}

		public ObjectList GetContentTypes() {
			return this.contentTypes;
		}

		public String GetPartName() {
			return this.partName;
		}

		/// <summary>
		/// A null name is stored as "", so later StartsWith and Length checks never see null.
		/// </summary>
		public void SetPartName(String value) {
			this.partName = ((String) value);
			if (this.partName == null) {
				this.partName = "";
			}
		}

		public byte[] GetPartData() {
			return this.partData;
		}

		/// <summary>
		/// A null array is stored as the shared empty array, so partData is never null after this
		/// setter.
		/// </summary>
		public void SetPartData(byte[] value) {
			this.partData = value;
			if (this.partData == null) {
				this.partData = EmptyBytes.Empty;
			}
		}

		public bool GetXmlSkipWhitespace() {
			return this.xmlReader.GetSkipWhitespace();
		}

		public void SetXmlSkipWhitespace(bool value) {
			this.xmlReader.SetSkipWhitespace(value);
		}

		public ObjectList GetXmlChildren() {
			return this.xmlReader.GetChildren();
		}

		public bool IsXmlEmpty() {
			return this.xmlReader.IsEmpty();
		}

		public void SetXmlValidation(bool value) {
			this.xmlReader.SetValidate(value);
		}

		public ObjectList GetXmlElements() {
			return this.xmlReader.GetElements();
		}

		public ObjectList GetXmlAttributes() {
			return this.xmlReader.GetAttributes();
		}

		public String GetXmlText() {
			return this.xmlReader.GetCurrentText();
		}

		public String GetXmlContent() {
			return this.xmlReader.GetCurrentText();
		}

		public String GetXmlPrefix() {
			return this.xmlReader.GetPrefix();
		}

		public String GetXmlNamespace() {
			return this.xmlReader.GetNamespace();
		}

		public void SelectXmlPath(String path) {
			this.xmlReader.SelectPath(path);
		}

		public String GetXmlLocalName() {
			return this.xmlReader.GetLocalName();
		}

		public String GetXmlNodeName() {
			return this.xmlReader.GetNodeName();
		}

		public String GetXmlValueText() {
			return this.xmlReader.GetValueText();
		}

		public bool GetNormalizePartNames() {
			return this.normalizePartNames;
		}

		public void SetNormalizePartNames(bool value) {
			this.normalizePartNames = value;
		}

		/// <summary>
		/// IO errors from the archive or while reading the package parts are rethrown wrapped in a
		/// MailException.
		/// </summary>
		public void OpenPackage() {
			try {
				archive = new ArchiveComponent(this, this);
				archive.SetArchivePath(filePath);
				archive.BeginRun();
				this.partName = "";
				this.partData = EmptyBytes.Empty;

				// Content types must come first because ReadRelationships looks up a content type
				// for each target; property entries come last because they are found by walking
				// the relationships just read.
				LoadContentTypes();
				this.relationships = ReadRelationships(RootRelationshipsPath);
				LoadPropertyEntries();
			}
			catch (System.IO.IOException ex) {
				throw new MailException((Exception) ex);
			}
		}

		/// <summary>
		/// Safe to call with no open package: the archive step is skipped and only the reader and
		/// part fields are cleared.
		/// </summary>
		public void ClosePackage() {
			if (archive != null) {
				archive.Reset();
				archive = null;
			}
			xmlReader.Reset();
			this.partName = "";
			this.partData = EmptyBytes.Empty;
		}

		/// <summary>
		/// Unlike OpenPackage this follows each target's own relationship part too, so the list
		/// holds every relationship reachable from the root.
		/// </summary>
		public void LoadRootRelationships() {
			try {
				this.relationships = new ObjectList();
				CollectRelationships(RootRelationshipsPath, this.relationships);
			}
			catch (System.IO.IOException ex) {
				throw new MailException((Exception) ex);
			}
		}

		public void LoadPartRelationships() {
			if (this.partName == null) {
				this.partName = "";
			}
			// Only one leading slash or backslash is removed; the rest of the name is used as
			// given.
			if (this.partName.StartsWith("/", StringComparison.Ordinal) ||
				this.partName.StartsWith("\\", StringComparison.Ordinal)) {
				this.partName = CodecUtilities.SubstringFrom(this.partName, 1);
			}
			try {
				// For "word/document.xml" the directory is "word" and the path read is
				// "word/_rels/document.xml.rels"; an empty name reads the root part instead.
				if (this.partName.Length > 0) {
					String directory = GetDirectory(this.partName);
					String fileName = GetFileName(this.partName);

					this.relationships = ReadRelationships(directory + "/_rels/" + fileName + ".rels");
				}
				else {
					this.relationships = ReadRelationships(RootRelationshipsPath);
				}
			}
			catch (System.IO.IOException ex) {
				throw new MailException((Exception) ex);
			}
		}

		/// <summary>
		/// The reader is reset first, so an empty part name leaves it empty rather than holding the
		/// previous part.
		/// </summary>
		public void ParseCurrentPart() {
			xmlReader.Reset();
			StreamAdapter stream = null;
			try {
				if (this.partName.Length > 0) {
					stream = OpenPartStream(this.partName);
					xmlReader.ParseText(stream);
				}
			}
			finally {
				if (stream != null) {
					try {
						stream.Close();
					}
					catch (System.IO.IOException) {
					}
				}
			}
		}

		/// <summary>
		/// Returns "" when no entry matches, so a missing property and an empty value look the
		/// same.
		/// </summary>
		public String GetPropertyValue(String name, String uri) {
			PropertyEntry entry = FindPropertyEntry(name, uri);
			if (entry == null) {
				return "";
			}
			return entry.GetEntryValue();
		}

		public String GetContentType() {
			return LookupContentType(this.partName);
		}

		/// <summary>
		/// Unlike ReplacePartData, the name is normalized first, so "a/./b.xml" and "/a/b.xml" find
		/// the same entry.
		/// </summary>
		public void ReadPartData() {
			byte[] data = null;

			String normalizedName = NormalizePartName(this.partName);
			data = ExtractPart(normalizedName);
			// partData is set before the check, so a failed read leaves it as the empty array.
			SetPartData(data);
			if (data == null) {
				throw new MailException(PartNotFoundErrorCode, "Part \"" + this.partName + "\" was not found or it's stored in interleaved format.");
			}
		}

		/// <summary>
		/// The entry name is only stripped of one leading slash, not normalized, so partName must
		/// match the stored entry name exactly.
		/// </summary>
		public void ReplacePartData() {
			if (this.partData == null || this.partData.Length == 0) {
				throw new MailException(EmptyPartDataErrorCode, "PartData is null or empty. Can't replace a part with no content.");
			}

			String entryName = ToEntryName(this.partName);
			TarEntry entry = FindEntry(entryName);
			if (entry == null) {
				throw new MailException(PartNotFoundErrorCode, "Part \"" + this.partName + "\" was not found or it's stored in interleaved format.");
			}

			// The new bytes go to a temporary file and the entry is pointed at it, so the archive
			// rewrites that entry from disk.
			FilePath tempFile = WriteTempFile(this.partData);
			entry.SetSourcePath(tempFile.GetPath());
			archive.SetWritingToFile(true);
			archive.UpdateFiles(entryName);
		}

		/// <summary>
		/// Returns the first matching target in list order, or "" when the type is absent.
		/// </summary>
		public String FindRelationshipTarget(String relationshipType) {
			for (int i = 0; i < relationships.GetCount(); i++) {
				PackageRelationship relationship = ((PackageRelationship) relationships.GetItem(i));
				if (relationshipType.Equals(relationship.GetRelationshipType())) {
					return relationship.GetTargetUri();
				}
			}
			return "";
		}

		/// <summary>
		/// After this the three lists are empty rather than null, and normalization is back on.
		/// </summary>
		public void ResetPackage() {
			ClosePackage();
			this.filePath = "";

			this.relationships = new ObjectList();
			this.propertyEntries = new ObjectList();
			this.contentTypes = new ObjectList();

			normalizePartNames = true;
		}

		/// <summary>
		/// Queries return the value as text, with a bool giving "True" or "False"; setters and
		/// unknown queries of these two names return "".
		/// </summary>
		protected internal override String ApplyOption(PropertyRequest request) {
			if (request.Matches("normalizePartName")) {
				if (request.IsQuery()) {
					return GetNormalizePartNames() + "";
				}
				else {
					SetNormalizePartNames(request.GetBool());
				}
			}
			else if (request.Matches("RelationshipIsExternal")) {
				// The index is applied to the list that GetRootRelationships returns, which after
				// LoadPartRelationships holds part relationships.
				int index = request.GetIndex();
				if (request.IsQuery()) {
					return ((PackageRelationship) this.GetRootRelationships().GetItem(index)).IsExternal() + "";
				}
			}
			else {
				return base.ApplyOption(request);
			}
			return "";
		}

		// Convert "parts/document/file.xml" to "/parts/document/file.xml". 
		private static String NormalizePartName(String name) {
			// Empty and "." segments are dropped and ".." removes the segment before it;
			// "word/../docProps/core.xml" keeps docProps and core.xml and gives
			// "/docProps/core.xml", and "" gives "".
			String[] segments = name.Split('\\', '/');

			ObjectList parts = new ObjectList();

			for (int i = 0; i < segments.Length; i++) {
				String segment = segments[i].Trim();
				if (!CodecUtilities.IsNullOrEmpty(segment) && !segment.Equals(".")) {
					if (segment.Equals("..")) {
						parts.RemoveAt(parts.GetCount() - 1);
					}
					else {
						parts.Add(segment);
					}
				}
			}
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < parts.GetCount(); i++) {
				builder.Append('/').Append(parts.GetItem(i) + "");
			}
			return builder.GetText();
		}

		/// <summary>
		/// Write failures become a MailException; the stream is closed either way and close errors
		/// are ignored.
		/// </summary>
		private FilePath WriteTempFile(byte[] data) {
			StreamAdapter stream = null;
			try {
				FilePath tempFile = FilePath.CreateTempFile("zoxftemp", null);
				stream = new FileSource(tempFile.GetPath());
				stream.Write(data);
				stream.Flush();
				return tempFile;
			}
			catch (System.IO.IOException ex) {
				throw new MailException((Exception) ex);
			}
			finally {
				if (stream != null) {
					try {
						stream.Close();
					}
					catch (System.IO.IOException) {
					}
				}
			}
		}

		/// <summary>
		/// Names match without regard to case but the uri must match exactly, so custom properties,
		/// whose uri is cleared in PropertyEntry, are found with "".
		/// </summary>
		private PropertyEntry FindPropertyEntry(String name, String uri) {
			for (int i = 0; i < this.propertyEntries.GetCount(); i++) {
				PropertyEntry entry = ((PropertyEntry) this.propertyEntries.GetItem(i));
				if (CodecUtilities.EqualsIgnoreCase(name, entry.GetEntryName()) &&
					entry.GetEntryUri().Equals((String) uri)) {
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// Default entries match the extension after the last dot, and override entries match the
		/// whole name, both ignoring case. An override wins whatever its position: for
		/// "/word/document.xml" with a default for "xml" and an override for that name, the loop
		/// first takes the default type, then replaces it with the override type and stops.
		/// </summary>
		private String LookupContentType(String name) {
			int dot = name.LastIndexOf('.');
			String extension = "";
			if (dot > 0) {
				extension = CodecUtilities.SubstringFrom(name, dot + 1);
			}

			String contentType = "";
			for (int i = 0; i < contentTypes.GetCount(); i++) {
				ContentTypeEntry entry = ((ContentTypeEntry) contentTypes.GetItem(i));
				// Once a default has matched, later defaults fall to the else branch and are
				// skipped because they are not overrides.
				if (contentType.Length == 0 && !entry.GetIsOverride()) {
					if (CodecUtilities.EqualsIgnoreCase(extension, entry.GetEntryName())) {
						contentType = entry.GetContentType();
					}
				}
				else {
					if (entry.GetIsOverride() && CodecUtilities.EqualsIgnoreCase(name, entry.GetEntryName())) {
						contentType = entry.GetContentType();
						break;
					}
				}
			}
			return contentType;
		}

		/// <summary>
		/// Entries from every properties relationship are appended to one list in relationship
		/// order.
		/// </summary>
		private void LoadPropertyEntries() {
			this.propertyEntries = new ObjectList();
			for (int i = 0; i < this.relationships.GetCount(); i++) {
				PackageRelationship relationship = ((PackageRelationship) this.relationships.GetItem(i));
				if (IsPropertiesRelationship(relationship)) {
					ReadPropertyEntries(relationship);
				}
			}
		}

		/// <summary>
		/// Compares against the same three relationship types as the constants in
		/// PropertyNamespaces.
		/// </summary>
		private bool IsPropertiesRelationship(PackageRelationship relationship) {
			return ((String) relationship.GetRelationshipType()).Equals("http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties") ||
				((String) relationship.GetRelationshipType()).Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties") ||
				((String) relationship.GetRelationshipType()).Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties");
		}

		/// <summary>
		/// A separate reader keeps the shared xmlReader and its current part untouched; each child
		/// of the root element becomes one entry.
		/// </summary>
		private void ReadPropertyEntries(PackageRelationship relationship) {
			StreamAdapter stream = OpenPartStream(relationship.GetTargetUri());
			if (stream != null) {
				try {
					LenientXmlReader reader = new LenientXmlReader(null, new System.Object());
					reader.SetSkipWhitespace(true);
					reader.ParseText(stream);
					for (XPathNode node = reader.RootNode.GetFirstChild(); node != null; node = node.GetNextSibling()) {
						PropertyEntry entry = new PropertyEntry(node);
						propertyEntries.Add(entry);
					}
				}
				finally {
					try {
						stream.Close();
					}
					catch (System.IO.IOException) {
					}
				}
			}
		}

		/// <summary>
		/// Starts a depth-first walk: each relationship is followed at once by those read from its
		/// target's relationship part.
		/// </summary>
		private void CollectRelationships(String relsPath, ObjectList result) {
			CollectRelationships(relsPath, result, new HashSet<String>(StringComparer.Ordinal));
		}

		private void CollectRelationships(String relsPath, ObjectList result, HashSet<String> visited) {
			// Paths are keyed without their leading slash and compared ordinally, so a part
			// reached twice or in a cycle is read only once.
			if (!visited.Add(ToEntryName(relsPath))) {
				return;
			}
			ObjectList found = ReadRelationships(relsPath);
			for (int i = 0; i < found.GetCount(); i++) {
				PackageRelationship relationship = ((PackageRelationship) found.GetItem(i));
				result.Add(relationship);

				String directory = GetDirectory(relationship.GetTargetUri());
				String fileName = GetFileName(relationship.GetTargetUri());
				CollectRelationships(directory + "/_rels/" + fileName + ".rels", result, visited);
			}
		}

		/// <summary>
		/// A missing relationship part yields an empty list rather than an error.
		/// </summary>
		private ObjectList ReadRelationships(String relsPath) {
			ObjectList result = new ObjectList();
			StreamAdapter stream = OpenPartStream(relsPath);
			if (stream == null) {
				return result;
			}
			try {
				LenientXmlReader reader = new LenientXmlReader(null, new System.Object());
				reader.SetSkipWhitespace(true);
				reader.ParseText(stream);
				reader.SelectPath("/Relationships");

				// The base is the text before "_rels": "/word/_rels/document.xml.rels" gives
				// "/word/" and "/_rels/.rels" gives "/", which the constructor prefixes to
				// internal targets.
				int relsIndex = relsPath.IndexOf("_rels", StringComparison.Ordinal);
				String basePath = CodecUtilities.SubstringRange(relsPath, 0, relsIndex);

				if (!basePath.StartsWith("/", StringComparison.Ordinal)) {
					basePath = "/" + basePath;
				}

				for (XPathNode node = reader.CurrentNode.GetFirstChild(); node != null; node = node.GetNextSibling()) {
					PackageRelationship relationship = new PackageRelationship(node, basePath);

					// With normalization on, "/word/../customXml/item1.xml" becomes
					// "/customXml/item1.xml"; external targets are kept as written.
					if (GetNormalizePartNames() && !relationship.IsExternal()) {
						relationship.SetTargetUri(NormalizePartName(relationship.GetTargetUri()));
					}

					relationship.SetContentType(LookupContentType(relationship.GetTargetUri()));

				    result.Add(relationship);
				}
				return result;
			}
			finally {
				stream.Close();
			}
		}

		/// <summary>
		/// Each child of the root element becomes one entry, both defaults and overrides, in
		/// document order; a missing part leaves the list empty.
		/// </summary>
		private void LoadContentTypes() {
			contentTypes = new ObjectList();

			StreamAdapter stream = OpenPartStream(ContentTypesPath);
			if (stream != null) {
				try {
					LenientXmlReader reader = new LenientXmlReader(null, new System.Object());
					reader.SetSkipWhitespace(true);
					reader.ParseText(stream);
					for (XPathNode node = reader.RootNode.GetFirstChild(); node != null; node = node.GetNextSibling()) {
						contentTypes.Add(new ContentTypeEntry(node));
					}
				}
				finally {
					try {
						stream.Close();
					}
					catch (System.IO.IOException) {
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no entry has the name, which callers treat as a missing part. A write
		/// error saved by SendData is rethrown only after the buffer is closed and cleared, so
		/// later SendData calls go to the owner again.
		/// </summary>
		private byte[] ExtractPart(String name) {
			pendingException = null;
			String entryName = FindEntryName(name);
			if (entryName == null) {
				return null;
			}
			archive.SetStreaming(true);
			archive.SetWritingToFile(false);
			extractBuffer = new MemoryBuffer();
			try {
				archive.ExtractMatching(entryName);
				return extractBuffer.ToByteArray();
			}
			finally {
				try {
					extractBuffer.Close();
				}
				catch (System.IO.IOException) {
				}
				extractBuffer = null;
				if (pendingException != null) {
					throw pendingException;
				}
			}
		}

		private StreamAdapter OpenPartStream(String name) {
			byte[] data = ExtractPart(name);
			if (data != null) {
				return new ByteArrayStream(data);
			}
			return null;
		}

		private String FindEntryName(String name) {
			String entryName = ToEntryName(name);
			if (HasEntry(entryName)) {
				return entryName;
			}
			return null;
		}

		/// <summary>
		/// Only one leading slash is removed, turning a part name into the form archive entries are
		/// stored under.
		/// </summary>
		private String ToEntryName(String name) {
			String entryName = name;

			if (entryName.StartsWith("/", StringComparison.Ordinal)) {
				entryName = CodecUtilities.SubstringFrom(entryName, 1);
			}
			return entryName;
		}

		/// <summary>
		/// Entry names are compared ordinally and case-sensitively, and the first match is
		/// returned.
		/// </summary>
		private TarEntry FindEntry(String entryName) {
			ObjectList entries = archive.GetEntries2();
			for (int i = 0; i < entries.GetCount(); i++) {
				TarEntry entry = (TarEntry) entries.GetItem(i);
				if (entryName.Equals(entry.GetEntryName())) {
					return entry;
				}
			}
			return null;
		}

		private bool HasEntry(String entryName) {
			return FindEntry(entryName) != null;
		}

		private String GetDirectory(String path) {
			int slash = path.LastIndexOf('/');
			// A slash at index 0 counts as no directory, so "/x.xml" gives "" as the directory.
			if (slash > 0) {
				return CodecUtilities.SubstringRange(path, 0, slash);
			}
			return "";
		}

		/// <summary>
		/// "/word/document.xml" gives "document.xml"; a path with no slash is returned whole.
		/// </summary>
		private String GetFileName(String path) {
			int slash = path.LastIndexOf('/');
			if (slash >= 0) {
				return CodecUtilities.SubstringRange(path, slash + 1, path.Length);
			}
			return path;
		}

		public void FireBatchResult(int code, String[] results) {
		}

		/// <summary>
		/// These callback methods pass their arguments on to the owner and do nothing when it was
		/// not given as IMailCommands.
		/// </summary>
		public void SetAllowed(int code, bool[] allowed) {
			if (commands != null) {
				commands.SetFlags(code, allowed);
			}
		}

		public void SetDepth(int depth) {
			if (commands != null) {
				commands.SetMode(depth);
			}
		}

		public void ValidateRequest(String message, int code, int flags, String fileName, bool[] accept) {
			if (commands != null) {
				commands.Respond(code, message + " File: " + fileName);
			}
		}

		public void SetFilters(String[] filters, bool[] enabled) {
			if (commands != null) {
				commands.Fetch(filters, enabled);
			}
		}

		/// <summary>
		/// During ExtractPart the bytes go to the memory buffer, and a write error is saved for
		/// ExtractPart to rethrow; otherwise they are passed to the owner.
		/// </summary>
		public void SendData(byte[] data, String name, long position, int length) {
			if (extractBuffer != null) {
				try {
					extractBuffer.Write(data);
				}
				catch (System.IO.IOException ex) {
					pendingException = new MailException(ex);
				}
			}
			else if (commands != null) {
				commands.SendFile(data, name, position, length);
			}
		}

		public override void OnMessage(int code, String message) {
			if (commands != null) {
				commands.Respond(code, message);
			}
		}

		void IFileCommands.ReportMessage(int code, String message) {
			this.OnMessage(code, message);
		}

		public void CreateFolder(String name) {
			if (commands != null) {
				commands.Select(name);
			}
		}

		public void DeleteFolder(String name) {
			if (commands != null) {
				commands.Examine(name);
			}
		}

		public void Upload(String source, String target, String options, bool overwrite) {
			if (commands != null) {
				commands.Store(source, target, options, overwrite);
			}
		}

		public void DeleteItem(String name) {
			if (commands != null) {
				commands.Delete(name);
			}
		}

		public void MultiDelete(String folder, String[] names) {
			if (commands != null) {
				commands.Search(folder, names);
			}
		}

		public void ListItems(String folder) {
			if (commands != null) {
				commands.Create(folder);
			}
		}

		public void ChangeFolder(String folder) {
			if (commands != null) {
				commands.Remove(folder);
			}
		}

		public void GoToParent(String folder) {
			if (commands != null) {
				commands.Rename(folder);
			}
		}

		public void RenameItem(String oldName, String newName) {
			if (commands != null) {
				commands.Copy(oldName, newName);
			}
		}

		public void CopyItem(String source, String target, String options, bool overwrite) {
			if (commands != null) {
				commands.Move(source, target, options, overwrite);
			}
		}

		public void MoveItem(String source, String target) {
			if (commands != null) {
				commands.Login(source, target);
			}
		}
	}
}
