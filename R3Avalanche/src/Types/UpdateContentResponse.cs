/*
 * Serializable holder pairing file details with a StorageTransferTicket. The empty constructor
 * leaves both at their defaults to be set property by property.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class UpdateContentResponse
    {
        public FileDetailsInfo FileDetails { get; set; }
        public StorageTransferTicket TransferTicket { get; set; }

        public UpdateContentResponse() { }
    }
}
