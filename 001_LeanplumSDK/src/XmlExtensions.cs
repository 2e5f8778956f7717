/*
 * Helpers for System.Xml nodes. to_string writes a node's children, not the node itself, as
 * indented text using the given number of indent characters per level. to_xdocument converts an
 * XmlDocument to an XDocument by reading it through an XmlNodeReader.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;

public static class XmlExtensions
{
    public static string to_string(this XmlNode node, int indentation)
    {
        using (StringWriter sw = new StringWriter())
        {
            using (XmlTextWriter tx = new XmlTextWriter(sw))
            {
                tx.Formatting = Formatting.Indented;
                tx.Indentation = indentation;
                node.WriteContentTo(tx);
            }
            
            return sw.ToString();
        }
    }

    public static XDocument to_xdocument(this XmlDocument doc)
    {
        return to_xdocument(doc, LoadOptions.None);
    }

    public static XDocument to_xdocument(this XmlDocument doc, LoadOptions options)
    {
        using (XmlNodeReader nodeReader = new XmlNodeReader(doc))
        {
            return XDocument.Load(nodeReader, options);
        }
    }
}
