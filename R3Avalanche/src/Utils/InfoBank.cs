/*
 * Keeps a list of named settings whose values are strings, ints or bools. Callers read, set and
 * remove them by name, and OnInfoChanged fires with the old and new value on each add, change or
 * removal. Lookups scan the list in order and use the first entry with a matching name. The list
 * is written to and read from XML with XmlSerializer, and reading returns null instead of throwing
 * on failure. Merge copies another bank's entries in through the same indexer, so it raises the
 * same events.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Event data for OnInfoChanged; OldValue is null for an added entry and NewValue is null for a
    /// removed one.
    /// </summary>
    [Serializable]
    public class InfoChangeEventArgs : EventArgs
    {
        private string _itemName;
        private object _oldValue;
        private object _newValue;

        public InfoChangeEventArgs(string itemName, object oldValue, object newValue)
        {
            _itemName = itemName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public string ItemName { get { return _itemName; } }
        public object OldValue { get { return _oldValue; } }
        public object NewValue { get { return _newValue; } }
    }

    public class InfoBankEntry
    {
        [XmlElement("name")]
        public string Name;

        /// <summary>
        /// The element name written for Value follows its runtime type, so only string, int and
        /// bool values have a mapping.
        /// </summary>
        [XmlElement("string", typeof(string))]
        [XmlElement("int", typeof(int))]
        [XmlElement("bool", typeof(bool))]
        public object Value;

        public InfoBankEntry()
        { }

        public InfoBankEntry(string itemName, object itemValue)
        {
            Name = itemName;
            Value = itemValue;
        }
    }

    [Serializable]
    [DesignerCategory("Code")]
    [XmlRoot("infobank")]
    public class InfoBank : IEnumerable
    {
        /// <summary>
        /// Public so XmlSerializer can reach it; every element is expected to be an InfoBankEntry,
        /// and the code casts on that assumption.
        /// </summary>
        [XmlArray("settings"), XmlArrayItem("setting", typeof(InfoBankEntry))]
        public ArrayList items;

        public event InfoBankEventHandler OnInfoChanged;

        public InfoBank()
        {
            items = new ArrayList();
        }

        /// <summary>
        /// Copies the list but not the entries. Both banks hold the same InfoBankEntry objects, so
        /// a value set through one bank's indexer shows in the other, while only the bank used
        /// raises the event.
        /// </summary>
        public InfoBank(InfoBank info)
        {
            if (info != null)
                items = new ArrayList(info.items);
            else
                items = new ArrayList();
        }

        public bool Contains(string itemName)
        {
            return EntryExists(itemName);
        }

        [XmlIgnore]
        public object this[string itemName]
        {
            get
            {
                return getEntryValue(itemName);
            }
            set
            {
                if (EntryExists(itemName))
                {
                    InfoBankEntry entry = (InfoBankEntry)items[getEntryIndex(itemName)];
                    // != on object compares references, so an int or bool assigned again arrives
                    // as a new box and counts as a change.
                    if (entry.Value != value)
                    {
                        object oldValue = entry.Value;
                        entry.Value = value;
                        fireEntryChanged(itemName, oldValue, value);
                    }
                }
                else
                {
                    // New names are appended, so the list keeps insertion order and this setter
                    // never adds a duplicate name.
                    items.Add(new InfoBankEntry(itemName, value));
                    fireEntryChanged(itemName, null, value);
                }
            }
        }

        public void RemoveEntry(string itemName)
        {
            if(!EntryExists(itemName))
                return;
            InfoBankEntry entry = (InfoBankEntry)items[getEntryIndex(itemName)];
            if (entry != null)
            {
                object oldValue = entry.Value;
                int index = getEntryIndex(itemName);
                items.RemoveAt(index);
                fireEntryChanged(itemName, oldValue, null);
            }
        }

        private void fireEntryChanged(string itemName, object oldValue, object newValue)
        {
            if (OnInfoChanged != null)
            {
                InfoChangeEventArgs e = new InfoChangeEventArgs(itemName, oldValue, newValue);
                OnInfoChanged(this, e);
            }
        }

        public bool EntryExists(string itemName)
        {
            foreach (object anEntry in items)
            {
                if (((InfoBankEntry)anEntry).Name == itemName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns -1 when the name is absent; both callers check EntryExists first, so -1 is never
        /// used as an index.
        /// </summary>
        private int getEntryIndex(string itemName)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (((InfoBankEntry)items[i]).Name == itemName)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// A missing name gives null. StringVal passes that through, but IntVal and BoolVal fail to
        /// unbox it with NullReferenceException.
        /// </summary>
        private object getEntryValue(string itemName)
        {
            foreach (InfoBankEntry entry in items)
            {
                if (entry.Name == itemName)
                    return entry.Value;
            }
            return null;
        }

        public object ObjectVal(string itemName)
        {
            return this[itemName];
        }

        public string StringVal(string itemName)
        {
            return (string)this[itemName];
        }

        /// <summary>
        /// Throws InvalidCastException when the stored value is not an int.
        /// </summary>
        public int IntVal(string itemName)
        {
            return (int)this[itemName];
        }

        public bool BoolVal(string itemName)
        {
            return (bool)this[itemName];
        }

        public void WriteTo(TextWriter writer)
        {
            XmlWriter xmlWriter = new XmlTextWriter(writer);
            XmlSerializer serializer = new XmlSerializer(typeof(InfoBank));
            serializer.Serialize(xmlWriter, this);
        }

        public void WriteTo(string filename)
        {
            TextWriter writer = new StreamWriter(filename);
            WriteTo(writer);
            writer.Close();
        }

        /// <summary>
        /// Entries already here but absent from additional_info are kept; entries with matching
        /// names take the incoming value.
        /// </summary>
        public void Merge(InfoBank additional_info)
        {
            foreach (InfoBankEntry entry in additional_info)
                this[entry.Name] = entry.Value;
        }

        public static InfoBank ReadFrom(TextReader reader)
        {
            XmlTextReader xmlReader = new XmlTextReader(reader);
            // A null resolver stops the reader from fetching external resources that the XML
            // refers to.
            xmlReader.XmlResolver = null;
            XmlSerializer serializer = new XmlSerializer(typeof(InfoBank));
            try
            {
                return (InfoBank)serializer.Deserialize(xmlReader);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A missing or unreadable file also gives null; the reader is closed in finally either
        /// way.
        /// </summary>
        public static InfoBank ReadFrom(string filename)
        {
            TextReader reader = null;
            try
            {
                reader = new StreamReader(filename);
                return InfoBank.ReadFrom(reader);
            }
            catch
            {
                return null;
            }
            finally
            {
                if(reader != null)
                    reader.Close();
            }
        }

        public override string ToString()
        {
            string retVal = @"===============START INFOBANK===============" + "\n";

            foreach (InfoBankEntry entry in items)
            {
                retVal += string.Format("{0} = {1}\n", entry.Name, entry.Value);
            }

            retVal += @"================END INFOBANK================" + "\n";

            return retVal;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
