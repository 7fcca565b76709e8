/*
 * Carries an error code and a description as read-only values, which only code inside this
 * assembly can fill in through the internal fields.
 */
using System;

namespace nsoftware.IPWorks
{
  public class TelnetAsyncCompletedEventArgs : EventArgs
  {
    internal int _ErrorCode;
    public int ErrorCode
    {
      get
      {
        return _ErrorCode;
      }
    }
    internal string _Description;
    public string Description
    {
      get
      {
        return _Description;
      }
    }

    //constructor
    public TelnetAsyncCompletedEventArgs() {}
  }
}
