/*
 * Defines the argument objects handed to handlers of the Atom component's events, one class per
 * event. Each value sits in an internal field that code elsewhere in the assembly fills in, and
 * handlers read it through a get-only public property, so they can't change what they were given.
 * The two Accept properties are the exception: they also have a setter, so a handler can change
 * that flag on the object it received. Byte-array values are kept raw, and a companion string
 * property converts them to text with the class's Charset on every read.
 */
using System;
using System.IO;
using System.Text;
namespace nsoftware.IPWorks {
  public class AtomConnectedEventArgs : EventArgs {
    /// <summary>
    /// Charset is internal, so callers outside the assembly can neither see nor set it; within this
    /// file it is read only by the CertEncoded and Text properties.
    /// </summary>
    internal String Charset;
    internal int _StatusCode; /* StatusCode*/ 
    public int StatusCode { get { return _StatusCode; } }
    internal String _Description; /* Description*/ 
    public String Description { get { return _Description; } }
  }
  public class AtomConnectionStatusEventArgs : EventArgs {
    internal String Charset;
    internal String _ConnectionEvent; /* ConnectionEvent*/ 
    public String ConnectionEvent { get { return _ConnectionEvent; } }
    internal int _StatusCode; /* StatusCode*/ 
    public int StatusCode { get { return _StatusCode; } }
    internal String _Description; /* Description*/ 
    public String Description { get { return _Description; } }
  }
  public class AtomDisconnectedEventArgs : EventArgs {
    internal String Charset;
    internal int _StatusCode; /* StatusCode*/ 
    public int StatusCode { get { return _StatusCode; } }
    internal String _Description; /* Description*/ 
    public String Description { get { return _Description; } }
  }
  public class AtomEndTransferEventArgs : EventArgs {
    internal String Charset;
    internal int _Direction; /* Direction*/ 
    public int Direction { get { return _Direction; } }
  }
  public class AtomErrorEventArgs : EventArgs {
    internal String Charset;
    internal int _ErrorCode; /* ErrorCode*/ 
    public int ErrorCode { get { return _ErrorCode; } }
    internal String _Description; /* Description*/ 
    public String Description { get { return _Description; } }
  }
  public class AtomHeaderEventArgs : EventArgs {
    internal String Charset;
    internal String _Field; /* Field*/ 
    public String Field { get { return _Field; } }
    internal String _Value; /* Value*/ 
    public String Value { get { return _Value; } }
  }
  public class AtomLogEventArgs : EventArgs {
    internal String Charset;
    internal int _LogLevel; /* LogLevel*/ 
    public int LogLevel { get { return _LogLevel; } }
    internal String _Message; /* Message*/ 
    public String Message { get { return _Message; } }
    internal String _LogType; /* LogType*/ 
    public String LogType { get { return _LogType; } }
  }
  public class AtomRedirectEventArgs : EventArgs {
    internal String Charset;
    internal String _Location; /* Location*/ 
    public String Location { get { return _Location; } }
    internal bool _Accept; /* Accept*/ 
    /// <summary>
    /// Unlike the other properties in this class, Accept has a setter, so a handler can change the
    /// flag on this object before it returns.
    /// </summary>
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
  }
  public class AtomSetCookieEventArgs : EventArgs {
    internal String Charset;
    internal String _Name; /* Name*/ 
    public String Name { get { return _Name; } }
    internal String _Value; /* Value*/ 
    public String Value { get { return _Value; } }
    internal String _Expires; /* Expires*/ 
    public String Expires { get { return _Expires; } }
    internal String _Domain; /* Domain*/ 
    public String Domain { get { return _Domain; } }
    internal String _Path; /* Path*/ 
    public String Path { get { return _Path; } }
    internal bool _Secure; /* Secure*/ 
    public bool Secure { get { return _Secure; } }
  }
  public class AtomSSLServerAuthenticationEventArgs : EventArgs {
    internal String Charset;
    internal byte[] _CertEncodedB; /* CertEncoded*/ 
    /// <summary>
    /// Returns the stored array itself, not a copy, so a handler that edits its elements changes
    /// the bytes held by this object and seen by later readers.
    /// </summary>
    public byte[] CertEncodedB { get { return _CertEncodedB; } }
    /// <summary>
    /// Runs Support.TextCodec.GetString on the raw bytes with this object's Charset on every read,
    /// so the string depends on Charset having been set by the code that built the object.
    /// </summary>
    public string CertEncoded { get { return Support.TextCodec.GetString(CertEncodedB, Charset); } }
    internal String _CertSubject; /* CertSubject*/ 
    public String CertSubject { get { return _CertSubject; } }
    internal String _CertIssuer; /* CertIssuer*/ 
    public String CertIssuer { get { return _CertIssuer; } }
    internal String _Status; /* Status*/ 
    public String Status { get { return _Status; } }
    internal bool _Accept; /* Accept*/ 
    /// <summary>
    /// Writable for the same reason as in AtomRedirectEventArgs: a handler can set it after
    /// examining CertSubject, CertIssuer and Status.
    /// </summary>
    public bool Accept { get { return _Accept; } set { _Accept = value; } }
  }
  public class AtomSSLStatusEventArgs : EventArgs {
    internal String Charset;
    internal String _Message; /* Message*/ 
    public String Message { get { return _Message; } }
  }
  public class AtomStartTransferEventArgs : EventArgs {
    internal String Charset;
    internal int _Direction; /* Direction*/ 
    public int Direction { get { return _Direction; } }
  }
  public class AtomStatusEventArgs : EventArgs {
    internal String Charset;
    internal String _HTTPVersion; /* HTTPVersion*/ 
    public String HTTPVersion { get { return _HTTPVersion; } }
    internal int _StatusCode; /* StatusCode*/ 
    public int StatusCode { get { return _StatusCode; } }
    internal String _Description; /* Description*/ 
    public String Description { get { return _Description; } }
  }
  public class AtomTransferEventArgs : EventArgs {
    internal String Charset;
    internal int _Direction; /* Direction*/ 
    public int Direction { get { return _Direction; } }
    internal long _BytesTransferred; /* BytesTransferred*/ 
    public long BytesTransferred { get { return _BytesTransferred; } }
    internal int _PercentDone; /* PercentDone*/ 
    public int PercentDone { get { return _PercentDone; } }
    internal byte[] _TextB; /* Text*/ 
    /// <summary>
    /// Like CertEncodedB, this hands out the stored array rather than a copy.
    /// </summary>
    public byte[] TextB { get { return _TextB; } }
    /// <summary>
    /// Converted on each read with Charset, so reading Text repeatedly repeats the conversion of
    /// the whole TextB buffer.
    /// </summary>
    public string Text { get { return Support.TextCodec.GetString(TextB, Charset); } }
  }
  /// <summary>
  /// Unlike every other class in this file, this one has no Charset field; it carries no byte data
  /// needing conversion, only an integer code and a text description.
  /// </summary>
  public class AtomAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode; /* ErrorCode*/ 
    public int ErrorCode { get { return _ErrorCode; } }
    internal String _Description; /* Description*/ 
    public String Description { get { return _Description; } }
  }
  
}
