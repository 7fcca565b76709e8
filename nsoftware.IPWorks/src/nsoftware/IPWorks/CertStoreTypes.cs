/*
 * Lists the sources a certificate or key store can be read from.
 */
namespace nsoftware.IPWorks {
public enum CertStoreTypes {
  /// <summary>
  /// Values count up from 0 here to 22 at cstBCFKSBlob; cstAuto jumps to 99.
  /// </summary>
  cstUser
, cstMachine
, cstPFXFile
, cstPFXBlob
, cstJKSFile
, cstJKSBlob
, cstPEMKeyFile
, cstPEMKeyBlob
, cstPublicKeyFile
, cstPublicKeyBlob
, cstSSHPublicKeyBlob
, cstP7BFile
, cstP7BBlob
, cstSSHPublicKeyFile
, cstPPKFile
, cstPPKBlob
, cstXMLFile
, cstXMLBlob
, cstJWKFile
, cstJWKBlob
, cstSecurityKey
, cstBCFKSFile
, cstBCFKSBlob
, cstAuto = 99
}
}
