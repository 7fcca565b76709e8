/*
 * Declares the exception TransformFinalBlock throws when the padding check on its output fails,
 * with and without a message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Asn1Codec
{
  using System;

  class InvalidPaddingException : Exception
  {
    public InvalidPaddingException() : base()
    {
    }

    public InvalidPaddingException(string message) : base (message)
    {
    }
  }
}
