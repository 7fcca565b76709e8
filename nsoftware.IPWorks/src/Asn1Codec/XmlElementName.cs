/*
 * Holds an element's prefix, local name and namespace URI, together with a list of NamespaceNode
 * entries. GetQualifiedName gives "prefix:local", or just the local name when the prefix is empty.
 */
using System;
using Support;

namespace Asn1Codec
{


  internal class XmlElementName
  {
    public string localName;
    public string prefix;
    public string namespaceUri;
    public bool isDeclared = false;
    public ObjectList attributes = new ObjectList();

    public XmlElementName() : this("", "", "") {}

    public XmlElementName(string elementPrefix, string elementLocalName, string elementNamespaceUri)
    {
    localName    = elementLocalName;
    namespaceUri = elementNamespaceUri;
    prefix      = elementPrefix;

    }


    public string GetQualifiedName()
    {
      if (prefix.Length > 0)
      {
        return prefix + ":" + localName;
      }
      return localName;
    }


    public NamespaceNode AddAttribute(string value, string key)
    {
    // The node is built as (key, value), the reverse of this method's parameter order.
    NamespaceNode node = new NamespaceNode(key, value);
    attributes.Add(node);
    return node;
    }


    public NamespaceNode FindAttribute(string value)
    {
    // Searches newest first, so the most recently added node with a matching prefix wins.
    for (int index = attributes.GetCount() - 1; index >= 0; index--)
    {
      NamespaceNode node = (NamespaceNode)attributes.GetItem(index);
      if (node.GetPrefix().Equals(value))
      {
        return node;
      }
    }
    return null;
    }



  } // end: XmlElementName
} // Asn1Codec
