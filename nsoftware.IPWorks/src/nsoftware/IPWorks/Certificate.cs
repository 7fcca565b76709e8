using System;
using Asn1Codec;

namespace nsoftware.IPWorks
{
	/// <summary>
	/// A digital certificate, as the components take and return it. It wraps the library's
	/// internal certificate object.
	/// </summary>
	public class Certificate
	{
		private readonly Certificate2 certificate;

		internal Certificate(Certificate2 certificate)
		{
			this.certificate = certificate;
		}

		internal Certificate2 Unwrap()
		{
			return certificate;
		}
	}
}
