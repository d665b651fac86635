/*
 * Exposes a BinaryWriter over stored data, with its size, a completion flag, a finish signal and
 * deletion.
 */
using System;
using System.IO;

namespace R3.Avalanche.Types
{
	public interface IStorageWriter
	{
		event EventHandler TimeToFinishWriting;

		BinaryWriter Writer { get; }

		long FileSize { get; }

		bool IsFinished { get; }

		void Finished(TimeSpan duration);

		void DeleteStoredData();
	}
}
