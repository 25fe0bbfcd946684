/*
 * Turns XML text into a SecurityElement tree and writes text or bytes to files.
 */
using System.IO;
using System.Security;
using System.Text;
using System.Xml;

namespace Welrovo.Util
{
    public class XMLParser
    {
        /// <summary>
        /// 文本转SecurityElement树，不是XML时返回null
        /// </summary>
        public static SecurityElement LoadXML(string text)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Only XmlException is caught; for malformed XML the method returns null.
                doc.LoadXml(text);
            }
            catch (XmlException)
            {
                return null;
            }
            return ToSecurityElement(doc.DocumentElement);
        }

        private static SecurityElement ToSecurityElement(XmlElement node)
        {
            SecurityElement element = new SecurityElement(node.Name);
            // Attribute values are escaped before being stored, so characters such as '<' and '&'
            // are accepted; readers get the escaped form.
            foreach (XmlAttribute attribute in node.Attributes)
            {
                element.AddAttribute(attribute.Name, SecurityElement.Escape(attribute.Value));
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement)
                {
                    element.AddChild(ToSecurityElement((XmlElement)child));
                }
                else if (child is XmlText || child is XmlCDataSection)
                {
                    // Each text or CDATA child overwrites Text, so in mixed content only the last
                    // piece is kept.
                    element.Text = SecurityElement.Escape(child.Value);
                }
            }
            return element;
        }

        public static void SaveText(string path, string text)
        {
            // UTF8Encoding(false) writes the file without a byte-order mark.
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }

        /// <summary>
        /// Any existing file is overwritten.
        /// </summary>
        public static void SaveBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }
    }
}
