using System.Security.Cryptography;

namespace Asn1Codec
{
	/// <summary>
	/// Base of the managed DSA implementation; Finalize is the release hook a subclass runs from
	/// its own cleanup, and the base holds nothing to release.
	/// </summary>
	internal abstract class DsaBase : DSA
	{
#pragma warning disable 0114, 0465
		protected virtual void Finalize()
		{
		}
#pragma warning restore 0114, 0465
	}
}
