/*
 * Holds an option code that callers can read but only code in this assembly can set.
 */
using System;

namespace nsoftware.IPWorks
{
  public class TelnetWillEventArgs : EventArgs
  {
    /// <summary>
    /// No public property exposes this value.
    /// </summary>
    internal string Charset;
    internal int _OptionCode;
    public int OptionCode
    {
      get
      {
        return _OptionCode;
      }
    }

    //constructor
    public TelnetWillEventArgs() {}
  }
}
