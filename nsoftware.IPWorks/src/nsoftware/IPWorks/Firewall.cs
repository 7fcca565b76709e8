/*
 * Firewall keeps auto-detect, firewall type, host, port, user and password values in a
 * FirewallSettings object. Each is exposed as a property that forwards to that object and rethrows
 * a MailException as an IPWorksException. FirewallList shows a non-generic IList of
 * FirewallSettings as a list of Firewall: values are unwrapped on the way in, and each stored item
 * is wrapped in a new Firewall on every read. A read-only flag set by the internal constructor
 * makes each mutating list member throw NotSupportedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Asn1Codec;
using Support;

namespace nsoftware.IPWorks {
	public class Firewall : ICloneable, IDisposable, IDescriptiveProperties {

		/// <summary>
		/// Every property goes through this reference. It is null after Dispose, so later property
		/// access throws NullReferenceException, which the MailException handlers do not catch.
		/// </summary>
		private FirewallSettings obj;

		public Firewall()
		{
			obj = new FirewallSettings();
		}

		/// <summary>
		/// Keeps the given FirewallSettings reference rather than copying it, so edits through this
		/// Firewall change the object stored in a FirewallList.
		/// </summary>
		internal Firewall(FirewallSettings obj) {
			this.obj = obj;
		}

		internal FirewallSettings Unwrap() {
			return obj;
		}

		/// <summary>
		/// Whether to load firewall settings automatically.
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public bool AutoDetect { 
			// Each accessor forwards to FirewallSettings and converts only MailException; other
			// exceptions reach the caller unchanged.
			get {
			try {
				return obj.GetAutoDetect();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetAutoDetect(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// The type of firewall.
		/// </summary>
		[System.ComponentModel.DefaultValue(FirewallTypes.fwNone)]
		public FirewallTypes FirewallType { 
			get {
			try {
				// The stored int is cast to FirewallTypes without validation, and the setter
				// passes the enum's int on unchecked, so undefined values can travel both ways.
				return (FirewallTypes) obj.GetFirewallType();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetFirewallType((int) value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// The address of the firewall.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Host { 
			get {
			try {
				return obj.GetHost();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetHost(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// A password if authentication is to be used when connecting through the firewall.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Password { 
			get {
			try {
				return obj.GetPassword();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetPassword(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// The TCP port for the firewall.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int Port { 
			get {
			try {
				// Port is passed through as a plain int; no range check is done in this class.
				return obj.GetPort();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetPort(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		/// <summary>
		/// A user name if authentication is to be used when connecting through the firewall.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string User { 
			get {
			try {
				return obj.GetUser();
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
			set {
			try {
				obj.SetUser(value);
			}catch(MailException e){
				throw (new IPWorksException(e));}
			}
		}


		public void Dispose() {
			// Works whether or not FirewallSettings implements IDisposable, and nulls obj either
			// way, so repeated calls do nothing further.
			if (obj != null && obj is IDisposable) {
				((IDisposable) obj).Dispose();
			}
			obj = null;
		}
		
		/// <summary>
		/// Creates a deep-copy of this Firewall object instance.
		/// </summary>
		public object Clone() {
			// Throws InvalidCastException if FirewallSettings.Clone returns another type, and
			// NullReferenceException after Dispose.
			return new Firewall((FirewallSettings) obj.Clone());
		}

		/// <summary>
		/// Used in the design-time designer.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Yields an empty array, not null, when obj lacks the interface or has been disposed
			// to null.
			if (obj is IDescriptiveProperties) {
				return ((IDescriptiveProperties)obj).GetDescriptiveProps();
			} else {
				return new string[0];
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return ((obj is IDescriptiveProperties) && ((IDescriptiveProperties)obj).GetShouldSerialize());
		}
	}

	/// <summary>
	/// A helper class to make working with Firewall collections easier.
	/// </summary>
	public sealed class FirewallList: ICloneable, System.Collections.Generic.IList<Firewall>, System.Collections.IList {
		/// <summary>
		/// Shared backing list; through this class it receives only FirewallSettings or null.
		/// </summary>
		private System.Collections.IList m_List;
		/// <summary>
		/// Checked by the mutating members only; reads, lookups and enumeration work on a read-only
		/// list.
		/// </summary>
		private bool readOnly;

		internal FirewallList(System.Collections.IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(Firewall value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(Firewall value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(Firewall value)
		{
			return m_List.IndexOf(UnwrapHelper(value)); 
		}

		public void Insert(int index, Firewall value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}

		public bool Remove(Firewall value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			// Tests membership first because IList.Remove returns nothing, so the result reports
			// whether a matching item existed.
			bool contained = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contained;
		}

		public void CopyTo(Firewall[] array, int index)
		{
			// Copying stops silently when the array fills instead of throwing.
			System.Collections.IEnumerator e = this.GetEnumerator();
			while (e.MoveNext()) {
				if (index >= array.Length) break;
				array.SetValue((Firewall) e.Current, index++);
			}
		}

		public System.Collections.Generic.IEnumerator<Firewall> GetEnumerator() {
			// Each element is wrapped per read, so the same stored FirewallSettings yields a new
			// Firewall on each pass.
			return new FirewallEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
		}

		public int Add(object value)
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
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
			// Walks the backing list directly, wrapping non-null elements and copying nulls as
			// null.
			System.Collections.IEnumerator e = m_List.GetEnumerator();
			while (e.MoveNext()) {
				if (index >= array.Length) break;
				array.SetValue(WrapHelper(e.Current), index++);
			}
		}

		
		/// <summary>
		/// Non-Firewall values must be FirewallSettings or the cast throws InvalidCastException.
		/// </summary>
		private static object Wrap(object o) {
			if (o is Firewall) {
				return o;
			}
			return new Firewall((FirewallSettings) o);
		}
		
		/// <summary>
		/// Lets object-typed members accept either form; other types throw InvalidCastException.
		/// </summary>
		private static object Unwrap(object o) {
			if (o is FirewallSettings) {
				return o;
			}
			return ((Firewall)o).Unwrap();
		}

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

		int System.Collections.Generic.ICollection<Firewall>.Count {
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
		/// Adds clones, and each Add checks readOnly, so a read-only target throws on the first
		/// item of a non-empty coll.
		/// </summary>
		public void AddRange(FirewallList coll)
		{
				foreach(Firewall item in coll)
				{
					Add((Firewall)item.Clone());
				}
		}

		public void Clear()
		{
			if (readOnly) {
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}

		void System.Collections.Generic.ICollection<Firewall>.Clear()
		{
			this.Clear();
		}

		void System.Collections.IList.Clear()
		{
			this.Clear();
		}

		/// <summary>
		/// Reported from the backing list, independently of this wrapper's read-only flag.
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

		bool System.Collections.IList.IsReadOnly {
			get {
				return this.IsReadOnly;
			}
		}

		bool System.Collections.Generic.ICollection<Firewall>.IsReadOnly {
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

		void System.Collections.Generic.IList<Firewall>.RemoveAt(int index)
		{
			this.RemoveAt(index);
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			this.RemoveAt(index);
		}

		public Firewall this[int index] {
			get { 
				// Every read returns a new Firewall around the stored FirewallSettings, so
				// reference equality between two reads fails.
				return (Firewall)WrapHelper(m_List[index]); 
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
			return new WrappingEnumerator(m_List.GetEnumerator(), new ObjectTransform(Wrap));
		}

		public object Clone() {
			// Copies by reading each wrapped item, cloning it and storing the unwrapped clone. The
			// read-only flag is carried over, and a null entry throws NullReferenceException at
			// Clone.
			ObjectList new_list = new ObjectList();
			for (int i = 0; i < this.Count; i++)
				new_list.Add(UnwrapHelper(this[i].Clone()));
			return new FirewallList(new_list, this.readOnly);
		}
	}

}
