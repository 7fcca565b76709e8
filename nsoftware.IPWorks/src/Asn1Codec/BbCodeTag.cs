/*
 * Holds one bracketed tag as a name plus parallel lists of attribute names and values. TryParse
 * fills these from the text inside the brackets, and ToString turns them back into the form [name
 * a="v"]. The two lists share indexes, so each accessor pair reads or writes the same position in
 * both.
 */
using System;
using Support;

namespace Asn1Codec
{
  internal class BbCodeTag
  {
    private string name = "";
    private ObjectList attributeNames = new ObjectList();
    private ObjectList attributeValues = new ObjectList();

    public BbCodeTag() { }


    public bool TryParse(string text)
    {
    // "-" is accepted without touching the name or the attributes.
    if ("-" == text)
    {
      return true;
    }

    // The text is split on single spaces, so a quoted value that contains a space fails: title="a
    // b" gives the piece title="a, which has no closing quote.
    string[] parts = text.Split(new char[] { ' ' });
    name = parts[0];
    int equalsPos;
    int valueLength;
    for (int partIndex = 1; partIndex < parts.Length; partIndex++)
    {
      equalsPos = parts[partIndex].IndexOf("=", StringComparison.Ordinal);
      // The '=' must be neither the first nor the last character; a part with no '=' gives -1 and
      // fails as well.
      if ((equalsPos <= 0) || (equalsPos >= parts[partIndex].Length - 1))
      {
        return false;
      }

      string attributeName = parts[partIndex].Substring(0, equalsPos);
      string attributeValue = parts[partIndex].Substring(equalsPos + 1);
      valueLength = attributeValue.Length;
      // The value needs quotes around at least one character, so "" is rejected. When the method
      // returns false, attributes already read stay in the lists.
      if ((valueLength <= 2) || (attributeValue[0] != '"') || (attributeValue[valueLength - 1] != '"'))
      {
        return false;
      }

      attributeNames.Add(attributeName);
      attributeValues.Add(CodecUtilities.SubstringRange(attributeValue, 1, valueLength - 1));
    }
    return true;
    }


    public override string ToString()
    {
    string result = "[" + name;
    for (int index = 0; index < attributeNames.GetCount(); index++)
    {
      result = result + " " + (string)(attributeNames.GetItem(index)) + "=\"" + (string)(attributeValues.GetItem(index)) + "\"";
    }
    result = result + "]";
    return result;
    }


    public string GetAttributeName(int index)
    {
    return ((string)(attributeNames.GetItem(index)));
    }


    public void SetAttributeName(string value, int index)
    {
    attributeNames.SetItem(value, index);

    }


    public string GetAttributeValue(int index)
    {
    return ((string)(attributeValues.GetItem(index)));
    }


    public void SetAttributeValue(string value, int index)
    {
    attributeValues.SetItem(value, index);

    }


    public string GetName()
    {
    return name;
    }


    public void SetName(string value)
    {
    name = value;
    }


    public int GetAttributeCount()
    {
    return(attributeNames.GetCount());
    }


    public void RemoveAttribute(int index)
    {
    attributeNames.SetSize(index);
    attributeValues.SetSize(index);
    }



  } // end: BbCodeTag
} // Asn1Codec
