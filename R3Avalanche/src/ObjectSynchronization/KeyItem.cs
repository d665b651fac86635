/*
 * A protobuf record like DiffItem, except that Data holds the complete serialized state.
 */
using System;
using ProtoBuf;

namespace ObjectSynchronization {
	[ProtoContract]
	public class KeyItem {
		[ProtoMember(1)] public virtual TimeSpan Time { get; set; }
		[ProtoMember(2, OverwriteList = true)] public virtual byte[] Data { get; set; }
		internal KeyItem() {}
		public KeyItem(TimeSpan time, byte[] data) {
			Time = time;
			Data = data;
		}
	}
}
