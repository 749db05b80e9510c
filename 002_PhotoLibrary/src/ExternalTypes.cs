/*
 * Models applications on a device session, each identified by a bundle id, plus a small set of
 * sync folder kinds. Each MobileDevice loads its artwork file through a house-arrest client and
 * caches it weakly. It uninstalls itself on a background thread that reports progress and
 * completion through lock-free events. The isPending and isFinished flags, guarded by lock(this),
 * keep at most one uninstall in flight. SyncFolder is a value-like wrapper whose equality rests on
 * its kind alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PhotoLibrary {
    /// <summary>
    /// Immutable snapshot passed to Progress handlers; status and percent are fixed at
    /// construction.
    /// </summary>
    public sealed class ProgressEventArgs
    {
        private string status;
        private double percentComplete;

        public ProgressEventArgs(string status, double percentComplete) {
            this.status = status;
            this.percentComplete = percentComplete;
        }

        public string Status
        {
            get => status;
        }

        public double PercentComplete
        {
            get => percentComplete;
        }
    }

    /// <summary>
    /// Passed to Completed handlers; IsCompleted carries whether the uninstall call reported
    /// success.
    /// </summary>
    public sealed class CompletedEventArgs
    {
        private bool isCompleted = true;

        public CompletedEventArgs(bool isCompleted)
        {
            this.isCompleted = isCompleted;
        }

        public bool IsCompleted
        {
            get => isCompleted;
        }
    }

    public sealed class MobileDevice {
        protected DeviceSession library;
        private string bundleId;
        private string title;
        private string artist;
        private string album;
        private string genre;
        private bool isFinished;
        private bool isPending;
        private Common.Core.Action<MobileDevice, ProgressEventArgs> progressHandlers;
        private Common.Core.Action<MobileDevice, CompletedEventArgs> completedHandlers;
        /// <summary>
        /// Starts as an empty array, so Tags is non-null until a caller assigns null.
        /// </summary>
        private string[] tags = new string[0];
        /// <summary>
        /// Holds the artwork bytes weakly, so the garbage collector may drop them and LoadArtwork
        /// then reads the file again.
        /// </summary>
        private WeakReference artworkCache = new WeakReference(null);

        internal MobileDevice(DeviceSession library, string bundleId) {
            this.library = library;
            this.bundleId = bundleId;
        }

        private static Type ownType = typeof(MobileDevice);

        internal DeviceSession Library {
            get => library;
            private set => library = value;
        }

        public string DeviceId {
            get => bundleId;
        }

        public string Title {
            get => title;
            set => title = value;
        }

        public string[] Tags {
            get => tags;
            set => tags = value;
        }

        public string Artist {
            get => artist;
            set => artist = value;
        }

        public string Album {
            get => album;
            set => album = value;
        }

        public string Genre {
            get => genre;
            set => genre = value;
        }

        /// <summary>
        /// Read under the same lock that RunUninstall and MarkPending write under, so callers see a
        /// consistent value.
        /// </summary>
        public bool IsFinished {
            get {
                lock (this) {
                    return isFinished;
                }
            }
        }

        public bool IsPending {
            get {
                lock (this) {
                    return isPending;
                }
            }
        }

        /// <summary>
        /// Returns whatever LoadArtwork yields when run through the session's InvokeOnDispatcher:
        /// the cached or freshly read bytes, or null.
        /// </summary>
        public byte[] GetArtwork() {
            return library.InvokeOnDispatcher<byte[]>(new Common.Core.Func<byte[]>(LoadArtwork));
        }

        /// <summary>
        /// Returns null when the bundle id is null or empty, when no session can be had, when the
        /// file is not a regular file, when its size is missing, unparsable or zero, or when any
        /// step throws, since the catch swallows every exception.
        /// </summary>
        private byte[] LoadArtwork() {
            byte[] array = (byte[])artworkCache.Target;
            if (array == null) {
                if (!string.IsNullOrEmpty(bundleId)) {
                    try {
                        HouseArrestClient existingClient = library.GetSession(bundleId);
                        HouseArrestClient client = existingClient;
                        bool hadSession;
                        // Short-circuits: an existing session is reused and OpenSession is not
                        // called; hadSession records which path was taken so only a session opened
                        // here gets closed.
                        if (((hadSession = (existingClient != null)) || (client = library.OpenSession(bundleId)) != null))
                        {
                            Dictionary<string, string> dictionary = client.GetFileInfo("iTunesArtwork");
                            if (HouseArrestClient.IsRegularFile(dictionary))
                            {
                                // A missing or non-numeric st_size becomes -1 so the read below is
                                // skipped; for example st_size "2048" gives size 2048 and reads
                                // 2048 bytes from offset 0.
                                if (!dictionary.TryGetValue("st_size", out string text) || !long.TryParse(text, out long size)) {
                                    size = -1L;
                                }
                                if (size > 0L) {
                                    AfcFileStream stream = client.OpenFile("iTunesArtwork", FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
                                    if (stream != null) {
                                        if (stream.ReadBytes(0L, (uint)size, out byte[] data)) {
                                            array = data;
                                            // Cached only after a successful read, so a failed
                                            // read is retried on the next call.
                                            artworkCache.Target = array;
                                        }
                                        client.CloseFile(stream);
                                    }
                                }
                            }
                            // Closing only sessions opened by this method leaves a caller's
                            // existing session untouched.
                            if (!hadSession) {
                                library.CloseSession(bundleId);
                            }
                        }
                    } catch {
                    }
                }
            }
            return array;
        }

        /// <summary>
        /// Does nothing once an uninstall is pending or has finished, so repeated calls start at
        /// most one worker.
        /// </summary>
        public void BeginUninstall() {
            lock (this) {
                if (!isPending) {
                    if (!isFinished) {
                        // Pending until RunUninstall ends, so a second call does not start another.
                        isPending = true;
                        Thread thread = new Thread(RunUninstall);
                        // A background thread does not keep the process alive if the uninstall is
                        // still running at exit.
                        thread.IsBackground = true;
                        thread.Name = "ApplicationUninstallThread";
                        thread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Success sets isFinished and leaves isPending true, which blocks any further
        /// BeginUninstall; failure clears isPending so a later call can retry.
        /// </summary>
        private void RunUninstall() {
            bool succeeded = library.InvokeOnDispatcher<bool>(new Common.Core.Func<bool>(PerformUninstall));
            lock (this) {
                if (succeeded) {
                    isFinished = true;
                } else {
                    isPending = false;
                }
            }
            // Raised outside the lock, on the worker thread, so handlers that read IsPending or
            // IsFinished do not deadlock.
            RaiseCompleted(succeeded);
        }

        /// <summary>
        /// Reports failure without uninstalling when the session has no progress notifier.
        /// </summary>
        private bool PerformUninstall() {
            ProgressNotifier notifier = library.GetProgressNotifier();
            if (notifier != null) {
                return notifier.Uninstall(bundleId, new ProgressNotifier.ProgressCallback(OnUninstallProgress));
            }
            return false; 
        }

        /// <summary>
        /// Sets both flags at once, which makes BeginUninstall a no-op for this instance from then
        /// on.
        /// </summary>
        internal void MarkPending() {
            lock (this) {
                isFinished = (isPending = true);
            }
        }

        /// <summary>
        /// Callback for the notifier: converts the native info dictionary and raises Progress; a
        /// null conversion raises nothing.
        /// </summary>
        private void OnUninstallProgress(nint info, nint context) {
            Dictionary<object, object> dictionary = CoreFoundationNative.ConvertCFDictionaryToObjectKeyed(info, true);
            if (dictionary != null)
            {
                string status;
                // A missing or non-string Status falls back to "Processing".
                if (!dictionary.TryGetValue("Status", out object statusValue) || (status = statusValue as string) == null) {
                    status = "Processing";
                }
                string text;
                // The device sends a CF number, which arrives boxed (int, long or double); it is
                // turned into text in the current culture, which TryParse reads back.
                if (!dictionary.TryGetValue("PercentComplete", out object percentValue) || (text = Convert.ToString(percentValue)) == null || !double.TryParse(text, out double num))
                {
                    // A missing or unparsable PercentComplete is reported as 0; for example a
                    // boxed 40 becomes "40" and then 40.0.
                    num = 0.0;
                }
                RaiseProgress(status, num);
            }
        }

        /// <summary>
        /// Lock-free add and remove: each loop builds a new delegate from the value read, and
        /// CompareExchange installs it only if the field still holds that value; otherwise it
        /// retries with the newer value, so concurrent subscribers are not lost.
        /// </summary>
        public event Common.Core.Action<MobileDevice, ProgressEventArgs> Progress {
            add {
                Common.Core.Action<MobileDevice, ProgressEventArgs> action = progressHandlers;
                while (true) {
                    Common.Core.Action<MobileDevice, ProgressEventArgs> action2 = action;
                    Common.Core.Action<MobileDevice, ProgressEventArgs> value2 = (Common.Core.Action<MobileDevice, ProgressEventArgs>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange(ref progressHandlers, value2, action2);
                    if ((object)action == action2) {
                        break;
                    } 
                }
            }
            remove {
                Common.Core.Action<MobileDevice, ProgressEventArgs> action = progressHandlers;
                while (true) {
                    Common.Core.Action<MobileDevice, ProgressEventArgs> action2 = action;
                    Common.Core.Action<MobileDevice, ProgressEventArgs> value2 = (Common.Core.Action<MobileDevice, ProgressEventArgs>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange(ref progressHandlers, value2, action2);
                    if ((object)action == action2) {
                        break;
                    } 
                }
            }
        }

        private void RaiseProgress(string status, double percentComplete) {
            // Copying the field to a local keeps a concurrent removal from nulling it between the
            // check and the call.
            Common.Core.Action<MobileDevice, ProgressEventArgs> action = progressHandlers;
            if (action != null) {
                action(this, new ProgressEventArgs(status, percentComplete));
            }
        }

        /// <summary>
        /// Same compare-and-swap scheme as Progress, applied to the completion handlers.
        /// </summary>
        public event Common.Core.Action<MobileDevice, CompletedEventArgs> Completed {
            add {
                Common.Core.Action<MobileDevice, CompletedEventArgs> action = completedHandlers;
                while (true) {
                    Common.Core.Action<MobileDevice, CompletedEventArgs> action2 = action;
                    Common.Core.Action<MobileDevice, CompletedEventArgs> value2 = (Common.Core.Action<MobileDevice, CompletedEventArgs>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange(ref completedHandlers, value2, action2);
                    if ((object)action == action2) {
                        break;
                    } 
                }
            }
            remove {
                Common.Core.Action<MobileDevice, CompletedEventArgs> action = completedHandlers;
                while (true) {
                    Common.Core.Action<MobileDevice, CompletedEventArgs> action2 = action;
                    Common.Core.Action<MobileDevice, CompletedEventArgs> value2 = (Common.Core.Action<MobileDevice, CompletedEventArgs>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange(ref completedHandlers, value2, action2);
                    if ((object)action == action2) {
                        break;
                    } 
                }
            }
        }

        /// <summary>
        /// The local copy guards against concurrent unsubscription, as in RaiseProgress.
        /// </summary>
        private void RaiseCompleted(bool isCompleted) {
            Common.Core.Action<MobileDevice, CompletedEventArgs> action = completedHandlers;
            if (action != null) {
                action(this, new CompletedEventArgs(isCompleted));
            }
        }

        /// <summary>
        /// Two instances are equal when they share the same library (compared with ==) and the same
        /// bundle id; GetHashCode combines exactly those fields, keeping the two consistent.
        /// </summary>
        public override bool Equals(object obj) {
            MobileDevice other = obj as MobileDevice;
            if (other != null && other.library == library) {
                return other.bundleId == bundleId;
            }
            return false;
        }

        /// <summary>
        /// Both null gives true, only one null gives false, otherwise the result of left.Equals;
        /// the null checks compare references, since no == operator is declared here.
        /// </summary>
        public static bool IsEqual(MobileDevice left, MobileDevice right) {
            bool leftIsNull = left == null;
            bool rightIsNull = right == null;
            if (!(leftIsNull && rightIsNull)) {
                if (!leftIsNull) {
                    return left.Equals(right);
                }
                return false;
            }
            return true;
        }

        public static bool IsNotEqual(MobileDevice left, MobileDevice right) {
            return !IsEqual(left, right);
        }

        /// <summary>
        /// XORs the type's hash with the library and bundle id hashes, skipping any that are null.
        /// </summary>
        public override int GetHashCode() {
            int hash = ownType.GetHashCode();
            if (library != null) {
                hash ^= library.GetHashCode();
            }
            if (bundleId != null) {
                hash ^= bundleId.GetHashCode();
            }
            return hash;
        }
    }

    /// <summary>
    /// Value-like descriptor of a sync folder; instances come only from the static properties,
    /// since the constructor is private.
    /// </summary>
    public sealed class SyncFolder {
        public enum SyncFolderKind {
            None,
            Media,
            Ringtone,
            Keybag,
            Book,
            Data,
            VoiceMemo
        }

        private readonly SyncFolderKind kind;
        private readonly string displayName;
        private readonly string folderPath;

        /// <summary>
        /// Only Media and Ringtone get non-empty folder paths; None falls to default and leaves
        /// displayName and folderPath null.
        /// </summary>
        private SyncFolder(SyncFolderKind kind) {
            this.kind = kind;
            switch (kind) {
            default:
                return;
            case SyncFolderKind.Media:
                displayName = "Media";
                folderPath = "iTunes_Control/Sync/Media";
                break;
            case SyncFolderKind.Ringtone:
                displayName = "Ringtone";
                folderPath = "iTunes_Control/Ringtones/Sync";
                break;
            case SyncFolderKind.Keybag:
                displayName = "Keybag";
                folderPath = "";
                break;
            case SyncFolderKind.Book:
                displayName = "Book";
                folderPath = "";
                break;
            case SyncFolderKind.Data:
                displayName = "Data";
                folderPath = "";
                break;
            case SyncFolderKind.VoiceMemo:
                displayName = "VoiceMemo";
                folderPath = "";
                break;
            }
        }

        private static Type ownType = typeof(SyncFolder);

        public SyncFolderKind Kind {
            get => kind;
        }

        public string DisplayName {
            get => displayName;
        }

        public string FolderPath {
            get => folderPath;
        }

        /// <summary>
        /// Each access builds a new instance, so compare folders with Equals or IsEqual rather than
        /// by reference.
        /// </summary>
        public static SyncFolder Media {
            get => new SyncFolder(SyncFolderKind.Media);
        }

        public static SyncFolder Ringtone {
            get => new SyncFolder(SyncFolderKind.Ringtone);
        }

        public static SyncFolder Keybag {
            get => new SyncFolder(SyncFolderKind.Keybag);
        }

        public static SyncFolder Book {
            get => new SyncFolder(SyncFolderKind.Book);
        }

        public static SyncFolder Data {
            get => new SyncFolder(SyncFolderKind.Data);
        }

        public static SyncFolder VoiceMemo {
            get => new SyncFolder(SyncFolderKind.VoiceMemo);
        }

        public override string ToString() {
            return displayName;
        }

        /// <summary>
        /// Equality depends on kind alone, because displayName and folderPath are derived from it.
        /// </summary>
        public override bool Equals(object obj) {
            SyncFolder other = obj as SyncFolder;
            return other != null && other.kind == kind;
        }

        public override int GetHashCode() {
            // Mixes the type's hash with the enum value, so equal kinds hash alike; Ringtone, for
            // example, contributes 2.
            return ownType.GetHashCode() ^ (int)kind;
        }

        public static bool IsEqual(SyncFolder left, SyncFolder right) {
            bool leftIsNull = left == null;
            bool rightIsNull = right == null;
            if (!(leftIsNull && rightIsNull)) {
                if (!leftIsNull) {
                    return left.Equals(right);
                }
                return false;
            }
            return true;
        }

        public static bool IsNotEqual(SyncFolder left, SyncFolder right) {
            return !IsEqual(left, right);
        }

        /// <summary>
        /// Gives null for a null folder instead of throwing, and otherwise the display name.
        /// </summary>
        public static string ToStringOrNull(SyncFolder folder) {
            if (IsEqual(folder, null)) {
                return null;
            }
            return folder.ToString();
        }
    }
}
