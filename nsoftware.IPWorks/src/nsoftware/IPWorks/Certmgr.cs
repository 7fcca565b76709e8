using System;
using System.ComponentModel;
using Asn1Codec;
using Support;
namespace nsoftware.IPWorks{
public class Certmgr : System.ComponentModel.Component, Asn1Codec.ICertificateEvents {
  private Asn1Codec.CertificateManager obj;
  private Object syncObj;
  private string rtk;
  private bool rtk_pass;
  private Object uiContext;
  private static bool IsAndroid;
  private static System.Reflection.Assembly UIAssembly;
  public Certmgr() : this("") {}
  public Certmgr(Object context): this("") { uiContext = context; }

  private string asyncMethodName = "";

  public Certmgr(string rtk) {
  #if !COMPACT_FRAMEWORK
    try {
  #endif
    syncObj = new Object();
    obj = new Asn1Codec.CertificateManager(this, syncObj);
    obj.SetCertificateData(Asn1Codec.CodecUtilities.EncodeUtf8Bytes("MY"));
    obj.SetPassword("");
    obj.SetStoreType(0); // certstoretype
    obj.SetExportFormat("PFX");
    obj.SetExportPrivateKey(true);
  #if !COMPACT_FRAMEWORK
    } catch (Asn1Codec.MailException) {};
  #endif
    if (rtk != null && rtk.Length > 0) {
      this.rtk = rtk;
      DoLicenseCheck();
      rtk_pass = true;
    }
  }

  private void MyDispose() {
    obj.Dispose();
  }
  protected override void Dispose(bool disposing) {
    try {
       MyDispose();
    } finally {
      base.Dispose(disposing);
    }
  }

  void DoLicenseCheck(){
    try {
      Asn1Codec.LicenseManager.CheckLicense(57, typeof(Certmgr), rtk);
    } catch (Asn1Codec.LicenseException ex) {
      string s = "IPWorks 2020 (Certmgr)";
      string val = ex.Message;
      ShowTrialDialog(val,s);

      rtk_pass = true;
    }
  }

  void ShowTrialDialog(string error, string title) {
    return;
  }

  #region PUBLIC PROPERTIES
  #region Runtime
    [System.ComponentModel.DefaultValue("")]
    [System.ComponentModel.Category("CertMgr")]
    [System.ComponentModel.Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      get {
        if (rtk != null && rtk.Length > 0) {
          return rtk;
        }
#if !COMPACT_FRAMEWORK
        try {
#endif
        int res = 0;
        rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(57, typeof(Certmgr), ref res);
#if !COMPACT_FRAMEWORK
        } catch (System.Exception) {};
#endif
        if (rtk != null) {
          return rtk;
        }
        return "";
      }
      set{
        if (value != null && value.Length > 0){
          rtk = value;
        }
        if (value == "-") {
          rtk = null;
        }
      }
    }
  #endregion

  #region Misc
    /// <summary>Information about the component.  Click to visit the product web page.</summary>
    [System.ComponentModel.Description("Information about the component. Click to visit the product web page.")]
    [System.ComponentModel.DefaultValue("IPWorks 2020 - www.componentvendor.example")]
    public string About
    {
      get { return "IPWorks 2020 [Build 8131]"; }
      set {}
    }

  #endregion
  #endregion

  #region PUBLIC EVENTS
  #region OnCertChain

  public delegate void OnCertChainHandler(object sender, CertmgrCertChainEventArgs e);
  /// <summary>Shows the certificate chain for the certificate (see the <b>ShowCertificateChain</b> method).</summary>
  [System.ComponentModel.Description("Shows the certificate chain for the certificate (see the ShowCertificateChain method).")]
  public event OnCertChainHandler OnCertChain;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo) {
    if (OnCertChain != null) {
      CertmgrCertChainEventArgs e = new CertmgrCertChainEventArgs();
      e.Charset =  obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._CertSerialNumber = certSerialNumber;
      e._TrustStatus = trustStatus;
      e._TrustInfo = trustInfo;
      try {
        OnCertChain(this, e);
      }
      catch(System.Exception ex) {
        Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the CertChain event handler: " + ex.Message);
        ReportEventError(ce);
        obj.SetEventError(ce);
      }
    }
  }
  #endregion

  #region OnCertList

