/*
 * Runs a batch of sync items on separate threads, with a fixed cap on how many run at once, and
 * blocks until all of them have finished. Each SyncItem carries one track's data and its
 * callbacks. ThrottledSender.SendAll starts one thread per item, and each thread invokes that
 * item's someNewMethod callback. A semaphore limits how many threads run at the same time.
 * PropagateAssetIds copies asset ids into the current batch, matching items by track reference.
 */
using System.Collections.Generic;
using System.Threading;

using Common.Core;

namespace PhotoLibrary
{
    /// <summary>
    /// Holds one item's class name, track info, asset id, sent-file list and callbacks; after
    /// construction only TrackUpdateInfo and AssetIdStr can change.
    /// </summary>
    public sealed class SyncItem
    {
        private string _currDataClassName;
        private LibraryItem _trackUpdateInfo;
        private List<LibraryItem> _sentFiles;
        private string _assetIdStr;
        private Action<byte[], ushort> _sendArtworkCallback;
        private Func<bool, string, string, string> _writeFilesCallback;
        private Func<bool, SyncItem> _sendCallback;
        public SyncItem
            (
            string dataClassName, LibraryItem trackUpdateInfo, string assetIdStr, List<LibraryItem> sentFiles, Func<bool, SyncItem> sendCallback, Func<bool, string, string, string> writeFiles, Action<byte[], ushort> sendArtwork
            )
        {
            SentFiles = sentFiles;
            CurrDataClassName = dataClassName;
            TrackUpdateInfo = trackUpdateInfo;
            AssetIdStr = assetIdStr;
            someNewMethod = sendCallback;
            writeFilesCallback = writeFiles;
            SendArtworkCallback = sendArtwork;
        }
        public string CurrDataClassName { get { return _currDataClassName; } private set { _currDataClassName = value; } }
        public LibraryItem TrackUpdateInfo { get { return _trackUpdateInfo; } set { _trackUpdateInfo = value; } }
        public List<LibraryItem> SentFiles { get { return _sentFiles; } private set { _sentFiles = value; } }
        public string AssetIdStr { get { return _assetIdStr; } set { _assetIdStr = value; } }
        public Action<byte[], ushort> SendArtworkCallback { get { return _sendArtworkCallback; } private set { _sendArtworkCallback = value; } }
        public Func<bool, string, string, string> writeFilesCallback { get { return _writeFilesCallback; } private set { _writeFilesCallback = value; } }
        public Func<bool, SyncItem> someNewMethod { get { return _sendCallback; } private set { _sendCallback = value; } }
    }
    public sealed class ThrottledSender
    {
        private ushort maxConcurrent;
        private Semaphore semaphore;
        private List<WaitHandle> doneEvents;
        /// <summary>
        /// Batch from the latest SendAll call; PropagateAssetIds reads and updates it while locking
        /// this array.
        /// </summary>
        private SyncItem[] items;
        public ThrottledSender
            (ushort maxThreads)
        {
            doneEvents = new List<WaitHandle>();
            maxConcurrent = maxThreads;
            // The semaphore starts at zero and is then released maxConcurrent times, so that many
            // slots are free; for example, maxThreads 4 lets four jobs run before the fifth
            // StartJob blocks.
            semaphore = new Semaphore(0, maxConcurrent);
            semaphore.Release(maxConcurrent);
        }
        public void PropagateAssetIds(SyncItem[] updatedItems)
        {
            lock (items)
            {
                for (int i = 0; i < updatedItems.Length; i++)
                {
                    for (int j = 0; j < items.Length; j++)
                    {
                        // Matches by reference to the same Track object, not by value; every
                        // matching entry gets the id, so two entries that share a track are both
                        // updated.
                        if (object.ReferenceEquals(updatedItems[i].TrackUpdateInfo.Track, items[j].TrackUpdateInfo.Track))
                        {
                            items[j].AssetIdStr = updatedItems[i].AssetIdStr;
                        }
                    }
                }
            }
        }
        public void SendAll(SyncItem[] itemsToSend)
        {
            items = itemsToSend;
            doneEvents.Clear();
            // StartJob blocks while all slots are busy, so this loop is itself throttled and ends
            // only after the last job has started.
            for (int i = 0; i < itemsToSend.Length; i++)
                StartJob(itemsToSend[i]);
            // Waits on each done event in turn; order doesn't matter, because an AutoResetEvent
            // stays set after its job ends until it is waited on.
            for (int i = 0; i < doneEvents.Count; i++)
            { doneEvents[i].WaitOne(); }
        }
        private void StartJob(SyncItem item)
        {
            // One event per job, set by the job's thread when it finishes.
            var doneEvent = new AutoResetEvent(false);
            doneEvents.Add(doneEvent);
            semaphore.WaitOne();
            var threadStart = new ThreadStart
                (
                delegate
                {
                    item.someNewMethod.Invoke(item);

                    // Frees the slot for a waiting StartJob before signalling completion; both
                    // steps run only after the callback returns.
                    semaphore.Release(); doneEvent.Set();
                }
                );
            Thread thread = new Thread(threadStart);
            thread.Start();
        }
    }
}
