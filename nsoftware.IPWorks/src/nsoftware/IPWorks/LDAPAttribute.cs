using System;
using System.ComponentModel;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks
{
	/// <summary>
	///   Represents a single LDAP attribute and its value(s).
	/// </summary>
	/// <remarks>
	///   The LDAPAttribute type represents an attribute or attribute-value assertion in an LDAP directory.
	/// </remarks>
	public class LDAPAttribute : ICloneable, IDisposable , Asn1Codec.IDescriptiveProperties
	{
		/// <summary>
		/// All public properties forward to this object and turn its exceptions into
		/// IPWorksException, so callers see one exception type.
		/// </summary>
		private Asn1Codec.DirectoryAttribute obj;
			
		/// <summary>
		///   Creates a new instance of LDAPAttribute.
		/// </summary>
		public LDAPAttribute()
		{
			obj = new Asn1Codec.DirectoryAttribute();
		}

		/// <summary>
		///   Creates a new instance of LDAPAttribute, with the given attribute type.
		/// </summary>
		/// <param name="attributeType">
		///   The attribute type to use. For example, specify "cn" to create a common name attribute.
		/// </param>
		public LDAPAttribute(string attributeType)
		{
			obj = new Asn1Codec.DirectoryAttribute(attributeType);
		}
		
		/// <summary>
		///   Creates a new instance of LDAPAttribute with the given attribute type and value.
		/// </summary>
		/// <param name="attributeType">
		///   The attribute type to use. For example, specify "cn" to create a common name attribute.
		/// </param>
		/// <param name="value">
		///   The attribute value to use.
		/// </param>
		public LDAPAttribute(string attributeType, string value)
		{
			obj = new Asn1Codec.DirectoryAttribute(attributeType, value);
		}
		
		/// <summary>
		///   Creates a new instance of LDAPAttribute with the given attribute type and value.
		/// </summary>
		/// <param name="attributeType">
		///   The attribute type to use. For example, specify "cn" to create a common name attribute.
		/// </param>
		/// <param name="value">
		///   The attribute value to use.
		/// </param>
		/// <param name="LDAPAttributeModOp">
		///   The modification operation to perform on the attribute.
		/// </param>
		public LDAPAttribute(string attributeType, string value, LDAPAttributeModOps LDAPAttributeModOp)
		{
			// The enum value is passed on as its integer, so enum members must match the codes the
			// inner attribute expects.
			obj = new Asn1Codec.DirectoryAttribute(attributeType, value, (int) LDAPAttributeModOp);
		}

		/// <summary>
		/// Wraps an existing internal attribute without copying it; changes through this wrapper
		/// reach the shared object.
		/// </summary>
		internal LDAPAttribute(Asn1Codec.DirectoryAttribute obj)
		{
			this.obj = obj;
		}
		
		internal Asn1Codec.DirectoryAttribute Unwrap()
		{
			return obj;
		}

		/// <summary>
		///   The attribute type (e.g. "cn").
		/// </summary>
		/// <remarks>
		///   AttributeType specifies the type of this attribute. LDAP attribute types are short
		///   strings such as "cn" (which stands for "common name"), "o" (for "organization") and
		///   "givenName".
		/// </remarks>
		[DefaultValue("")]
		public string AttributeType
		{
			set
			{
				try
				{
					obj.SetName(value);
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
			get
			{
				try
				{
					return obj.GetName();
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
		}

		/// <summary>
		///   The modification operation to perform on the attribute. 
		/// </summary>
		/// <remarks>
		///   This property can be used to specify a modification to perform on an attribute.
		/// </remarks>
		[DefaultValue(LDAPAttributeModOps.amoAdd)]
		public LDAPAttributeModOps ModOp
		{
			set
			{
				try
				{
					obj.SetModOp((int) value);
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
			get
			{
				try
				{
					return (LDAPAttributeModOps) obj.GetModOp();
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
		}

		/// <summary>
		///   The binary value of this attribute.
		/// </summary>
		/// <remarks>
		///   This value is the binary representation of the attribute. The Value property provides
		///   the string representation.
		///   </remarks>
		public byte[] ValueB
		{
			set
			{
				try
				{
					// The array is copied before storing, so later changes to the caller's array
					// do not alter the attribute. Null is passed through unchanged.
					obj.SetEncodedValue(value != null ? (byte[]) value.Clone() : null);
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
			get
			{
				try
				{
					// The stored bytes are returned as they are, unlike the setter, which copies
					// its input.
					return obj.GetValue();
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
		}
		
		/// <summary>
		///   The value of this attribute.
		/// </summary>
		/// <remarks>
		///   This value is the string representation of the attribute. The ValueB property provides
		///   the binary representation.
		/// </remarks>
		public string Value
		{
			set
			{
				try
				{
					// The text is turned into bytes with the encoding that ToDisplayString
					// returns, and the getter decodes with the same one, so a value round-trips.
					obj.SetEncodedValue(Support.TextCodec.GetBytes(value, obj.ToDisplayString()));
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
			get
			{
				try
				{
					return Support.TextCodec.GetString(obj.GetValue(),obj.ToDisplayString());
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
		}
		
		/// <summary>
		///   Sets the value of this attribute from a portion of the supplied byte array.
		/// </summary>
		/// <param name="value">The byte array containing the value to set.</param>
		/// <param name="offset">The starting offset into the byte array.</param>
		/// <param name="length">The number of bytes to copy.</param>
		public void SetValue(byte[] value, int offset, int length) {
			try
			{
				// Offset and length are handed on unchecked; any range error comes from the inner
				// attribute.
				obj.SetValueSegment(value, offset, length);
			}
			catch(Asn1Codec.MailException e)
			{
				throw new IPWorksException(e);
			}
		}

		/// <summary>
		///   Releases any resources associated with this object.
		/// </summary>
		public void Dispose()
		{
			// The inner object is disposed only if it implements IDisposable. It is always
			// released afterwards, so later property access fails with a null reference.
			if(obj != null && (object)obj is System.IDisposable)
				((System.IDisposable)(object)obj).Dispose();
			obj = null;
		}
		
		public object Clone()
		{
			// Clones the inner attribute, so the copy shares no state with this instance. Calling
			// this after Dispose throws.
			return new LDAPAttribute((Asn1Codec.DirectoryAttribute)obj.Clone());
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps()
		{
			// Falls back to an empty array when the inner object does not expose descriptive
			// properties.
			return ((object)obj is Asn1Codec.IDescriptiveProperties) ? ((Asn1Codec.IDescriptiveProperties)(object)obj).GetDescriptiveProps() : new String[0];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize()
		{
			return ((object)obj is Asn1Codec.IDescriptiveProperties) && ((Asn1Codec.IDescriptiveProperties)(object)obj).GetShouldSerialize();
		}
	}
}
