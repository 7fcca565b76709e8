/*
 * Hash512Base variant with 256-bit output. Initialize first runs the base reset and then
 * overwrites all eight state words with its own starting values. Clone copies the full running
 * state into a new instance of this type.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class Hash256Variant : Hash512Base {
    public Hash256Variant()
      {
        HashSizeValue = 256;
        Initialize();
      }

    public override object Clone() {
      Hash256Variant copy = new Hash256Variant();
      CopyStateTo(copy);
      return copy;
    }

    public override void Initialize() {
      base.Initialize();
      state[0] = 0x22312194fc2bf72c;
      state[1] = 0x9f555fa3c84c64c2;
      state[2] = 0x2393b86b6f53b151;
      state[3] = 0x963877195940eabd;
      state[4] = 0x96283ee2a88effe3;
      state[5] = 0xbe5e1e2553863992;
      state[6] = 0x2b0199fc2c85b8aa;
      state[7] = 0x0eb72ddc81c52ca2;
    }
  }
      }
