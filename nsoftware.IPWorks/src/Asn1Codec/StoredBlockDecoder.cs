/*
 * Header skipper that consumes exactly the first two bytes of input and is then done.
 */
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class StoredBlockDecoder : StreamDecoder {

  public StoredBlockDecoder () : base ()
  {
    SetPending ( 2 );
  }

  public override void Emit ( byte[] data, int offset, int length )
  {
    SetPending ( 0 );
  }

}
}
