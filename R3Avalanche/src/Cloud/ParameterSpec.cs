/*
 * Serializable pair of a human-readable description and a typed value, so specs of different value
 * types can be held through the common IParameterSpec interface.
 */
using System.Runtime.Serialization;
using System;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    public class ParameterSpec<T> : IParameterSpec
    {
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public T Value { get; set; }

        public ParameterSpec()
        { }

        public ParameterSpec(string description, T value)
        {
            this.Description = description;
            this.Value = value;
        }
    }
}
