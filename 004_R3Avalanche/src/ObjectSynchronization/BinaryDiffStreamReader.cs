using System.IO;
using R3.Avalanche.Types;

namespace ObjectSynchronization {
	/// <summary>
	/// Reader side of the diff stream, with the same serializer and diff generator groups as the
	/// writer.
	/// </summary>
	public class BinaryDiffStreamReader<T> : IDiffStreamReader<T> where T:IDiffValueType {
		CustomSerializerGroup custom_serializer;
		DiffGeneratorGroup diff_generator;
		FileStream fileStream;
		T lastFullObject;

		public BinaryDiffStreamReader() {
			 custom_serializer = new CustomSerializerGroup();
			 diff_generator = new DiffGeneratorGroup(custom_serializer);
		}

		/// <summary>
		/// Does nothing if Open was never called.
		/// </summary>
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
	}
}
