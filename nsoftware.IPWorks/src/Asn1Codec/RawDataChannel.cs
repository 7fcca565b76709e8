using System.Net.Sockets;
using Support;

namespace Asn1Codec
{
	/// <summary>
	/// UDP channel that forwards its events to IUdpEvents only when the owner implements it.
	/// </summary>
	internal class RawDataChannel : SocketBase
	{
		private IUdpEvents events = null;

		internal RawDataChannel(object owner, object syncObject) : base( syncObject)
		{
			if (owner is IUdpEvents)
			{
				events = (IUdpEvents)owner;
			}
		}

		protected override string GetInitialText()
		{
			return "";
		}

		protected override void OnOpened()
		{
			base.OnOpened();
		}

		protected override void OnClosed()
		{
			base.OnClosed();
		}

		protected internal override string HandleSetting( PropertyRequest e )
		{
			if (e.Matches("UseConnection"))
			{
				if (!e.IsQuery())
				{
					SetUseConnection(e.GetBool());
					return "";
				}
				return IsUseConnection().ToString();
			}
			else if (e.Matches("AcceptData"))
			{
				if (!e.IsQuery())
				{
					SetAcceptData(e.GetBool());
					return "";
				}
				return IsAcceptData().ToString();
			}
			else if (e.Matches("DataToSend") && !e.IsQuery())
			{
				// The text is decoded as Latin-1, one byte per character, and sent at once; there
				// is no query for it.
				byte[] bTmp = CodecUtilities.DecodeLatin1ToBytes(e.StringValue());
				SendData(bTmp);
				return "";
			}
			else
			{
				return base.HandleSetting(e);
			}
		}

		public override void OnDataIn(byte[] datagram, string sourceAddress, int sourcePort)
		{
			// Data and ready events are suppressed once an error is pending; errors are always
			// forwarded.
			if (events != null && lastError == null)
			{
				events.FireDataIn(datagram, sourceAddress, sourcePort);
			}
		}

		public override void OnError(int code, string description)
		{
			if (events != null)
			{
				events.FireError(code, description);
			}
		}

		public override void OnReadyToSend()
		{
			if (events != null && lastError == null)
			{
				events.FireReadyToSend();
			}
		}
	}
}
