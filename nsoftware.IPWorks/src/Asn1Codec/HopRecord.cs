using System;
using System.Net.Sockets;

namespace Asn1Codec
{
	/// <summary>
	/// Result of one traceroute hop. Clone is shallow, but all its fields are strings or values.
	/// </summary>
	internal class HopRecord : ICloneable
	{
		public HopRecord(string address, string hostName, int roundTrip)
		{
			this.address = address;
			this.hostName = hostName;
			this.roundTrip = roundTrip;
		}

		/// <summary>
		/// The empty record has blank strings instead of nulls, so callers can test Length.
		/// </summary>
		public HopRecord()
		{
			address = "";
			hostName = "";
			roundTrip = 0;
			statusCode = 0;
			statusText = "";
		}

		private string address;

		public string GetAddress()
		{
			return address;
		}

		private string hostName;

		public string GetHostName()
		{
			return hostName;
		}


		private int roundTrip;

		public int GetRoundTrip()
		{
			return roundTrip;
		}

		private int statusCode;

		public int GetStatusCode()
		{
			return statusCode;
		}

		/// <summary>
		/// Set by TraceRouteClient when the hop's probe is sent; the round trip is measured from
		/// it.
		/// </summary>
		internal long sentTicks;

		private string statusText;

		public string GetStatusText()
		{
			return statusText;
		}




		public void SetAddress(string val)
		{
			address = val;
		}

		public void SetHostName(string val)
		{
			hostName = val;
		}

		public void SetRoundTrip(int val)
		{
			roundTrip = val;
		}

		public void SetStatusCode(int val)
		{
			statusCode = val;
		}

		public void SetStatusText(string val)
		{
			statusText = val;
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
