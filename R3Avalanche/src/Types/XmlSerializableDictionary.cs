/*
 * A Dictionary that XmlSerializer can handle, writing each entry as an item element holding key
 * and value elements whose contents come from an XmlSerializer for TKey and TValue. ReadXml
 * expects exactly the layout that WriteXml produces.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A generic dictionary like class that can be serialized. Also contains addition features, like an XmlSchema GetSchema method and an initialiser for an empty collection
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    [XmlRoot("dictionary")]
    public class XmlSerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors
        public XmlSerializableDictionary() { }
        public XmlSerializableDictionary(int capacity) : base(capacity) { }
        public XmlSerializableDictionary(IEqualityComparer<TKey> comparer) : base(comparer) { }
        public XmlSerializableDictionary(int capacity, IEqualityComparer<TKey> comparer) : base(capacity, comparer) { }
        public XmlSerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
        public XmlSerializableDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer) : base(dictionary, comparer) { }
        /// <summary>
        /// Keeps the base dictionary's binary-serialization constructor reachable for subclasses
        /// and the serialization runtime.
        /// </summary>
        protected XmlSerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region IXmlSerializable Interface Implementation
        //  Note: GetSchema returns null, as recommended for IXmlSerializable implementations
        public XmlSchema GetSchema() { return null; }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // The empty flag must be read before Read moves past the start tag; an empty
            // dictionary element has no end tag to consume, so the method returns at once.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each pass consumes one whole item; MoveToContent skips whitespace so the loop test
            // sees either the next item or the dictionary's end tag. A repeated key makes Add
            // throw ArgumentException.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Consumes the dictionary's own end tag so the reader is left after this element for
            // the caller.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No wrapper element is written here; the caller writes the dictionary element, and
            // entries come out in the dictionary's enumeration order.
            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
