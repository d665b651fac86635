/*
 * Records a sequence of states to a file. OpenOrCreate writes the initial state as a full KeyItem
 * at time zero. Each WriteDiff call then writes either a compact DiffItem against the previous
 * state or, when no diff can be produced, a full KeyItem. Every record is length-prefixed and
 * flushed as soon as it is written. Close ends the file.
 */
using System;
using System.IO;
using ProtoBuf;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace ObjectSynchronization {
	public class BinaryDiffStreamWriter<T> : IDiffStreamWriter<T> where T:IDiffValueType{
		private CustomSerializerGroup custom_serializer;
		private DiffGeneratorGroup diff_generator;
		private T lastFullObject;
		private FileStream fileStream;

		public BinaryDiffStreamWriter() {
			custom_serializer = new CustomSerializerGroup();
			diff_generator = new DiffGeneratorGroup(custom_serializer);
		}

		public void OpenOrCreate(string fileName,T initialState) {
			if (initialState ==null) {
				throw new ArgumentException("initialstate can't be null");
			}
			// File.Create truncates any existing file, so an existing recording is replaced, not
			// appended to.
			fileStream = File.Create(fileName);
			lastFullObject = SerializeUtils.Clone(initialState);
			var initialItem = new KeyItem(TimeSpan.Zero, initialState.SmartSerialize());
			writeItem(initialItem);
		}


		public void WriteDiff(TimeSpan time,string changedBy, T nextState) {
			nextState = SerializeUtils.Clone(nextState);//最後の参照を切る。
			if (nextState == null) { throw new ArgumentException("object can't be null");}
			byte[] diffSerialized;
			// When GenerateDiff returns false, the full state is written as a key item, so the
			// reader can still rebuild the state at that time.
			bool isDiffOK = lastFullObject.GenerateDiff(diff_generator, custom_serializer, nextState, out diffSerialized);
			if (isDiffOK) {
				var diffItem = new DiffItem(time, diffSerialized);
                writeItem(diffItem);
			} else {
                //write fulldata
                var keyItem = new KeyItem(time, nextState.SmartSerialize());
                writeItem(keyItem);
            }
			// The baseline becomes the clone, so later changes the caller makes to its own object
			// do not affect the next diff.
			lastFullObject = nextState;
		}

		private void writeItem(object item) {
			var serializedItem = item.SmartSerialize();
			Serializer.SerializeWithLengthPrefix(fileStream, serializedItem, PrefixStyle.Base128);
			// Flushing after each record means the file on disk holds only whole records between
			// writes.
			fileStream.Flush();
		}

		public void Close() {
			if (fileStream != null) {
				fileStream.Flush();
				fileStream.Close();
				fileStream.Dispose();
			}
		}
	}
}
