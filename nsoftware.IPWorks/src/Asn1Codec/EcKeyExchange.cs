/*
 * Holds a local and a peer elliptic-curve key and computes an ECDH shared secret from them through
 * CryptoHelper. The peer key must be created first, by SetCurveId, SetCurve or SetKeyMaterial.
 * GeneratePrivateExponent then builds the local key on the peer's curve, GetLocalPublic exports
 * it, SetPeerPublicBytes loads the peer's public value and sets KeyBits, and GetSharedSecret
 * derives the secret. Two static tables translate curve numbers between schemes.
 */
using System;

namespace Asn1Codec
{
  class EcKeyExchange : KeyAgreement
  {
    private EcKeyData _localKey;
    private EcKeyData _peerKey;

    override public byte[] GetLocalPublic()
    {
      // Point-encoded keys are exported with EncodePoint(false); other keys return their raw
      // public bytes.
      if (_localKey.IsPointEncoded()) {
        return _localKey.EncodePoint(false);
      }
      return _localKey.RawPublicKey;
    }

    override public byte[] GetLocalPublicDigest()
    {
      return GetLocalPublic();
    }

    override public void SetLocalPublic(BigNumber value)
    {
    }

    override public void SetPeerPublic(BigNumber value)
    {
    }

    override public void ComputeSharedSecret()
    {
    }

    override public void GeneratePrivateExponent(System.Int32 bits)
    {
      LoadCurveFromKey();
    }

    override public byte[] GetSharedSecret()
    {
      return CryptoHelper.ComputeEcdhSecret(_localKey, _peerKey);
    }

    override public byte[] GetDerivedKey()
    {
      return GetSharedSecret();
    }

    public void LoadCurveFromKey()
    {
      // Reads _peerKey.CurveId, so the peer key and its curve must be set before this runs.
      _localKey = (EcKeyData)CryptoHelper.CreateEcdhPublicKey(_peerKey.CurveId);
    }

    public void SetKey(EcKeyData key)
    {
      _localKey = key;
    }

    override public void SetPeerPublicBytes(byte[] data)
    {
      // KeyBits follows the key size: a 32-byte X coordinate gives 256, and raw input gives its
      // byte length times 8.
      if (_peerKey.IsPointEncoded()) {
        _peerKey.DecodePoint(data);
        KeyBits = _peerKey.X == null ? 0 : _peerKey.X.Length * 8;
        return;
      }
      _peerKey.RawPublicKey = data;
      KeyBits = data.Length * 8;
    }

    public void SetKeyMaterial(EcKeyData key)
    {
      if (_peerKey == null) {
        _peerKey = new EcKeyData();
      }
      _peerKey.CopyFrom(key, false);
      KeyBits = _peerKey.GetKeyBits();
    }

    public void SetCurveId(System.Int32 curve)
    {
      if (_peerKey == null) {
        _peerKey = new EcKeyData();
      }
      _peerKey.CurveId = curve;
    }

    public void SetCurve(System.Int32 tlsCurve, System.Boolean updateGroupSize)
    {
      // The input goes through MapEccCurveToTls, but GroupSize keeps the unconverted value:
      // SetCurve(29, true) stores CurveId 5 and GroupSize 29, and GetNamedCurve then returns 29.
      System.Int32 eccCurve = MapEccCurveToTls(tlsCurve);
      SetCurveId(eccCurve);
      if (updateGroupSize) {
        GroupSize = tlsCurve;
      }
    }

    public System.Int32 GetNamedCurve()
    {
      return MapTlsCurveToEcc(_peerKey.CurveId);
    }

    public static System.Int32 MapTlsCurveToEcc(System.Int32 curve)
    {
      // Inputs 3 and 5 both give 29, and 4 and 6 both give 30, so 3 maps to 29 and back to 5.
      switch (curve) {
        case 0:
          return 23;
        case 1:
          return 24;
        case 2:
          return 25;
        case 4:
        case 6:
          return 30;
        case 3:
        case 5:
          return 29;
        default:
          throw new MailException("Unknown ECC curve algorithm.");
      }
    }

    public static System.Int32 MapEccCurveToTls(System.Int32 curve)
    {
      switch (curve) {
        case 29:
          return 5;
        case 30:
          return 6;
        case 23:
          return 0;
        case 24:
          return 1;
        case 25:
          return 2;
      }
      throw new MailException("Unknown TLS ECC curve id.");
    }
  }
}
