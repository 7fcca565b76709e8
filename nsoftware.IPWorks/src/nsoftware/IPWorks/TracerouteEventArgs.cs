/*
 * Event argument types for Traceroute: an error, a hop's number, address and duration, a hop's
 * resolved host name with a status code, and the outcome of an asynchronous call. Every value sits
 * in an internal field that only code in this assembly can set, and public properties expose it
 * read-only.
 */
namespace nsoftware.IPWorks {
  using System;
  using System.ComponentModel;
  using System.Security;

  using Asn1Codec;
  using Support;

#region TracerouteErrorEventArgs

  public class TracerouteErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;

    internal string _Description;

    public int ErrorCode {
      get { return _ErrorCode; }
    }

    public string Description {
      get { return _Description; }
    }

    public TracerouteErrorEventArgs() { }

  }

#endregion

#region TracerouteHopEventArgs

  /// <summary>
  /// The public constructor leaves HopNumber and Duration at 0 and HostAddress null until internal
  /// code sets the fields.
  /// </summary>
  public class TracerouteHopEventArgs : EventArgs {
    internal string Charset;

    internal int _HopNumber;

    internal string _HostAddress;

    internal int _Duration;

    public int HopNumber {
      get { return _HopNumber; }
    }

    public string HostAddress {
      get { return _HostAddress; }
    }

    public int Duration {
      get { return _Duration; }
    }

    public TracerouteHopEventArgs() { }

  }

#endregion

#region TracerouteHopResolvedEventArgs

  public class TracerouteHopResolvedEventArgs : EventArgs {
    internal string Charset;

    internal int _HopNumber;

    internal int _StatusCode;

    internal string _HopHostName;

    public int HopNumber {
      get { return _HopNumber; }
    }

    public int StatusCode {
      get { return _StatusCode; }
    }

    public string HopHostName {
      get { return _HopHostName; }
    }

    public TracerouteHopResolvedEventArgs() { }

  }

#endregion

#region TracerouteAsyncCompletedEventArgs

  /// <summary>
  /// Has no Charset field, unlike the other types here. ErrorCode reads 0 and Description null
  /// while their fields are left unassigned.
  /// </summary>
  public class TracerouteAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;

    internal string _Description;

    public int ErrorCode {
      get { return _ErrorCode; }
    }

    public string Description {
      get { return _Description; }
    }

    public TracerouteAsyncCompletedEventArgs() { }

  }

#endregion

}
