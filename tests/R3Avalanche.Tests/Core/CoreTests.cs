/*
 * Checks core utilities: versioned ISerializable storage and reading older data as a renamed type,
 * and loading a SessionDetails whose stored data lacks a later field. It also covers the retry
 * behaviour of an object pool whose factory fails, the Set collection and its diff, and GUID
 * substitution. Further tests cover file transfer through TransferServer and TransferClient and
 * two equality helpers. The two StoredItem classes model an older and a current layout of one
 * stored class, and both write through Versioning, so data from one can be read as the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Xunit;

namespace R3Avalanche.Tests.Core
{
    /// <summary>What an older version of a stored class wrote: only its name.</summary>
    [Serializable]
    public class StoredItemOldVersion : ISerializable
    {
        public string Name;

        public StoredItemOldVersion() { }

        protected StoredItemOldVersion(SerializationInfo original_info, StreamingContext context)
        {
            // Reads through the deserializer Versioning gives for this type rather than straight
            // from the SerializationInfo, the same way GetObjectData writes.
            Name = Versioning.GetDeserializer(original_info, context, typeof(StoredItemOldVersion)).GetString("name");
        }

        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            var info = Versioning.GetSerializer(original_info, context, typeof(StoredItemOldVersion));
            info.AddValue("name", Name);
        }
    }

    /// <summary>The current version of that class, which added a count.</summary>
    [Serializable]
    public class StoredItem : ISerializable
    {
        public string Name;
        public int Count;

        public StoredItem() { }

        protected StoredItem(SerializationInfo original_info, StreamingContext context)
        {
            // Going through Versioning on both sides lets this constructor read data written by
            // StoredItemOldVersion once a resolver maps that type here.
            var info = Versioning.GetDeserializer(original_info, context, typeof(StoredItem));
            Name = info.GetString("name");
            // Data without a count key, such as that written by StoredItemOldVersion, yields the
            // default 7 instead of failing.
            Count = info.GetInt32("count", 7);
        }

        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            // Writes both keys; StoredItemOldVersion reads only name, so count is extra data to
            // it.
            var info = Versioning.GetSerializer(original_info, context, typeof(StoredItem));
            info.AddValue("name", Name);
            info.AddValue("count", Count);
        }
    }

    public class CoreTests
    {
        [Fact]
        public void VersionedObjectRoundTripsAndOlderDataReadsTheNewKeyAsItsDefault()
        {
            // A round trip through a byte array keeps both fields, "pump" and 3.
            var copy = SerializeUtils<StoredItem>.FromByteArray(SerializeUtils.ToByteArray(new StoredItem { Name = "pump", Count = 3 }));
            Assert.Equal("pump", copy.Name);
            Assert.Equal(3, copy.Count);

            // Data written by the older version is read as the current class, as a renamed type
            // is resolved when stored data is loaded.
            byte[] oldData = SerializeUtils.ToByteArray(new StoredItemOldVersion { Name = "valve" });
            // Maps only the old class's full name to StoredItem; any other name returns false with
            // a null type.
            TypeResolverMethod resolver = (string assemblyName, string typeName, out Type result) =>
            {
                result = typeName == typeof(StoredItemOldVersion).FullName ? typeof(StoredItem) : null;
                return result != null;
            };
            // FromText takes base64 text, so the old bytes are encoded first; the result is read
            // as StoredItem and, lacking a count, gets 7.
            var upgraded = (StoredItem)SerializeUtils.FromText(Convert.ToBase64String(oldData), resolver);
            Assert.Equal("valve", upgraded.Name);
            Assert.Equal(7, upgraded.Count);
        }

        [Fact]
        public void ASessionStoredBeforeItHadASnapshotIdStillLoads()
        {
            var context = new StreamingContext(StreamingContextStates.All);
            // Captures exactly what a current SessionDetails writes, as the source for the older
            // layout built next.
            var stored = new SerializationInfo(typeof(SessionDetails), new FormatterConverter());
            new SessionDetails(4, new DateTime(2020, 1, 1), "ada", "Flood drill", new ScenarioKey(1, 1), ScenarioType.RealTimeFunctionalExercise,
                false, new List<string> { "ada" }).GetObjectData(stored, context);
            var older = new SerializationInfo(typeof(SessionDetails), new FormatterConverter());
            // Copies every entry except the snapshot id into a second SerializationInfo, giving
            // the layout of data stored before that field existed.
            foreach (SerializationEntry entry in stored)
            {
                if (entry.Name != "SessionDetails_scenarioSnapshotId") older.AddValue(entry.Name, entry.Value, entry.ObjectType);
            }

            // The deserialization constructor is non-public, so it is reached through
            // Activator.CreateInstance with NonPublic binding flags; the missing snapshot id must
            // leave Guid.Empty.
            var loaded = (SessionDetails)Activator.CreateInstance(typeof(SessionDetails), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { older, context }, null);
            Assert.Equal("Flood drill", loaded.Description);
            Assert.Equal(Guid.Empty, loaded.ScenarioSnapshotId);
        }

        [Fact]
        public void APoolWhoseFactoryFailsTriesAgainOnlyOnItsNextRun()
        {
            int attempts = 0;
            // The factory throws on every call and counts its calls with Interlocked, which keeps
            // the count exact if the pool calls it from a thread other than the test's.
            var pool = new ObjectPools<object>(() =>
            {
                Interlocked.Increment(ref attempts);
                throw new InvalidOperationException("database unavailable");
            }, 1);
            pool.Initialise();
            try
            {
                // Waits up to five seconds on the condition attempts == 0, then 300 ms more; a
                // count from 1 to 3 shows the failing factory was tried, yet not over and over in
                // that time.
                Utilities.Wait(TimeSpan.FromSeconds(5), () => attempts == 0, new TimeoutException());
                Thread.Sleep(300);
                Assert.InRange(attempts, 1, 3);
            }
            finally { pool.Dispose(); }
        }

        [Fact]
        public void CorruptTextFailsWithSerializationException()
        {
            // Short text that holds no serialized object must fail with SerializationException
            // rather than another exception type.
            Assert.Throws<SerializationException>(() => SerializeUtils.FromText("AAAA"));
        }

        [Fact]
        public void SetHoldsEachValueOnceAndTravelsSerialized()
        {
            // Include of a value already held adds nothing, and Exclude of an absent one is
            // ignored, so {a, b} ends as {a}.
            var set = new Set<string> { "a", "b" };
            set.Include("a");
            set.Exclude("b");
            set.Exclude("missing");
            Assert.Equal(new[] { "a" }, set.ToArray());

            // The duplicate x in the source array is dropped on construction, so two values travel
            // through serialization.
            var copy = SerializeUtils<Set<string>>.FromByteArray(SerializeUtils.ToByteArray(new Set<string>(new[] { "x", "y", "x" })));
            Assert.Equal(2, copy.Count);
            Assert.Contains("y", copy);

            // The data contract round trip is compared after sorting, so element order does not
            // decide the outcome.
            var contract = DataContractSerializeUtils<Set<string>>.FromText(DataContractSerializeUtils<Set<string>>.ToText(copy));
            Assert.Equal(copy.OrderBy(v => v), contract.OrderBy(v => v));

            // The static Contains checks its first argument against the rest: 2 is among 1, 2, 3
            // and 4 is not.
            Assert.True(Set<int>.Contains(2, 1, 2, 3));
            Assert.False(Set<int>.Contains(4, 1, 2, 3));
        }

        [Fact]
        public void SetDiffReportsWhatEachSideHoldsAlone()
        {
            Set<int> onlyInFrom, onlyInTo;
            // The out arguments come as onlyInTo then onlyInFrom; with {1, 2} against {2, 3}, 1 is
            // only in the first set and 3 only in the second, while the shared 2 appears in
            // neither.
            StructureUtils.CalculateDiff(new Set<int> { 1, 2 }, new Set<int> { 2, 3 }, out onlyInTo, out onlyInFrom);
            Assert.Equal(new[] { 1 }, onlyInFrom.ToArray());
            Assert.Equal(new[] { 3 }, onlyInTo.ToArray());
        }

        [Fact]
        public void GuidSubstitutorGivesEachOldIdOneNewId()
        {
            var substitutor = new GuidSubstitutor();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            Guid newFirst = substitutor.GetSubstitution(first);
            Assert.NotEqual(first, newFirst);
            // Asking again for the same id returns the id first handed out, a different id gets a
            // different one, and Guid.Empty maps to itself.
            Assert.Equal(newFirst, substitutor.GetSubstitution(first));
            Assert.NotEqual(newFirst, substitutor.GetSubstitution(second));
            Assert.Equal(Guid.Empty, substitutor.GetSubstitution(Guid.Empty));

            // The generic form keys substitutions by int: asking twice for 12 gives the same Guid,
            // and 13 gets another.
            var byScenarioId = new GuidSubstitutor<int>();
            Assert.Equal(byScenarioId.GetSubstitution(12), byScenarioId.GetSubstitution(12));
            Assert.NotEqual(byScenarioId.GetSubstitution(12), byScenarioId.GetSubstitution(13));
        }

        [Fact]
        public void FilesOfMoreThanOneChunkGoBothWaysThroughTheTransferServerUnchanged()
        {
            // The transfers cipher 51184-byte chunks into 51200-byte blocks.
            var data = new byte[130000];
            // Seed 1 makes the data repeatable; 130000 bytes fill two 51184-byte chunks (102368
            // bytes) plus a third of 27632.
            new Random(1).NextBytes(data);
            // Port 0 and a 16-byte key holding the values 1 to 16; the test uses ListenerPort only
            // after the wait on it below.
            var server = new TransferServer(0, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
            string uploaded = null;
            // Records the path of the file the server wrote, for comparison with the source.
            server.OnTransferFinished += (id, direction, file) => uploaded = file;
            server.Start();
            try
            {
                Utilities.Wait(TimeSpan.FromSeconds(10), () => server.ListenerPort == 0, new TimeoutException());
                // The client connects to the loopback address with the server's own SecurityKey.
                var client = new TransferClient("127.0.0.1", server.ListenerPort, server.SecurityKey);
                string source = FileUtils.GetTempFileName();
                File.WriteAllBytes(source, data);

                // PrepareReceivingData readies the server for an upload; StartAndWait blocks until
                // it ends, and by then the finished handler has set uploaded.
                client.UploadData(server.PrepareReceivingData(), source).StartAndWait();
                Assert.Equal(data, File.ReadAllBytes(uploaded));

                // PrepareSendingData offers the source file for download, and the received copy is
                // found at DataFile.
                var download = client.DownloadData(server.PrepareSendingData(source));
                download.StartAndWait();
                Assert.Equal(data, File.ReadAllBytes(download.DataFile));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void AnUploadWhoseFileEndsBeforeItsAnnouncedSizeFails()
        {
            var server = new TransferServer(0, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray());
            string uploaded = null;
            server.OnTransferFinished += (id, direction, file) => uploaded = file;
            server.Start();
            try
            {
                Utilities.Wait(TimeSpan.FromSeconds(10), () => server.ListenerPort == 0, new TimeoutException());
                var client = new TransferClient("127.0.0.1", server.ListenerPort, server.SecurityKey);
                string source = FileUtils.GetTempFileName();
                File.WriteAllBytes(source, new byte[130000]);

                // The size is taken when the upload is made; the file is then cut to 60000 bytes.
                var upload = client.UploadData(server.PrepareReceivingData(), source);
                File.WriteAllBytes(source, new byte[60000]);

                // The short file makes StartAndWait throw ArgumentException, and the finished
                // handler is never raised, so uploaded stays null.
                Assert.Throws<ArgumentException>(() => upload.StartAndWait());
                Assert.Null(uploaded);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void QueriesOfEqualElementsAreSmartEqual()
        {
            // Two separate lazy Select queries are compared by their elements, not by reference:
            // 1, 2 equals 1, 2 but not 1, 3.
            Assert.True(StructureUtils.SmartEquals(new[] { 1, 2 }.Select(v => v), new[] { 1, 2 }.Select(v => v)));
            Assert.False(StructureUtils.SmartEquals(new[] { 1, 2 }.Select(v => v), new[] { 1, 3 }.Select(v => v)));
        }

        [Fact]
        public void ByteArraysAreComparedThroughTheNativeLibrary()
        {
            // Arrays of equal length that differ only in the last byte compare unequal.
            Assert.True(StructureUtils.IsArrayEquals(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 }));
            Assert.False(StructureUtils.IsArrayEquals(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 4 }));
        }
    }
}
