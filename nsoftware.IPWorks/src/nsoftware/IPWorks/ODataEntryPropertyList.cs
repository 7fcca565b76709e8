/*
 * Exposes three kinds of OData items as public wrapper objects over internal Asn1Codec objects,
 * along with list and enumerator types that keep the internal objects in a plain IList and wrap
 * them on the way out. Add, Insert and the indexer setters pass values through UnwrapHelper before
 * storing them. The indexer getters, CopyTo and the enumerators pass stored items through
 * WrapHelper, so each read builds a new wrapper around the same inner object unless the stored
 * item is already a wrapper. Contains, IndexOf and Remove also unwrap first, so they compare inner
 * objects rather than wrapper instances. ODataSchemaAssociation and ODataSchemaEntity read each
 * property from their inner object on demand and turn its Asn1Codec.MailException into
 * IPWorksException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
namespace nsoftware.IPWorks
{
	#region Collections
	#region ODataEntryPropertyList
	/// <summary>
	/// Typed list view over an IList of Asn1Codec.EntityProperty items. The constructor keeps the
	/// list reference it is given without copying it, so a change made through either reference is
	/// seen through the other.
	/// </summary>
	public sealed class ODataEntryPropertyList : System.ICloneable, System.Collections.Generic.IList<nsoftware.IPWorks.ODataEntryProperty>, System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataEntryProperty>, System.Collections.Generic.IEnumerable<nsoftware.IPWorks.ODataEntryProperty>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection
	{
		/// <summary>
		/// Holds unwrapped items or null. Callers only ever receive the wrappers that WrapHelper
		/// builds from these items.
		/// </summary>
		private System.Collections.IList m_List;
		/// <summary>
		/// Fixed at construction and checked first in every mutating member, so a read-only list
		/// throws NotSupportedException before m_List is touched. It does not stop edits made
		/// through another reference to the same inner list.
		/// </summary>
		private bool readOnly;
		
		/// <summary>
		/// Internal, so only library code can create these lists or decide whether they are
		/// read-only.
		/// </summary>
		internal ODataEntryPropertyList(System.Collections.IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}
		
		public int Count
		{
			get
			{
				return m_List.Count;
			}
		}
		
		#region IList implementation
		/// <summary>
		/// Non-generic indexer with the same conversions as the typed one. Setting a value that is
		/// neither an EntityProperty nor an ODataEntryProperty fails with InvalidCastException
		/// inside Unwrap, after the read-only check has passed.
		/// </summary>
		object System.Collections.IList.this[int index]
		{
			get
			{
				return WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
				{
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}
		
		
		#endregion
		#region ICollection implementation
		
		/// <summary>
		/// Both explicit Count implementations forward to the public Count, which reads
		/// m_List.Count live.
		/// </summary>
		int System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataEntryProperty>.Count
		{
			get
			{
				return this.Count;
			}
		}
		
		int System.Collections.ICollection.Count
		{
			get
			{
				return this.Count;
			}
		}
		
		/// <summary>
		/// Comes from the inner list, so code that locks SyncRoot locks the same object as any
		/// other holder of m_List.
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return m_List.IsSynchronized;
			}
		}
		
		public object SyncRoot
		{
			get
			{
				return m_List.SyncRoot;
			}
		}
		#endregion
		#region Custom implementation
		/// <summary>
		/// Clones each element of coll before adding it, so this list receives independent copies
		/// instead of sharing inner objects with coll. A null coll throws NullReferenceException at
		/// the foreach. On a read-only target the first Add throws and nothing is added.
		/// </summary>
		public void AddRange(nsoftware.IPWorks.ODataEntryPropertyList coll)
		{
			foreach (nsoftware.IPWorks.ODataEntryProperty o in coll)
			{
				Add((nsoftware.IPWorks.ODataEntryProperty) o.Clone());
			}
		}
		
		/// <summary>
		/// Stores only the inner object of value, and a null value is stored as null. The wrapper
		/// passed in is not kept, so later reads of that slot return a different wrapper over the
		/// same inner object.
		/// </summary>
		public void Add(nsoftware.IPWorks.ODataEntryProperty value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Returns the index reported by the inner IList.Add. A raw EntityProperty is accepted as
		/// well, because Unwrap passes it through unchanged.
		/// </summary>
		public int Add(object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			return m_List.Add(UnwrapHelper(value));
		}
		
		public void Clear()
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}
		
		/// <summary>
		/// The generic and non-generic Clear both route through the public Clear, so they keep its
		/// read-only check.
		/// </summary>
		void System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataEntryProperty>.Clear()
		{
			Clear();
		}
		void System.Collections.IList.Clear()
		{
			Clear();
		}
		
		/// <summary>
		/// Compares using the inner objects. For example, with p = list[0], Contains(p) unwraps p
		/// to the stored EntityProperty and returns true, even though p is a different wrapper
		/// instance from any other read of that slot.
		/// </summary>
		public bool Contains(nsoftware.IPWorks.ODataEntryProperty value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public bool Contains(object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Taken from the inner list and independent of readOnly, so a read-only list can still
		/// report false here.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return m_List.IsFixedSize;
			}
		}
		
		/// <summary>
		/// Reflects only the readOnly flag, not whether the inner list itself accepts changes.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return readOnly;
			}
		}
		bool System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataEntryProperty>.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}
		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}
		
		/// <summary>
		/// Finds the first slot whose stored object equals the unwrapped value by the inner list's
		/// equality, or -1 if there is none.
		/// </summary>
		public int IndexOf(nsoftware.IPWorks.ODataEntryProperty value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public int IndexOf(object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Range checking of index is left to the inner list's Insert.
		/// </summary>
		public void Insert(int index, nsoftware.IPWorks.ODataEntryProperty value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		public void Insert(int index, object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		/// <summary>
		/// Checks membership before removing, so the result says whether anything was removed. For
		/// example, with [a, b], Remove(wrapper of b) finds b, removes it and returns true.
		/// Remove(wrapper of c) returns false and leaves the list unchanged.
		/// </summary>
		public bool Remove(nsoftware.IPWorks.ODataEntryProperty value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool contains = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contains;
		}
		
		/// <summary>
		/// The IList form returns nothing, so a caller cannot tell whether an item was found.
		/// </summary>
		public void Remove(object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Remove(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Both explicit RemoveAt forms call the public RemoveAt, so the read-only check applies to
		/// them too.
		/// </summary>
		void System.Collections.Generic.IList<nsoftware.IPWorks.ODataEntryProperty>.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		void System.Collections.IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		
		/// <summary>
		/// Each get wraps the stored object again. Two reads of one slot therefore give separate
		/// wrapper instances that share one inner EntityProperty, and a change made through either
		/// one is visible through the other.
		/// </summary>
		public nsoftware.IPWorks.ODataEntryProperty this[int index]
		{
			get
			{
				return (nsoftware.IPWorks.ODataEntryProperty)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
				{
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}
		
		public void RemoveAt(int index)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Walks this list's own enumerator, whose Current is already a wrapper, so WrapHelper
		/// hands it back unchanged. Copying stops when the array is full. For example, 5 items with
		/// an array of length 4 and index 2 fill positions 2 and 3 and leave out the last three
		/// items.
		/// </summary>
		public void CopyTo(nsoftware.IPWorks.ODataEntryProperty[] array, int index)
		{
			System.Collections.IEnumerator en = GetEnumerator();
			while(en.MoveNext() && index < array.Length)
			{
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		
		/// <summary>
		/// Enumerates the raw inner list and wraps each item. The array's element type must accept
		/// ODataEntryProperty, or SetValue throws InvalidCastException.
		/// </summary>
		public void CopyTo(System.Array array, int index)
		{
			System.Collections.IEnumerator en = m_List.GetEnumerator();
			while(en.MoveNext() && index < array.Length)
			{
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		

		#endregion
		#region IEnumerable implementation
		/// <summary>
		/// Wrapping is done lazily by the enumerator on each Current read, not once per item up
		/// front.
		/// </summary>
		public System.Collections.Generic.IEnumerator<nsoftware.IPWorks.ODataEntryProperty> GetEnumerator()
		{
			return new nsoftware.IPWorks.ODataEntryPropertyEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
		}
		
		/// <summary>
		/// The non-generic path uses Asn1Codec.WrappingEnumerator with the same static Wrap
		/// delegate, so both enumeration paths yield the same wrapper type.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
		}
		#endregion
		#region Wrapping and unwrapping helper functions
		/// <summary>
		/// Returns an item that is already a wrapper as it is. Anything else is cast to
		/// EntityProperty, so an item of another type throws InvalidCastException.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is nsoftware.IPWorks.ODataEntryProperty)
			{
				return (nsoftware.IPWorks.ODataEntryProperty) o;
			}
			return new nsoftware.IPWorks.ODataEntryProperty((Asn1Codec.EntityProperty) o);
		}
		
		/// <summary>
		/// Inverse of Wrap: an EntityProperty passes through unchanged, and a wrapper yields its
		/// inner object.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is Asn1Codec.EntityProperty)
			{
				return (Asn1Codec.EntityProperty) o;
			}
			return ((nsoftware.IPWorks.ODataEntryProperty) o).Unwrap();
		}
		
		/// <summary>
		/// Lets null slots read back as null instead of reaching the casts in Wrap.
		/// </summary>
		private object WrapHelper(object o)
		{
			if (o != null)
			{
				return Wrap(o);
			}
			return null;
		}
		
		/// <summary>
		/// Lets a null value be stored as null instead of reaching the wrapper cast in Unwrap.
		/// </summary>
		private object UnwrapHelper(object o)
		{
			if (o != null)
			{
				return Unwrap(o);
			}
			return null;
		}
		#endregion
		#region ICloneable Members
        /// <summary>
        /// Copies each item through its wrapper's Clone and stores the unwrapped copy in a new
        /// ArrayList. The result keeps this list's readOnly flag. A null slot makes this[i].Clone()
        /// throw NullReferenceException.
        /// </summary>
        public object Clone()
        {
            ArrayList newList = new ArrayList();
            for (int i = 0; i < this.Count; i++)
            {
                newList.Add(UnwrapHelper(this[i].Clone()));
            }
            return new nsoftware.IPWorks.ODataEntryPropertyList(newList, this.readOnly);
        }
		#endregion
	}
	#endregion

	#region ODataEntryPropertyEnumerator
	/// <summary>
	/// Adapts a non-generic enumerator to the typed interface by applying the transform on every
	/// Current read.
	/// </summary>
	public class ODataEntryPropertyEnumerator : System.Collections.Generic.IEnumerator<nsoftware.IPWorks.ODataEntryProperty>
	{
		private System.Collections.IEnumerator m_Enumerator;
		/// <summary>
		/// The transform applied to each raw item. The list passes its static Wrap here.
		/// </summary>
		private Asn1Codec.ObjectTransform Wrap;
		
		internal ODataEntryPropertyEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}
		
		#region IEnumerator implementation
		/// <summary>
		/// Moves in step with the inner enumerator, so position and end-of-sequence match it
		/// exactly.
		/// </summary>
		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}
		
		/// <summary>
		/// Behaves exactly as the inner enumerator's Reset does.
		/// </summary>
		public void Reset()
		{
			m_Enumerator.Reset();
		}
		#endregion
		#region Wrapping and unwrapping helper function
		/// <summary>
		/// Passes null through without calling the transform.
		/// </summary>
		protected object WrapHelper(object o)
		{
			if (o != null)
			{
				return Wrap(o);
			}
			return null;
		}
		#endregion
		/// <summary>
		/// Casts the transformed item, so a transform that returns another type throws
		/// InvalidCastException here.
		/// </summary>
		public nsoftware.IPWorks.ODataEntryProperty Current
		{
			get
			{
				return (nsoftware.IPWorks.ODataEntryProperty)WrapHelper(m_Enumerator.Current);
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return WrapHelper(m_Enumerator.Current);
			}
		}
		
		/// <summary>
		/// Drops the inner enumerator without disposing it. Any later MoveNext, Reset or Current
		/// throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			m_Enumerator = null;
		}
	}
	#endregion
	#endregion
	#region ODataSchemaAssociation
	/// <summary>
	/// Read-only view over an Asn1Codec.Association2 in which RefConstraintIndex is the only
	/// setter. Every getter calls the inner object each time and caches nothing.
	/// </summary>
	public class ODataSchemaAssociation : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties
	{
		/// <summary>
		/// Shared with any list that stores this object. Null after Dispose.
		/// </summary>
		Asn1Codec.Association2 obj;
		
		/// <summary>
		/// Creates a standalone inner object that is not tied to any list.
		/// </summary>
		public ODataSchemaAssociation()
		{
			obj = new Asn1Codec.Association2();
		}
		
		/// <summary>
		/// Wraps the given object without copying it, which is how list reads share state with the
		/// stored item.
		/// </summary>
		internal ODataSchemaAssociation(Asn1Codec.Association2 obj)
		{
			this.obj = obj;
		}
		
		/// <summary>
		/// Returns the same reference, so a list that stores the result shares all later changes
		/// with this wrapper.
		/// </summary>
		internal Asn1Codec.Association2 Unwrap()
		{
			return this.obj;
		}
		
		/// <summary>
		/// The DefaultValue attributes are designer and serializer metadata only; the actual value
		/// always comes from the inner object. Only Asn1Codec.MailException is translated into
		/// IPWorksException; other exceptions pass through unchanged.
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public bool ContainsTarget
		{
			get
			{
				try
				{ 
					return this.obj.ContainsTarget();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Description
		{
			get
			{
				try
				{ 
					return this.obj.LongDescription();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string FromRole
		{
			get
			{
				try
				{ 
					return this.obj.FromRole();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string FromRoleDescription
		{
			get
			{
				try
				{ 
					return this.obj.FromRoleType();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string FromRoleEntity
		{
			get
			{
				try
				{ 
					return this.obj.ToRoleType();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Casts the inner integer directly to the enum. An undefined value is not rejected and
		/// comes back as a numeric enum value.
		/// </summary>
		[System.ComponentModel.DefaultValue(nsoftware.IPWorks.AssociationMultiplicities.nmZeroOne)]
		public nsoftware.IPWorks.AssociationMultiplicities FromRoleMultiplicity
		{
			get
			{
				try
				{ 
					return (nsoftware.IPWorks.AssociationMultiplicities) this.obj.FromMultiplicity();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string FromRoleSummary
		{
			get
			{
				try
				{ 
					return this.obj.ToRoleLabel();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Name
		{
			get
			{
				try
				{ 
					return this.obj.Name();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue(true)]
		public bool Nullable
		{
			get
			{
				try
				{ 
					return this.obj.IsNullable();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue(nsoftware.IPWorks.AssociationDeleteActions.daNone)]
		public nsoftware.IPWorks.AssociationDeleteActions OnDelete
		{
			get
			{
				try
				{ 
					return (nsoftware.IPWorks.AssociationDeleteActions) this.obj.DeleteAction();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Partner
		{
			get
			{
				try
				{ 
					return this.obj.Partner();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Reads the count from the inner object each time.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int RefConstraintCount
		{
			get
			{
				try
				{ 
					return this.obj.ConstraintCount();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Stored on the inner object through SetChildIndex. Any range checking happens there, and
		/// a MailException it throws reaches callers as IPWorksException.
		/// </summary>
		[System.ComponentModel.DefaultValue(0)]
		public int RefConstraintIndex
		{
			get
			{
				try
				{ 
					return this.obj.ChildIndex();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
			set
			{
				try
				{ 
					this.obj.SetChildIndex(value);
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Read from the same inner object on which RefConstraintIndex stores its value.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string RefConstraintProperty
		{
			get
			{
				try
				{ 
					return this.obj.CurrentPropertyName();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string RefConstraintReferencedProperty
		{
			get
			{
				try
				{ 
					return this.obj.CurrentReferencedPropertyName();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Relationship
		{
			get
			{
				try
				{ 
					return this.obj.RelationshipName();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Summary
		{
			get
			{
				try
				{ 
					return this.obj.Summary();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string ToRole
		{
			get
			{
				try
				{ 
					return this.obj.ToRole();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string ToRoleDescription
		{
			get
			{
				try
				{ 
					return this.obj.FromRoleLabel();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string ToRoleEntity
		{
			get
			{
				try
				{ 
					return this.obj.FromRoleName();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Uses the same unchecked integer-to-enum cast as FromRoleMultiplicity.
		/// </summary>
		[System.ComponentModel.DefaultValue(nsoftware.IPWorks.AssociationMultiplicities.nmZeroOne)]
		public nsoftware.IPWorks.AssociationMultiplicities ToRoleMultiplicity
		{
			get
			{
				try
				{ 
					return (nsoftware.IPWorks.AssociationMultiplicities) this.obj.ToMultiplicity();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string ToRoleSummary
		{
			get
			{
				try
				{ 
					return this.obj.ToRoleName();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Type
		{
			get
			{
				try
				{ 
					return this.obj.TypeName();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Disposes the inner object only if it implements IDisposable. A wrapper read from a list
		/// shares that list's stored object, so disposing it also affects the list's item.
		/// Afterwards every getter and Clone throw NullReferenceException, which is not translated.
		/// A second call finds obj null and does nothing.
		/// </summary>
		public void Dispose()
		{
			if (this.obj != null && this.obj is System.IDisposable)
			{
				((System.IDisposable) this.obj).Dispose();
			}
			this.obj = null;
		}
		
		/// <summary>
		/// Builds a new wrapper over a clone of the inner object, so the copy shares no state with
		/// this one.
		/// </summary>
		public object Clone()
		{
			return new nsoftware.IPWorks.ODataSchemaAssociation((Asn1Codec.Association2) this.obj.Clone());
		}
		
		
		/// <summary>
		/// Hidden from IntelliSense by EditorBrowsable. Returns an empty array when the inner
		/// object does not implement IDescriptiveProperties.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps()
		{
			if (this.obj is Asn1Codec.IDescriptiveProperties)
			{
				return ((Asn1Codec.IDescriptiveProperties) this.obj).GetDescriptiveProps();
			}
			return new string[]{};
		}
		
		/// <summary>
		/// Returns false when the inner object does not implement IDescriptiveProperties.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize()
		{
			if (this.obj is Asn1Codec.IDescriptiveProperties)
			{
				return ((Asn1Codec.IDescriptiveProperties) this.obj).GetShouldSerialize();
			}
			return false;
		}
	
	}
	#endregion

	#region Collections
	#region ODataSchemaAssociationList
	/// <summary>
	/// Typed list of ODataSchemaAssociation over an IList of Association2 items. It follows the
	/// same storage, read-only and wrapping rules as ODataEntryPropertyList.
	/// </summary>
	public sealed class ODataSchemaAssociationList : System.ICloneable, System.Collections.Generic.IList<nsoftware.IPWorks.ODataSchemaAssociation>, System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaAssociation>, System.Collections.Generic.IEnumerable<nsoftware.IPWorks.ODataSchemaAssociation>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection
	{
		/// <summary>
		/// Stores Association2 objects or null, never the public wrappers.
		/// </summary>
		private System.Collections.IList m_List;
		private bool readOnly;
		
		/// <summary>
		/// Keeps the caller's list reference as it is.
		/// </summary>
		internal ODataSchemaAssociationList(System.Collections.IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}
		
		public int Count
		{
			get
			{
				return m_List.Count;
			}
		}
		
		#region IList implementation
		object System.Collections.IList.this[int index]
		{
			get
			{
				return WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
				{
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}
		
		
		#endregion
		#region ICollection implementation
		
		int System.Collections.ICollection.Count
		{
			get
			{
				return this.Count;
			}
		}
		
		int System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaAssociation>.Count
		{
			get
			{
				return this.Count;
			}
		}
		
		public bool IsSynchronized
		{
			get
			{
				return m_List.IsSynchronized;
			}
		}
		
		public object SyncRoot
		{
			get
			{
				return m_List.SyncRoot;
			}
		}
		#endregion
		#region Custom implementation
		/// <summary>
		/// Each association from coll is cloned before it is added, so editing the added items does
		/// not touch coll's items.
		/// </summary>
		public void AddRange(nsoftware.IPWorks.ODataSchemaAssociationList coll)
		{
			foreach (nsoftware.IPWorks.ODataSchemaAssociation o in coll)
			{
				Add((nsoftware.IPWorks.ODataSchemaAssociation) o.Clone());
			}
		}
		
		/// <summary>
		/// Stores value.Unwrap(), so the list and the caller's wrapper share one Association2.
		/// </summary>
		public void Add(nsoftware.IPWorks.ODataSchemaAssociation value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(UnwrapHelper(value));
		}
		
		public int Add(object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			return m_List.Add(UnwrapHelper(value));
		}
		
		public void Clear()
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}
		
		void System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaAssociation>.Clear()
		{
			Clear();
		}
		void System.Collections.IList.Clear()
		{
			Clear();
		}
		
		/// <summary>
		/// Matching uses Association2 equality, because both the argument and the stored items are
		/// unwrapped before comparison.
		/// </summary>
		public bool Contains(nsoftware.IPWorks.ODataSchemaAssociation value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public bool Contains(object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Reported from the inner list regardless of readOnly.
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return m_List.IsFixedSize;
			}
		}
		
		public bool IsReadOnly
		{
			get
			{
				return readOnly;
			}
		}
		bool System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaAssociation>.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}
		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}
		
		public int IndexOf(nsoftware.IPWorks.ODataSchemaAssociation value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public int IndexOf(object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		/// <summary>
		/// Out-of-range indexes are rejected by the inner list, not here.
		/// </summary>
		public void Insert(int index, nsoftware.IPWorks.ODataSchemaAssociation value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		public void Insert(int index, object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		/// <summary>
		/// Returns true only if a matching Association2 was present before the removal; otherwise
		/// the list is left as it was.
		/// </summary>
		public bool Remove(nsoftware.IPWorks.ODataSchemaAssociation value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool contains = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contains;
		}
		
		public void Remove(object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Remove(UnwrapHelper(value));
		}
		
		void System.Collections.IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		void System.Collections.Generic.IList<nsoftware.IPWorks.ODataSchemaAssociation>.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		
		/// <summary>
		/// Each get wraps the stored Association2 again, so repeated reads give separate wrappers
		/// over one shared inner object.
		/// </summary>
		public nsoftware.IPWorks.ODataSchemaAssociation this[int index]
		{
			get
			{
				return (nsoftware.IPWorks.ODataSchemaAssociation)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
				{
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}
		
		public void RemoveAt(int index)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Wrapping is done by the enumerator, and WrapHelper leaves those wrappers unchanged.
		/// Items beyond the end of the array are not copied.
		/// </summary>
		public void CopyTo(nsoftware.IPWorks.ODataSchemaAssociation[] array, int index)
		{
			System.Collections.IEnumerator en = GetEnumerator();
			while(en.MoveNext() && index < array.Length)
			{
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		
		/// <summary>
		/// The target array must accept ODataSchemaAssociation elements, or SetValue throws.
		/// </summary>
		public void CopyTo(System.Array array, int index)
		{
			System.Collections.IEnumerator en = m_List.GetEnumerator();
			while(en.MoveNext() && index < array.Length)
			{
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		

		#endregion
		#region IEnumerable implementation
		/// <summary>
		/// Conversion to ODataSchemaAssociation happens when Current is read, not in advance.
		/// </summary>
		public System.Collections.Generic.IEnumerator<nsoftware.IPWorks.ODataSchemaAssociation> GetEnumerator()
		{
			return new nsoftware.IPWorks.ODataSchemaAssociationEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
		}
		#endregion
		#region Wrapping and unwrapping helper functions
		/// <summary>
		/// Any stored item other than Association2 or ODataSchemaAssociation fails the cast with
		/// InvalidCastException.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is nsoftware.IPWorks.ODataSchemaAssociation)
			{
				return (nsoftware.IPWorks.ODataSchemaAssociation) o;
			}
			return new nsoftware.IPWorks.ODataSchemaAssociation((Asn1Codec.Association2) o);
		}
		
		/// <summary>
		/// Raw Association2 values pass through, so Add(object) accepts either form.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is Asn1Codec.Association2)
			{
				return (Asn1Codec.Association2) o;
			}
			return ((nsoftware.IPWorks.ODataSchemaAssociation) o).Unwrap();
		}
		
		private object WrapHelper(object o)
		{
			if (o != null)
			{
				return Wrap(o);
			}
			return null;
		}
		
		private object UnwrapHelper(object o)
		{
			if (o != null)
			{
				return Unwrap(o);
			}
			return null;
		}
		#endregion
		#region ICloneable Members
        /// <summary>
        /// Produces an independent copy of every association, and the copy keeps the readOnly
        /// setting.
        /// </summary>
        public object Clone()
        {
            ArrayList newList = new ArrayList();
            for (int i = 0; i < this.Count; i++)
            {
                newList.Add(UnwrapHelper(this[i].Clone()));
            }
            return new nsoftware.IPWorks.ODataSchemaAssociationList(newList, this.readOnly);
        }
		#endregion
	}
	#endregion

	#region ODataSchemaAssociationEnumerator
	/// <summary>
	/// Same adapter as ODataEntryPropertyEnumerator, with the result typed as
	/// ODataSchemaAssociation.
	/// </summary>
	public class ODataSchemaAssociationEnumerator : System.Collections.Generic.IEnumerator<nsoftware.IPWorks.ODataSchemaAssociation>
	{
		private System.Collections.IEnumerator m_Enumerator;
		private Asn1Codec.ObjectTransform Wrap;
		
		internal ODataSchemaAssociationEnumerator(System.Collections.IEnumerator enumerator, Asn1Codec.ObjectTransform wrap)
		{
			m_Enumerator = enumerator;
			Wrap = wrap;
		}
		
		#region IEnumerator implementation
		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}
		
		public void Reset()
		{
			m_Enumerator.Reset();
		}
		#endregion
		#region Wrapping and unwrapping helper function
		protected object WrapHelper(object o)
		{
			if (o != null)
			{
				return Wrap(o);
			}
			return null;
		}
		#endregion
		public nsoftware.IPWorks.ODataSchemaAssociation Current
		{
			get
			{
				// Throws InvalidCastException if the transform returns something other than
				// ODataSchemaAssociation.
				return (nsoftware.IPWorks.ODataSchemaAssociation)WrapHelper(m_Enumerator.Current);
			}
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return WrapHelper(m_Enumerator.Current);
			}
		}
		
		/// <summary>
		/// Leaves the inner enumerator undisposed, and later calls throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			m_Enumerator = null;
		}
	}
	#endregion
	#endregion
	#region ODataSchemaEntity
	/// <summary>
	/// Read-only wrapper over an Asn1Codec.EntitySet that exposes three string properties. Each
	/// property is read from the inner object on demand.
	/// </summary>
	public class ODataSchemaEntity : System.ICloneable, System.IDisposable, Asn1Codec.IDescriptiveProperties
	{
		Asn1Codec.EntitySet obj;
		
		/// <summary>
		/// Creates a standalone EntitySet that is not linked to any list.
		/// </summary>
		public ODataSchemaEntity()
		{
			obj = new Asn1Codec.EntitySet();
		}
		
		/// <summary>
		/// Shares the given EntitySet with whoever created this wrapper.
		/// </summary>
		internal ODataSchemaEntity(Asn1Codec.EntitySet obj)
		{
			this.obj = obj;
		}
		
		internal Asn1Codec.EntitySet Unwrap()
		{
			return this.obj;
		}
		
		/// <summary>
		/// A MailException from the inner object is rethrown as IPWorksException; the DefaultValue
		/// attribute does not supply the value.
		/// </summary>
		[System.ComponentModel.DefaultValue("")]
		public string Description
		{
			get
			{
				try
				{ 
					return this.obj.LongDescription();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Name
		{
			get
			{
				try
				{ 
					return this.obj.Name();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		[System.ComponentModel.DefaultValue("")]
		public string Summary
		{
			get
			{
				try
				{ 
					return this.obj.Summary();
				}
				catch (Asn1Codec.MailException ex)
				{ 
					throw new IPWorksException(ex);
				}
			}
		}
		
		/// <summary>
		/// Disposing a wrapper read from a list also disposes the EntitySet that list still holds,
		/// if it is IDisposable. Later property reads throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (this.obj != null && this.obj is System.IDisposable)
			{
				((System.IDisposable) this.obj).Dispose();
			}
			this.obj = null;
		}
		
		/// <summary>
		/// The cast assumes the inner Clone returns an EntitySet.
		/// </summary>
		public object Clone()
		{
			return new nsoftware.IPWorks.ODataSchemaEntity((Asn1Codec.EntitySet) this.obj.Clone());
		}
		
		
		/// <summary>
		/// Falls back to an empty array when the inner object does not describe its properties.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps()
		{
			if (this.obj is Asn1Codec.IDescriptiveProperties)
			{
				return ((Asn1Codec.IDescriptiveProperties) this.obj).GetDescriptiveProps();
			}
			return new string[]{};
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public bool GetShouldSerialize()
		{
			if (this.obj is Asn1Codec.IDescriptiveProperties)
			{
				return ((Asn1Codec.IDescriptiveProperties) this.obj).GetShouldSerialize();
			}
			return false;
		}
	
	}
	#endregion

	#region Collections
	#region ODataSchemaEntityList
	/// <summary>
	/// Typed list of ODataSchemaEntity over an IList of EntitySet items, following the same rules
	/// as the other two lists.
	/// </summary>
	public sealed class ODataSchemaEntityList : System.ICloneable, System.Collections.Generic.IList<nsoftware.IPWorks.ODataSchemaEntity>, System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaEntity>, System.Collections.Generic.IEnumerable<nsoftware.IPWorks.ODataSchemaEntity>, System.Collections.IEnumerable, System.Collections.IList, System.Collections.ICollection
	{
		private System.Collections.IList m_List;
		/// <summary>
		/// Checked before every change; the inner list itself stays writable through other
		/// references.
		/// </summary>
		private bool readOnly;
		
		internal ODataSchemaEntityList(System.Collections.IList list, bool readOnly)
		{
			m_List = list;
			this.readOnly = readOnly;
		}
		
		public int Count
		{
			get
			{
				return m_List.Count;
			}
		}
		
		#region IList implementation
		object System.Collections.IList.this[int index]
		{
			get
			{
				return WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
				{
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}
		
		
		#endregion
		#region ICollection implementation
		
		int System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaEntity>.Count
		{
			get
			{
				return this.Count;
			}
		}
		
		int System.Collections.ICollection.Count
		{
			get
			{
				return this.Count;
			}
		}
		
		public bool IsSynchronized
		{
			get
			{
				return m_List.IsSynchronized;
			}
		}
		
		public object SyncRoot
		{
			get
			{
				return m_List.SyncRoot;
			}
		}
		#endregion
		#region Custom implementation
		/// <summary>
		/// Each entity from coll is cloned first, so the added entries are independent of coll's
		/// entries.
		/// </summary>
		public void AddRange(nsoftware.IPWorks.ODataSchemaEntityList coll)
		{
			foreach (nsoftware.IPWorks.ODataSchemaEntity o in coll)
			{
				Add((nsoftware.IPWorks.ODataSchemaEntity) o.Clone());
			}
		}
		
		/// <summary>
		/// Only the EntitySet is stored, so later reads return a different wrapper over the same
		/// object.
		/// </summary>
		public void Add(nsoftware.IPWorks.ODataSchemaEntity value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Add(UnwrapHelper(value));
		}
		
		public int Add(object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			return m_List.Add(UnwrapHelper(value));
		}
		
		public void Clear()
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Clear();
		}
		
		void System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaEntity>.Clear()
		{
			Clear();
		}
		void System.Collections.IList.Clear()
		{
			Clear();
		}
		
		/// <summary>
		/// Matches by EntitySet, so any wrapper over a stored EntitySet is found.
		/// </summary>
		public bool Contains(nsoftware.IPWorks.ODataSchemaEntity value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public bool Contains(object value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}
		
		public bool IsFixedSize
		{
			get
			{
				return m_List.IsFixedSize;
			}
		}
		
		public bool IsReadOnly
		{
			get
			{
				return readOnly;
			}
		}
		bool System.Collections.IList.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}
		bool System.Collections.Generic.ICollection<nsoftware.IPWorks.ODataSchemaEntity>.IsReadOnly
		{
			get
			{
				return this.IsReadOnly;
			}
		}
		
		/// <summary>
		/// Returns -1 when no stored EntitySet equals the unwrapped value.
		/// </summary>
		public int IndexOf(nsoftware.IPWorks.ODataSchemaEntity value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public int IndexOf(object value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
		
		public void Insert(int index, nsoftware.IPWorks.ODataSchemaEntity value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		public void Insert(int index, object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Insert(index, UnwrapHelper(value));
		}
		
		/// <summary>
		/// Checks membership first and then removes, so the result tells whether an item was
		/// removed.
		/// </summary>
		public bool Remove(nsoftware.IPWorks.ODataSchemaEntity value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			bool contains = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return contains;
		}
		
		public void Remove(object value)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.Remove(UnwrapHelper(value));
		}
		
		void System.Collections.Generic.IList<nsoftware.IPWorks.ODataSchemaEntity>.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		void System.Collections.IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}
		
		/// <summary>
		/// Two reads of one slot give two ODataSchemaEntity instances over one EntitySet.
		/// </summary>
		public nsoftware.IPWorks.ODataSchemaEntity this[int index]
		{
			get
			{
				return (nsoftware.IPWorks.ODataSchemaEntity)WrapHelper(m_List[index]);
			}
			set
			{
				if (readOnly)
				{
					throw new System.NotSupportedException("Operation prohibited: list is read-only.");
				}
				m_List[index] = UnwrapHelper(value);
			}
		}
		
		public void RemoveAt(int index)
		{
			if (readOnly)
			{
				throw new System.NotSupportedException("Operation prohibited: list is read-only.");
			}
			m_List.RemoveAt(index);
		}

		/// <summary>
		/// Stops silently once the array is full instead of throwing.
		/// </summary>
		public void CopyTo(nsoftware.IPWorks.ODataSchemaEntity[] array, int index)
		{
			System.Collections.IEnumerator en = GetEnumerator();
			while(en.MoveNext() && index < array.Length)
			{
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		
		/// <summary>
		/// Wraps each raw item before writing it, so the array must accept ODataSchemaEntity.
		/// </summary>
		public void CopyTo(System.Array array, int index)
		{
			System.Collections.IEnumerator en = m_List.GetEnumerator();
			while(en.MoveNext() && index < array.Length)
			{
				array.SetValue(WrapHelper(en.Current), index++);
			}
		}
		

		#endregion
		#region IEnumerable implementation
		public System.Collections.Generic.IEnumerator<nsoftware.IPWorks.ODataSchemaEntity> GetEnumerator()
		{
			return new nsoftware.IPWorks.ODataSchemaEntityEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Asn1Codec.WrappingEnumerator(m_List.GetEnumerator(), new Asn1Codec.ObjectTransform(Wrap));
		}
		#endregion
		#region Wrapping and unwrapping helper functions
		/// <summary>
		/// Any item other than EntitySet or ODataSchemaEntity throws InvalidCastException here.
		/// </summary>
		private static object Wrap(object o)
		{
			if (o is nsoftware.IPWorks.ODataSchemaEntity)
			{
				return (nsoftware.IPWorks.ODataSchemaEntity) o;
			}
			return new nsoftware.IPWorks.ODataSchemaEntity((Asn1Codec.EntitySet) o);
		}
		
		private static object Unwrap(object o)
		{
			if (o is Asn1Codec.EntitySet)
			{
				return (Asn1Codec.EntitySet) o;
			}
			return ((nsoftware.IPWorks.ODataSchemaEntity) o).Unwrap();
		}
		
		private object WrapHelper(object o)
		{
			if (o != null)
			{
				return Wrap(o);
			}
			return null;
		}
		
		private object UnwrapHelper(object o)
		{
			if (o != null)
			{
				return Unwrap(o);
			}
			return null;
		}
		#endregion
		#region ICloneable Members
        /// <summary>
        /// Copies each entity through its wrapper's Clone into a new ArrayList and keeps readOnly.
        /// A null slot makes the loop throw NullReferenceException.
        /// </summary>
        public object Clone()
        {
            ArrayList newList = new ArrayList();
            for (int i = 0; i < this.Count; i++)
            {
                newList.Add(UnwrapHelper(this[i].Clone()));
            }
            return new nsoftware.IPWorks.ODataSchemaEntityList(newList, this.readOnly);
        }
		#endregion
	}
	#endregion
	#endregion
}
