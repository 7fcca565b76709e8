/*
 * AtomChannel exposes the fields of an Asn1Codec.AtomFeed as string and enum properties. Each
 * getter and setter forwards straight to the wrapped object, so the wrapper keeps no values of its
 * own. AtomChannelList presents a plain IList of AtomFeed objects as a typed list of AtomChannel:
 * values are unwrapped to their AtomFeed on the way in and wrapped in a fresh AtomChannel on the
 * way out. AtomChannelEnumerator does the same wrapping during iteration. A read-only flag fixed
 * at construction makes every mutating list call throw, while reads, searches and copies work
 * either way.
 */
namespace nsoftware.BribeNex {
	using System;
	using System.ComponentModel;
	using System.Collections;

	/// <summary>
	/// The Atom Channel contains record-type fields reported in Atom feeds.
	/// </summary>
	public class AtomChannel : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties {
		/// <summary>
		/// The wrapped feed. Every property reads and writes it directly, so a change made here
		/// shows up wherever the same AtomFeed is held, such as inside an AtomChannelList. Dispose
		/// sets it to null.
		/// </summary>
		private Asn1Codec.AtomFeed obj;

		/// <summary>
		/// Creates a standalone channel with its own new AtomFeed.
		/// </summary>
		public AtomChannel() {
			obj = new Asn1Codec.AtomFeed();
		}

		/// <summary>
		/// Wraps an existing AtomFeed without copying it. AtomChannelList.Wrap relies on this, so
		/// list items act as live views of the list's stored objects.
		/// </summary>
		internal AtomChannel(Asn1Codec.AtomFeed obj) {
			this.obj = obj;
		}

		/// <summary>
		/// Hands back the wrapped object itself, not a copy. AtomChannelList stores this value, so
		/// the list and the wrapper share one feed.
		/// </summary>
		internal Asn1Codec.AtomFeed Unwrap() {
		  return obj;
		}

		/// <summary>
		///   The email address of this author.
		/// </summary>
		
