/*
 * A protobuf record holding a time and the serialized diff bytes. The internal constructor is
 * there for the deserializer.
 */
using System;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace ObjectSynchronization {
	[ProtoContract]
	public class DiffItem {
		[ProtoMember(1)]public virtual TimeSpan Time { get; set; }
		[ProtoMember(2, OverwriteList = true)] public virtual byte[] Data { get; set; }
        internal DiffItem() {}
		public DiffItem(TimeSpan time, byte[] data) {
			Time = time;
			Data = data;
		}
	}
}
