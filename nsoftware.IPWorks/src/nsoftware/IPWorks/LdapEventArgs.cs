using System;

using nsoftware.IPWorks;

namespace nsoftware.IPWorks{
  /// <summary>
  /// Error type for this directory client. The public constructors follow the usual exception
  /// pattern, and the internal one wraps a codec exception so it surfaces under this type.
  /// </summary>
  public class IPWorksLdapException : IPWorksException {
public IPWorksLdapException() { }
public IPWorksLdapException(string msg) : base(msg) { }
public IPWorksLdapException(string msg, System.Exception e) : base(msg, e) { }
    /// <summary>
    /// Internal only, so callers cannot build this exception from the codec's exception type
    /// themselves; the message comes from the wrapped exception by way of the base constructor.
    /// </summary>
    internal IPWorksLdapException(Asn1Codec.MailException e) : base(e) { }
}

/// <summary>
/// Carries one computer entry per raised event. All values are read-only to handlers because the
/// internal fields are set by the component before raising.
/// </summary>
public class LdapComputerListEventArgs : EventArgs {

  /// <summary>
  /// Charset is held on every args type so text can be decoded consistently. In this type no
  /// property reads it; only types with byte-array members use it.
  /// </summary>
  internal string Charset;

  internal string _name;
  internal string _operatingSystem;
  internal string _lastLogon;
  internal int _logonCount;
  internal string _dn;

  /// <summary>
    /// A name for the computer. 
  /// </summary>
  public string name
  {
    get {
      return _name; 
    }
  }

  
  /// <summary>
    /// The OS this computer is running. 
  /// </summary>
  public string operatingSystem
  {
    get {
      return _operatingSystem; 
    }
  }

  
  /// <summary>
    /// The date of this computers last logon. 
  /// </summary>
  public string lastLogon
  {
    get {
      return _lastLogon; 
    }
  }

  
  /// <summary>
    /// The number of times this computer has logged on. 
  /// </summary>
  public int logonCount
  {
    get {
      return _logonCount; 
    }
  }

  
  /// <summary>
    /// The distinguished name of this computer. 
  /// </summary>
  public string dn
  {
    get {
      return _dn; 
    }
  }


}

public class LdapConnectedEventArgs : EventArgs {

  internal string Charset;

  internal int _StatusCode;
  internal string _Description;

  /// <summary>
    /// This is the numeric code returned by the server indicating the connection status. 
  /// </summary>
  public int StatusCode
  {
    get {
      return _StatusCode; 
    }
  }

  
  /// <summary>
    /// This is the human-readable description returned by the server. 
  /// </summary>
  public string Description
  {
    get {
      return _Description; 
    }
  }


}

/// <summary>
/// Reports connection progress. ConnectionEvent is free text, so handlers should not depend on
/// exact wording.
/// </summary>
public class LdapConnectionStatusEventArgs : EventArgs {

  internal string Charset;

  internal string _ConnectionEvent;
  internal int _StatusCode;
  internal string _Description;

  /// <summary>
    /// This is the connection event. 
  /// </summary>
  public string ConnectionEvent
  {
    get {
      return _ConnectionEvent; 
    }
  }

  
  /// <summary>
    /// This is the numeric status code for the event. 
  /// </summary>
  public int StatusCode
  {
    get {
      return _StatusCode; 
    }
  }

  
  /// <summary>
    /// This is the description of the status code. 
  /// </summary>
  public string Description
  {
    get {
      return _Description; 
    }
  }


}

public class LdapDisconnectedEventArgs : EventArgs {

  internal string Charset;

  internal int _StatusCode;
  internal string _Description;

  /// <summary>
    /// This is the numeric code returned by the server indicating the connection status. 
  /// </summary>
  public int StatusCode
  {
    get {
      return _StatusCode; 
    }
  }

  
  /// <summary>
    /// This is the human-readable description returned by the server. 
  /// </summary>
  public string Description
  {
    get {
      return _Description; 
    }
  }


}

public class LdapErrorEventArgs : EventArgs {

