/*
 * Reads and writes XML attributes on a node, turning values into text. Each writer creates the
 * attribute through the given document, so the node must belong to that document. Appending
 * replaces any attribute of the same name that is already on the node.
 */
using SkiaSharp;
using System;
using System.Globalization;
using System.Numerics;
using System.Xml;
using Veldrid;

namespace WorldCreator3.Util.Helpers
{
	public static class XmlUtility
	{
		public static bool Exists(XmlNode node, string attributeName)
        {
            try
            {
                // Nodes without an attribute collection, such as text nodes, return null here, and
                // the resulting exception becomes false.
                return node.Attributes[attributeName] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static void WriteString(XmlDocument document, XmlNode node, string name, string value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
        }
        public static void WriteColor(XmlDocument document, XmlNode node, string name, SKColor value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            // The stored text is whatever SKColor.ToString yields.
            attribute.Value = value.ToString();
            node.Attributes.Append(attribute);
        }
        public static void WriteVector2(XmlDocument document, XmlNode node, string name, Vector2 value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            // The components use invariant culture joined by a slash, e.g. (1.5, -2) becomes
            // 1.5/-2, so the decimal point never turns into a comma.
            attribute.Value = value.X.ToString(CultureInfo.InvariantCulture) + "/" + value.Y.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attribute);
        }
        public static void WriteSingle(XmlDocument document, XmlNode node, string name, float value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attribute);
        }
        public static void WriteInteger(XmlDocument document, XmlNode node, string name, int value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value.ToString();
            node.Attributes.Append(attribute);
        }
        public static void WriteBoolean(XmlDocument document, XmlNode node, string name, bool value)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            // bool.ToString writes True or False.
            attribute.Value = value.ToString();
            node.Attributes.Append(attribute);
        }
    }
}
