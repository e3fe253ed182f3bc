using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TalmeTra.Model
{
    /// <summary>
    /// A home topic: its episodes plus id, name and url (relative to
    /// http://app.video.example/client, already holding a query). Written to the topic table
    /// with its fields as attributes and its items as elements, so both survive a restart.
    /// </summary>
    public class Topic<T> : ObservableCollection<T>, IXmlSerializable
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            id = reader.GetAttribute("id");
            name = reader.GetAttribute("name");
            url = reader.GetAttribute("url");

            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                Add((T)serializer.Deserialize(reader));
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (id != null)
            {
                writer.WriteAttributeString("id", id);
            }
            if (name != null)
            {
                writer.WriteAttributeString("name", name);
            }
            if (url != null)
            {
                writer.WriteAttributeString("url", url);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            foreach (T item in this)
            {
                serializer.Serialize(writer, item, namespaces);
            }
        }
    }

    /// <summary>
    /// A topic as the topic list answers it.
    /// </summary>
    public class TopicCategory
    {
        public string id { get; set; }
        public string name { get; set; }
        public string url { get; set; }
    }
}
