/*
 * Accepts a file only when its name ends in ".queued", compared ordinally and so case-sensitively.
 */
namespace Asn1Codec {
using System;
using Support;


	internal class QueuedFileFilter : ICertificateSelector {
		public bool SelectCertificate(FilePath path, String fileName) {
			return fileName.EndsWith(".queued", StringComparison.Ordinal);
		}
	}

}
