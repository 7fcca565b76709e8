/*
 * Sponge variant with a 168-byte rate, 256-bit output and securityBits of 128.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class WideRateSponge : SpongeBase {
    public WideRateSponge()
      {
        HashSizeValue = 256;
        RateBytes = 168;
        securityBits = 128;
      }
    }
      }
