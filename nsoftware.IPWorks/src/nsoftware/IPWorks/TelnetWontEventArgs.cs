/*
 * Holds an option code that is read-only outside this assembly and is assigned through the
 * internal field.
 */
using System;

namespace nsoftware.IPWorks
{
  public class TelnetWontEventArgs : EventArgs
  {
    /// <summary>
    /// Only visible within the assembly.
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
    public TelnetWontEventArgs() {}
  }
}
