/*
 * Builds trees of IElement objects from XML and offers typed attribute readers and writers for
 * those elements. Read and ReadFragment walk the shared XmlReader forward. Each start tag whose
 * name is in the current name-to-type map is created by reflection and handed this helper through
 * Start while the reader still sits on that tag. It then receives its recursively built children
 * and trimmed text through End. Tags missing from the map are skipped with their whole subtree.
 * The Get methods parse attributes of the reader's current node, and the Set methods write them,
 * omitting values equal to a default so the matching Get overload restores them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GalsaTor
{
    /// <summary>
    /// Contains static methods to make reading from and writing to XML easier.
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Shared by every instance method: Read and ReadFragment move it forward, and the instance
        /// attribute getters read whichever node it currently sits on, so they only make sense
        /// while an element's Start callback runs. The helper never disposes it.
        /// </summary>
        XmlReader reader;

        /// <summary>
        /// Uses the given reader as it is, including its current position and settings.
        /// </summary>
        public XmlHelper(XmlReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Wraps the text reader in an XmlReader with default settings.
        /// </summary>
        public XmlHelper(TextReader reader)
        {
            this.reader = XmlReader.Create(reader);
        }
	
	    /// <summary>
	    /// Treats the string as XML text, not as a file path, reading it through a StringReader.
	    /// </summary>
	    public XmlHelper(string xml)
	    {
		    this.reader = XmlReader.Create(new StringReader(xml));
	    }

        /// <summary>
        /// Reads the whole input and expects exactly one matching top-level element; zero or more
        /// than one throws InvalidOperationException.
        /// </summary>
        public IElement Read(string rootElementName, Type rootElementType)
        {
            const int libCallDepth = 1;

            // The map holds only the root name, so a root with any other name is skipped and
            // counted as missing: reading "config" from "<settings/>" yields zero elements and
            // throws.
            Dictionary<string, Type> allowedElementsByName = new Dictionary<string, Type>(1) { { rootElementName, rootElementType } };
            // The cast succeeds because the private ReadFragment always builds a List.
            List<IElement> rootElements = ReadFragment(reader, allowedElementsByName, libCallDepth) as List<IElement>;
            switch (rootElements.Count)
            {
                case 0:
                    {
                        string msg = "XMLHelper: Failed to read XML document, missing root element.";
                        throw new InvalidOperationException(msg);
                    }
                case 1:
                    {
                        // Exactly one root element; this is what we want.
                        return rootElements[0];
                    }
                default:
                    {
                        string msg = string.Format("XMLHelper: Failed to read XML, found {0} root elements.", rootElements.Count);
                        throw new InvalidOperationException(msg);
                    }
            }
        }

        /// <summary>
        /// Reads sibling elements from the reader's current position until the input ends or the
        /// end tag of the enclosing element is met, creating only those whose names appear in the
        /// map.
        /// </summary>
        public ICollection<IElement> ReadFragment(Dictionary<string, Type> allowedElementsByName)
        {
            const int libCallDepth = 1;

            return ReadFragment(reader, allowedElementsByName, libCallDepth);
        }

        #region Check and read with XmlReader

        /// <summary>
        /// XmlReader.GetAttribute returns null for an absent attribute, so an attribute present
        /// with an empty value still counts as present.
        /// </summary>
        public static bool HasAttribute(XmlReader reader, string attributeName)
        {
            return (reader.GetAttribute(attributeName) != null);
        }

        /// <summary>
        /// Required form: a missing attribute throws XmlException naming it, while an empty value
        /// is returned as it is.
        /// </summary>
        public static string GetStringAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                string msg = string.Format("XMLHelper: Required attribute \"{0}\" not found", attributeName);
                throw new XmlException(msg);
            }
            return rawValue;
        }

        /// <summary>
        /// Only a missing attribute yields defaultValue; an empty string is returned unchanged.
        /// </summary>
        public static string GetStringAttribute(XmlReader reader, string attributeName, string defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            return rawValue ?? defaultValue;
        }

        // Serialiser method for output defaulting.

        public static void SetAttribute(XmlWriter writer, string attributeName, string value)
        {
            writer.WriteAttributeString(attributeName, value);
        }

        /// <summary>
        /// Writes nothing when value equals defaultValue, so the attribute is absent and the
        /// defaulting getter given the same default reads it back.
        /// </summary>
        public static void SetAttribute(XmlWriter writer, string attributeName, string value, string defaultValue)
        {
            if (value == defaultValue)
            {
                return;
            }
            SetAttribute(writer, attributeName, value);
        }

        /// <summary>
        /// A missing attribute throws through GetStringAttribute; a present but unrecognised value
        /// such as "maybe" throws XmlException quoting the raw text.
        /// </summary>
        public static bool GetBoolAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = GetStringAttribute(reader, attributeName);
            bool? value = GetBool(rawValue);
            if (value == null)
            {
                string msg = string.Format("XMLHelper: Invalid value \"{0}\" for boolean attribute {1}", rawValue, attributeName);
                throw new XmlException(msg);
            }
            return value.Value;
        }

        /// <summary>
        /// Falls back to defaultValue both when the attribute is missing and when its text is not a
        /// recognised boolean, so "maybe" with default true returns true.
        /// </summary>
        public static bool GetBoolAttribute(XmlReader reader, string attributeName, bool defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                return defaultValue;
            }

            bool? value = GetBool(rawValue);
            return value ?? defaultValue;
        }

        // Serialiser method for output defaulting.

        public static void SetAttribute(XmlWriter writer, string attributeName, bool value)
        {
            // Writes lowercase words that GetBool accepts after trimming and lowercasing.
            writer.WriteAttributeString(attributeName, value ? "true" : "false");
        }

        public static void SetAttribute(XmlWriter writer, string attributeName, bool value, bool defaultValue)
        {
            if (value == defaultValue)
            {
                return;
            }
            SetAttribute(writer, attributeName, value);
        }

        /// <summary>
        /// Parsed through GetInt, so "12.5" or a value beyond the Int32 range throws XmlException
        /// rather than being rounded or wrapped.
        /// </summary>
        public static int GetIntAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = GetStringAttribute(reader, attributeName);
            int? value = GetInt(rawValue);
            if (value == null)
            {
                string msg = string.Format("XMLHelper: Invalid value \"{0}\" for integer attribute {1}", rawValue, attributeName);
                throw new XmlException(msg);
            }
            return value.Value;
        }

        /// <summary>
        /// Unparseable text behaves like a missing attribute: "abc" with default 5 returns 5.
        /// </summary>
        public static int GetIntAttribute(XmlReader reader, string attributeName, int defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                return defaultValue;
            }

            int? value = GetInt(rawValue);
            return value ?? defaultValue;
        }

        // Serialiser method for output defaulting.

        public static void SetAttribute(XmlWriter writer, string attributeName, int value)
        {
            // Formats with the current culture, the same culture that int.TryParse in GetInt uses.
            writer.WriteAttributeString(attributeName, value.ToString());
        }

        public static void SetAttribute(XmlWriter writer, string attributeName, int value, int defaultValue)
        {
            if (value == defaultValue)
            {
                return;
            }
            SetAttribute(writer, attributeName, value);
        }

        /// <summary>
        /// Accepts any text that float.TryParse accepts under the current culture after trimming;
        /// other text throws XmlException.
        /// </summary>
        public static float GetFloatAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = GetStringAttribute(reader, attributeName);
            float? value = GetFloat(rawValue);
            if (value == null)
            {
                string msg = string.Format("XMLHelper: Invalid value \"{0}\" for float attribute {1}", rawValue, attributeName);
                throw new XmlException(msg);
            }
            return value.Value;
        }

        /// <summary>
        /// Missing and unparseable text both return defaultValue.
        /// </summary>
        public static float GetFloatAttribute(XmlReader reader, string attributeName, float defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                return defaultValue;
            }

            float? value = GetFloat(rawValue);
            return value ?? defaultValue;
        }

        /// <summary>
        /// GetDouble trims the text and parses it with the current culture's number format.
        /// </summary>
        public static double GetDoubleAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = GetStringAttribute(reader, attributeName);
            double? value = GetDouble(rawValue);
            if (value == null)
            {
                string msg = string.Format("XMLHelper: Invalid value \"{0}\" for double attribute {1}", rawValue, attributeName);
                throw new XmlException(msg);
            }
            return value.Value;
        }

        public static double GetDoubleAttribute(XmlReader reader, string attributeName, double defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                return defaultValue;
            }

            double? value = GetDouble(rawValue);
            return value ?? defaultValue;
        }

        // Serialiser method for output defaulting.

        public static void SetAttribute(XmlWriter writer, string attributeName, double value)
        {
            // Formats with the current culture, which GetDouble also parses with.
            writer.WriteAttributeString(attributeName, value.ToString());
        }

        /// <summary>
        /// Uses ==, under which NaN never equals itself, so a NaN value is always written even when
        /// the default is NaN.
        /// </summary>
        public static void SetAttribute(XmlWriter writer, string attributeName, double value, double defaultValue)
        {
            if (value == defaultValue)
            {
                return;
            }
            SetAttribute(writer, attributeName, value);
        }

        /// <summary>
        /// The text goes to the Guid constructor untrimmed, and anything it rejects becomes an
        /// XmlException.
        /// </summary>
        public static Guid GetGuidAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = GetStringAttribute(reader, attributeName);
            Guid? value = GetGuid(rawValue);
            if (value == null)
            {
                string msg = string.Format("XMLHelper: Invalid value \"{0}\" for GUID attribute {1}", rawValue, attributeName);
                throw new XmlException(msg);
            }
            return value.Value;
        }

        public static Guid GetGuidAttribute(XmlReader reader, string attributeName, Guid defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                return defaultValue;
            }

            Guid? value = GetGuid(rawValue);
            return value ?? defaultValue;
        }

        // Serialiser method for output defaulting.

        public static void SetAttribute(XmlWriter writer, string attributeName, Guid value)
        {
            // The "D" format writes 32 hex digits in hyphenated groups without braces, which the
            // Guid constructor parses back.
            writer.WriteAttributeString(attributeName, value.ToString("D"));
        }

        public static void SetAttribute(XmlWriter writer, string attributeName, Guid value, Guid defaultValue)
        {
            if (value == defaultValue) { return; } SetAttribute(writer, attributeName, value);
        }

        /// <summary>
        /// Missing or unparseable text throws XmlException; parsing uses RoundtripKind, so the Kind
        /// the setter wrote is recovered.
        /// </summary>
        public static DateTime GetDateTimeAttribute(XmlReader reader, string attributeName)
        {
            string rawValue = GetStringAttribute(reader, attributeName);
            DateTime? value = GetDateTime(rawValue);
            if (value == null)
            {
                string msg = string.Format("XMLHelper: Invalid value \"{0}\" for DateTime attribute {1}", rawValue, attributeName);
                throw new XmlException(msg);
            }
            return value.Value;
        }

        public static DateTime GetDateTimeAttribute(XmlReader reader, string attributeName, DateTime defaultValue)
        {
            string rawValue = reader.GetAttribute(attributeName);
            if (rawValue == null)
            {
                return defaultValue;
            }

            DateTime? value = GetDateTime(rawValue);
            return value ?? defaultValue;
        }

        // Serialiser method for output defaulting.

        public static void SetAttribute(XmlWriter writer, string attributeName, DateTime value)
        {
            // The round-trip "o" format keeps full tick precision and the Kind marker (Z for Utc,
            // an offset for Local), which GetDateTime's RoundtripKind parsing restores.
            writer.WriteAttributeString(attributeName, value.ToString("o"));
        }

        public static void SetAttribute(XmlWriter writer, string attributeName, DateTime value, DateTime defaultValue)
        {
            // DateTime equality compares ticks only, so a value with the default's ticks but a
            // different Kind is still omitted.
            if (value == defaultValue) { return; } SetAttribute(writer, attributeName, value);
        }

        #endregion

        #region Check and read with own XmlReader

        /// <summary>
        /// These instance overloads read the current node of the helper's own reader, so an
        /// IElement can call them from Start before its children are read.
        /// </summary>
        public bool HasAttribute(string attributeName)
        {
            return HasAttribute(reader, attributeName);
        }

        public string GetStringAttribute(string attributeName)
        {
            return GetStringAttribute(reader, attributeName);
        }

        public string GetStringAttribute(string attributeName, string defaultValue)
        {
            return GetStringAttribute(reader, attributeName, defaultValue);
        }

        public bool GetBoolAttribute(string attributeName)
        {
            return GetBoolAttribute(reader, attributeName);
        }

        public bool GetBoolAttribute(string attributeName, bool defaultValue)
        {
            return GetBoolAttribute(reader, attributeName, defaultValue);
        }

        public int GetIntAttribute(string attributeName)
        {
            return GetIntAttribute(reader, attributeName);
        }

        public int GetIntAttribute(string attributeName, int defaultValue)
        {
            return GetIntAttribute(reader, attributeName, defaultValue);
        }

        public float GetFloatAttribute(string attributeName)
        {
            return GetFloatAttribute(reader, attributeName);
        }

        public float GetFloatAttribute(string attributeName, float defaultValue)
        {
            return GetFloatAttribute(reader, attributeName, defaultValue);
        }

        public double GetDoubleAttribute(string attributeName)
        {
            return GetDoubleAttribute(reader, attributeName);
        }

        public double GetDoubleAttribute(string attributeName, double defaultValue)
        {
            return GetDoubleAttribute(reader, attributeName, defaultValue);
        }

        public Guid GetGuidAttribute(string attributeName)
        {
            return GetGuidAttribute(reader, attributeName);
        }

        public Guid GetGuidAttribute(string attributeName, Guid defaultValue)
        {
            return GetGuidAttribute(reader, attributeName, defaultValue);
        }

        public DateTime GetDateTimeAttribute(string attributeName)
        {
            return GetDateTimeAttribute(reader, attributeName);
        }

        public DateTime GetDateTimeAttribute(string attributeName, DateTime defaultValue)
        {
            return GetDateTimeAttribute(reader, attributeName, defaultValue);
        }
        #endregion

        #region Non-public helper methods

        /// <summary>
        /// Reads nodes until the input ends or an EndElement appears. An EndElement here closes the
        /// element that enclosed the fragment, because every child element's own end tag is
        /// consumed inside its recursive ReadElement call. Unlisted elements come back null and are
        /// left out, and node types without a case fall through the switch and are ignored.
        /// </summary>
        ICollection<IElement> ReadFragment(XmlReader reader, Dictionary<string, Type> allowedElementsByName, int libCallDepth)
        {
            libCallDepth++;

            List<IElement> rootElements = new List<IElement>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.XmlDeclaration: ReadXmlDeclaration(reader); break;
                    case XmlNodeType.Element:
                        {
                            IElement element = ReadElement(reader, allowedElementsByName, libCallDepth);
                            if (element != null) { rootElements.Add(element); }
                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            return rootElements;
                        }
                    case XmlNodeType.Comment: break;
                    case XmlNodeType.Whitespace: break;
                    case XmlNodeType.SignificantWhitespace: break;
                    case XmlNodeType.EndEntity: break;
                }
            }

            return rootElements;
        }

        static void ReadXmlDeclaration(XmlReader reader)
        {
        }

        /// <summary>
        /// Creates the element for the current start tag, or skips that tag's whole subtree and
        /// returns null when its name is not in the map.
        /// </summary>
        IElement ReadElement(XmlReader reader, Dictionary<string, Type> allowedElementsByName, int libCallDepth)
        {
            libCallDepth++;

            IElement element = MakeElement(reader.Name, allowedElementsByName, libCallDepth);
            if (element == null)
            {
                SkipElement(reader, libCallDepth);
                return null;
            }

            // Start must run before the child loop, because that loop moves the reader off the
            // start tag and its attributes can no longer be read; End runs last so it receives the
            // finished children and text.
            element.Start(this);

            List<IElement> children;
            string content;
            // Children are matched against the new element's own ChildTypes rather than the
            // parent's map, so each element decides which tags it accepts.
            ReadElement(reader, out children, out content, element.ChildTypes, libCallDepth);

            element.End(children.ToArray(), content);

            return element;
        }

        /// <summary>
        /// A null map makes MakeElement return null for every descendant, so the recursion consumes
        /// the subtree through its end tag without creating anything and the reader stays in step
        /// with the document.
        /// </summary>
        void SkipElement(XmlReader reader, int libCallDepth)
        {
            libCallDepth++;

            List<IElement> children;
            string content;
            ReadElement(reader, out children, out content, null, libCallDepth);
        }

        /// <summary>
        /// Consumes the content of the element whose start tag is current and stops on that
        /// element's EndElement; nested elements consume their own end tags through recursion, so
        /// the first EndElement met here belongs to this element.
        /// </summary>
        void ReadElement(XmlReader reader, out List<IElement> children, out string content, Dictionary<string, Type> allowedElementsByName, int libCallDepth)
        {
            libCallDepth++;

            children = new List<IElement>();
            content = string.Empty;
            // A self-closing tag like <a/> produces no EndElement node, so reading on would
            // swallow a sibling's or the parent's end tag.
            if (reader.IsEmptyElement)
            {
                return;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        {
                            return;
                        }
                    case XmlNodeType.Element:
                        {
                            IElement child = ReadElement(reader, allowedElementsByName, libCallDepth);
                            if (child != null) { children.Add(child); }
                            break;
                        }
                    // Each text node replaces content, so for <a>x<b/>y</a> only "y" is kept; the
                    // kept value is trimmed.
                    case XmlNodeType.Text: content = reader.Value.Trim(); break;
                    case XmlNodeType.Attribute: break;
                    case XmlNodeType.Comment: break;
                    case XmlNodeType.Whitespace: break;
                    case XmlNodeType.SignificantWhitespace: break;
                }
            }
        }

        /// <summary>
        /// Returns null, not an error, for a null map or an unlisted name, which is what makes
        /// callers skip the tag. Listed types need a public parameterless constructor or a plain
        /// Exception is thrown, and a listed type that does not implement IElement fails at the
        /// cast.
        /// </summary>
        IElement MakeElement(string name, Dictionary<string, Type> allowedElementsByName, int libCallDepth)
        {
            if (allowedElementsByName == null)
            {
                return null;
            }
            if (!allowedElementsByName.ContainsKey(name))
            {
                return null;
            }

            Type elementType = allowedElementsByName[name];

            var constructor = elementType.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
            {
                string msg = string.Format("No suitable constructor found for \"{0}\" element", name);
                throw new Exception(msg);
            }

            IElement element = (IElement)constructor.Invoke(null);
            // SimpleContentElement instances are given, through SetXmlName, the tag name they were
            // created for.
            if (element is SimpleContentElement)
            {
                (element as SimpleContentElement).SetXmlName(name);
            }
            return element;
        }

        /// <summary>
        /// Input is trimmed and lowercased, so " Yes " becomes "yes" and returns true. Unrecognised
        /// text returns null instead of throwing, so each caller chooses between an error and a
        /// default. The Get methods only pass text already checked for null.
        /// </summary>
        static bool? GetBool(string rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue", "XMLHelper: Please provide a boolean-valued string.");
            }
            switch (rawValue.Trim().ToLower())
            {
                case "true":
                case "yes":
                case "y":
                case "1":
                    return true;
                case "false":
                case "no":
                case "n":
                case "0":
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// int.TryParse rejects fractions and out-of-range text such as "3000000000", which gives
        /// null.
        /// </summary>
        static int? GetInt(string rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue", "XMLHelper: Please provide an integer-valued string.");
            }

            int temp;
            if (!int.TryParse(rawValue.Trim(), out temp))
            {
                return null;
            }

            return temp;
        }

        /// <summary>
        /// Trims, then parses with float.TryParse under the current culture; failure gives null.
        /// </summary>
        static float? GetFloat(string rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue", "XMLHelper: Please provide a number-valued string.");
            }

            float temp;
            if (!float.TryParse(rawValue.Trim(), out temp))
            {
                return null;
            }

            return temp;
        }

        /// <summary>
        /// Same pattern as GetFloat, at double precision.
        /// </summary>
        static double? GetDouble(string rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue", "XMLHelper: Please provide a number-valued string.");
            }

            double temp;
            if (!double.TryParse(rawValue.Trim(), out temp))
            {
                return null;
            }

            return temp;
        }

        /// <summary>
        /// Any exception from the Guid constructor, such as a FormatException, becomes null.
        /// </summary>
        static Guid? GetGuid(string rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue", "XMLHelper: Please provide a GUID-valued string.");
            }

            try
            {
                return new Guid(rawValue);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// RoundtripKind keeps the Kind the text implies: a trailing Z gives Utc, an offset gives
        /// Local, and neither gives Unspecified.
        /// </summary>
        static DateTime? GetDateTime(string rawValue)
        {
            if (rawValue == null)
            {
                throw new ArgumentNullException("rawValue", "XMLHelper: Please provide a DateTime-valued string.");
            }

            DateTime temp;
            if (!DateTime.TryParse(rawValue.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out temp))
            {
                return null;
            }

            return temp;
        }

        #endregion
    }
}
