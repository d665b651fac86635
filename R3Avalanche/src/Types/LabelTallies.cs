/*
 * Keeps a count per label name, where a label never set reads as 0. Add and Subtract adjust a
 * count, starting from 0 for a new label, and the indexer setter overwrites it; counts may go
 * negative. The copy constructor, which Clone uses, copies the dictionary, so the copy's counts
 * change independently. Serialisation stores the dictionary under one key.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The collection of label tallies.
    /// </summary>
    [Serializable]
    public class LabelTallies : ICloneable, ISerializable
    {
        private Dictionary<string, int> labels = new Dictionary<string, int>();

        public LabelTallies()
        {
        }

        public LabelTallies(LabelTallies reference)
        {
            // Values are ints, so copying the entries gives a fully independent dictionary.
            this.labels = new Dictionary<string, int>(reference.labels);
        }

        #region ISerializable Members

        protected LabelTallies(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(LabelTallies));

            try
            {
                labels = (Dictionary<string, int>)info.GetValue("labels", typeof(Dictionary<string, int>), new Dictionary<string, int>());
            }
            catch (Exception)
            {
				// If reading a typed dictionary fails, the value is re-read as a Hashtable and
				// copied entry by entry. Its keys must be strings and its values ints, or the
				// casts throw.
				labels = new Dictionary<string, int>();
				Hashtable hashtable = (Hashtable)info.GetValue("labels", typeof(Hashtable), new Hashtable());
                foreach (DictionaryEntry entry in hashtable)
                {
                    string label = (string) entry.Key;
                    int num = (int) entry.Value;

                    labels.Add(label, num);
                }
            }
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(LabelTallies));

            info.AddValue("labels", labels);
        }

        #endregion

        #region Methods

        public void Add(string label, int num)
        {
            int existingNum = labels.ContainsKey(label) ? labels[label] : 0;
            // For example, Add("x", 2) on an empty tally followed by Subtract("x", 5) leaves -3.
            labels[label] = existingNum + num;
        }

        public void Subtract(string label, int num)
        {
            int existingNum = labels.ContainsKey(label) ? labels[label] : 0;
            labels[label] = existingNum - num;
        }

        #region ICloneable

        #region Indexer

        public int this[string label]
        {
            get
            {
                // A missing label reads as 0 without being added, so reading never grows
                // LabelNames.
                if (!labels.ContainsKey(label))
                {
                    return 0;
                }

                return labels[label];
            }
            set
            {
                labels[label] = value;
            }
        }

        public object Clone()
        {
            return new LabelTallies(this);
        }

        public string[] LabelNames
        {
            get
            {
                // Returns a snapshot array of the current keys; later changes to the tallies do
                // not affect it.
                string[] keyCodes = new string[labels.Count];
                labels.Keys.CopyTo(keyCodes, 0);
                return keyCodes;
            }
        }

        #endregion
        #endregion

        #endregion
    }
}
