/*
 * Carries one listed resource's details in protected internal fields, which code in the assembly
 * can assign directly, while the getters only read them back.
 */
using System;

namespace Asn1Codec
{
	/// <summary>
	/// (This class is internal, not for client use.)
	/// </summary>
	internal class ResourceInfo : CloneableBase
	{
		protected internal String Name;
		protected internal String Path;
		protected internal bool Collection;
		protected internal bool Hidden;
		protected internal long Size;
		protected internal String ContentType;

		public ResourceInfo(String name, String path, bool collection, bool hidden, long size, String contentType)
		{
			Name = name;
			Path = path;
			Collection = collection;
			Hidden = hidden;
			Size = size;
			ContentType = contentType;
		}

		/// <summary>
		/// The default instance uses empty strings and zero size rather than nulls.
		/// </summary>
		public ResourceInfo()
		{
			Name = "";
			Path = "";
			Collection = false;
			Hidden = false;
			Size = 0L;
			ContentType = "";
		}

		public String GetName()
		{
			return(Name);
		}

		public String GetPath()
		{
			return(Path);
		}

		public bool IsCollection()
		{
			return(Collection);
		}

		public bool IsHidden()
		{
			return(Hidden);
		}

		public long GetSize()
		{
			return(Size);
		}

		public String GetContentType()
		{
			return(ContentType);
		}

		#region ICloneable Members

		/// <summary>
		/// Shallow copy; every field is a string, bool or long, so the copy shares no mutable
		/// state.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}
}
