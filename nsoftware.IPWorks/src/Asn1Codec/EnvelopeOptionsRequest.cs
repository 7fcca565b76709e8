using System.Runtime.CompilerServices;

namespace Asn1Codec
{
	/// <summary>
	/// The certificate-request details KeyFormatter records on a certificate's EnvelopeOptions
	/// when it loads a CSR: that it is a request, its version, signature algorithm, subject
	/// details and extensions. They are kept beside the options object for its lifetime.
	/// </summary>
	internal static class EnvelopeOptionsRequest
	{
		internal class Details
		{
			public bool IsRequest;
			public string Version = "";
			public string SignatureAlgorithm = "";
			public string SubjectDetails = "";
			public Support.ObjectList Extensions = new Support.ObjectList();
		}

		private static readonly ConditionalWeakTable<EnvelopeOptions, Details> Table = new ConditionalWeakTable<EnvelopeOptions, Details>();

		internal static Details GetRequestDetails(this EnvelopeOptions options)
		{
			return Table.GetOrCreateValue(options);
		}

		public static void SetIsRequest(this EnvelopeOptions options, bool value)
		{
			options.GetRequestDetails().IsRequest = value;
		}

		public static void SetVersion(this EnvelopeOptions options, string value)
		{
			options.GetRequestDetails().Version = value;
		}

		public static void SetSignatureAlgorithm(this EnvelopeOptions options, string value)
		{
			options.GetRequestDetails().SignatureAlgorithm = value;
		}

		public static void SetSubjectDetails(this EnvelopeOptions options, string value)
		{
			options.GetRequestDetails().SubjectDetails = value;
		}

		public static void SetExtensions(this EnvelopeOptions options, Support.ObjectList value)
		{
			options.GetRequestDetails().Extensions = value;
		}
	}
}
