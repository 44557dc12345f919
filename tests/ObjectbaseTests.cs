/*
 * Checks the Objectbase store end to end with a Note object holding one string. It covers adding,
 * updating and removing under the write lock inside a journal, reading under the read lock, key
 * lookups, compaction, and recovery from journals left behind. Every write goes through Batch,
 * which takes the lock, opens the journal, adds, runs the test's changes, then closes both, so
 * each batch is one journal. Tests reopen the same .9obe file to prove that changes reached the
 * files, and CompactAll repeats Compact until no deleted space is left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;
using Objectbase = Evrelix.IO.Storage.Nanobe.Objectbase;

namespace Evrelix.Tests
{
    public class ObjectbaseTests
    {
        /// <summary>
        /// Test object whose payload is Text alone, written and read back as a length-prefixed
        /// string by BinaryWriter and BinaryReader.
        /// </summary>
        private sealed class Note : IO.Storage.Nanobe.CustomObjectBase
        {
            public string Text;

            /// <summary>
            /// Parameterless constructor used by Read, which lets Deserialize fill Text afterwards.
            /// </summary>
            public Note() { }

            public Note(string text) { Text = text; }

            protected override void DeserializeObject(BinaryReader reader) { Text = reader.ReadString(); }

            protected override void SerializeObject(BinaryWriter writer) { writer.Write(Text); }

            /// <summary>
            /// Turns stored bytes back into the text; the key is passed to Deserialize along with
            /// the bytes.
            /// </summary>
            public static string Read(UInt32 key, byte[] bytes)
            {
                Note note = new Note();
                note.Deserialize(key, bytes);
                return note.Text;
            }
        }

        private static string NewStore()
        {
            // The store's .indx and .jrnl files sit beside this one under the same name, which the
            // journal tests rely on when they copy and restore them.
            string file = Path.Combine(TestFiles.Folder(), "store.9obe");
            Assert.True(Objectbase.Create(file));
            return file;
        }

        private static Objectbase Open(string file)
        {
            return new Objectbase(file, 1000, 1000);
        }

        /// <summary>
        /// Adds each string in order and collects the keys AddObject returns, then runs body inside
        /// the same journal. The adds and the body's updates and removals are therefore applied
        /// together when CloseJournal replays them. Every write in these tests keeps this order:
        /// lock, journal, writes, close journal, unlock.
        /// </summary>
        private static List<UInt32> Batch(Objectbase store, Action body, params string[] add)
        {
            List<UInt32> keys = new List<UInt32>();
            Assert.True(store.EnterWriteLock());
            store.CreateJournal();
            foreach (string text in add)
            {
                keys.Add(store.AddObject(new Note(text).Serialize()));
            }
            if (body != null) body();
            store.CloseJournal();
            store.ExitWriteLock();
            return keys;
        }

        /// <summary>
        /// Reads and decodes one Note under the read lock; the finally block releases the lock even
        /// when GetObject or decoding throws.
        /// </summary>
        private static string Get(Objectbase store, UInt32 key)
        {
            Assert.True(store.EnterReadLock());
            try { return Note.Read(key, store.GetObject(key)); }
            finally { store.ExitReadLock(); }
        }

        [Fact]
        public void WriteBatchesAndReadBack()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            // Keys start at 1 and rise by one per added object, following the order of the add
            // list.
            Assert.Equal(new UInt32[] { 1, 2, 3, 4 }, Batch(store, null, "one", "two", "three", "four").ToArray());
            Assert.Equal(4u, store.ActiveCount);

            // An update to the same size, a growth of key 1 to 500 characters, a shrink, a removal
            // and an add all go into one batch.
            Batch(store, () =>
            {
                Assert.True(store.UpdateObject(2, new Note("TWO").Serialize()));
                Assert.True(store.UpdateObject(1, new Note(new string('x', 500)).Serialize()));
                Assert.True(store.UpdateObject(3, new Note("3").Serialize()));
                Assert.True(store.RemoveObject(4));
            }, "five");

            // A new handle sees only what reached the files. Two deleted entries fit key 4 plus
            // the old copy of key 1, which moved when it outgrew its place; the shrunk key 3 and
            // the same-size key 2 add none.
            store = Open(file);
            Assert.Equal(4u, store.ActiveCount);
            Assert.Equal(2u, store.DeletedCount);
            Assert.Equal(new string('x', 500), Get(store, 1));
            Assert.Equal("TWO", Get(store, 2));
            Assert.Equal("3", Get(store, 3));
            Assert.Equal("five", Get(store, 5));

            Assert.True(store.EnterReadLock());
            Assert.False(store.Exists(4));
            Assert.True(store.Exists(5));
            // A removed key gives an empty array from GetObject, while GetObjectInfo still finds
            // its entry and reports it inactive.
            Assert.Empty(store.GetObject(4));
            UInt32 length;
            bool active;
            Assert.True(store.GetObjectInfo(4, out length, out active));
            Assert.False(active);
            // Lookups skip the removed key 4: the next key after 3 is 5, and the previous key
            // before 5 is 3.
            Assert.Equal(5u, store.FindNextKey(3));
            // FindNextKeys and GetKeys both return active keys above the first argument, at most
            // the second argument many. After 1 with room for 5 gives only 2, 3, 5; after 2 with
            // room for 2 gives 3, 5.
            Assert.Equal(new List<UInt32> { 2, 3, 5 }, store.FindNextKeys(1, 5));
            Assert.Equal(3u, store.FindPreviousKey(5));
            Assert.Equal("five", Note.Read(5, store.FindNextObject(3)));
            Assert.Equal("3", Note.Read(3, store.FindPreviousObject(5)));
            // First and last follow key order, not file position: key 1 still comes first although
            // its grown copy was written after the others.
            Assert.Equal("five", Note.Read(5, store.GetLastObject()));
            Assert.Equal(new string('x', 500), Note.Read(1, store.GetFirstObject()));
            Assert.Equal(new List<UInt32> { 3, 5 }, store.GetKeys(2, 2));
            store.ExitReadLock();

            store.Close();
            // Delete removes every file of the store, leaving the test folder empty.
            Assert.True(Objectbase.Delete(file));
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(file)));
        }

        [Fact]
        public void ChangesInOneBatchAreAllKept()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            // Keys 1 to 3 are added and key 3 is removed in the same batch, and key 3 is still
            // gone after reopening.
            Batch(store, () => Assert.True(store.RemoveObject(3)), "a", "b", "c");

            store = Open(file);
            Assert.Equal(2u, store.ActiveCount);
            Assert.True(store.EnterReadLock());
            Assert.False(store.Exists(3));
            Assert.Equal(2u, store.FindNextKey(1));
            store.ExitReadLock();

            // The first object links to the second, so the second survives compaction after the
            // first grows and moves away.
            Batch(store, () => Assert.True(store.UpdateObject(1, new Note(new string('y', 300)).Serialize())));
            CompactAll(store);
            Assert.Equal("b", Get(store, 2));
            Assert.Equal(new string('y', 300), Get(store, 1));
        }

        [Fact]
        public void KeyBoundsFollowKeyOrder()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            Batch(store, null, "1", "2", "3", "4", "5");
            Batch(store, () =>
            {
                Assert.True(store.RemoveObject(3));
                Assert.True(store.RemoveObject(4));
            });

            Assert.True(store.EnterReadLock());
            // FindPreviousKey skips both removed keys, 4 and 3.
            Assert.Equal(2u, store.FindPreviousKey(5));
            store.ExitReadLock();

            // Key 1 grows and moves to the end of the list; removing 5 leaves 2 the highest key.
            Batch(store, () => Assert.True(store.UpdateObject(1, new Note(new string('z', 400)).Serialize())));
            Batch(store, () => Assert.True(store.RemoveObject(5)));
            Assert.Equal(2u, store.HighestKey);
            Batch(store, () => Assert.True(store.RemoveObject(1)));
            // With key 1 removed, the lowest bound moves up to 2.
            Assert.Equal(2u, store.LowestKey);

            Assert.True(store.EnterReadLock());
            Assert.Equal(new List<UInt32> { 2 }, store.GetKeys(1, 10));
            store.ExitReadLock();

            Batch(store, () => Assert.True(store.RemoveObject(2)));
            // Once every object is removed, the next add gets key 6, after the five keys already
            // used. Keys are not handed out again, and the lowest bound jumps to the new key.
            Assert.Equal(0u, store.ActiveCount);
            Assert.Equal(new UInt32[] { 6 }, Batch(store, null, "again").ToArray());
            Assert.Equal("again", Get(store, 6));
            Assert.Equal(6u, store.LowestKey);
        }

        /// <summary>
        /// Calls Compact until DeletedSize reaches zero, since one call may leave work for the
        /// next. The cap of ten calls turns a compaction that never finishes into a failed
        /// assertion instead of a hang.
        /// </summary>
        private static void CompactAll(Objectbase store)
        {
            for (int i = 0; i < 10 && store.DeletedSize > 0; i++)
            {
                store.Compact();
            }
            Assert.Equal(0u, store.DeletedSize);
        }

        [Fact]
        public void CompactUntilNothingIsDeleted()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            Batch(store, null, "alpha", "beta", "gamma", "delta", "epsilon");
            Batch(store, () =>
            {
                Assert.True(store.RemoveObject(1));
                Assert.True(store.RemoveObject(3));
                Assert.True(store.UpdateObject(2, new Note(new string('b', 300)).Serialize()));
            });
            // The length is taken before compaction so that the shrink can be checked afterwards.
            long before = new FileInfo(file).Length;

            CompactAll(store);

            Assert.True(new FileInfo(file).Length < before);
            Assert.Equal(new string('b', 300), Get(store, 2));
            Assert.Equal("delta", Get(store, 4));
            Assert.Equal("epsilon", Get(store, 5));
            // A new handle reading zero deleted entries shows the compaction was written to the
            // files.
            Assert.Equal(0u, Open(file).DeletedCount);
        }

        [Fact]
        public void CompactResumesWhereItStopped()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            // Removing key 1 leaves a gap ahead of everything else, so compaction must move both
            // 600000-character objects and the tail. The reads prove none of them was lost or cut
            // across the passes.
            string big = new string('m', 600000);
            Batch(store, null, "gone", big, big, "tail");
            Batch(store, () => Assert.True(store.RemoveObject(1)));

            CompactAll(store);

            Assert.Equal(big, Get(store, 2));
            Assert.Equal(big, Get(store, 3));
            Assert.Equal("tail", Get(store, 4));
        }

        [Fact]
        public void GrowNextToANewOrChangedObject()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            Batch(store, null, "1", "2", "3");
            string grown = new string('g', 200);
            Batch(store, () =>
            {
                // Key 2 grows first and moves to the end, then key 1 grows and moves after it.
                Assert.True(store.UpdateObject(2, new Note(grown + "2").Serialize()));
                Assert.True(store.UpdateObject(1, new Note(grown + "1").Serialize()));
            });
            // Key 1 is last; its new next neighbour is key 4, added in the same batch.
            Batch(store, () => Assert.True(store.UpdateObject(1, new Note(grown + grown).Serialize())), "4");

            store = Open(file);
            CompactAll(store);
            Assert.Equal(grown + grown, Get(store, 1));
            Assert.Equal(grown + "2", Get(store, 2));
            Assert.Equal("3", Get(store, 3));
            Assert.Equal("4", Get(store, 4));
            // After compaction the file holds only live data, so its length equals ActiveSize.
            Assert.Equal(store.ActiveSize, (UInt32)new FileInfo(file).Length);
        }

        [Fact]
        public void CompactAnEmptiedStore()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            Batch(store, null, "1", "2", "3");
            Batch(store, () =>
            {
                for (UInt32 key = 1; key <= 3; key++) Assert.True(store.RemoveObject(key));
            });

            CompactAll(store);
            // With every object removed, compaction shrinks the file to zero bytes, and the first
            // and last lookups give empty arrays.
            Assert.Equal(0u, store.DeletedCount);
            Assert.Equal(0L, new FileInfo(file).Length);
            Assert.True(store.EnterReadLock());
            Assert.Empty(store.GetFirstObject());
            Assert.Empty(store.GetLastObject());
            store.ExitReadLock();
            // Keys carry on from 4 after the store was emptied and compacted.
            Assert.Equal(new UInt32[] { 4 }, Batch(store, null, "new").ToArray());
            Assert.Equal("new", Get(store, 4));
        }

        [Theory]
        [InlineData(false, 4u)]
        [InlineData(true, 4u)]
        [InlineData(false, 2u)]
        public void WriteBetweenCompactCalls(bool grow, UInt32 key)
        {
            // Three cases are run: remove key 4 (the last key compacted), grow key 4 so it moves,
            // or remove key 2, which was compacted before it. Each case checks that the remaining
            // passes leave no deleted entries, no gap in the file, and key 5 intact.
            string file = NewStore();
            Objectbase store = Open(file);
            string big = new string('c', 440000);
            Batch(store, null, "1", big, big, big, big, big);
            Batch(store, () => Assert.True(store.RemoveObject(1)));
            // The first call moves keys 2 to 4 and stops, the last compacted key being 4; the batch
            // then removes or moves that object, or one before it.
            store.Compact();
            Batch(store, () => Assert.True(grow ? store.UpdateObject(key, new Note(big + "4").Serialize()) : store.RemoveObject(key)));

            CompactAll(store);
            Assert.Equal(0u, store.DeletedCount);
            Assert.Equal(store.ActiveSize, (UInt32)new FileInfo(file).Length);
            Assert.Equal(big, Get(store, 5));
            if (grow) Assert.Equal(big + "4", Get(store, 4));
        }

        internal static void Link(string target, string link)
        {
            // Runs the system ln command without -s, which makes a hard link. Both names share one
            // file, so the link keeps the journal's content even once the original name is gone. A
            // non-zero exit code fails the test.
            using (Process ln = Process.Start(new ProcessStartInfo("ln", "\"" + target + "\" \"" + link + "\"") { UseShellExecute = false }))
            {
                ln.WaitForExit();
                Assert.Equal(0, ln.ExitCode);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void JournalLeftByAnInterruptedWrite(bool complete)
        {
            string file = NewStore();
            Objectbase store = Open(file);
            Batch(store, null, "kept");

            // Keep the files as they were before the batch and the journal as the batch wrote it.
            string saved = Path.Combine(Path.GetDirectoryName(file), "saved");
            // The journal is created before the copies are taken. saved.9obe and saved.indx
            // therefore hold the state with only "kept", while the hard link follows every byte
            // the batch then writes to the journal.
            Assert.True(store.EnterWriteLock());
            store.CreateJournal();
            File.Copy(file, saved + ".9obe");
            File.Copy(file.Replace(".9obe", ".indx"), saved + ".indx");
            Link(file.Replace(".9obe", ".jrnl"), saved + ".jrnl");
            store.AddObject(new Note("journaled").Serialize());
            Assert.True(store.UpdateObject(1, new Note("KEPT").Serialize()));
            store.CloseJournal();
            store.ExitWriteLock();
            store.Close();

            // The pre-batch files are put back and the journal is then restored beside them,
            // recreating a write that stopped after its journal was written but before the journal
            // was applied.
            File.Copy(saved + ".9obe", file, true);
            File.Copy(saved + ".indx", file.Replace(".9obe", ".indx"), true);
            byte[] journal = File.ReadAllBytes(saved + ".jrnl");
            // The journal is cut to what the batch wrote, and its header records that length.
            Assert.Equal((UInt32)journal.Length, BitConverter.ToUInt32(journal, 0));
            Assert.True(journal.Length < 1000000);
            // Cutting 10 bytes leaves the header claiming more length than the file has; the test
            // expects such a journal not to be replayed.
            if (!complete) Array.Resize(ref journal, journal.Length - 10);
            File.WriteAllBytes(file.Replace(".9obe", ".jrnl"), journal);

            store = Open(file);
            // Opening the store deletes the journal in both cases. A whole journal is replayed,
            // adding key 2 and changing key 1, while a cut one changes nothing.
            Assert.False(File.Exists(file.Replace(".9obe", ".jrnl")));
            Assert.Equal(complete ? 2u : 1u, store.ActiveCount);
            Assert.Equal(complete ? "KEPT" : "kept", Get(store, 1));
            if (complete) Assert.Equal("journaled", Get(store, 2));
        }

        [Fact]
        public void AWriteThatFailsCanBeTriedAgain()
        {
            string file = NewStore();
            Objectbase store = Open(file);
            Batch(store, null, "1", "2");
            Batch(store, () => Assert.True(store.RemoveObject(1)));

            // While another handle holds the data file, a compaction pass fails and its journal goes.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // Compact throws while the file is held, yet the store stays usable, and
                // CompactAll afterwards still clears all the deleted space.
                Assert.ThrowsAny<Exception>(() => store.Compact());
            }
            CompactAll(store);
            Assert.Equal("2", Get(store, 2));

            // A replay that fails keeps its journal, and the next open replays it.
            Assert.True(store.EnterWriteLock());
            store.CreateJournal();
            store.AddObject(new Note("3").Serialize());
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // CloseJournal throws here. ExitWriteLock still runs because ThrowsAny catches the
                // exception, and the journal stays on disk.
                Assert.ThrowsAny<Exception>(() => store.CloseJournal());
            }
            store.ExitWriteLock();
            Assert.True(File.Exists(file.Replace(".9obe", ".jrnl")));
            // Reopening replays the journal that was kept, so key 3 appears and key 2 is left as
            // it was.
            store = Open(file);
            Assert.Equal("3", Get(store, 3));
            Assert.Equal("2", Get(store, 2));
        }
    }
}
