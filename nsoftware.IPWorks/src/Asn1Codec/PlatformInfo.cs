using System;

namespace Asn1Codec
{
	/// <summary>
	/// Base of the value and helper classes: shared byte constants, the line break, and facts
	/// about the platform the library runs on.
	/// </summary>
	internal abstract class PlatformInfo
	{
		internal static readonly byte[] NoBytes = new byte[0];
		internal static readonly byte[] EmptyArray = NoBytes;
		internal static readonly byte[] EmptyByteArray = NoBytes;
		internal static readonly byte[] EmptyBytes = NoBytes;
		internal static readonly byte[] DefaultPayload = NoBytes;
		internal const string DefaultText = "";
		internal const string CrLf = "\r\n";
		internal static readonly byte[] LineBreakBytes = new byte[] { 13, 10 };
		internal static readonly byte[] CrLfBytes = LineBreakBytes;
		internal static readonly byte[] SpaceBytes = new byte[] { 32 };
		internal static readonly byte[] TabBytes = new byte[] { 9 };

		/// <summary>
		/// The major version of the operating system.
		/// </summary>
		internal static int GetOsMajorVersion()
		{
			return Environment.OSVersion.Version.Major;
		}

		internal static string GetPlatformName()
		{
			return Environment.OSVersion.Platform.ToString();
		}

		/// <summary>
		/// Value equality for subclasses; the base compares references.
		/// </summary>
		public virtual bool Equals2(object other)
		{
			return ReferenceEquals(this, other);
		}
	}
}
