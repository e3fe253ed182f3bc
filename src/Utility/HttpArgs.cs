using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalmeTra.Utility
{
    /// <summary>
    /// Request arguments: a string map kept in insertion order. ToString gives the query form
    /// k=v&amp;k2=v2 (UTF-8 percent-encoded, no leading '?'), and ToArg parses that form back.
    /// Keys are used as written. Setting a key again replaces its value; a null value is sent as
    /// empty. Stored as a table row, so it writes itself as XML.
    /// </summary>
    public class HttpArgs : IXmlSerializable
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public HttpArgs()
        {
        }

        /// <summary>
        /// A missing key reads as null.
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                if (key != null && _values.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                if (!_values.ContainsKey(key))
                {
                    _keys.Add(key);
                }
                _values[key] = value;
            }
        }

        public bool ContainsKey(string key)
        {
            return key != null && _values.ContainsKey(key);
        }

        public int Count
        {
            get { return _keys.Count; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (string key in _keys)
            {
                if (builder.Length > 0)
                {
                    builder.Append('&');
                }
                builder.Append(Uri.EscapeDataString(key));
                builder.Append('=');
                builder.Append(Uri.EscapeDataString(_values[key] ?? string.Empty));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses "k=v&amp;k2=v2", with or without a leading "path?" (a launch URI such as
        /// "/Views/MainPage.xaml?ptype=5&amp;aid=1"). Values are URL-decoded ('+' is a space);
        /// empty segments are skipped. Null or empty text gives an empty map.
        /// </summary>
        public static HttpArgs ToArg(string query)
        {
            HttpArgs args = new HttpArgs();
            if (string.IsNullOrEmpty(query))
            {
                return args;
            }

            int questionMark = query.IndexOf('?');
            if (questionMark >= 0)
            {
                query = query.Substring(questionMark + 1);
            }

            foreach (string segment in query.Split('&'))
            {
                if (segment.Length == 0)
                {
                    continue;
                }

                int equals = segment.IndexOf('=');
                string key = equals >= 0 ? segment.Substring(0, equals) : segment;
                string value = equals >= 0 ? segment.Substring(equals + 1) : string.Empty;
                args[Decode(key)] = Decode(value);
            }
            return args;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                string key = reader.GetAttribute("Key");
                string value = reader.GetAttribute("Value");
                if (key != null)
                {
                    this[key] = value;
                }
                reader.Skip();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (string key in _keys)
            {
                writer.WriteStartElement("Arg");
                writer.WriteAttributeString("Key", key);
                if (_values[key] != null)
                {
                    writer.WriteAttributeString("Value", _values[key]);
                }
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
