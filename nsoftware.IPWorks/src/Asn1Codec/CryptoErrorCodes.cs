/*
 * Defines four consecutive internal integer constants, 2800 through 2803, grouped in one class.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Asn1Codec
{
  class CryptoErrorCodes
  {
    internal const int ErrorCodeFirst = 2800;
    internal const int ErrorCodeSecond = 2801;
    internal const int ErrorCodeThird = 2802;
    internal const int ErrorCodeFourth = 2803;
  }
}
