/*
 * Serializable deployment stack; the XmlEnum names equal the member names, so XML holds
 * Development, Staging or Live.
 */
using System;

namespace R3.Avalanche.Utils
{
    [Serializable]
    public enum StackType
    {
		[System.Xml.Serialization.XmlEnum(Name = "Development")]
		Development,

		[System.Xml.Serialization.XmlEnum(Name = "Staging")]
		Staging,

		[System.Xml.Serialization.XmlEnum(Name = "Live")]
		Live
    }
}
