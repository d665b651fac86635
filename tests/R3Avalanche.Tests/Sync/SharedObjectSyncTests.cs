/*
 * Tests shared-object synchronization: a SharedObjectMasterRepository serving
 * SharedObjectLocalRepository instances that share an ExerciseState, refusal of a commit built on
 * an old revision, one push per commit, the ExerciseState conflict resolver merging question
 * responses, a blocking lock release reporting a refused commit, and GenericDispatcher keeping a
 * listener re-registered while its old channel fails. DiffStreamTests then write states with
 * BinaryDiffStreamWriter and read them back through BinaryDiffStreamReader or DiffStreamProcessor.
 * Changes travel between repositories asynchronously, so tests poll with waitFor or sleep before
 * checking that nothing more arrived. Local repositories are disposed before the master in each
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObjectSynchronization;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Xunit;

namespace R3.Avalanche.Tests.Sync
{
    public class SharedObjectSyncTests
    {
        /// <summary>
        /// Polls up to 250 x 20 ms = 5 s and returns a last evaluation, so a condition that turns
        /// true at the very end still passes.
        /// </summary>
        static bool waitFor(Func<bool> condition)
        {
            for (int i = 0; i < 250 && !condition(); i++) Thread.Sleep(20);
            return condition();
        }

        [Fact]
        public void ChangeOnOneLocalRepositoryReachesTheOtherAndAStaleCommitIsRefused()
        {
            var master = new SharedObjectMasterRepository();
            var first = new SharedObjectLocalRepository(master);
            var second = new SharedObjectLocalRepository(master);
            try
            {
                var state = new ExerciseState();
                // first owns the object; second subscribes with read-write access and gets its own
                // copy to watch.
                first.RegisterSyncObject(ExerciseState.EXERCISE_STATE_SYNC_ID, state, null);
                List<string> errors;
                var subscribed = (ExerciseState)second.SubscribeToSyncObject(ExerciseState.EXERCISE_STATE_SYNC_ID, null, SharedAccessProtection.ReadWrite, out errors);
                // A new ExerciseState has audio recording enabled, and the subscribed copy starts
                // with that value.
                Assert.True(subscribed.AudioRecordingEnabled);

                state.AudioRecordingEnabled = false;
                // The change made through first's object reaches second's copy asynchronously.
                Assert.True(waitFor(() => !subscribed.AudioRecordingEnabled));

                // a commit built on revision 0 after the change above made revision 1
                var stale = new SynchronizationDiffUpdate(ExerciseState.EXERCISE_STATE_SYNC_ID, 0, 1);
                // The key names the field to overwrite, with a serialized true that would undo the
                // earlier change.
                stale.FullUpdates["audioRecordingEnabled"] = SerializeUtils.ToByteArray(true);
                // The commit goes straight to the master under second's id.
                var conflicts = second.MasterRepository.Commit(second.ManagerUniqueId, new List<SynchronizationDiffUpdate> { stale });
                Assert.Single(conflicts);
                // Gives a wrongly accepted update time to arrive; both copies must still be false.
                Thread.Sleep(500);
                Assert.False(state.AudioRecordingEnabled);
                Assert.False(subscribed.AudioRecordingEnabled);
            }
            finally
            {
                first.Dispose();
                second.Dispose();
                master.Dispose();
            }
        }

        /// <summary>
        /// Implements the local-repository callback interface so the master can push to it
        /// in-process; each HandlePushUpdates call is counted as one batch.
        /// </summary>
        class PushCounter : ISharedObjectLocalRepositoryWCF
        {
            public int Batches;
            public string UniqueClientId { get { return "counter"; } }
            public void NotifyConnectedToService(Type serviceType) { }
            /// <summary>
            /// Interlocked keeps the count correct if pushes come in on other threads.
            /// </summary>
            public void HandlePushUpdates(byte[] updateBin) { Interlocked.Increment(ref Batches); }
        }

        [Fact]
        public void OneCommitOfTwoObjectsReachesASubscribedManagerAsOneBatch()
        {
            var master = new SharedObjectMasterRepository();
            var first = new SharedObjectLocalRepository(master);
            var counter = new PushCounter();
            try
            {
                var ids = new[] { "first state", "second state" };
                foreach (var id in ids)
                    first.RegisterSyncObject(id, new ExerciseState(), null);
                // Registered under the same id that UniqueClientId reports, then subscribed to
                // both objects.
                master.RegisterLocalManager("counter", counter);
                master.SubscribeToSyncObjects("counter", ids);

                var commit = new List<SynchronizationDiffUpdate>();
                foreach (var id in ids)
                {
                    var update = new SynchronizationDiffUpdate(id, 0, 1);
                    // Both updates start from revision 0 and each changes one field.
                    update.FullUpdates["audioRecordingEnabled"] = new CustomSerializerGroup().ToByteArray(false);
                    commit.Add(update);
                }
                // A null result means no conflicts, unlike the single conflict returned for the
                // stale commit above.
                Assert.Null(master.Commit(first.ManagerUniqueId, commit));

                Assert.True(waitFor(() => counter.Batches > 0));
                Thread.Sleep(500);
                // The extra wait lets any second push arrive; exactly one batch must have been
                // sent for the two objects.
                Assert.Equal(1, counter.Batches);
            }
            finally
            {
                first.Dispose();
                master.Dispose();
            }
        }

        [Fact]
        public void AConflictKeepsTheResponsesOtherUsersAdded()
        {
            var state = new ExerciseState();
            var theirs = new QuestionResponse("observer", "q1", new[] { 1 });
            // The observer's response is already in the state before the conflict is resolved.
            state.SubmitQuestionResponse(theirs);
            var mine = new QuestionResponse("trainee", "q1", new[] { 0 });

            // One value map has an empty questionResponses list and the other holds only the
            // trainee's response; after resolving, both responses must be in the state.
            new ExerciseState.ExerciseStateConflictResolver().ResolvesConflict(state, new List<string>(),
                new Dictionary<string, object> { { "questionResponses", new SharedList<QuestionResponse>() } },
                new Dictionary<string, object> { { "questionResponses", new SharedList<QuestionResponse> { mine } } });

            var responses = state.GetQuestionResponsesSnapshot();
            Assert.Equal(2, responses.Count);
            Assert.Contains(theirs, responses);
            Assert.Contains(mine, responses);
        }

        [Fact]
        public void ABlockingReleaseWhoseCommitIsRefusedReportsFailure()
        {
            var master = new SharedObjectMasterRepository();
            var first = new SharedObjectLocalRepository(master);
            var second = new SharedObjectLocalRepository(master);
            try
            {
                first.RegisterSyncObject(ExerciseState.EXERCISE_STATE_SYNC_ID, new ExerciseState(), null);
                List<string> errors;
                var subscribed = (ExerciseState)second.SubscribeToSyncObject(ExerciseState.EXERCISE_STATE_SYNC_ID, null, SharedAccessProtection.ReadWrite, out errors);

                // the master moves to revision 1 while second's copy stays on revision 0
                var earlier = new SynchronizationDiffUpdate(ExerciseState.EXERCISE_STATE_SYNC_ID, 0, 1);
                earlier.FullUpdates["audioRecordingEnabled"] = new CustomSerializerGroup().ToByteArray(false);
                // The commit moves the master to revision 1 while second's copy stays on revision
                // 0.
                Assert.Null(second.MasterRepository.Commit(second.ManagerUniqueId, new List<SynchronizationDiffUpdate> { earlier }));

                // A local change on the copy still based on revision 0, which the master will
                // refuse.
                subscribed.VideoConferencingEnabled = false;
                bool? reported = null;
                // Disposing the lock at the end of the using block releases it, and the callback
                // reports whether the commit was accepted.
                using (subscribed.SharingController.LockBlocking((success, descriptions) => reported = success))
                {
                }
                // Assert.False on a bool? fails for null, so the callback must also have run
                // before the release returned.
                Assert.False(reported);
            }
            finally
            {
                first.Dispose();
                second.Dispose();
                master.Dispose();
            }
        }

        [Fact]
        public void AListenerRegisteredAgainWhileItsOldChannelFailsGetsTheUpdate()
        {
            var dispatcher = new GenericDispatcher<List<string>>();
            // A short AbsenceTimeout keeps the test well within the 5 s wait below.
            dispatcher.AbsenceTimeout = TimeSpan.FromMilliseconds(300);
            List<string> oldChannel = new List<string>(), newChannel = new List<string>();
            dispatcher.AddListener("ada", oldChannel);

            // ForEach returns a task; Wait(5000) reports whether every listener call finished in
            // time.
            bool finished = dispatcher.ForEach(listener =>
            {
                if (listener == oldChannel)
                {
                    // ada reconnects while the update to her old channel is under way
                    dispatcher.AddListener("ada", newChannel);
                    throw new InvalidOperationException("channel closed");
                }
                listener.Add("update");
            }).Wait(5000);

            Assert.True(finished);
            // The new channel got the update exactly once, even though the old channel threw.
            Assert.Equal(new[] { "update" }, newChannel);
            // The failure on the old channel must not remove the listener registered after it.
            Assert.Same(newChannel, dispatcher.GetListener("ada"));
        }
    }
}

namespace R3.Avalanche.Tests.Sync
{
    public class DiffStreamTests
    {
        /// <summary>
        /// Records every frame the processor hands over, in order.
        /// </summary>
        class Collector : IDiffStreamFrameProcessor<SharedDictionary<string, double>>
        {
            public readonly List<DiffStreamFrame<SharedDictionary<string, double>>> Frames = new List<DiffStreamFrame<SharedDictionary<string, double>>>();
            public void ProcessFrame(DiffStreamFrame<SharedDictionary<string, double>> frame) { Frames.Add(frame); }
        }

        [Serializable]
        class FullStateOnly : IDiffValueType
        {
            public int Value;
            /// <summary>
            /// GenerateDiff never produces a diff, so every later value must be written in full;
            /// ApplyDiff throws, so reading would fail if it tried to apply a diff.
            /// </summary>
            public bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result) { result = null; return false; }
            public object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff) { throw new NotSupportedException(); }
        }

        [Fact]
        public void AStateWrittenInFullKeepsItsTime()
        {
            var file = System.IO.Path.GetTempFileName();
            try
            {
                var writer = new BinaryDiffStreamWriter<FullStateOnly>();
                // The initial state is stored as the frame at time zero.
                writer.OpenOrCreate(file, new FullStateOnly { Value = 1 });
                writer.WriteDiff(TimeSpan.FromSeconds(3), "tester", new FullStateOnly { Value = 2 });
                writer.Close();

                using (var reader = new BinaryDiffStreamReader<FullStateOnly>())
                {
                    reader.Open(file);
                    Assert.Equal(TimeSpan.Zero, reader.ReadNextState().Time);
                    var frame = reader.ReadNextState();
                    Assert.Equal(2, frame.NewState.Value);
                    // The state stored in full still carries the 3-second time it was written
                    // with.
                    Assert.Equal(TimeSpan.FromSeconds(3), frame.Time);
                }
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void RecordedDiffStreamPlaysBackEveryState()
        {
            var file = System.IO.Path.GetTempFileName();
            try
            {
                var state = new SharedDictionary<string, double> { { "download", 0.1 } };
                var writer = new BinaryDiffStreamWriter<SharedDictionary<string, double>>();
                writer.OpenOrCreate(file, state);
                // The same object is changed in place and written after each change, so the writer
                // must compare it with what it already wrote.
                state["download"] = 0.5;
                writer.WriteDiff(TimeSpan.FromSeconds(1), "tester", state);
                // The second diff removes a key and adds another.
                state.Remove("download");
                state["upload"] = 1.0;
                writer.WriteDiff(TimeSpan.FromSeconds(2), "tester", state);
                writer.Close();

                var collector = new Collector();
                new DiffStreamProcessor<SharedDictionary<string, double>>().ProcessStream(file, collector);

                // Three frames: the initial state and one per WriteDiff.
                Assert.Equal(3, collector.Frames.Count);
                Assert.Equal(0.1, collector.Frames[0].NewState["download"]);
                Assert.Equal(0.5, collector.Frames[1].NewState["download"]);
                Assert.Equal(TimeSpan.FromSeconds(1), collector.Frames[1].Time);
                // Only "upload" remains, so the removal of "download" was replayed too.
                Assert.Equal(new[] { "upload" }, collector.Frames[2].NewState.Keys);

                // a shorter stream written over it leaves none of the old items behind
                writer = new BinaryDiffStreamWriter<SharedDictionary<string, double>>();
                writer.OpenOrCreate(file, new SharedDictionary<string, double> { { "x", 2.0 } });
                writer.Close();
                collector = new Collector();
                new DiffStreamProcessor<SharedDictionary<string, double>>().ProcessStream(file, collector);
                // Exactly one frame is read, so nothing of the earlier stream is left in the file.
                Assert.Equal(2.0, Assert.Single(collector.Frames).NewState["x"]);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
