/*
 * Carries one parsed header's part index, field name and raw value bytes to Mime's OnHeader
 * handlers.
 */
using System;


namespace nsoftware.BribeNex {
public class MimeHeaderEventArgs : EventArgs {
  internal string Charset;

  internal int _PartIndex;
	public int PartIndex { 
    get {
			return _PartIndex;
		}
  }

  internal string _Field;
	public string Field { 
    get {
			return _Field;
		}
  }

  internal byte[] _ValueB;
	public byte[] ValueB { 
    get {
			return _ValueB;
		}
  }

	/// <summary>
	/// Decoded on every read with the charset FireHeader copied.
	/// </summary>
	public string Value { get { return Support.TextCodec.GetString(ValueB, Charset); } }
}

}
