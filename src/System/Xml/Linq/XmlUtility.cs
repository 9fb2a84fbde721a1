/*
 * Extension methods that read typed attribute values from an XElement by attribute name. Each
 * method follows the same steps. A null name throws ArgumentNullException. A missing attribute
 * yields the default. Otherwise the text is parsed, and a parse failure surfaces as the framework
 * parser's exception. Unlike the other methods, GetString returns an empty value as is. GetBytes
 * takes no default and returns null.
 */
using System.Windows.Media;

namespace System.Xml.Linq
{
    public static class XmlUtility
    {
        public static string GetString(this XElement element, string name, string defaultValue = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The name carries no namespace, so only unqualified attributes match.
            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);
            string val = defaultValue;

            // An attribute present but empty yields an empty string, not the default.
            if (attr != null)
            {
                val = attr.Value;
            }

            return val;
        }

        public static TEnum GetEnum<TEnum>(this XElement element, string name, TEnum defaultValue = default(TEnum))
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);

            TEnum val = defaultValue;

            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                // Accepts member names (case-sensitive), numeric strings and comma-separated flag
                // names; an unknown name throws ArgumentException.
                val = (TEnum)Enum.Parse(typeof(TEnum), attr.Value);
            }

            return val;
        }


        public static byte[] GetBytes(this XElement element, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);

            byte[] val = null;

            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                // Invalid Base64 text throws FormatException.
                val = Convert.FromBase64String(attr.Value);
            }

            return val;
        }

        public static bool GetBoolean(this XElement element, string name, bool defaultValue = false)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);

            bool val = defaultValue;

            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                // Accepts "true" or "false" in any letter case, with surrounding whitespace; text
                // such as "1" throws FormatException.
                val = Boolean.Parse(attr.Value);
            }

            return val;
        }

        public static Color? GetColor(this XElement element, string name, Color? defaultValue = null)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);

            Color? val = defaultValue;
            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                // Accepts named colours and hex forms such as "#FF0000"; unrecognised text throws.
                val = (Color)ColorConverter.ConvertFromString(attr.Value);
            }

            return val;
        }

        public static double GetDouble(this XElement element, string name, double defaultValue = 0.0)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);

            double val = defaultValue;
            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                // Parses with the current culture, so whether "1.5" or "1,5" is read as one and a
                // half depends on that culture.
                val = Double.Parse(attr.Value);
            }

            return val;
        }

        public static int GetInt32(this XElement element, string name, int defaultValue = 0)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            XName attrName = XName.Get(name);

            XAttribute attr = element.Attribute(attrName);

            int val = defaultValue;

            if (attr != null && !String.IsNullOrEmpty(attr.Value))
            {
                // Uses the current culture; values outside the Int32 range throw
                // OverflowException.
                val = Int32.Parse(attr.Value);
            }

            return val;
        }
    }
}
