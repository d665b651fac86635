/*
 * Pairs a communication contact with client network data for the phone channel; both are fixed at
 * construction.
 */
using System;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class PhoneNetworkData
    {
        private ICommunicationContact contact;
        private ClientNetworkData data;

        public PhoneNetworkData(ICommunicationContact contact, ClientNetworkData data)
        {
            this.contact = contact;
            this.data = data;
        }
        /// <summary>
        /// Always Phone, whatever the wrapped data holds.
        /// </summary>
        public ClientNetworkDataType DataType
        {
            get { return ClientNetworkDataType.Phone; }
        }

        public ICommunicationContact Contact
        {
            get { return contact; }
        }

        /// <summary>
        /// Exposed as object, so callers must cast it back to ClientNetworkData.
        /// </summary>
        public object Data
        {
            get { return data; }
        }
    }
}
