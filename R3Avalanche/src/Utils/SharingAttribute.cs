using System;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Designates a class should recieve data sharing capabilites
    /// </summary>
    public class SharingModeAttribute : Attribute
    {
        public SharingModeAttribute(SharingMode sharingMode)
        {
            this.SharingMode = sharingMode;
        }

        public SharingMode SharingMode { get; private set; }
    }

    /// <summary>
    /// Designates a field should be shared
    /// </summary>
    public class SharedField : Attribute
    {
        public SharedField()
        {
            
        }
    }

    /// <summary>
    /// Designates a field isn't to be shared
    /// </summary>
    public class UnsharedField : Attribute
    {
        public UnsharedField()
        {
            
        }
    }
}