  internal string Charset;

  internal int _ErrorCode;
  internal string _Description;

  /// <summary>
    /// This is the error code. 
  /// </summary>
  public int ErrorCode
  {
    get {
      return _ErrorCode; 
    }
  }

  
  /// <summary>
    /// This is a human-readable description of the error that occurred. 
  /// </summary>
  public string Description
  {
    get {
      return _Description; 
    }
  }


}

/// <summary>
/// Result of an extended operation. ResponseValueB may hold binary data, so ResponseValue only
/// makes sense when those bytes are text in Charset.
/// </summary>
public class LdapExtendedResponseEventArgs : EventArgs {

  internal string Charset;

  internal int _MessageId;
  internal string _DN;
  internal int _ResultCode;
  internal string _ResultDescription;
  internal string _ResponseName;
  internal byte[] _ResponseValueB;

  /// <summary>
    /// This is the message ID of the request (extended operation) that this response is for. 
  /// </summary>
  public int MessageId
  {
    get {
      return _MessageId; 
    }
  }

  
  /// <summary>
    /// This is the distinguished name of the Entry that the operation matched. An empty value is returned if a match was not made. 
  /// </summary>
  public string DN
  {
    get {
      return _DN; 
    }
  }

  
  /// <summary>
    /// This is the ResultCode of the response. 
  /// </summary>
  public int ResultCode
  {
    get {
      return _ResultCode; 
    }
  }

  
  /// <summary>
    /// This is a human-readable description of the ResultCode. 
  /// </summary>
  public string ResultDescription
  {
    get {
      return _ResultDescription; 
    }
  }

  
  /// <summary>
    /// This is the object identifier associated with the response. 
  /// </summary>
  public string ResponseName
  {
    get {
      return _ResponseName; 
    }
  }

  
  /// <summary>
    /// This is the extended response value. 
  /// </summary>
  public byte[] ResponseValueB
  {
    get {
      return _ResponseValueB; 
    }
  }
  
  /// <summary>
  /// Decoded on each read from ResponseValueB using this instance's Charset, so the string form
  /// always mirrors the raw bytes and is never cached or stored separately.
  /// </summary>
  public string ResponseValue { get { return Support.TextCodec.GetString(ResponseValueB, Charset); } }

}

/// <summary>
/// Carries one group entry per raised event, with read-only name, description and distinguished
/// name.
/// </summary>
public class LdapGroupListEventArgs : EventArgs {

  internal string Charset;

  internal string _name;
  internal string _description;
  internal string _dn;

  /// <summary>
    /// The group name. 
  /// </summary>
  public string name
  {
    get {
      return _name; 
    }
  }

  
  /// <summary>
    /// A description for this group. 
  /// </summary>
  public string description
  {
    get {
      return _description; 
    }
  }

  
  /// <summary>
    /// The distinguished name of this group. 
  /// </summary>
  public string dn
  {
    get {
      return _dn; 
    }
  }


}

/// <summary>
/// Protocol trace entry. Direction is a plain integer and Message is raw text; handlers get
/// read-only values.
/// </summary>
public class LdapPITrailEventArgs : EventArgs {

  internal string Charset;

  internal int _Direction;
  internal string _Description;
  internal string _Message;

  public int Direction
  {
    get {
      return _Direction; 
    }
  }

  
  /// <summary>
    /// Indicates what type of message was sent or received. 
  /// </summary>
  public string Description
  {
    get {
      return _Description; 
    }
  }

  
  public string Message
  {
    get {
      return _Message; 
    }
  }


}

/// <summary>
/// Same result fields as the search-complete and extended-response args, raised for ordinary
/// operation results.
/// </summary>
public class LdapResultEventArgs : EventArgs {

  internal string Charset;

  internal int _MessageId;
  internal string _DN;
  internal int _ResultCode;
  internal string _ResultDescription;

