/*
 * A TarEntry subclass whose constructors all forward to the base, and whose Clone returns a
 * shallow member-wise copy.
 */
using System;
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class ArchiveEntry : TarEntry {

  public ArchiveEntry ()
  {
  }

  public ArchiveEntry ( String name ) : base ( name )
  {
  }

  public ArchiveEntry ( String name, String value ) : base ( name, value )
  {
  }

  public ArchiveEntry ( String name, StreamAdapter stream ) : base ( name, stream )
  {
  }

  public override Object Clone ()
  {
    return MemberwiseClone ();
  }

}
}
