/*
 * Event-argument classes carry data from an SMTP component to its event handlers, and an exception
 * type reports SMTP failures. Each class keeps its data in internal fields that code in the same
 * assembly fills in before raising the event. The public properties only read those fields back.
 * The one exception is SmtpSSLServerAuthenticationEventArgs.Accept, which a handler can also set.
 * Every class except SmtpAsyncCompletedEventArgs also holds a Charset field next to its data.
 */
using System;

namespace nsoftware.IPWorks {
/// <summary>
/// The public constructors pass their arguments straight to IPWorksException. The internal one that
/// wraps an Asn1Codec.MailException can only be called from inside this assembly.
/// </summary>
public class IPWorksSmtpException : IPWorksException  {
  public IPWorksSmtpException() : base() {
  }

  public IPWorksSmtpException(String msg) : base(msg) {
  }

  public IPWorksSmtpException(String msg, System.Exception e) : base(msg, e)  {
  }

  internal IPWorksSmtpException(Asn1Codec.MailException e) : base(e)  {
  }
}

public class SmtpConnectionStatusEventArgs : System.EventArgs {
  internal string Charset;
  internal string _ConnectionEvent;
  /// <summary>
  /// Numeric fields in these classes start at 0, so a property reads 0 if its field is never
  /// assigned.
  /// </summary>
  internal int _StatusCode = 0;
  internal string _Description;

  
  public string ConnectionEvent {
    get {
      return _ConnectionEvent;
    }
  }
  
  public int StatusCode {
    get {
      return _StatusCode;
    }
  }
  
  public string Description {
    get {
      return _Description;
    }
  }

  public SmtpConnectionStatusEventArgs() { }
}

public class SmtpEndTransferEventArgs : System.EventArgs {
  internal string Charset;
  internal int _Direction = 0;

  
  public int Direction {
    get {
      return _Direction;
    }
  }

  public SmtpEndTransferEventArgs() { }
}

public class SmtpErrorEventArgs : System.EventArgs {
  internal string Charset;
  internal int _ErrorCode = 0;
  internal string _Description;

  
  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }
  
  public string Description {
    get {
      return _Description;
    }
  }

  public SmtpErrorEventArgs() { }
}

public class SmtpExpandEventArgs : System.EventArgs {
  internal string Charset;
  internal string _Address;

  
  public string Address {
    get {
      return _Address;
    }
  }

  public SmtpExpandEventArgs() { }
}

public class SmtpPITrailEventArgs : System.EventArgs {
  internal string Charset;
  internal int _Direction = 0;
  internal string _Message;

  
  public int Direction {
    get {
      return _Direction;
    }
  }
  
  public string Message {
    get {
      return _Message;
    }
  }

  public SmtpPITrailEventArgs() { }
}

public class SmtpSSLServerAuthenticationEventArgs : System.EventArgs {
  internal string Charset;
  internal byte[] _CertEncodedB;
  internal string _CertSubject;
  internal string _CertIssuer;
  internal string _Status;
  /// <summary>
  /// Accept starts false and stays false unless a handler assigns it.
  /// </summary>
  internal bool _Accept = false;

  
  public byte[] CertEncodedB {
    get {
      return _CertEncodedB;
    }
  }
  
  /// <summary>
  /// CertEncoded stores nothing itself. Each read decodes CertEncodedB with this object's Charset,
  /// so both fields must be set before a handler reads it.
  /// </summary>
  public string CertEncoded {
    get {
      return Support.TextCodec.GetString(CertEncodedB, Charset);
    }
  }
  
  public string CertSubject {
    get {
      return _CertSubject;
    }
  }
  
  public string CertIssuer {
    get {
      return _CertIssuer;
    }
  }
  
  public string Status {
    get {
      return _Status;
    }
  }
  
  /// <summary>
  /// This is the only property with a setter in the file, so it is the one value a handler can
  /// change on these objects.
  /// </summary>
  public bool Accept {
    get {
      return _Accept;
    }
    
    set {
      _Accept = value;
    }
  }

  public SmtpSSLServerAuthenticationEventArgs() { }
}

public class SmtpSSLStatusEventArgs : System.EventArgs {
  internal string Charset;
  internal string _Message;

  
  public string Message {
    get {
      return _Message;
    }
  }

  public SmtpSSLStatusEventArgs() { }
}

public class SmtpStartTransferEventArgs : System.EventArgs {
  internal string Charset;
  internal int _Direction = 0;

  
  public int Direction {
    get {
      return _Direction;
    }
  }

  public SmtpStartTransferEventArgs() { }
}

public class SmtpTransferEventArgs : System.EventArgs {
  internal string Charset;
  internal int _Direction = 0;
  /// <summary>
  /// BytesTransferred is a long, so byte counts larger than the int range still fit. PercentDone
  /// stays an int.
  /// </summary>
  internal long _BytesTransferred = 0;
  internal int _PercentDone = 0;

  
  public int Direction {
    get {
      return _Direction;
    }
  }
  
  public long BytesTransferred {
    get {
      return _BytesTransferred;
    }
  }
  
  public int PercentDone {
    get {
      return _PercentDone;
    }
  }

  public SmtpTransferEventArgs() { }
}

/// <summary>
/// This class has no Charset field and exposes only an error code and a description.
/// </summary>
public class SmtpAsyncCompletedEventArgs : System.EventArgs {
  internal int _ErrorCode = 0;
  internal string _Description;

  
  public int ErrorCode {
    get {
      return _ErrorCode;
    }
  }
  
  public string Description {
    get {
      return _Description;
    }
  }

  public SmtpAsyncCompletedEventArgs() { }
}

}