  /// <summary>
    /// This is the message ID of the request (extended operation) that this response is for. 
  /// </summary>
  public int MessageId
  {
    get {
      return _MessageId; 
    }
  }

  
  /// <summary>
    /// This is the distinguished name of the Entry that the operation matched. An empty value is returned if a match was not made. 
  /// </summary>
  public string DN
  {
    get {
      return _DN; 
    }
  }

  
  /// <summary>
    /// This is the ResultCode of the response. 
  /// </summary>
  public int ResultCode
  {
    get {
      return _ResultCode; 
    }
  }

  
  /// <summary>
    /// This is a human-readable description of the ResultCode. 
  /// </summary>
  public string ResultDescription
  {
    get {
      return _ResultDescription; 
    }
  }


}

/// <summary>
/// Raised once a search finishes. MessageId matches the search request so handlers can pair it with
/// the results that came before it.
/// </summary>
public class LdapSearchCompleteEventArgs : EventArgs {

  internal string Charset;

  internal int _MessageId;
  internal string _DN;
  internal int _ResultCode;
  internal string _ResultDescription;

  /// <summary>
    /// This is the message ID of the request (extended operation) that this response is for. 
  /// </summary>
  public int MessageId
  {
    get {
      return _MessageId; 
    }
  }

  
  /// <summary>
    /// This is the distinguished name of the Entry that the operation matched. An empty value is returned if a match was not made. 
  /// </summary>
  public string DN
  {
    get {
      return _DN; 
    }
  }

  
  /// <summary>
    /// This is the ResultCode of the response. 
  /// </summary>
  public int ResultCode
  {
    get {
      return _ResultCode; 
    }
  }

  
  /// <summary>
    /// This is a human-readable description of the ResultCode. 
  /// </summary>
  public string ResultDescription
  {
    get {
      return _ResultDescription; 
    }
  }


}

/// <summary>
/// Raised per page of a paged search. CancelSearch is the only member a handler can change.
/// </summary>
public class LdapSearchPageEventArgs : EventArgs {

  internal string Charset;

  internal int _MessageId;
  internal string _DN;
  internal int _ResultCode;
  internal string _ResultDescription;
  internal bool _CancelSearch;

  /// <summary>
    /// This is the message ID of the response. 
  /// </summary>
  public int MessageId
  {
    get {
      return _MessageId; 
    }
  }

  
  public string DN
  {
    get {
      return _DN; 
    }
  }

  
  /// <summary>
    /// This is the ResultCode of the response. 
  /// </summary>
  public int ResultCode
  {
    get {
      return _ResultCode; 
    }
  }

  
  /// <summary>
    /// This is a human-readable description of the ResultCode. 
  /// </summary>
  public string ResultDescription
  {
    get {
      return _ResultDescription; 
    }
  }

  
  /// <summary>
    /// Set this parameter to True to stop the enumeration. 
  /// </summary>
  public bool CancelSearch
  {
    get {
      return _CancelSearch; 
    }
    // The handler may set this to stop paging. The value is kept in the args object, so the raiser
    // has to read it back after the handler returns for it to have any effect.
    set {
      _CancelSearch = value;
    }
  }


}

/// <summary>
/// Raised once per entry returned by a search. Only the DN is carried here, keyed by MessageId.
/// </summary>
public class LdapSearchResultEventArgs : EventArgs {

  internal string Charset;

  internal int _MessageId;
  internal string _DN;

  /// <summary>
    /// This is the message ID of the search request that this result is for. 
  /// </summary>
  public int MessageId
  {
    get {
      return _MessageId; 
    }
  }

  
  /// <summary>
    /// This is the distinguished name of the Entry returned in the result. 
  /// </summary>
  public string DN
  {
    get {
      return _DN; 
    }
  }


}

/// <summary>
/// Raised when the server points to another server for part of a search, instead of returning the
/// entries itself.
/// </summary>
public class LdapSearchResultReferenceEventArgs : EventArgs {

  internal string Charset;

  internal int _MessageId;
  internal string _LdapUrl;

