/*
 * Parses a list of addresses separated by commas or semicolons and keeps a list of NamedAddress
 * entries in step with it. Each entry is either a bare address or a display name followed by an
 * address in angle brackets. ReplaceAddresses drops every entry of one kind and re-adds what the
 * parser yields. JoinAddresses goes the other way and rebuilds a ", "-separated string from the
 * entries of one kind. The parser works as a cursor: each TryReadNext call advances pos and leaves
 * its result in token and name for GetAddress and GetDisplayName.
 */
using System;
using Support;

namespace Asn1Codec
{

  internal class AddressListParser
  {
    private const int StateStart = 0;
    private const int StateToken = 1;
    private const int StateAddress = 2;


    /// <summary>
    /// Kept between TryReadNext calls; it goes back to StateStart only when an entry ends at a
    /// separator.
    /// </summary>
    private int tokenState = StateStart;

    private int pos = 0;
    private int len = 0;
    private char[] chars;

    private string token = "";
    private string name  = "";

    public static void ReplaceAddresses(ObjectList args, string value, int opCode)
    {
      int index;

      // Walks backwards so that RemoveAt does not shift the entries still to be checked.
      for(index = args.GetCount()-1; index >= 0; index--)
      {
        if(((NamedAddress) args.GetItem(index)).GetKind() == opCode)
        {
          args.RemoveAt(index);
        }
      }

     AddressListParser parser = new AddressListParser(value);

      while (parser.TryReadNext())
      {
        args.Add(new NamedAddress(parser.GetDisplayName(), parser.GetAddress(), "", opCode));
      }
    }

    public static String JoinAddresses(ObjectList entries, int opCode)
    {
      TextBuilder builder = new TextBuilder();


      for(int index = 0; index < entries.GetCount(); index++)
      {
        NamedAddress entry = (NamedAddress) entries.GetItem(index);

        if(entry.GetKind() == opCode)
        {
          if(builder.Length != 0)
          {
            builder.Append(", ");
          }

          builder.Append(entry.FormatAddress());
        }
      }

      return builder.GetText();
    }

  internal AddressListParser(string value)
  {
    chars = value.ToCharArray();
    len = chars.Length;

  }

  public bool TryReadNext()
  {
    if (pos == len)
    {
      return false;
    }

    // Both results are cleared so that a bare address never carries the previous entry's display
    // name.
    token = name = "";

    int begin = pos;
    int tokenEnd = pos;
    bool bIn = false;

    char c;
    // Whitespace never moves tokenEnd, so leading and trailing spaces stay outside the slice.
    // Example "\"Bob\" <bob@x>, amy@y": the quoted text becomes name Bob at the '<', the comma
    // returns token bob@x, and the next call returns amy@y with an empty name.
    while (pos < len)
    {
      c = chars[pos++];
        if (!char.IsWhiteSpace(c))
        {
          if (tokenState == StateStart)
          {
            // Separators before an entry starts are skipped, so ",,a" yields just a.
            if (c == ',' || c == ';')
            {
              continue;
            }
            begin = pos - 1;
            tokenState = StateToken;
          }

          switch (tokenState)
          {
        case StateToken:
          // A '<' outside quotes, after some text, ends the display name. Surrounding quotes are
          // stripped from the name, and the address starts at the '<'.
          if (c == '<' && tokenEnd > begin && !bIn)
          {
            // name-addr state
            if (chars[begin] == '"')
            {
              begin++;
            }
            if (chars[tokenEnd - 1] == '"')
            {
              tokenEnd--;
            }
            name = new string(chars, begin, tokenEnd - begin);
            begin = pos - 1;
            tokenState = StateAddress;
          }
            else
            {
              if (c == '"')
              {
                bIn = !bIn;
              }

              if (!bIn && (c == ',' || c == ';'))
              {
                if (chars[begin] == '<')
                {
                  begin++;
                }
                if (chars[tokenEnd - 1] == '>')
                {
                  tokenEnd--;
                }
                token = new string(chars, begin, tokenEnd - begin);
                tokenState = StateStart;
                return true;
              }

              // Inside quotes a backslash skips the next character, so an escaped quote does not
              // end the quoted part and "\"Doe, J\"" is not split at its comma.
              if (c == '\\' & bIn && pos < len)
              {
                pos++;
              }
            }
            tokenEnd = pos;
            break;

        case StateAddress:

          if (!char.IsWhiteSpace(c))
          {
            if (c == ',' || c == ';')
            {
                if (chars[begin] == '<')
                {
                  begin++;
                }
                if (chars[tokenEnd - 1] == '>')
                {
                  tokenEnd--;
                }
                token = new string(chars, begin, tokenEnd - begin);
                tokenState = StateStart;
                return true;
            }
          }
          tokenEnd = pos;
          break;
      }
    }
  }

  // At the end of input, whatever text remains is the last address, with its angle brackets
  // stripped. The call returns false when only separators and whitespace were left.
  if (begin != tokenEnd)
  {
    if (chars[begin] == '<')
    {
      begin++;
    }
    if (chars[tokenEnd - 1] == '>')
    {
      tokenEnd--;
    }
    token = new string(chars, begin, tokenEnd - begin);
    }
    return begin != tokenEnd;
  }


  public string GetAddress()
  {
    return token;
  }


  public string GetDisplayName()
  {
    return name;
  }
  } // AddressListParser

} // Asn1Codec
