/*
 * Delivers received bytes for one connection, with EOL as a flag. Text is derived from TextB
 * through Support.TextCodec using the internal Charset.
 */
using System;
using System.Text;

namespace nsoftware.IPWorks {
	

        public class IpdaemonDataInEventArgs : EventArgs {

        internal string Charset;
        internal string _ConnectionId;
        internal byte[] _TextB;
        internal bool _EOL;

	public string ConnectionId { get { return this._ConnectionId; } }

	public byte[] TextB { get { return this._TextB; } }

	/// <summary>
	/// Decodes again on every read; use TextB when you need the raw bytes.
	/// </summary>
	public string Text { get {return Support.TextCodec.GetString(this.TextB, this.Charset);} }

	public bool EOL { get { return this._EOL; } }

	public IpdaemonDataInEventArgs() : base()
	{
	}

	}
}
