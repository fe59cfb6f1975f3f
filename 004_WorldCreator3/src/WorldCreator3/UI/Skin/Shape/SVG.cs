/*
 * Builds one SKPath from an SVG document, normalized to the unit square of the root viewBox. Every
 * path element's d data and every polygon's points are parsed. Each one is transformed by the
 * transform inherited from its nearest ancestor and merged into a single path. The result is then
 * translated by the viewBox origin and scaled by its reciprocal width and height. Any exception is
 * logged and gives null.
 */
using System;
using System.IO;
using System.Xml;
using WorldCreator3.Util;
using SkiaSharp;
using System.Globalization;
using System.ComponentModel;

namespace WorldCreator3.UI.Skin.Shape
{
    [Localizable(false)]
    public static class SVG
    {
        public static SKPath FromFile(string path)
        {
            try
            {
                // A missing resource gives null with no log entry. The stream is disposed once
                // parsing returns.
                using var file = ResourceHelper.GetStream(path);
                if (file == null) return null;
                return FromStream(file);

            }
            catch (Exception exception)
            {
                Logger.Log("Failed loading SVG file " + path + ": ", exception, LogType.Error);
            }

            return null;
        }

        public static SKPath FromStream(Stream s)
        {
            try
            {
                var xml = new XmlDocument();
                xml.Load(s);

                var path = new SKPath();


                // Only the first svg element's viewBox is used. A document without one throws, and
                // the catch logs it and returns null.
                var mainnode = xml.GetElementsByTagName("svg")[0]!;
                // The viewBox must be separated by single spaces, as in "0 0 24 24", which gives
                // the four values x, y, width and height.
                var mainViewbox = mainnode.Attributes["viewBox"].Value.Split(' ');

                float.TryParse(mainViewbox[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var m_mBX);
                float.TryParse(mainViewbox[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var m_mBY);
                float.TryParse(mainViewbox[2], NumberStyles.Any, CultureInfo.InvariantCulture, out var m_mBW);
                float.TryParse(mainViewbox[3], NumberStyles.Any, CultureInfo.InvariantCulture, out var m_mBH);

                // GetElementsByTagName finds nested elements as well, in document order.
                foreach (XmlNode child in xml.GetElementsByTagName("path"))
                {
                    var p = SKPath.ParseSvgPathData(child.Attributes["d"].Value);
                    p.Transform(GetTransform(child));
                    path.AddPath(p);
                }
                foreach (XmlNode child in xml.GetElementsByTagName("polygon"))
                {
                    // Prefixing the points with M makes the first pair a moveto and, by SVG path
                    // grammar, the later pairs implicit linetos. No Z is added.
                    var p = SKPath.ParseSvgPathData("M " + child.Attributes["points"].Value);
                    p.Transform(GetTransform(child));
                    path.AddPath(p);
                }

                // Example with viewBox "0 0 24 24": the point (12,24) becomes (0.5,1) after these
                // two transforms.
                path.Transform(SKMatrix.CreateTranslation(-m_mBX, -m_mBY));
                path.Transform(SKMatrix.MakeScale(1f / m_mBW, 1f / m_mBH));

                return path;

            }
            catch (Exception exception)
            {
                Logger.Log("Failed loading SVG ", exception, LogType.Error);
            }

            return null;
        }

        /// <summary>
        /// Returns the value of attribute v from the node or its nearest ancestor that has it, or
        /// null. Transforms on further ancestors are not combined.
        /// </summary>
        internal static string FindInheritedAttribute(XmlNode node, string v)
        {
            while (node != null)
            {
                var foundNode = node.Attributes?[v];
                if (foundNode != null) return foundNode.Value;
                node = node.ParentNode;
            }
            return null;
        }

        /// <summary>
        /// Understands only a single translate or matrix transform. Anything else, or no transform,
        /// gives identity.
        /// </summary>
        internal static SKMatrix GetTransform(XmlNode node)
        {
            var p = FindInheritedAttribute(node, "transform");

            var matrix = SKMatrix.Identity;
            if (p != null)
            {
                if (p.Contains("translate"))
                {
                    // Expects comma-separated arguments: "translate(5,10)" gives x=5, y=10.
                    var m = p.Replace("translate(", "").Replace(")", "").Split(',');
                    float.TryParse(m[0], NumberStyles.Any, CultureInfo.InvariantCulture, out var x);
                    float.TryParse(m[1], NumberStyles.Any, CultureInfo.InvariantCulture, out var y);
                    matrix = SKMatrix.CreateTranslation(x, y);
                }
                else if (p.Contains("matrix"))
                {
                    var m = p.Replace("matrix(", "").Replace(")", "").Split(',');
                    // Anything other than exactly six comma-separated values leaves identity.
                    if (m.Length == 6)
                    {
                        var s = new float[6];
                        for (int i = 0; i < 6; i++) float.TryParse(m[i], NumberStyles.Any, CultureInfo.InvariantCulture, out s[i]);
                        // SVG matrix(a,b,c,d,e,f) maps to scaleX=a, transX=e, scaleY=d and
                        // transY=f; b and c are not used. For example, matrix(2,0,0,3,10,20)
                        // scales by 2 and 3, then shifts by 10 and 20.
                        matrix = new SKMatrix(s[0], 0, s[4], 0, s[3], s[5], 0, 0, 1);
                    }
                }
            }
            return matrix;
        }

    }

}
