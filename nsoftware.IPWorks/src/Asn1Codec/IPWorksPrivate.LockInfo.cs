/*
 * Records one lock's details, which are set only through a constructor and read back through
 * getters. The class has no setters, so a changed value needs a new instance.
 */
using System;

namespace Asn1Codec
{
	/// <summary>
	/// (This class is internal, not for client use.)
	/// </summary>
	internal class LockInfo : CloneableBase

	{
		private String owner;
		private String token;
		private String timeout;
		private String lockType;
		private String path;
		private String scope;
		private bool exclusive;

		/// <summary>
		/// Parameters start with scope and lockType, not the field order; because most arguments
		/// are Strings, a swapped argument still compiles.
		/// </summary>
		public LockInfo(String scope, String lockType, String owner, String token, String timeout, String path, bool exclusive)
		{
			this.owner = owner;
			this.token = token;
			this.timeout = timeout;
			this.lockType = lockType;
			this.path = path;
			this.scope = scope;
			this.exclusive = exclusive;
		}

		/// <summary>
		/// Six-argument form sets exclusive to false.
		/// </summary>
		public LockInfo(String scope, String lockType, String owner, String token, String timeout, String path) : this(scope, lockType, owner, token, timeout, path, false)
		{
		}

		/// <summary>
		/// The default instance uses empty strings rather than null for every text field.
		/// </summary>
		public LockInfo()
		{
			owner = "";
			token = "";
			timeout = "";
			lockType = "";
			path = "";
			scope = "";
			exclusive = false;
		}

		public String GetOwner()
		{
			return(owner);
		}

		public String GetToken()
		{
			return(token);
		}

		public String GetTimeout()
		{
			return(timeout);
		}

		public String GetLockType()
		{
			return(lockType);
		}

		public String GetPath()
		{
			return(path);
		}

		public String GetScope()
		{
			return(scope);
		}

		public bool IsExclusive()
		{
			return(exclusive);
		}

		#region ICloneable Implementations

		/// <summary>
		/// Shallow copy; every field is a string or a bool, so nothing mutable is shared.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
		#endregion
	}
}
