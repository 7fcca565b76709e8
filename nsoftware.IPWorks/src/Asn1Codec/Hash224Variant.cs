/*
 * Hash512Base variant with 224-bit output. Initialize first runs the base reset and then
 * overwrites all eight state words with its own starting values. Clone copies the full running
 * state into a new instance of this type.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class Hash224Variant : Hash512Base {
    public Hash224Variant()
      {
        HashSizeValue = 224;
        Initialize();
      }

    public override object Clone() {
      Hash224Variant copy = new Hash224Variant();
      CopyStateTo(copy);
      return copy;
    }

    public override void Initialize() {
      base.Initialize();
      state[0] = 0x8c3d37c819544da2;
      state[1] = 0x73e1996689dcd4d6;
      state[2] = 0x1dfab7ae32ff9c82;
      state[3] = 0x679dd514582f9fcf;
      state[4] = 0x0f6d2b697bd44da8;
      state[5] = 0x77e36f7304c48942;
      state[6] = 0x3f9d85a86a1d36c8;
      state[7] = 0x1112e6ad91d692a1;
    }
  }
}
