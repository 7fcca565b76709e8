/*
 * AtomEntry exposes an Atom entry as string and enum properties, each forwarding to a held
 * AtomEntry3 object and rethrowing any MailException as an IPWorksException. AtomEntryList
 * presents an existing non-generic IList of AtomEntry3 objects as a list of AtomEntry. Values are
 * unwrapped to AtomEntry3 on the way in and wrapped in a fresh AtomEntry on the way out, so the
 * backing list only receives AtomEntry3 or null through this class. AtomEntryEnumerator applies
 * the same wrapping while iterating. A read-only flag fixed at construction makes every mutating
 * list member throw NotSupportedException, while lookups and enumeration stay open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
	/// <summary>
	/// Every property reads or writes state held in obj, and the wrapper keeps no other fields. Two
	/// AtomEntry instances built around the same AtomEntry3 therefore see each other's changes.
	/// </summary>
	public class AtomEntry : ICloneable, IDisposable, IDescriptiveProperties {

		
		public AtomEntry()
		{
			obj = new AtomEntry3();
		}

		/// <summary>
		/// These overloads pass title, content and link href straight to the matching AtomEntry3
		/// constructor; nothing is set in this class.
		/// </summary>
		public AtomEntry(string title)
		{
			obj = new AtomEntry3(title);
		}

		public AtomEntry(string title, string content)
		{
			obj = new AtomEntry3(title, content);
		}

		public AtomEntry(string title, string content, string linkHref)
		{
			obj = new AtomEntry3(title, content, linkHref);
		}

		/// <summary>
		/// Backing object for all properties. It is null after Dispose, after which property access
		/// throws NullReferenceException rather than IPWorksException, because only MailException
		/// is caught.
		/// </summary>
		private AtomEntry3 obj;

		/// <summary>
		/// Used by AtomEntryList.Wrap to give stored items a public face. The AtomEntry3 reference
		/// is kept, not copied, so edits through this wrapper change the entry held in the list.
		/// </summary>
		internal AtomEntry(AtomEntry3 obj) {
			this.obj = obj;
		}

		/// <summary>
		/// Returns the held object itself. AtomEntryList stores exactly this AtomEntry3, so later
		/// edits through the caller's AtomEntry show up in the list.
		/// </summary>
		internal AtomEntry3 Unwrap() {
			return obj;
		}

		/// <summary>
		/// Email of the feed author.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string AuthorEmail { 
			// Every accessor in this class follows the same pattern: forward to the AtomEntry3
			// getter or setter, and wrap a MailException in an IPWorksException. Any other
			// exception type passes through unchanged.
			get {
			try {
				return obj.GetAuthorEmail();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetAuthorEmail(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Name of the feed author.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string AuthorName { 
			get {
			try {
				return obj.GetAuthorName();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetAuthorName(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// URI of the feed author.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string AuthorUri { 
			get {
			try {
				return obj.GetAuthorUri();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetAuthorUri(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Category label.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CategoryLabel { 
			get {
			try {
				return obj.GetCategoryLabel();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetCategoryLabel(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Category scheme.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CategoryScheme { 
			get {
			try {
				return obj.GetCategoryScheme();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetCategoryScheme(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Category term.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string CategoryTerm { 
			get {
			try {
				return obj.GetCategoryTerm();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetCategoryTerm(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Entry content.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Content { 
			get {
			try {
				return obj.GetContent();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetContent(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Content text type.
		/// </summary>
		[System.ComponentModel.DefaultValue(EntryContentTextTypes.ttText)]
		public EntryContentTextTypes ContentTextType { 
			get {
			try {
				// The int from GetContentType is cast straight to the enum. C# does not check the
				// value, so an int with no named member comes back as an unnamed enum value
				// instead of failing.
				return (EntryContentTextTypes) obj.GetContentType();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				// The enum's underlying int is passed on, so a value outside the defined members
				// also reaches SetContentType without any check in this class.
				obj.SetContentType((int) value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Contributor email.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ContributorEmail { 
			get {
			try {
				return obj.GetContributorEmail();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetContributorEmail(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Contributor name.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ContributorName { 
			get {
			try {
				return obj.GetContributorName();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetContributorName(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Contributor uri.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string ContributorUri { 
			get {
			try {
				return obj.GetContributorUri();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetContributorUri(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Entry copyright.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Copyright { 
			get {
			try {
				return obj.GetCopyright();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetCopyright(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Creation date.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Created { 
			get {
			try {
				// Dates are plain strings here and are passed on without parsing or format checks.
				return obj.GetCreated();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetCreated(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Provide an XML representation of the custom properties.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string EntryXML { 
			get {
			try {
				// Unlike the other properties, this one maps to GetXml and LoadXml rather than a
				// Get/Set pair. A MailException raised while loading surfaces as IPWorksException.
				return obj.GetXml();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.LoadXml(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// The entry ID.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Id { 
			get {
			try {
				return obj.GetId();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetId(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Date issued.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Issued { 
			get {
			try {
				return obj.GetIssued();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetIssued(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Link URI.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string LinkHref { 
			get {
			try {
				return obj.GetLinkHref();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetLinkHref(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Link language.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string LinkHrefLang { 
			get {
			try {
				return obj.GetLinkHreflang();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetLinkHreflang(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Link length.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string LinkLength { 
			get {
			try {
				// The length is a string, not a number, and is passed through without conversion.
				return obj.GetLinkLength();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetLinkLength(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Link relation.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string LinkRel { 
			get {
			try {
				return obj.GetLinkRel();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetLinkRel(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Link title.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string LinkTitle { 
			get {
			try {
				return obj.GetLinkTitle();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetLinkTitle(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Link mime type.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string LinkType { 
			get {
			try {
				return obj.GetLinkType();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetLinkType(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Date modified.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Modified { 
			get {
			try {
				return obj.GetModified();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetModified(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Date published.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Published { 
			get {
			try {
				return obj.GetPublished();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetPublished(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Entry rights.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Rights { 
			get {
			try {
				return obj.GetRights();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetRights(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Rights text type.
		/// </summary>
		[System.ComponentModel.DefaultValue(EntryRightsTextTypes.ttText)]
		public EntryRightsTextTypes RightsTextType { 
			get {
			try {
				return (EntryRightsTextTypes) obj.GetRightsType();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetRightsType((int) value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Entry source. 
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Source { 
			get {
			try {
				return obj.GetSource();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetSource(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Entry summary.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Summary { 
			get {
			try {
				return obj.GetSummary();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetSummary(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Summary text type.
		/// </summary>
		[System.ComponentModel.DefaultValue(EntrySummaryTextTypes.ttText)]
		public EntrySummaryTextTypes SummaryTextType { 
			get {
			try {
				return (EntrySummaryTextTypes) obj.GetSummaryType();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetSummaryType((int) value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Entry title.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Title { 
			get {
			try {
				return obj.GetTitle();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetTitle(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Title text type.
		/// </summary>
		[System.ComponentModel.DefaultValue(EntryTitleTextTypes.ttText)]
		public EntryTitleTextTypes TitleTextType { 
			get {
			try {
				// As with ContentTextType, the int is cast to or from the enum in both directions
				// with no range check.
				return (EntryTitleTextTypes) obj.GetTitleType();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetTitleType((int) value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// Date updated.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Updated { 
			get {
			try {
				return obj.GetUpdated();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetUpdated(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		public void Dispose() {
			// The is-test lets Dispose work whether or not AtomEntry3 implements IDisposable. obj
			// is nulled either way, so a second Dispose call finds null and does nothing.
			if (obj != null && obj is IDisposable) {
				((IDisposable) obj).Dispose();
			}
			obj = null;
		}
		
		/// <summary>
		/// Creates a deep-copy of this AtomEntry object instance.
		/// </summary>
		public object Clone() {
			// Wraps whatever AtomEntry3.Clone returns in a new AtomEntry. The cast throws
			// InvalidCastException if that result is not an AtomEntry3. After Dispose, obj is null
			// and this call throws NullReferenceException.
			return new AtomEntry((AtomEntry3) obj.Clone());
		}

		/// <summary>
		/// Used in the design-time designer.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Delegates to obj only when it implements IDescriptiveProperties; otherwise returns
			// an empty array, never null. A disposed entry also yields the empty array, because
			// the is-test is false for null.
			if (obj is IDescriptiveProperties) {
				return ((IDescriptiveProperties)obj).GetDescriptiveProps();
			} else {
				return new string[0];
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			// Returns false both when obj lacks the interface and when obj is null after Dispose,
			// since && stops before the cast.
			return ((obj is IDescriptiveProperties) && ((IDescriptiveProperties)obj).GetShouldSerialize());
		}
	}

	/// <summary>
	/// A helper class to make working with AtomEntry collections easier.
	/// </summary>
	public sealed class AtomEntryList: ICloneable, System.Collections.Generic.IList<AtomEntry>, System.Collections.IList {
		/// <summary>
		/// Backing list shared with whoever created this wrapper. Through this class it is filled
		/// only with AtomEntry3 objects or null, never AtomEntry wrappers.
		/// </summary>
		private System.Collections.IList m_List;
		/// <summary>
		/// Enforced only by this wrapper's mutating members. Contains, IndexOf, indexer reads,
		/// CopyTo and enumeration ignore it.
		/// </summary>
		private bool readOnly;

		/// <summary>
		/// The list is used as given, not copied, so changes made here are changes to the caller's
		/// list.
		/// </summary>
		internal AtomEntryList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(AtomEntry value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			// Stores the AtomEntry3 behind value, not the wrapper, so later changes made through
			// value are visible in the list. A null value is stored as null.
			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(AtomEntry value)
		{
			// Compares on the unwrapped AtomEntry3 using the backing list's own equality. A
			// different AtomEntry wrapper around the same AtomEntry3 therefore still counts as
			// contained.
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(AtomEntry value)
		{
			return m_List.IndexOf(UnwrapHelper(value)); 
		}

		public void Insert(int index, AtomEntry value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}

		public bool Remove(AtomEntry value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			// Membership is tested first because the non-generic IList.Remove returns nothing. The
			// result is true only if a matching item was present before removal; both UnwrapHelper
			// calls yield the same AtomEntry3.
			bool contained = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contained;
		}

		public void CopyTo(AtomEntry[] array, int index)
		{
			// Goes through this.GetEnumerator, so items arrive already wrapped. Copying stops
			// silently when the array is full instead of throwing. For example, 5 items into a
			// 3-slot array at index 1 fill slots 1 and 2 only.
			System.Collections.IEnumerator e = this.GetEnumerator();
			while (e.MoveNext()) {
				if (index >= array.Length) break;
				array.SetValue((AtomEntry) e.Current, index++);
			}
		}

		public System.Collections.Generic.IEnumerator<AtomEntry> GetEnumerator() {
			// Wrap runs per element, so each Current read builds a new AtomEntry around the same
			// stored AtomEntry3.
			return new AtomEntryEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
		}

		public int Add(object value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			// Returns the position reported by the backing list's Add.
			return m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}

		public void Insert(int index, object value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}

		object System.Collections.IList.this[int index] {
			get {
				// Each read returns a fresh wrapper, or null for a stored null.
				return WrapHelper(m_List[index]); 
			}
			set { 
				if (readOnly) {
					throw new NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(object value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Remove(UnwrapHelper(value));
		}

		public void CopyTo(Array array, int index)
		{
			// Unlike the generic overload, this walks the backing list directly and wraps each
			// element through WrapHelper. It also stops when the array runs out.
			System.Collections.IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext()) {
				if (index >= array.Length) break;
				array.SetValue(WrapHelper(e.Current), index++);
			}
		}

		
		/// <summary>
		/// Values that are already wrapped pass through. Anything else must be an AtomEntry3, or
		/// the cast throws InvalidCastException. WrapHelper and AtomEntryEnumerator screen out null
		/// before calling this.
		/// </summary>
		private static object Wrap(object o) {
			if (o is AtomEntry) {
				return o;
			}
			return new AtomEntry((AtomEntry3) o);
		}
		
		/// <summary>
		/// Accepts either form, so the object-typed members take AtomEntry3 or AtomEntry. Any other
		/// type fails the AtomEntry cast with InvalidCastException.
		/// </summary>
		private static object Unwrap(object o) {
			if (o is AtomEntry3) {
				return o;
			}
			return ((AtomEntry)o).Unwrap();
		}

		/// <summary>
		/// Null passes through unchanged in both directions, so the list can hold and hand back
		/// null entries.
		/// </summary>
		private object WrapHelper(object o) {
			if (o != null) {
				return Wrap(o);
			} else {
				return null;
			}
		}
		
		private object UnwrapHelper(object o) {
			if (o != null) {
				return Unwrap(o);
			} else {
				return null;
			}
		}

		public int Count {
			get {
				return m_List.Count;
			}
		}

		int System.Collections.Generic.ICollection<AtomEntry>.Count {
			get {
			return this.Count;
			}
		}

		int System.Collections.ICollection.Count {
			get {
			return this.Count;
			}
		}

		public bool IsSynchronized {
			get {
				return m_List.IsSynchronized;
			}
		}

		public object SyncRoot {
			get {
				return m_List.SyncRoot;
			}
		}

		/// <summary>
		/// Adds a clone of each item rather than coll's own objects. Each Add checks readOnly, so a
		/// read-only target throws on the first item, while an empty coll adds nothing and never
		/// throws. A null coll throws NullReferenceException.
		/// </summary>
		public void AddRange(AtomEntryList coll)
		{
				foreach(AtomEntry item in coll)
				{
					Add((AtomEntry)item.Clone());
				}
		}

		public void Clear()
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}

		void System.Collections.Generic.ICollection<AtomEntry>.Clear()
		{
			this.Clear();
		}

		void System.Collections.IList.Clear()
		{
			this.Clear();
		}

		/// <summary>
		/// Comes from the backing list, while IsReadOnly reports this wrapper's own flag, so the
		/// two can disagree.
		/// </summary>
		public bool IsFixedSize {
			get {
				return m_List.IsFixedSize;
			}
		}

		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}

		bool System.Collections.Generic.ICollection<AtomEntry>.IsReadOnly {
			get {
				return this.IsReadOnly;
			}
		}

		bool System.Collections.IList.IsReadOnly {
			get {
				return this.IsReadOnly;
			}
		}

		public void RemoveAt(int index)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			this.RemoveAt(index);
		}

		void System.Collections.Generic.IList<AtomEntry>.RemoveAt(int index)
		{
			this.RemoveAt(index);
		}

		public AtomEntry this[int index] {
			get { 
				// Each read builds a new AtomEntry, so list[0] == list[0] compares two distinct
				// objects even though both share one AtomEntry3.
				return (AtomEntry)WrapHelper(m_List[index]); 
			}
			set {
				if (readOnly) {
					throw new NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Gives the same Wrap delegate to WrappingEnumerator instead of AtomEntryEnumerator.
			return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
		}

		public object Clone() {
			// Builds a separate ObjectList. Each item is read through the indexer (wrapped),
			// cloned, then unwrapped back to AtomEntry3 for storage. The copy keeps this list's
			// read-only flag, but new_list.Add is not guarded by it. A null entry makes
			// this[i].Clone() throw NullReferenceException.
			ObjectList new_list = new ObjectList();
			for (int i = 0; i < this.Count; i++)
				new_list.Add(UnwrapHelper(this[i].Clone()));
			return new AtomEntryList(new_list, this.readOnly);
		}
	}

	/// <summary>
	/// Adapts a non-generic enumerator to IEnumerator&lt;AtomEntry&gt; by running the given
	/// transform on each non-null Current. MoveNext and Reset go straight to the inner enumerator.
	/// </summary>
	public class AtomEntryEnumerator : System.Collections.Generic.IEnumerator<AtomEntry>
	{
		private System.Collections.IEnumerator m_Enumerator;
		/// <summary>
		/// Holds whatever delegate the constructor receives; it is not tied to AtomEntryList.Wrap
		/// by name.
		/// </summary>
		private ObjectTransform Wrap;
		internal AtomEntryEnumerator(System.Collections.IEnumerator enumerator, ObjectTransform wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o) {
			if (o != null) {
				return Wrap(o);
			} else {
				return null;
			}
		}

		public AtomEntry Current {
			get {
				// The cast needs the transform to return an AtomEntry, which AtomEntryList.Wrap
				// does for every non-null stored AtomEntry3.
				return (AtomEntry)WrapHelper(m_Enumerator.Current);
			}
		}

		object System.Collections.IEnumerator.Current {
			get {
				return WrapHelper(m_Enumerator.Current);
			}
		}

		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}

		public void Reset() {
			m_Enumerator.Reset();
		}

	public void Dispose() {
		// Only drops the reference; the inner enumerator is not disposed. Any later MoveNext,
		// Reset or Current throws NullReferenceException.
		m_Enumerator = null;
	}
	}

}