  /// <summary>
    /// This is the message ID of the query. 
  /// </summary>
  public int MessageId
  {
    get {
      return _MessageId; 
    }
  }

  
  /// <summary>
    /// This is a URL pointing to an LDAP server where the query can be run. 
  /// </summary>
  public string LdapUrl
  {
    get {
      return _LdapUrl; 
    }
  }


}

/// <summary>
/// Raised during the TLS handshake so the handler can inspect the server certificate and decide
/// whether to accept it.
/// </summary>
public class LdapSSLServerAuthenticationEventArgs : EventArgs {

  internal string Charset;

  internal byte[] _CertEncodedB;
  internal string _CertSubject;
  internal string _CertIssuer;
  internal string _Status;
  internal bool _Accept;

  /// <summary>
    /// This is the encoded server certificate. 
  /// </summary>
  public byte[] CertEncodedB
  {
    get {
      return _CertEncodedB; 
    }
  }
  
  /// <summary>
  /// Text form of CertEncodedB, decoded on every read with this instance's Charset; the byte array
  /// stays the authoritative value and this property only converts it.
  /// </summary>
  public string CertEncoded { get { return Support.TextCodec.GetString(CertEncodedB, Charset); } }

  
  /// <summary>
    /// This is the server certificate's subject. 
  /// </summary>
  public string CertSubject
  {
    get {
      return _CertSubject; 
    }
  }

  
  /// <summary>
    /// This is the server certificate's issuer. 
  /// </summary>
  public string CertIssuer
  {
    get {
      return _CertIssuer; 
    }
  }

  
  /// <summary>
    /// A description of the error, if any, that occurred while verifying the certificate. 
  /// </summary>
  public string Status
  {
    get {
      return _Status; 
    }
  }

  
  /// <summary>
    /// Indicates whether the certificate will be accepted or rejected. 
  /// </summary>
  public bool Accept
  {
    get {
      return _Accept; 
    }
    // Writable so a handler can override the result of certificate verification. The raiser sees
    // the decision only if it reads this field after the event handlers have run.
    set {
      _Accept = value;
    }
  }


}

public class LdapSSLStatusEventArgs : EventArgs {

  internal string Charset;

  internal string _Message;

  /// <summary>
    /// This is the message received from the SSL provider. 
  /// </summary>
  public string Message
  {
    get {
      return _Message; 
    }
  }


}

/// <summary>
/// Carries one user entry per raised event. The memberOf value is a single string, so several
/// groups arrive packed into one value rather than as a list.
/// </summary>
public class LdapUserListEventArgs : EventArgs {

  internal string Charset;

  internal string _name;
  internal string _description;
  internal string _lastLogon;
  internal string _memberOf;
  internal string _dn;

  /// <summary>
    /// The name of this user. 
  /// </summary>
  public string name
  {
    get {
      return _name; 
    }
  }

  
  /// <summary>
    /// A short description of this user. 
  /// </summary>
  public string description
  {
    get {
      return _description; 
    }
  }

  
  /// <summary>
    /// The date of this users last logon. 
  /// </summary>
  public string lastLogon
  {
    get {
      return _lastLogon; 
    }
  }

  
  /// <summary>
    /// Returns the LDAP groups that this user is a member of. 
  /// </summary>
  public string memberOf
  {
    get {
      return _memberOf; 
    }
  }

  
  /// <summary>
    /// The distinguished name of this user. 
  /// </summary>
  public string dn
  {
    get {
      return _dn; 
    }
  }


}

/// <summary>
/// Unlike the other args types it has no Charset field, since it carries only a code and a
/// description. A nonzero ErrorCode means the operation failed.
/// </summary>
public class LdapAsyncCompletedEventArgs : EventArgs {

  internal int _ErrorCode;
  internal string _Description;

  /// <summary>
    /// A numeric result code indicating the status of the operation. A nonzero value indicates that there was an error during the operation. 
  /// </summary>
  public int ErrorCode
  {
    get {
      return _ErrorCode; 
    }
  }

  
  /// <summary>
    /// A brief description of the result of the operation. 
  /// </summary>
  public string Description
  {
    get {
      return _Description; 
    }
  }


}

}