		[DefaultValue("")]
		public string AuthorEmail {
			// Only Asn1Codec.MailException is converted to BribeNexException, with the original
			// passed in; any other exception passes through unchanged. Every accessor in this
			// class follows the same pattern.
			get {
				try {
					return obj.GetAuthorEmail();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetAuthorEmail(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The name of this author.
		/// </summary>
		
		[DefaultValue("")]
		public string AuthorName {
			get {
				try {
					return obj.GetAuthorName();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetAuthorName(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI of this author.
		/// </summary>
		
		[DefaultValue("")]
		public string AuthorUri {
			get {
				try {
					return obj.GetAuthorUri();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetAuthorUri(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The (descriptive) label for this category.
		/// </summary>
		
		[DefaultValue("")]
		public string CategoryLabel {
			get {
				try {
					return obj.GetCategoryLabel();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetCategoryLabel(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI of this category.
		/// </summary>
		
		[DefaultValue("")]
		public string CategoryScheme {
			get {
				try {
					return obj.GetCategoryScheme();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetCategoryScheme(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The (unique) term for this category.
		/// </summary>
		
		[DefaultValue("")]
		public string CategoryTerm {
			get {
				try {
					return obj.GetCategoryTerm();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetCategoryTerm(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The email address for this contributor.
		/// </summary>
		
		[DefaultValue("")]
		public string ContributorEmail {
			get {
				try {
					return obj.GetContributorEmail();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetContributorEmail(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The name of this contributor.
		/// </summary>
		
		[DefaultValue("")]
		public string ContributorName {
			get {
				try {
					return obj.GetContributorName();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetContributorName(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI of this contributor.
		/// </summary>
		
		[DefaultValue("")]
		public string ContributorUri {
			get {
				try {
					return obj.GetContributorUri();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetContributorUri(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI of the software that created this Atom feed.
		/// </summary>
		
		[DefaultValue("")]
		public string Generator {
			get {
				try {
					return obj.GetGenerator();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetGenerator(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI of an iconic representation of the channel.
		/// </summary>
		
		[DefaultValue("")]
		public string Icon {
			get {
				try {
					return obj.GetIcon();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetIcon(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI which uniquely represents this feed.
		/// </summary>
		
		[DefaultValue("")]
		public string Id {
			get {
				try {
					return obj.GetId();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetId(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI which corresponds with this link.
		/// </summary>
		
		[DefaultValue("")]
		public string LinkHref {
			get {
				try {
					return obj.GetLinkHref();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLinkHref(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The language of resource which corresponds with this link.
		/// </summary>
		
		[DefaultValue("")]
		public string LinkHrefLang {
			get {
				try {
					return obj.GetLinkHreflang();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLinkHreflang(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The length, in octets, of the resource indicated by this link.
		/// </summary>
		
		[DefaultValue("")]
		public string LinkLength {
			get {
				try {
					// The length comes back as a string, not a number, so any parsing is left to
					// the caller.
					return obj.GetLinkLength();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLinkLength(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The relation of the channel entry which corresponds with this link.
		/// </summary>
		
		[DefaultValue("")]
		public string LinkRel {
			get {
				try {
					return obj.GetLinkRel();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLinkRel(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   A human-readable label for this link.
		/// </summary>
		
		[DefaultValue("")]
		public string LinkTitle {
			get {
				try {
					return obj.GetLinkTitle();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLinkTitle(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   MIME media type of the resource indicated by this link.
		/// </summary>
		
		[DefaultValue("")]
		public string LinkType {
			get {
				try {
					return obj.GetLinkType();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLinkType(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The URI of an authority logo for the channel.
		/// </summary>
		
		[DefaultValue("")]
		public string Logo {
			get {
				try {
					return obj.GetLogo();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetLogo(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The rights statement associated with the channel.
		/// </summary>
		
		[DefaultValue("")]
		public string Rights {
			get {
				try {
					return obj.GetRights();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetRights(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The type of the Rights member for this channel.
		/// </summary>
		
		[DefaultValue(ChannelRightsTextTypes.ttText)]
		public ChannelRightsTextTypes RightsTextType {
			get {
				try {
					// The int from the wrapped object is cast straight to the enum with no range
					// check, so a number the enum does not name is returned as that raw value.
					// SubtitleTextType and TitleTextType behave the same way.
					return (ChannelRightsTextTypes) obj.GetRightsType();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					// The wrapped object receives the enum's underlying integer.
					obj.SetRightsType((int) value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The subTitle for this channel.
		/// </summary>
		
		[DefaultValue("")]
		public string Subtitle {
			get {
				try {
					return obj.GetSubtitle();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetSubtitle(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The type of the SubTitle member for this channel.
		/// </summary>
		
		[DefaultValue(ChannelSubtitleTextTypes.ttText)]
		public ChannelSubtitleTextTypes SubtitleTextType {
			get {
				try {
					return (ChannelSubtitleTextTypes) obj.GetSubtitleType();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetSubtitleType((int) value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The title for this channel.
		/// </summary>
		
		[DefaultValue("")]
		public string Title {
			get {
				try {
					return obj.GetTitle();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetTitle(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The type of the Title member for this channel.
		/// </summary>
		
		[DefaultValue(ChannelTitleTextTypes.ttText)]
		public ChannelTitleTextTypes TitleTextType {
			get {
				try {
					return (ChannelTitleTextTypes) obj.GetTitleType();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetTitleType((int) value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}

		/// <summary>
		///   The update date/time-stamp of this channel.
		/// </summary>
		
		[DefaultValue("")]
		public string Updated {
			get {
				try {
					return obj.GetUpdated();
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
			set {
				try {
					obj.SetUpdated(value);
				}
				catch (Asn1Codec.MailException e) { throw new BribeNexException(e); }
			}
		}


		/// <summary>
		/// This method is called when the instance is disposed.
		/// </summary>
		
		public void Dispose() {
			// Disposes the wrapped feed only when it implements IDisposable. Once obj is null,
			// GetDescriptiveProps returns an empty array and GetShouldSerialize returns false,
			// because a null reference never passes an "is" test.
			if (obj != null && obj is System.IDisposable)
				((System.IDisposable) obj).Dispose();
			obj = null;
		}

		/// <summary>
		/// This method creates a copy of the instance.
		/// </summary>
		
		public object Clone() {
			// The copy wraps whatever the feed's own Clone returns, not this instance's obj, so
			// AtomFeed.Clone decides how deep the copy goes.
			return new AtomChannel((Asn1Codec.AtomFeed) obj.Clone());
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Forwards only when the wrapped object implements Asn1Codec.IDescriptiveProperties.
			// Otherwise it returns a new empty array, never null.
			if (obj is Asn1Codec.IDescriptiveProperties)
				return ((Asn1Codec.IDescriptiveProperties) obj).GetDescriptiveProps();
			return new string[0];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			// Returns false whenever the wrapped object lacks the interface; the && keeps the cast
			// from running in that case.
			return (obj is Asn1Codec.IDescriptiveProperties) && ((Asn1Codec.IDescriptiveProperties) obj).GetShouldSerialize();
		}
	}
	
	
	/// <summary>
	///   A (packed) collection of AtomChannel.
	/// </summary>
	public sealed class AtomChannelList : System.ICloneable, System.Collections.Generic.IList<AtomChannel>, System.Collections.Generic.ICollection<AtomChannel>, System.Collections.Generic.IEnumerable<AtomChannel>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection {
		/// <summary>
		/// Through this class the backing list only ever receives AtomFeed objects or nulls, never
		/// AtomChannel wrappers, because every write passes through UnwrapHelper.
		/// </summary>
		private System.Collections.IList m_List;
		/// <summary>
		/// Fixed at construction and checked only by this wrapper. Code that holds m_List directly
		/// can still change it, and those changes show here.
		/// </summary>
		private bool readOnly;

		/// <summary>
		/// Keeps the given list by reference rather than copying it.
		/// </summary>
		internal AtomChannelList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}
		
		/// <summary>
		/// Stores the AtomFeed held by value rather than value itself, so the caller's AtomChannel
		/// and the list share one feed.
		/// </summary>
		public void Add(AtomChannel value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(this.UnwrapHelper(value));
		}
		

		/// <summary>
		/// Compares unwrapped feeds using m_List's own comparison. A different AtomChannel wrapping
		/// the same feed is therefore found, and a null value searches for a null entry.
		/// </summary>
		public bool Contains(AtomChannel value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}
		

		public int IndexOf(AtomChannel value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}
		

		public void Insert(int index, AtomChannel value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}
		

		/// <summary>
		/// Looks for the feed before removing it, so the result is true only when it was present
		/// before the call.
		/// </summary>
		public bool Remove(AtomChannel value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool r = m_List.Contains(this.UnwrapHelper(value));
			m_List.Remove(this.UnwrapHelper(value));
			return r;
		}
		
		
		/// <summary>
		/// Stops at whichever comes first, the end of the list or the end of the array, and drops
		/// the rest without an exception. Example: 5 items, array length 4, index 2 puts items 0
		/// and 1 in slots 2 and 3 and skips the others. Items already arrive as AtomChannel, and
		/// Wrap passes those through unchanged.
		/// </summary>
		public void CopyTo(AtomChannel[] array, int index) {
			System.Collections.IEnumerator e = this.GetEnumerator();
			while (e.MoveNext() && index < array.Length) {
				array.SetValue(this.WrapHelper(e.Current), index++);
			}
		}
		
		
		/// <summary>
		/// Each read of Current wraps the stored feed in a new AtomChannel.
		/// </summary>
		public System.Collections.Generic.IEnumerator<AtomChannel> GetEnumerator() 		{
			return new AtomChannelEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(AtomChannelList.Wrap));
		}
		
		
		/// <summary>
		/// Returns whatever index m_List.Add reports for the new item.
		/// </summary>
		public int Add(object value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			return m_List.Add(this.UnwrapHelper(value));
		}
		
		public bool Contains(object value) {
			return m_List.Contains(this.UnwrapHelper(value));
		}
		
		
		public int IndexOf(object value) {
			return m_List.IndexOf(this.UnwrapHelper(value));
		}
		
		
		public void Insert(int index, object value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, this.UnwrapHelper(value));
		}
		
		/// <summary>
		/// The object-typed indexer for the non-generic IList. A set value that is neither an
		/// AtomFeed nor an AtomChannel fails the cast in Unwrap with InvalidCastException.
		/// </summary>
		object System.Collections.IList.this[int index] {
			get {
				return this.WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}
		
	    
	    public void Remove(object value) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Remove(this.UnwrapHelper(value));
		}
	    
	    
	    /// <summary>
	    /// Copies with the same bounds as the typed CopyTo, but reads m_List directly and wraps
	    /// each item here.
	    /// </summary>
	    public void CopyTo(System.Array array, int index) {
			System.Collections.IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext() && index < array.Length) {
				array.SetValue(this.WrapHelper(e.Current), index++);
			}
	    }
	    
	    
	    /// <summary>
	    /// Returns an AtomChannel unchanged and builds a new wrapper for an AtomFeed. Two reads of
	    /// the same index therefore give different AtomChannel objects over one feed. Any other
	    /// type fails the cast.
	    /// </summary>
	    private static object Wrap(object o) {
			if (o is AtomChannel) {
				return o;
			}
			return new AtomChannel((Asn1Codec.AtomFeed) o);
		}
	    
	    /// <summary>
	    /// The inverse of Wrap: an AtomFeed passes through, and anything else is cast to
	    /// AtomChannel so its feed can be taken out.
	    /// </summary>
	    private static object Unwrap(object o) {
			if (o is Asn1Codec.AtomFeed) {
				return o;
			}
			return ((AtomChannel) o).Unwrap();
	    }
	    
	    /// <summary>
	    /// Null passes through both helpers untouched, so a null entry can be stored and is read
	    /// back as null.
	    /// </summary>
	    private object WrapHelper(object o) {
			if (o != null) {
				return Wrap(o);
			}
	    	return null;
	    }
	    
	    private object UnwrapHelper(object o) {
			if (o != null) {
				return Unwrap(o);
			}
	    	return null;
	    }

		public int Count {
			get {
				return m_List.Count;
			}
		}
		
		int System.Collections.Generic.ICollection<AtomChannel>.Count {
			get {
				return Count;
			}
		}
		
		int System.Collections.ICollection.Count {
			get {
				return Count;
			}
		}
		
		/// <summary>
		/// IsSynchronized, SyncRoot and IsFixedSize are forwarded from m_List. Only IsReadOnly
		/// comes from this wrapper's flag.
		/// </summary>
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
		/// Adds a clone of each item so this list shares no feeds with coll. On a read-only list
		/// the first Add throws, while an empty coll returns without error.
		/// </summary>
		public void AddRange(AtomChannelList coll) {
			foreach (AtomChannel val in coll) {
				Add((AtomChannel) val.Clone());
			}
		}
		
		
		/// <summary>
		/// The explicit ICollection and IList Clear members route here, so the read-only check
		/// applies through every interface.
		/// </summary>
		public void Clear() {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}
		
		void System.Collections.Generic.ICollection<AtomChannel>.Clear() {
			Clear();
		}
		
		void System.Collections.IList.Clear() {
			Clear();
		}
		
				
		public bool IsFixedSize {
			get {
				return m_List.IsFixedSize;
			}
		}
		
		/// <summary>
		/// Reports the wrapper's flag, not m_List.IsReadOnly.
		/// </summary>
		public bool IsReadOnly {
			get {
				return readOnly;
			}
		}
		
		bool System.Collections.IList.IsReadOnly {
			get {
				return IsReadOnly;
			}
		}
		
		bool System.Collections.Generic.ICollection<AtomChannel>.IsReadOnly {
			get {
				return IsReadOnly;
			}
		}
		
		
		/// <summary>
		/// The read-only check comes first; index bounds are left to m_List.
		/// </summary>
		public void RemoveAt(int index) {
			if (readOnly) {
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}
		
		void System.Collections.Generic.IList<AtomChannel>.RemoveAt(int index) {
			RemoveAt(index);
		}
		
		void System.Collections.IList.RemoveAt(int index) {
			RemoveAt(index);
		}
		
		
		/// <summary>
		/// The getter wraps the stored feed in a new AtomChannel on every read and returns null for
		/// a null entry. The setter stores the feed held by value.
		/// </summary>
		public AtomChannel this[int index] {
			get {
				return (AtomChannel) this.WrapHelper(m_List[index]);
			}
			set {
				if (readOnly) {
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = this.UnwrapHelper(value);
			}
		}
		
		/// <summary>
		/// Non-generic enumeration uses Asn1Codec.WrappingEnumerator with the same Wrap transform,
		/// so both enumeration paths yield AtomChannel objects.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(AtomChannelList.Wrap));
		}

		/// <summary>
		/// Each item is cloned through AtomChannel.Clone and unwrapped again before it is stored,
		/// so the new list shares no feeds with this one. The new backing list is a fresh
		/// Support.ObjectList, and the read-only flag carries over.
		/// </summary>
		public object Clone() {
			Support.ObjectList vals = new Support.ObjectList();
			for(int i = 0; i < this.Count; i++) {
				vals.Add(UnwrapHelper(this[i].Clone()));
			}
			return new AtomChannelList(vals, readOnly);
		}
	}
	/// <summary>
	/// Turns an inner enumerator over stored objects into a typed one by applying the given
	/// delegate to each non-null Current.
	/// </summary>
	public class AtomChannelEnumerator : System.Collections.Generic.IEnumerator<AtomChannel>, System.Collections.IEnumerator, System.IDisposable {
		private System.Collections.IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap;

		internal AtomChannelEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap) {
			m_Enumerator = enumerator;
			this.Wrap = wrap;
		}
		
		/// <summary>
		/// Null passes through without calling the delegate.
		/// </summary>
		protected object WrapHelper(object o) {
			if (o != null) {
				return Wrap(o);
			}
			return null;
		}
		
		/// <summary>
		/// The delegate runs on every read, so with AtomChannelList.Wrap each access creates a new
		/// wrapper.
		/// </summary>
		public AtomChannel Current {
			get {
				return (AtomChannel) this.WrapHelper(m_Enumerator.Current);
			}
		}
		
		object System.Collections.IEnumerator.Current {
			get {
				return this.WrapHelper(m_Enumerator.Current);
			}
		}
		
		/// <summary>
		/// Position and Reset belong to the inner enumerator; this class keeps no position of its
		/// own.
		/// </summary>
		public bool MoveNext() {
			return m_Enumerator.MoveNext();
		}
		
		public void Reset() {
			m_Enumerator.Reset();
		}
		
		/// <summary>
		/// Only drops the reference to the inner enumerator; that enumerator is not disposed here.
		/// </summary>
		public void Dispose() {
			m_Enumerator = null;
		}
	}
}
