/*
 * Bundles the three service endpoints of an active session so they travel together through
 * protobuf-net or .NET serialization.
 */
using System;
using R3.Avalanche.Cloud;
using R3.Avalanche.Types;
using ProtoBuf;

namespace R3.Avalanche.SimTypes
{
    [Serializable]
    [ProtoContract]
    public class ActiveSessionReference
    {
        /// <summary>
        /// Numbers 1 to 3 identify each property in protobuf data, so they must stay fixed.
        /// </summary>
        [ProtoMember(1)]
        public WCFServiceReference SimArenaReference { get; set; }
        [ProtoMember(2)]
        public WCFServiceReference AppServerManagerReference { get; set; }
        [ProtoMember(3)]
        public WCFServiceReference SharedObjectRepository { get; set; }

        protected ActiveSessionReference() { }
        public ActiveSessionReference(WCFServiceReference simArena, WCFServiceReference appServerManager, WCFServiceReference sharedObjectMasterRepository)
        {
            SimArenaReference = simArena;
            AppServerManagerReference = appServerManager;

            SharedObjectRepository = sharedObjectMasterRepository;
        }
    }
}
