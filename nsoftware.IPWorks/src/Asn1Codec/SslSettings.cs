/*
 * Records the details of the last server certificate offered over SSL and decides whether to
 * accept it using four optional exact-match filters. Status messages are also gathered into a
 * CRLF-separated log that ClearLog empties.
 */
namespace Asn1Codec {
using System;
using Support;


	internal class SslSettings : ISslEvents {
		/// <summary>
		/// Status lines from FireSSLStatus are gathered here until ClearLog replaces the builder.
		/// </summary>
		private TextBuilder log = new TextBuilder();
		private string issuerFilter = "";
		private string statusFilter = "";
		private string subjectFilter = "";
		private string certificateHashFilter = "";
		private string issuer = "";
		private string status = "";
		private string subject = "";
		private string details = "";
		/// <summary>
		/// Holds the encoded certificate from the most recent authentication event, or null before
		/// any event.
		/// </summary>
		private byte[] certificateEncoded;

		public void ClearLog() {
			log = new TextBuilder();
		}

		public string GetIssuerFilter() {
			return issuerFilter;
		}

		public void SetIssuerFilter(String value) {
			issuerFilter = value;
		}

		public string GetStatusFilter() {
			return statusFilter;
		}

		public void SetStatusFilter(String value) {
			statusFilter = value;
		}

		public string GetSubjectFilter() {
			return subjectFilter;
		}

		public void SetSubjectFilter(String value) {
			subjectFilter = value;
		}

		public string GetCertificateHashFilter() {
			return certificateHashFilter;
		}

		public void SetCertificateHashFilter(String value) {
			certificateHashFilter = value;
		}

		public byte[] GetCertificateEncoded() {
			return certificateEncoded;
		}

		public string GetIssuer() {
			return issuer;
		}

		public string GetStatus() {
			return status;
		}

		public string GetSubject() {
			return subject;
		}

		public string GetDetails() {
			return details;
		}

		public string GetLog() {
			return log.GetText();
		}

		/// <summary>
		/// Certificate details are stored before any check, so the getters show the last
		/// certificate offered whether or not it was accepted.
		/// </summary>
		public virtual void FireSSLServerAuthentication(byte[] certEncoded, String subject, String issuer, String status, bool[] accept) {
			certificateEncoded = certEncoded;
			this.subject = subject;
			this.issuer = issuer;
			this.status = status;
			// A certificate already accepted by the caller stays accepted and no filter runs.
			if (accept[0]!=false) {
				return;
			}

			// With all four filters empty, the certificate is never accepted here.
			if (issuerFilter.Length==0 && statusFilter.Length==0 && subjectFilter.Length==0 && certificateHashFilter.Length==0) {
				return;
			}

			// Each non-empty filter must match exactly and case-sensitively; the first mismatch
			// leaves the certificate rejected.
			if (subjectFilter.Length>0 && !subjectFilter.Equals(subject)) {
				return;
			}

			if (issuerFilter.Length>0 && !issuerFilter.Equals(issuer)) {
				return;
			}

			if (statusFilter.Length>0 && !statusFilter.Equals(status)) {
				return;
			}

			// The hash filter is compared with the value Certificate2 returns from
			// GetSignatureAlgorithm for the decoded certificate.
			if (certificateHashFilter.Length>0) {
				try {
					Certificate2  certificate = new Certificate2(certEncoded);
					if (!certificateHashFilter.Equals(certificate.GetSignatureAlgorithm())) {
						return;
					}
				}
				catch (MailException ) {
					return;
				}
			}

			// Reached only when every non-empty filter matched.
			accept[0] = true;
		}

		/// <summary>
		/// Each status message is logged on its own line, ended with CRLF.
		/// </summary>
		public virtual void FireSSLStatus(String status) {
			log.Append(status + "\r\n");
		}
	}

}
