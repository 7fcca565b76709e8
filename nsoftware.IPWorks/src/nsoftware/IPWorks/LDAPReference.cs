using System;
using System.ComponentModel;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks
{
	/// <summary>
	///   Represents a reference to a single LDAP entry.
	/// </summary>
	/// <remarks>
	///   The LDAPReference type represents a pointer to an LDAP entry.
	/// </remarks>
	public class LDAPReference : ICloneable, IDisposable , Asn1Codec.IDescriptiveProperties
	{
		/// <summary>
		/// URL exposes only a getter, so the text can be set only through the inner object given to
		/// the internal constructor.
		/// </summary>
		private Asn1Codec.StringValue obj;
			
		/// <summary>
		///   Creates a new instance of LDAPReference.
		/// </summary>
		public LDAPReference()
		{
			obj = new Asn1Codec.StringValue();
		}

		/// <summary>
		/// Wraps an existing value without copying it, so the wrapper and its owner share state.
		/// </summary>
		internal LDAPReference(Asn1Codec.StringValue obj)
		{
			this.obj = obj;
		}
		
		internal Asn1Codec.StringValue Unwrap()
		{
			return obj;
		}

		/// <summary>
		///   The LDAP URL of the LDAP entry.
		/// </summary>
		/// <remarks>
		///   This is the Uniform Resource Locator (URL, also called a Uniform Resource Identifier - URI) 
		///   corresponding to the LDAPReference.
		/// </remarks>
		[DefaultValue("")]
		public string URL
		{
			get
			{
				try
				{
					return obj.GetText();
				}
				catch(Asn1Codec.MailException e)
				{
					throw new IPWorksException(e);
				}
			}
		}

		/// <summary>
		///   Releases any resources associated with this object.
		/// </summary>
		public void Dispose()
		{
			// The reference is always cleared, so URL or Clone after Dispose fails with a null
			// reference.
			if(obj != null && (object)obj is System.IDisposable)
				((System.IDisposable)(object)obj).Dispose();
			obj = null;
		}
		
		public object Clone()
		{
			return new LDAPReference((Asn1Codec.StringValue)obj.Clone());
		}
		
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps()
		{
			return ((object)obj is Asn1Codec.IDescriptiveProperties) ? ((Asn1Codec.IDescriptiveProperties)(object)obj).GetDescriptiveProps() : new String[0];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize()
		{
			return ((object)obj is Asn1Codec.IDescriptiveProperties) && ((Asn1Codec.IDescriptiveProperties)(object)obj).GetShouldSerialize();
		}
	}
}
