using System.Xml.Linq;
using System.Xml.XPath;

namespace Sysabex.Framework45.Extensions
{
  /// <summary>
  ///   Extension methods for <see cref="System.Xml.Linq.XElement" /> objects.
  /// </summary>
  public static class XElementExtensions
  {
    /// <summary>
    ///   <para>Gets the value of an node.</para>
    /// </summary>
    /// <param name="node">The parent node.</param>
    /// <returns>The value of a node.</returns>
    public static string GetNodeValue(this XElement node)
    {
      var value = string.Empty;
      if (node != null)
      {
        // Tabs and line breaks are removed from the combined text of all descendants, not from the
        // direct text alone.
        value = node.Value.RemoveWhiteSpaces();
      }

      return value;
    }

    /// <summary>
    ///   <para>Gets the value of a sub node.</para>
    /// </summary>
    /// <param name="node">The parent node.</param>
    /// <param name="path">The XPath to the sub node.</param>
    /// <returns>The value of a sub node.</returns>
    public static string GetSubNodeValue(this XElement node, string path)
    {
      var value = string.Empty;
      // Unlike GetNodeValue, a null node throws here instead of returning an empty string.
      var SubNode = node.XPathSelectElement(path);
      if (SubNode != null)
      {
        value = SubNode.GetNodeValue();
      }
      return value;
    }

    /// <summary>
    ///   Gets the value of a sub node attribute.
    /// </summary>
    /// <param name="node">The parent node.</param>
    /// <param name="path">The XPath to the sub node.</param>
    /// <param name="attrName">The name of the attribute.</param>
    /// <returns>The value of a sub node atribute.</returns>
    public static string GetSubNodeAttributeValue(this XElement node, string path, string attrName)
    {
      // XName.Get takes no namespace, so only an attribute without a namespace is found this way.
      return GetSubNodeAttributeValue(node, path, XName.Get(attrName));
    }

    /// <summary>
    ///   Gets the value of a sub node attribute.
    /// </summary>
    /// <param name="node">The parent node.</param>
    /// <param name="path">The XPath to the sub node.</param>
    /// <param name="xAttrName">An System.Xml.Linq.XName that contains the expandet name of the attribute.</param>
    /// <returns>The value of a sub node atribute.</returns>
    public static string GetSubNodeAttributeValue(this XElement node, string path, XName xAttrName)
    {
      var value = string.Empty;
      // Only the first element the XPath selects is used; a path that selects no element gives an
      // empty string.
      var SubNode = node.XPathSelectElement(path);
      if (SubNode != null)
      {
        return SubNode.GetAttributeValue(xAttrName);
      }
      return value;
    }

    /// <summary>
    ///   Gets the value of an attribute.
    /// </summary>
    /// <param name="node">The parent node.</param>
    /// <param name="attributeName">The name of the attribute.</param>
    /// <returns>The value of an atribute.</returns>
    public static string GetAttributeValue(this XElement node, string attributeName)
    {
      return GetAttributeValue(node, XName.Get(attributeName));
    }

    /// <summary>
    ///   Gets the value of an attribute.
    /// </summary>
    /// <param name="node">The parent node.</param>
    /// <param name="xAttributeName">An System.Xml.Linq.XName that contains the expandet name of the attribute.</param>
    /// <returns>
    ///   The value of the attribute.
    /// </returns>
    public static string GetAttributeValue(this XElement node, XName xAttributeName)
    {
      var value = string.Empty;
      var attr = node.Attribute(xAttributeName);
      if (attr != null)
      {
        value = attr.Value.RemoveWhiteSpaces();
        // An attribute's value is never null, so a present attribute always gives a string; an
        // empty one only when its content is blank.
        if (value == null) value = string.Empty;
      }
      return value;
    }
  }
}
