/*
 * Small helpers for writing and reading XML attributes; DataFile's loading constructor reads every
 * field through ReadAttribute.
 */
namespace Zensaro.AFV.Lib
{
    using System;
    using System.Xml;

    public static class XmlUtils
    {
        public static void AddAttributeToElement(XmlDocument XmlDoc, XmlElement Element, String AttributeName, String AttributeValue)
        {
            XmlAttribute attribute = XmlDoc.CreateAttribute(AttributeName);
            attribute.Value = AttributeValue;
            Element.Attributes.Append(attribute);
        }
        /// <summary>
        /// A missing attribute throws ApplicationException with a message naming the attribute and
        /// node, so it is never read as empty; a present but empty attribute returns an empty
        /// string.
        /// </summary>
        public static String ReadAttribute(XmlNode Node, string AttribName)
        {
            if (Node == null) throw new System.ArgumentNullException("Node");
            if (Node.Attributes[AttribName] == null) throw new System.ApplicationException(
                string.Format(Zensaro.AFV.Lib.ConstResource.AttributeMissing, AttribName, Node.Name)
                );
            return Node.Attributes[AttribName].InnerText;
        }
    }
}
