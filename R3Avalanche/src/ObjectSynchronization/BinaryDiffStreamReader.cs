/*
 * Replays a file of length-prefixed records written by BinaryDiffStreamWriter. Open must be called
 * before ReadNextState. Each call reads one record: a KeyItem replaces the current state, and a
 * DiffItem is applied to the previous state. Dispose closes the file.
 */
using System.IO;
using ProtoBuf;
using R3.Avalanche.Utils;
using R3.Avalanche.Types;

namespace ObjectSynchronization {
	public class BinaryDiffStreamReader<T> : IDiffStreamReader<T> where T:IDiffValueType {
		CustomSerializerGroup custom_serializer;
		DiffGeneratorGroup diff_generator;
		FileStream fileStream;
		T lastFullObject;

		public BinaryDiffStreamReader() {
			 custom_serializer = new CustomSerializerGroup();
			 diff_generator = new DiffGeneratorGroup(custom_serializer);
		}

		public void Dispose() {
			if (fileStream != null) {
				fileStream.Flush();
				fileStream.Close();
				fileStream.Dispose();
			}
		}

		public void Open(string fileName) {
			fileStream = File.OpenRead(fileName);
		}

		/// <summary>
		/// The next state in the stream, or null at its end: a key item replaces the state, a diff
		/// item is applied to the last one.
		/// </summary>
		public DiffStreamFrame<T> ReadNextState() {
			// The Base128 prefix matches the writer. At the end of the stream protobuf-net yields
			// null for the array, and the method returns null.
			var serializedItem = Serializer.DeserializeWithLengthPrefix<byte[]>(fileStream, PrefixStyle.Base128);
			if (serializedItem == null) return null;
			var item = serializedItem.SmartDeserialize();
			var keyItem = item as KeyItem;
			if (keyItem != null) {
				lastFullObject = (T)keyItem.Data.SmartDeserialize();
				// The caller receives a clone, so changing the returned state cannot disturb
				// lastFullObject, which the next diff is applied to.
				return new DiffStreamFrame<T>(keyItem.Time, null, SerializeUtils.Clone(lastFullObject));
			}
			// This direct cast throws if the record is neither kind. It depends on a key item
			// having been read first, which the writer guarantees by writing one at time zero.
			var diffItem = (DiffItem)item;
			lastFullObject = (T)lastFullObject.ApplyDiff(diff_generator, custom_serializer, diffItem.Data);
			return new DiffStreamFrame<T>(diffItem.Time, null, SerializeUtils.Clone(lastFullObject));
		}
	}
}
