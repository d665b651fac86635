/*
 * Describes a transfer by direction and location, together with a parameter dictionary that starts
 * empty. Its setter is private, but callers can still add entries to the dictionary itself.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class StorageTransferTicket
    {
        public TransferDirectionType Direction { get; private set; }
        public FileStorageRecordLocation Location { get; private set; }
        public Dictionary<StorageTransferParameterKey, string> Parameters { get; private set; }

        public StorageTransferTicket(TransferDirectionType direction, FileStorageRecordLocation destination)
        {
            this.Direction = direction;
            this.Location = destination;
            this.Parameters = new Dictionary<StorageTransferParameterKey, string>();
        }
    }
}
