/*
 * Finishes a sponge-style hash on top of KeccakHash. The buffered tail is padded to whole
 * RateBytes blocks and absorbed, then output bytes are read from the rate lanes of state,
 * absorbing a zero block whenever more bytes are needed. SetOutputBits changes the output length.
 */
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class SpongeBase : KeccakHash {
    protected int securityBits = 256;
    public SpongeBase()
      {
        HashSizeValue = 512;
        RateBytes = 136;  // 1088 / 8
      }
    public void SetOutputBits(int bits) { HashSizeValue = bits; }
    protected override byte[] HashFinal() {
      byte[] padded = Pad (buffer, bufferLength);
      HashValue = new byte[HashSizeValue / 8];
      int outputIndex = 0;
      // Each pass reads lanes in index order x + 5y, only the first RateBytes/8 of them, low byte
      // first; a 512-bit output at rate 136 takes 8 of the 17 lanes in a single pass.
      while (outputIndex < (HashSizeValue/8))
        {
          Absorb(padded, RateBytes);
          for (int y=0; y<5; y++)
            {
              for (int x=0; x<5; x++)
                {
                  // Convert the output to a byte array in little-endian order.
                  if ((x + (5 * y)) < (RateBytes / 8))
                    {
                      ulong lane = state[x][y];
                      for (int byteIndex=0; (byteIndex<8) && (outputIndex < (HashSizeValue/8)); byteIndex++)
                        {
                          HashValue [outputIndex] = (byte) lane;
                          outputIndex++;
                          lane >>= 8;
                        }
                    }
                }
            }
          padded = new byte[RateBytes];
        }
      return HashValue;
    }

    private byte[] Pad(byte[] data, int length) {
      // Rounds up to whole blocks: a length of 100 at rate 136 gives 136, and a length of 135 puts
      // 0x1f and 0x80 into the same byte, giving 0x9f.
      byte[] padded = new byte [length + RateBytes - (length % RateBytes)];
      System.Array.Copy (data, 0, padded, 0, length);
      // Append the padding byte right after the data
      padded[length] = 0x1f;
      // then set the last bit of the block.
      padded[RateBytes - 1] ^= 0x80;
      return padded;
    }
  }

  internal class StandardRateSponge : SpongeBase {
    public StandardRateSponge()
      {
        HashSizeValue = 512;
        RateBytes = 136;  // 1088 / 8
        securityBits = 256;
      }
  }
      }