  public delegate void OnCertListHandler(object sender, CertmgrCertListEventArgs e);
  /// <summary>Lists the certificates in a store (see the <b>ListStoreCertificates</b> method).</summary>
  [System.ComponentModel.Description("Lists the certificates in a store (see the ListStoreCertificates method).")]
  public event OnCertListHandler OnCertList;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey) {
    if (OnCertList != null) {
      CertmgrCertListEventArgs e = new CertmgrCertListEventArgs();
      e.Charset =  obj.GetCharset();
      e._CertEncodedB = certEncoded;
      e._CertSubject = certSubject;
      e._CertIssuer = certIssuer;
      e._CertSerialNumber = certSerialNumber;
      e._HasPrivateKey = hasPrivateKey;
      try {
        OnCertList(this, e);
      }
      catch(System.Exception ex) {
        Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the CertList event handler: " + ex.Message);
        ReportEventError(ce);
        obj.SetEventError(ce);
      }
    }
  }

  #endregion
  #region OnError

  public delegate void OnErrorHandler(object sender, CertmgrErrorEventArgs e);
  /// <summary>Information about errors during data delivery.</summary>
  [System.ComponentModel.Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireError(int errorCode, string description) {
    if (OnError != null) {
      CertmgrErrorEventArgs e = new CertmgrErrorEventArgs();
      e.Charset =  obj.GetCharset();
      e._ErrorCode = errorCode;
      e._Description = description;
      try {
        OnError(this, e);
      }
      catch(System.Exception ex){
        Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
        obj.SetEventError(ce);
      }
    }
  }

  #endregion
  #region OnKeyList

  public delegate void OnKeyListHandler(object sender, CertmgrKeyListEventArgs e);
  /// <summary>Lists the keysets in a CSP (see the <b>ListKeys</b> method).</summary>
  [System.ComponentModel.Description("Lists the keysets in a CSP (see the ListKeys method).")]
  public event OnKeyListHandler OnKeyList;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) {
    if (OnKeyList != null) {
      CertmgrKeyListEventArgs e = new CertmgrKeyListEventArgs();
      e.Charset =  obj.GetCharset();
      e._KeyContainer = keyContainer;
      e._KeyType = keyType;
      e._AlgId = algId;
      e._KeyLen = keyLen;
      try {
        OnKeyList(this, e);
      }
      catch(System.Exception ex) {
        Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the KeyList event handler: " + ex.Message);
        ReportEventError(ce);
        obj.SetEventError(ce);
      }
    }
  }

  #endregion
  #region OnLog

  public delegate void OnLogHandler(object sender, CertmgrLogEventArgs e);
  /// <summary>Fires once for each log message.</summary>
  [System.ComponentModel.Description("Fires once for each log message.")]
  public event OnLogHandler OnLog;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireLog(int logLevel, string message, string logType) {
    if (OnLog != null) {
      CertmgrLogEventArgs e = new CertmgrLogEventArgs();
      e.Charset =  obj.GetCharset();
      e._LogLevel = logLevel;
      e._Message = message;
      e._LogType = logType;
      try {
        OnLog(this, e);
      }
      catch(System.Exception ex) {
        Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the Log event handler: " + ex.Message);
        ReportEventError(ce);
        obj.SetEventError(ce);
      }
    }
  }

  #endregion
  #region OnStoreList

  public delegate void OnStoreListHandler(object sender, CertmgrStoreListEventArgs e);
  /// <summary>Lists the system certificate stores (see the <b>ListCertificateStores</b> or <b>ListMachineStores</b> method).</summary>
  [System.ComponentModel.Description("Lists the system certificate stores (see the ListCertificateStores and ListMachineStores methods).")]
  public event OnStoreListHandler OnStoreList;
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void FireStoreList(string certStore) {
    if (OnStoreList != null) {
      CertmgrStoreListEventArgs e = new CertmgrStoreListEventArgs();
      e.Charset =  obj.GetCharset();
      e._CertStore = certStore;
      try {
        OnStoreList(this, e);
      }
      catch(System.Exception ex) {
        Asn1Codec.MailException ce = new Asn1Codec.MailException(ex, -1, "An unhandled error occurred in the StoreList event handler: " + ex.Message);
        ReportEventError(ce);
        obj.SetEventError(ce);
      }
    }
  }

  #endregion

  void ReportEventError(Asn1Codec.MailException ce) {
    if (OnError != null) {
      CertmgrErrorEventArgs ears = new CertmgrErrorEventArgs();
      ears._ErrorCode = ce.ErrorCode();
      ears._Description = ce.GetDescription();
      OnError(this, ears);
    }
  }
  #region OnCreateCertificateCompleted

  public delegate void OnCreateCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when CreateCertificate completes.</summary>
  public event OnCreateCertificateCompletedHandler CreateCertificateCompleted;
  #endregion
  #region OnCreateKeyCompleted

  public delegate void OnCreateKeyCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when CreateKey completes.</summary>
  public event OnCreateKeyCompletedHandler CreateKeyCompleted;
  #endregion
  #region OnDeleteCertificateCompleted

  public delegate void OnDeleteCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when DeleteCertificate completes.</summary>
  public event OnDeleteCertificateCompletedHandler DeleteCertificateCompleted;
  #endregion
  #region OnDeleteKeyCompleted

  public delegate void OnDeleteKeyCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when DeleteKey completes.</summary>
  public event OnDeleteKeyCompletedHandler DeleteKeyCompleted;
  #endregion
  #region OnExportCertificateCompleted

  public delegate void OnExportCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ExportCertificate completes.</summary>
  public event OnExportCertificateCompletedHandler ExportCertificateCompleted;
  #endregion
  #region OnGenerateCSRCompleted

  public delegate void OnGenerateCSRCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when GenerateCSR completes.</summary>
  public event OnGenerateCSRCompletedHandler GenerateCSRCompleted;
  #endregion
  #region OnImportCertificateCompleted

  public delegate void OnImportCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ImportCertificate completes.</summary>
  public event OnImportCertificateCompletedHandler ImportCertificateCompleted;
  #endregion
  #region OnImportSignedCSRCompleted

  public delegate void OnImportSignedCSRCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ImportSignedCSR completes.</summary>
  public event OnImportSignedCSRCompletedHandler ImportSignedCSRCompleted;
  #endregion
  #region OnIssueCertificateCompleted

  public delegate void OnIssueCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when IssueCertificate completes.</summary>
  public event OnIssueCertificateCompletedHandler IssueCertificateCompleted;
  #endregion
  #region OnListCertificateStoresCompleted

  public delegate void OnListCertificateStoresCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ListCertificateStores completes.</summary>
  public event OnListCertificateStoresCompletedHandler ListCertificateStoresCompleted;
  #endregion
  #region OnListKeysCompleted

  public delegate void OnListKeysCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ListKeys completes.</summary>
  public event OnListKeysCompletedHandler ListKeysCompleted;
  #endregion
  #region OnListMachineStoresCompleted

  public delegate void OnListMachineStoresCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ListMachineStores completes.</summary>
  public event OnListMachineStoresCompletedHandler ListMachineStoresCompleted;
  #endregion
  #region OnListStoreCertificatesCompleted

  public delegate void OnListStoreCertificatesCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ListStoreCertificates completes.</summary>
  public event OnListStoreCertificatesCompletedHandler ListStoreCertificatesCompleted;
  #endregion
  #region OnReadCertificateCompleted

  public delegate void OnReadCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ReadCertificate completes.</summary>
  public event OnReadCertificateCompletedHandler ReadCertificateCompleted;
  #endregion
  #region OnReadCSRCompleted

  public delegate void OnReadCSRCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ReadCSR completes.</summary>
  public event OnReadCSRCompletedHandler ReadCSRCompleted;
  #endregion
  #region OnSaveCertificateCompleted

  public delegate void OnSaveCertificateCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when SaveCertificate completes.</summary>
  public event OnSaveCertificateCompletedHandler SaveCertificateCompleted;
  #endregion
  #region OnShowCertificateChainCompleted

  public delegate void OnShowCertificateChainCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when ShowCertificateChain completes.</summary>
  public event OnShowCertificateChainCompletedHandler ShowCertificateChainCompleted;
  #endregion
  #region OnSignCSRCompleted

  public delegate void OnSignCSRCompletedHandler(object sender, CertmgrAsyncCompletedEventArgs e);
  /// <summary>Occurs when SignCSR completes.</summary>
  public event OnSignCSRCompletedHandler SignCSRCompleted;
  #endregion
  #endregion

  #region PUBLIC METHODS
  #region SyncRoot
  /// <summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
  [System.ComponentModel.Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public object SyncRoot{
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }
  #endregion
  #region Cert
  /// <summary>The current selected certificate.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The current selected certificate.")]
  public Certificate Cert {
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      Asn1Codec.Certificate2 _retVal;
      _retVal = obj.GetCertificate();
      return (_retVal == null) ? null : new Certificate(_retVal);
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetCertificate(((value == null) ? null : value.Unwrap()));
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
#if !COMPACT_FRAMEWORK
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
#endif
  private bool ShouldSerializeCert() {
    return Cert != null;
  }
  #endregion
  #region CertExtensions
  /// <summary>A list of extensions used by the currently selected certificate.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("A list of extensions used by the currently selected certificate.")]
  public CertExtensionList CertExtensions{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return new CertExtensionList(obj.GetDefaultExtensions(), false);
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region CertStoreB
  /// <summary>The certificate store to search for certificates.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The certificate store to search for certificates.")]
  public byte[] CertStoreB{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return obj.GetCertificateData();
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetCertificateData(((value == null) ? null : (byte[])value.Clone()));
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region CertStore
  /// <summary>The certificate store to search for certificates.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The certificate store to search for certificates.")]
  [System.ComponentModel.DefaultValue("MY")]
  public string CertStore{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return Support.TextCodec.GetString(obj.GetCertificateData(), obj.GetCharset());
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetCertificateData(Support.TextCodec.GetBytes(value, obj.GetCharset()));
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  /// <summary>The certificate store to search for certificates.</summary>
  public void SetCertStore(byte[] value, int offset, int length){
#if !COMPACT_FRAMEWORK
    try {
#endif
    obj.SetCertificateData(Asn1Codec.CodecUtilities.SliceBytes(value, offset, length));
#if !COMPACT_FRAMEWORK
    } catch (Asn1Codec.MailException _ex) {
      throw new IPWorksCertmgrException(_ex);
    }
#endif
  }
  #endregion
  #region CertStorePassword
  /// <summary>The password for the certificate store (if any).</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The password for the certificate store (if any).")]
  [System.ComponentModel.DefaultValue("")]
  public string CertStorePassword{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return obj.GetPassword();
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetPassword(value);
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region CertStoreType
  /// <summary>The type of certificate store for <i>CertStore</i>.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The type of certificate store for CertStore .")]
  [System.ComponentModel.DefaultValue(CertStoreTypes.cstUser)]
  public CertStoreTypes CertStoreType{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return (CertStoreTypes) (obj.GetStoreType());
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetStoreType((int) value);
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region ExportedCertB
  /// <summary>The exported certificate string.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The exported certificate string.")]
  public byte[] ExportedCertB{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return obj.GetOutputBytes();
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region ExportedCert
  /// <summary>The exported certificate string.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The exported certificate string.")]
  [System.ComponentModel.DefaultValue("")]
  public string ExportedCert{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return Support.TextCodec.GetString(obj.GetOutputBytes(), obj.GetCharset());
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region ExportFormat
  /// <summary>The format to which the certficate is exported.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("The format to which the certficate is exported.")]
  [System.ComponentModel.DefaultValue("PFX")]
  public string ExportFormat{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return obj.GetExportFormat();
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetExportFormat(value);
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion
  #region ExportPrivateKey
  /// <summary>Whether to export the private key.</summary>
  [System.ComponentModel.Category("CertMgr")]
  [System.ComponentModel.Description("Whether to export the private key.")]
  [System.ComponentModel.DefaultValue(true)]
  public bool ExportPrivateKey{
    get {
#if !COMPACT_FRAMEWORK
      try {
#endif
      return obj.GetExportPrivateKey();
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
    set {
#if !COMPACT_FRAMEWORK
      try {
#endif
      obj.SetExportPrivateKey(value);
#if !COMPACT_FRAMEWORK
      } catch (Asn1Codec.MailException _ex) {
        throw new IPWorksCertmgrException(_ex);
      }
#endif
    }
  }
  #endregion

  public string Config(string configurationString){
    if (configurationString == "NodeID") return Asn1Codec.NodeIdentity.GetNodeId();
    if (configurationString == "BuildInfo") return "20.0.8131";
    if (configurationString == "MajorVersion") return "20";
    if (configurationString == "LicenseInfo") return Asn1Codec.LicenseManager.GetLicenseInfo(57, typeof(Certmgr), rtk, "");
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
#if !COMPACT_FRAMEWORK
    try {
#endif
    return obj.Config(configurationString);
#if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
      throw new IPWorksCertmgrException(_ex);
    }
#endif
  }

  /// <summary>Generates a random test certificate.</summary>
  public void CreateCertificate(string certSubject, int serialNumber) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.CreateCertificate(certSubject, serialNumber);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Generates a random test certificate.</summary>
  public System.Threading.Tasks.Task CreateCertificateAsync(string certSubject, int serialNumber) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "CreateCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.CreateCertificate(certSubject, serialNumber);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (CreateCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          CreateCertificateCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Creates a key pair.</summary>
  public void CreateKey(string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.GenerateKeyPair(keyName);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Creates a key pair.</summary>
  public System.Threading.Tasks.Task CreateKeyAsync(string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "CreateKeyAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.GenerateKeyPair(keyName);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (CreateKeyCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          CreateKeyCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Deletes the current certificate or private key from the store.</summary>
  public void DeleteCertificate() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.DeleteCertificate();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Deletes the current certificate or private key from the store.</summary>
  public System.Threading.Tasks.Task DeleteCertificateAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DeleteCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.DeleteCertificate();
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (DeleteCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          DeleteCertificateCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Deletes a named private key keyset.</summary>
  public void DeleteKey(string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.RejectUnsupportedAction(keyName);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Deletes a named private key keyset.</summary>
  public System.Threading.Tasks.Task DeleteKeyAsync(string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "DeleteKeyAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.RejectUnsupportedAction(keyName);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (DeleteKeyCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          DeleteKeyCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Exports the current certificate to a file.</summary>
  public void ExportCertificate(string certFile, string password) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.ExportCertificate(certFile, password);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Exports the current certificate to a file.</summary>
  public System.Threading.Tasks.Task ExportCertificateAsync(string certFile, string password) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ExportCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.ExportCertificate(certFile, password);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ExportCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ExportCertificateCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Generates a PKCS10 certificate generation request.</summary>
  public string GenerateCSR(string certSubject, string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.GenerateCsr(certSubject, keyName);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Generates a PKCS10 certificate generation request.</summary>
  public System.Threading.Tasks.Task<string> GenerateCSRAsync(string certSubject, string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "GenerateCSRAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.GenerateCsr(certSubject, keyName);
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (GenerateCSRCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          GenerateCSRCompleted(this, e);
        }
      }
      return retval;
    });
  }
  /// <summary>Imports a certificate.</summary>
  public void ImportCertificate(string certFile, string password, string subject) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.ImportCertificate(certFile, password, subject);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Imports a certificate.</summary>
  public System.Threading.Tasks.Task ImportCertificateAsync(string certFile, string password, string subject) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ImportCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.ImportCertificate(certFile, password, subject);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ImportCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ImportCertificateCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Imports a previously signed CSR.</summary>
  public void ImportSignedCSR(byte[] signedCSR, string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.ImportSignedCsr(signedCSR, keyName);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Imports a previously signed CSR.</summary>
  public System.Threading.Tasks.Task ImportSignedCSRAsync(byte[] signedCSR, string keyName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ImportSignedCSRAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.ImportSignedCsr(signedCSR, keyName);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ImportSignedCSRCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ImportSignedCSRCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Issues (creates) a test certificate.</summary>
  public void IssueCertificate(string certSubject, int serialNumber) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.IssueCertificate(certSubject, serialNumber);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Issues (creates) a test certificate.</summary>
  public System.Threading.Tasks.Task IssueCertificateAsync(string certSubject, int serialNumber) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "IssueCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.IssueCertificate(certSubject, serialNumber);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (IssueCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          IssueCertificateCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Lists the user certificate stores.</summary>
  public string ListCertificateStores() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.RejectUnsupportedExport();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Lists the user certificate stores.</summary>
  public System.Threading.Tasks.Task<string> ListCertificateStoresAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ListCertificateStoresAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.RejectUnsupportedExport();
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ListCertificateStoresCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ListCertificateStoresCompleted(this, e);
        }
      }
      return retval;
    });
  }
  /// <summary>Lists the keysets in the selected CSP.</summary>
  public string ListKeys() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.RejectUnsupportedQuery();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Lists the keysets in the selected CSP.</summary>
  public System.Threading.Tasks.Task<string> ListKeysAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ListKeysAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.RejectUnsupportedQuery();
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ListKeysCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ListKeysCompleted(this, e);
        }
      }
      return retval;
    });
  }
  /// <summary>Lists the machine certificate stores.</summary>
  public string ListMachineStores() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.RejectUnsupportedImport();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Lists the machine certificate stores.</summary>
  public System.Threading.Tasks.Task<string> ListMachineStoresAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ListMachineStoresAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.RejectUnsupportedImport();
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ListMachineStoresCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ListMachineStoresCompleted(this, e);
        }
      }
      return retval;
    });
  }
  /// <summary>Lists the certificates in the selected store.</summary>
  public string ListStoreCertificates() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.ListCertificates();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Lists the certificates in the selected store.</summary>
  public System.Threading.Tasks.Task<string> ListStoreCertificatesAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ListStoreCertificatesAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.ListCertificates();
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ListStoreCertificatesCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ListStoreCertificatesCompleted(this, e);
        }
      }
      return retval;
    });
  }
  /// <summary>Reads a certificate from a file.</summary>
  public void ReadCertificate(string fileName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.LoadCertificate(fileName);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Reads a certificate from a file.</summary>
  public System.Threading.Tasks.Task ReadCertificateAsync(string fileName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ReadCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.LoadCertificate(fileName);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ReadCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ReadCertificateCompleted(this, e);
        }
      }
    });
  }

  /// <summary>Generates a certificate from a CSR.</summary>
  public string ReadCSR(string CSR) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.ImportPkcs12Certificate(CSR);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Generates a certificate from a CSR.</summary>
  public System.Threading.Tasks.Task<string> ReadCSRAsync(string CSR) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ReadCSRAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.ImportPkcs12Certificate(CSR);
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ReadCSRCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ReadCSRCompleted(this, e);
        }
      }
      return retval;
    });
  }
  /// <summary>Resets the component.</summary>
  public void Reset() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.ResetCertificateState();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }
  /// <summary>Saves a custom certificate to a file.</summary>
  public void SaveCertificate(string fileName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    obj.WriteCertificateFile(fileName);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Saves a custom certificate to a file.</summary>
  public System.Threading.Tasks.Task SaveCertificateAsync(string fileName) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "SaveCertificateAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      try {
      obj.WriteCertificateFile(fileName);
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (SaveCertificateCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          SaveCertificateCompleted(this, e);
        }
      }
    });
  }
  /// <summary>Shows the chain of the current certificate.</summary>
  public string ShowCertificateChain() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.ListCertificateChain();
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Shows the chain of the current certificate.</summary>
  public System.Threading.Tasks.Task<string> ShowCertificateChainAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "ShowCertificateChainAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.ListCertificateChain();
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (ShowCertificateChainCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          ShowCertificateChainCompleted(this, e);
        }
      }
      return retval;
    });
  }

  /// <summary>Signs a PKCS10 certificate generation request.</summary>
  public string SignCSR(byte[] CSR, int serialNumber) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    #if !COMPACT_FRAMEWORK
    try {
    #endif
    return obj.SignCsr(CSR, serialNumber);
    #if !COMPACT_FRAMEWORK
    } catch(Asn1Codec.MailException _ex) {
    throw new IPWorksCertmgrException(_ex);
    }
    #endif
  }

  /// <summary>Signs a PKCS10 certificate generation request.</summary>
  public System.Threading.Tasks.Task<string> SignCSRAsync(byte[] CSR, int serialNumber) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    asyncMethodName = "SignCSRAsync";
    return System.Threading.Tasks.Task.Run(() => {
      Asn1Codec.MailException _ex = null;
      string retval = null;
      try {
      retval = obj.SignCsr(CSR, serialNumber);
      return retval;
      }
      catch(Asn1Codec.MailException ce_5)  { _ex = ce_5; }
      finally {
        asyncMethodName = "";
        if (SignCSRCompleted != null) {
          CertmgrAsyncCompletedEventArgs e = new CertmgrAsyncCompletedEventArgs();
          if(_ex != null) {
            e._ErrorCode = _ex.ErrorCode();
            e._Description = _ex.GetDescription();
          }
          SignCSRCompleted(this, e);
        }
      }
      return retval;
    });
  }
  #endregion
  static Certmgr() {}
}
}
