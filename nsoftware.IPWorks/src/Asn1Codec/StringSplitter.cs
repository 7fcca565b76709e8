/*
 * Splits text on a literal delimiter, one token per NextToken call, and tracks where the last
 * token ended; Remainder returns everything after that point. For "a,b" with ",", the calls return
 * "a", then "b", then "" once the text is used up.
 */
using System;

namespace Asn1Codec
{

  using Support;

  internal class StringSplitter
  {
    public const string EmptyValue = "";

    string text;
    string delimiter;

    int    start = 0,
    end = -1;

    internal StringSplitter(string value, string delim)
    {
      text = value != null ? value : "";
      delimiter= delim != null ? delim : "";
    }

    internal string NextToken()
    {
      start = NextStart();

      if (start < text.Length)
      {
        end = text.IndexOf(delimiter, start, StringComparison.Ordinal);
        if (end == -1)
        {
          end = text.Length;
        }

        return CodecUtilities.SubstringRange(text, start, end);
      }
      return EmptyValue;
    }

    private int NextStart()
    {
      // Taking the larger of the delimiter length and 1 keeps an empty delimiter advancing one
      // character per call.
      return end == -1 ? 0 : end + Math.Max(delimiter.Length, 1);
    }

  internal string Remainder()
  {
    if(NextStart() < text.Length)
    {
      return(CodecUtilities.SubstringFrom(text, NextStart()));
    }
    else
    {
      return EmptyValue;
    }
  }
  } // end: StringSplitter
} // Asn1Codec
