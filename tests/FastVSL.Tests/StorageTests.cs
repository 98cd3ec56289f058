/*
 * Exercises the storage containers and the threading helpers around them. FileSystemContainer
 * values are read back through other containers on the same folder, and ZipContainer contents are
 * reopened after disposal. An immutable container is shown to refuse clearing. Other tests check
 * that exceptions from main-thread calls return to the waiting worker, that object ids hash
 * correctly on concurrent threads, that listeners hear worker-thread changes only on main-thread
 * frames, and that the Localization table loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using FastVSL.Core.Data;
using FastVSL.Core.Data.Containers;
using FastVSL.Internationalization;
using FastVSL.Models;
using FastVSL.Utils;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace FastVSL.Tests
{
    public class StorageTests
    {
        /// <summary>
        /// Records each notification as "added KEY", "modified KEY" or "removed KEY", and flags any
        /// notification that arrives off the thread that created the recorder.
        /// </summary>
        private class Recorder : BasicContainerListener
        {
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// The recorder is created inside OnMainThread, so this captures the main thread's id.
            /// </summary>
            public int MainThread = Thread.CurrentThread.ManagedThreadId;
            public bool OffMainThread;

            public override void ObjectWasAdded<TKey, TValue>(object sender, TKey key, TValue value) { Note("added " + key); }
            public override void ObjectWasModified<TKey, TValue>(object sender, TKey key, TValue value) { Note("modified " + key); }
            public override void ObjectWasRemoved<TKey>(object sender, TKey key, Type type) { Note("removed " + key); }

            private void Note(string text)
            {
                // The |= keeps the flag set once any single event has arrived off the main thread.
                OffMainThread |= Thread.CurrentThread.ManagedThreadId != MainThread;
                Events.Add(text);
            }
        }

        [Fact]
        public void ValuesSurviveANewContainerOnTheSameFolder()
        {
            SceneHelper.OnMainThread(() =>
            {
                string folder = Path.Combine(Application.persistentDataPath, "Store");
                IContainer first = new FileSystemContainer(folder);
                // Keys are free strings, so "clip.mov" and "clip.mp4" must come back from Query as
                // two separate keys.
                first.Put(new FileUploadStatus { Name = "clip.mp4", TotalBytes = 42 }, "upload-1");
                first.Put(new FileUploadStatus { Name = "other.mp4" }, "upload-2");
                first.Put(new FileUploadStatus { Name = "clip.mov" }, "clip.mov");
                first.Put(new FileUploadStatus { Name = "clip.mp4" }, "clip.mp4");
                // A 3×2 texture with one red pixel checks that pixel data survives the round trip;
                // Apply commits the SetPixel change to the texture.
                var texture = new Texture2D(3, 2);
                texture.SetPixel(1, 1, Color.red);
                texture.Apply();
                first.Put(texture, "thumb");

                // A second container on the same folder, so every read below goes through a
                // different instance from the one that wrote.
                IContainer second = new FileSystemContainer(folder);
                var status = second.Get<FileUploadStatus>("upload-1");
                Assert.Equal("clip.mp4", status.Name);
                Assert.Equal(42UL, status.TotalBytes);
                var image = second.Get<Texture2D>("thumb");
                Assert.Equal(3, image.width);
                Assert.Equal(Color.red, image.GetPixel(1, 1));
                // Query gives no stated order, hence the OrderBy before comparing.
                Assert.Equal(new[] { "clip.mov", "clip.mp4", "upload-1", "upload-2" }, second.Query<FileUploadStatus>().OrderBy(k => k));
                Assert.Equal("clip.mov", second.Get<FileUploadStatus>("clip.mov").Name);
                // Read as a base type, as a copy of linked resources reads it.
                Assert.Equal("other.mp4", ((FileUploadStatus)second.Get<string, object>("upload-2", typeof(FileUploadStatus))).Name);

                second.Remove<FileUploadStatus>("upload-1");
                Assert.False(new FileSystemContainer(folder).Contains<FileUploadStatus>("upload-1"));
                Assert.Equal(new[] { "clip.mov", "clip.mp4", "upload-2" }, new FileSystemContainer(folder).Query<FileUploadStatus>().OrderBy(k => k));

                // This reads the same folder but throws NotSupportedException on ClearAll; the
                // data stays readable.
                IContainer defaults = new ImmutableFileSystemContainer(folder);
                Assert.Throws<NotSupportedException>(() => defaults.ClearAll());
                Assert.Equal("other.mp4", defaults.Get<FileUploadStatus>("upload-2").Name);
            });
        }

        [Fact]
        public void ZipContainerArchivesChangesMadeJustBeforeItIsDisposed()
        {
            SceneHelper.OnMainThread(() =>
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                var zip = new Uri(Path.Combine(Application.persistentDataPath, "bundle.zip"));
                // The Put happens inside using, so reopening the archive shows whether the change
                // was written out when Dispose ran.
                using (var container = new ZipContainer(zip))
                {
                    container.Put(new FileUploadStatus { Name = "clip.mp4" }, "upload-1");
                }
                using (var reopened = new ZipContainer(zip))
                {
                    Assert.Equal("clip.mp4", reopened.Get<FileUploadStatus>("upload-1").Name);
                    // ClearAll is likewise kept through Dispose, so the third open finds no
                    // entries.
                    reopened.ClearAll();
                }
                using (var cleared = new ZipContainer(zip))
                {
                    Assert.Empty(cleared.Query<FileUploadStatus>());
                }
            });
        }

        [Fact]
        public void MainThreadWorkThatThrowsFailsTheWaitingThreadInsteadOfBlockingIt()
        {
            SceneHelper.OnMainThread(() =>
            {
                var caught = new Exception[2];
                var worker = new Thread(() =>
                {
                    // From a worker thread, InvokeInMainThread passes the delegate to the main
                    // thread and waits. The thrown exception must come back to this thread, or the
                    // worker stays blocked.
                    try { TaskUtil.InvokeInMainThread<int>(() => throw new InvalidOperationException("function")); }
                    catch (Exception e) { caught[0] = e; }
                    try { TaskUtil.InvokeInMainThread(() => throw new InvalidOperationException("action")); }
                    catch (Exception e) { caught[1] = e; }
                }) { IsBackground = true };
                worker.Start();
                // The main thread has to process the queued calls while this waits, or the worker
                // cannot end.
                SceneHelper.Wait(() => !worker.IsAlive);
                Assert.Equal(new[] { "function", "action" }, caught.Select(e => e?.Message));
            });
        }

        [Fact]
        public void IdsHashedOnSeveralThreadsAtOnceAreRight()
        {
            // Four 100,000-byte buffers, each filled with a single value from 1 to 4, so each
            // buffer has a different MD5.
            byte[][] images = Enumerable.Range(1, 4).Select(i => Enumerable.Repeat((byte)i, 100000).ToArray()).ToArray();
            string[] expected = images.Select(b => Convert.ToHexString(MD5.HashData(b)).ToLowerInvariant()).ToArray();
            int wrong = 0;
            Thread[] workers = Enumerable.Range(0, 4).Select(i => new Thread(() =>
            {
                for (int n = 0; n < 100; n++)
                {
                    try
                    {
                        // Even workers hash the byte array and odd ones hash a stream over the
                        // same bytes. The stream form prefixes "md5-", so worker 1 expects "md5-"
                        // plus the lowercase hex of buffer 1.
                        string id = i % 2 == 0 ? images[i].ComputeObjectId() : new MemoryStream(images[i]).ComputeObjectId();
                        if (id != (i % 2 == 0 ? "" : "md5-") + expected[i]) Interlocked.Increment(ref wrong);
                    }
                    catch (Exception) { Interlocked.Increment(ref wrong); }
                }
            })).ToArray();
            // All four threads start before any join, so their 100 hashes each overlap in time.
            foreach (Thread worker in workers) worker.Start();
            foreach (Thread worker in workers) worker.Join();
            Assert.Equal(0, wrong);
        }

        [Fact]
        public void ListenersHearChangesOnTheMainThread()
        {
            SceneHelper.OnMainThread(() =>
            {
                IContainer container = new FileSystemContainer(Path.Combine(Application.persistentDataPath, "Store"));
                var recorder = new Recorder();
                container.SubscriberManager.Subscribe<FileUploadStatus>(recorder);

                var worker = new Thread(() =>
                {
                    container.Put(new FileUploadStatus(), "a");
                    container.Put(new FileUploadStatus { UploadedBytes = 1 }, "a");
                    container.Remove<FileUploadStatus>("a");
                });
                worker.Start();
                worker.Join();
                // Nothing has been delivered yet even though the worker has finished, because
                // notifications wait for main-thread frames.
                Assert.Empty(recorder.Events);
                Engine.RunFrames(3);

                Assert.Equal(new[] { "added a", "modified a", "removed a" }, recorder.Events);
                Assert.False(recorder.OffMainThread);
            });
        }

        [Fact]
        public void LocalizationLoadsTheShippedTable()
        {
            SceneHelper.OnMainThread(() =>
            {
                new GameObject("Localization").AddComponent<Localization>();
                Engine.Step();
                // Reads the private table directly, where "Folder does not exist" maps to itself.
                var table = (System.Collections.Hashtable) Localization.Singleton.Get("_langHash");
                Assert.Equal("Folder does not exist", table["Folder does not exist"]);
                Assert.Equal("OK or Cancel", Localization.Localize("{0} or {1}", "OK", "Cancel"));
            });
        }
    }
}
