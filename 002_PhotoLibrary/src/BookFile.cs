/*
 * Models one book stored on a device, with its name, hash identifier, sample flag, storage path,
 * size and dictionary metadata, and carries it through a save. The Name, IsSample and Path setters
 * each rebuild the derived file name, and Path also re-detects the format from that name's
 * extension. Open builds a new, unsaved book from a local file name. Save or SaveInBackground then
 * run SaveCore, with only one save at a time per book. SaveCore either clears a deleted book from
 * the device or computes its hash and refreshes its metadata, runs the Validating handlers in
 * order, and raises Opened before and Saved after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Core;
using Common.Core.Synchronization;
using System.Threading;

namespace PhotoLibrary
{
    /// <summary>
    /// Book（书籍）
    /// </summary>
    public class BookFile
    {
        /// <summary>
        /// Identifier of the book. The constructor fills in a fresh GUID string when none is given,
        /// and a successful save of a modified book replaces it with the hash it obtains.
        /// </summary>
        private string packageHash;

        private string name;

        /// <summary>
        /// When true, UpdateFileName puts "[SAMPLE] " in front of the derived file name.
        /// </summary>
        private bool isSample;

        /// <summary>
        /// Derived only in the Path setter from fileName's extension: Option1 for .pdf, Option2 for
        /// .epub, Option0 for anything else.
        /// </summary>
        private AvailabilityState format;

        /// <summary>
        /// Derived display name. It is null while either name or path is null.
        /// </summary>
        private string fileName;

        private string path;

        /// <summary>
        /// For an EPUB book created by Open, this starts as an empty MemoryStream that SaveCore
        /// passes to the extraction. After a successful extraction it is the stream the extractor
        /// returned.
        /// </summary>
        private Stream contentStream;

        private long fileSize;

        private static char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();

        private DateTime lastModified;

        /// <summary>
        /// Set when the book gets a placeholder hash, is opened or is modified. It is cleared only
        /// by a save that succeeds, validators included.
        /// </summary>
        private bool needsSave;

        private bool hasFailed;

        private bool isDeleted;

        private object metadata;

        /// <summary>
        /// Takes an entry path, an offset and a length, and returns bytes. ReadContent returns null
        /// while this is unset.
        /// </summary>
        private Common.Core.Func<byte[], string, uint, uint> contentReader;

        /// <summary>
        /// 0 when idle and 1 while a save runs. It is swapped atomically, so only one SaveCore runs
        /// per book at a time.
        /// </summary>
        private int saving;

        private System.Action<BookFile> opened;

        private Common.Core.Action<BookFile, bool> saved;

        private Common.Core.Action<BookFile, long, long> progress;

        private System.Action<byte[]> contentReceived;

        private System.Action<ulong> bytesWritten;

        /// <summary>
        /// Run in the order they were added, as the last step of every save. The first handler that
        /// returns false stops the rest and fails the save.
        /// </summary>
        private List<Common.Core.Func<bool, BookFile, HouseArrestClient>> validators = new List<Common.Core.Func<bool, BookFile, HouseArrestClient>>();

        /// <summary>
        /// Name is assigned before Path, so UpdateFileName returns early with a null fileName until
        /// Path is set. The Path setter then builds fileName and format together.
        /// </summary>
        protected BookFile(string name, string packageHash, bool isSample, string path, long fileSize, DateTime? lastModified, object metadata)
        {
            this.Name = name;
            if (string.IsNullOrEmpty(packageHash))
            {
                // A missing hash gets a random GUID placeholder, and the book is marked for saving
                // so that a real hash replaces it.
                this.packageHash = Guid.NewGuid().ToString();
                this.needsSave = true;
            }
            else
            {
                this.packageHash = packageHash;
            }
            this.IsSample = isSample;
            this.Path = path;
            this.fileSize = fileSize;
            if (lastModified != null)
            {
                this.lastModified = lastModified.Value;
            }
            else
            {
                // With no timestamp given, the book counts as modified at the current local time.
                this.lastModified = DateTime.Now;
            }
            this.metadata = metadata;
        }

        /// <summary>
        /// The cast to object selects the protected constructor instead of this overload, so the
        /// call does not recurse into itself.
        /// </summary>
        internal BookFile(string name, string packageHash, bool isSample, string path, long fileSize, DateTime? lastModified, Dictionary<object, object> metadata) : this(name, packageHash, isSample, path, fileSize, lastModified, (object)metadata)
        {
        }

        /// <summary>
        /// UUID标识
        /// </summary>
        public string PackageHash
        {
            get
            {
                return this.packageHash;
            }
        }

        /// <summary>
        /// 书籍名
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            private set
            {
                this.name = value;
                this.UpdateFileName();
            }
        }

        /// <summary>
        /// 是否样章
        /// </summary>
        public bool IsSample
        {
            get
            {
                return this.isSample;
            }
            private set
            {
                this.isSample = value;
                this.UpdateFileName();
            }
        }

        /// <summary>
        /// 格式
        /// </summary>
        public AvailabilityState Format
        {
            get
            {
                return this.format;
            }
        }

        /// <summary>
        /// 导入书籍时的文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path
        {
            get
            {
                return this.path;
            }
            private set
            {
                this.path = value;
                this.UpdateFileName();
                // Format is taken from fileName after it has been rebuilt, and fileName takes its
                // extension from the path. Renaming the book therefore never changes its format.
                this.format = DetectFormat(this.fileName);
            }
        }

        /// <summary>
        /// Stream
        /// </summary>
        public Stream ContentStream
        {
            get
            {
                return this.contentStream;
            }
            set
            {
                // Assigning the same stream again is ignored, so its content provider is not
                // detached and reattached.
                if (this.contentStream != value)
                {
                    ZipStream zipStream = this.contentStream as ZipStream;
                    if (zipStream != null)
                    {
                        // The outgoing ZipStream is unhooked so it no longer reads through this
                        // book.
                        zipStream.ContentProvider = null;
                    }
                    zipStream = (value as ZipStream);
                    if (zipStream != null)
                    {
                        // The incoming ZipStream reads its entries through ReadContent, which maps
                        // entry names onto device paths.
                        zipStream.ContentProvider = new Common.Core.Func<byte[], string, uint, uint>(this.ReadContent);
                    }
                    this.contentStream = value;
                }
            }
        }

        /// <summary>
        /// Stream的Length
        /// </summary>
        public long FileSize
        {
            get
            {
                return this.fileSize;
            }
            set
            {
                // An unchanged size does nothing. A change raises Progress with the new size and
                // then the old one, and marks the book for saving with a fresh timestamp.
                if (this.fileSize != value)
                {
                    long oldSize = this.fileSize;
                    this.fileSize = value;
                    this.OnProgress(value, oldSize);
                    this.MarkModified();
                }
            }
        }

        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                return this.lastModified;
            }
        }

        public bool NeedsSave
        {
            get
            {
                return this.needsSave;
            }
        }

        public void MarkModified()
        {
            this.needsSave = true;
            // The timestamp is refreshed on every call, even when the book already needed saving.
            this.lastModified = DateTime.Now;
        }

        public bool HasFailed
        {
            get
            {
                return this.hasFailed;
            }
        }

        public void SetName(string newName)
        {
            this.Name = newName;
        }

        /// <summary>
        /// 是否已标记删除
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return this.isDeleted;
            }
        }

        /// <summary>
        /// Only sets the flag. The next save clears the book's path on the device, drops its
        /// metadata and closes its stream.
        /// </summary>
        public void MarkDeleted()
        {
            this.isDeleted = true;
        }

        internal object Metadata
        {
            get
            {
                return this.metadata;
            }
        }

        /// <summary>
        /// The base type always reports unlocked; the property is virtual, so derived types can
        /// change this.
        /// </summary>
        public virtual bool IsLocked
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Every character that is invalid in file names becomes '_', and the extension comes from
        /// the path rather than the name. For example, name "A/B" with isSample true and path
        /// ".../x.pdf" gives "[SAMPLE] A_B.pdf".
        /// </summary>
        private void UpdateFileName()
        {
            if (this.name == null || this.path == null)
            {
                this.fileName = null;
                return;
            }
            string safeName = this.name;
            for (int i = 0; i < BookFile.invalidFileNameChars.Length; i++)
            {
                safeName = safeName.Replace(BookFile.invalidFileNameChars[i], '_');
            }
            this.fileName = ((!this.isSample) ? "" : "[SAMPLE] ") + safeName + System.IO.Path.GetExtension(this.path);
        }

        /// <summary>
        /// Returns null for an unrecognised extension, and also returns null when any step throws.
        /// The name is the file's base name, the size starts at 0, and the null hash gets a GUID
        /// placeholder until a save computes the real one.
        /// </summary>
        public static BookFile Open(string fileName)
        {
            BookFile result;
            try
            {
                AvailabilityState format = BookFile.DetectFormat(fileName);
                if (format != AvailabilityState.Option0)
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    // The device path is built from the local file name and its detected format.
                    string path = PurchaseSync.CreateBookPath(fileName, format);
                    result = new BookFile(name, null, false, path, 0L, null, null)
                    {
                        needsSave = true
                    };
                    if (format == AvailabilityState.Option2)
                    {
                        // Assigned to the field directly rather than through ContentStream. An
                        // EPUB book starts with an empty memory stream that SaveCore hands to the
                        // extraction.
                        result.contentStream = new MemoryStream();
                    }
                }
                else
                {
                    result = null;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// The extension is compared without regard to case. "Book.EPUB" gives Option2, while
        /// "notes.txt", "a.pdf.zip", an empty string and null all give Option0.
        /// </summary>
        public static AvailabilityState DetectFormat(string fileName)
        {
            AvailabilityState result;
            if (string.IsNullOrEmpty(fileName))
            {
                result = AvailabilityState.Option0;
            }
            else
            {
                string extension = System.IO.Path.GetExtension(fileName);
                if (string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    result = AvailabilityState.Option1;
                }
                else if (string.Equals(extension, ".epub", StringComparison.OrdinalIgnoreCase))
                {
                    result = AvailabilityState.Option2;
                }
                else
                {
                    result = AvailabilityState.Option0;
                }
            }
            return result;
        }

        /// <summary>
        /// EPUB books are stored as a directory under path. With path "/P/b.epub" and entry
        /// "c1.xhtml", the read goes to "/P/b.epub/c1.xhtml". Other formats ignore the entry name
        /// and always read the single file at path.
        /// </summary>
        private byte[] ReadContent(string entryName, uint offset, uint length)
        {
            string entryPath;
            if (this.format == AvailabilityState.Option2)
            {
                entryPath = this.path + "/" + entryName;
            }
            else
            {
                entryPath = this.path;
            }
            if (this.contentReader != null)
            {
                return this.contentReader(entryPath, offset, length);
            }
            return null;
        }

        internal Common.Core.Func<byte[], string, uint, uint> ContentReader
        {
            get
            {
                return this.contentReader;
            }
            set
            {
                this.contentReader = value;
            }
        }

        /// <summary>
        /// Handlers are kept in a list rather than a multicast delegate, so SaveCore can call each
        /// one and stop at the first false. The list is not synchronized.
        /// </summary>
        internal event Common.Core.Func<bool, BookFile, HouseArrestClient> Validating
        {
            add
            {
                this.validators.Add(value);
            }
            remove
            {
                this.validators.Remove(value);
            }
        }

        /// <summary>
        /// Runs the save on the caller's thread. If a save is already running, this only marks the
        /// given cancelation finished and returns, with no save and no Saved event.
        /// </summary>
        public void Save(HouseArrestClient operation, CancelationObject cancelation, string packageHash)
        {
            if (Interlocked.Exchange(ref this.saving, 1) == 0)
            {
                this.SaveCore(operation, cancelation, packageHash);
                return;
            }
            cancelation.SetFinished();
        }

        /// <summary>
        /// Uses the same one-at-a-time guard, but runs SaveCore on a new background thread so the
        /// call returns at once. Being a background thread, it does not keep the process alive.
        /// </summary>
        public void SaveInBackground(HouseArrestClient operation, CancelationObject cancelation, string packageHash)
        {
            if (Interlocked.Exchange(ref this.saving, 1) == 0)
            {
                new Thread(delegate()
                {
                    this.SaveCore(operation, cancelation, packageHash);
                })
                {
                    IsBackground = true,
                    Name = "BookSavingThread"
                }.Start();
                return;
            }
            cancelation.SetFinished();
        }

        private void SaveCore(HouseArrestClient operation, CancelationObject cancelation, string packageHash)
        {
            this.OnOpened();
            bool success;
            string hash;
            Stream stream;
            if (this.isDeleted)
            {
                // A deleted book has its path cleared with a nested cancelation. Its metadata is
                // then dropped, so PageCache's purchases list no longer carries an entry for it.
                PurchaseSync.ClearPurchasePath(this.path, operation, cancelation.CreateNested());
                this.metadata = null;
                if (this.contentStream != null)
                {
                    this.contentStream.Close();
                    this.contentStream = null;
                }
                // The deletion branch sets success to true without checking the clear.
                success = true;
            }
            else
            {
                success = true;
                // A book that is not marked for saving skips all hash work, but its metadata is
                // still refreshed below.
                if (this.needsSave)
                {
                    if (this.format == AvailabilityState.Option2)
                    {
                        // The extraction writes the content to the device. It reports bytes
                        // written and received chunks through this book's events, and hands back
                        // the hash and a stream.
                        success = PurchaseSync.ExtractEpub(this.contentStream, this.path, operation, cancelation.CreateNested(), new System.Action<ulong>(this.OnBytesWritten), new System.Action<byte[]>(this.OnContentReceived), out hash, out stream);
                        if (success)
                        {
                            // After a successful extraction the book takes the stream returned by
                            // the extractor, whose entries are read from the device through the
                            // book's reader, and FileSize follows that stream's length, which
                            // fires Progress.
                            this.ContentStream = stream;
                            this.ContentReader = PurchaseSync.CreateContentReader(operation);
                            this.FileSize = stream.Length;
                        }
                    }
                    else
                    {
                        // A hash passed by the caller takes precedence. Otherwise the hash is
                        // computed from the file at path, and a null result fails the save.
                        if (!string.IsNullOrEmpty(packageHash))
                        {
                            hash = packageHash;
                        }
                        else
                        {
                            hash = PurchaseSync.ComputeFileHash(this.path, operation, cancelation.CreateNested());
                        }
                        success = (hash != null);
                    }
                    // The hash is replaced only on success, so a failed save keeps the GUID
                    // placeholder or the earlier hash.
                    if (success)
                    {
                        this.packageHash = hash;
                    }
                }
                if (success)
                {
                    this.UpdateMetadata();
                }
            }
            // Validators also run for deleted books. The loop is skipped entirely once success is
            // already false.
            int i = 0;
            while (i < this.validators.Count && success)
            {
                success = this.validators[i](this, operation);
                i++;
            }
            // On failure needsSave stays true, so a later save tries again.
            if (success)
            {
                this.needsSave = false;
                this.hasFailed = false;
            }
            // Saved is raised before the cancelation is finished and before the saving flag is
            // cleared. A save started from a Saved handler is therefore refused and only finishes
            // its own cancelation.
            this.OnSaved(success);
            cancelation.SetFinished();
            Interlocked.Exchange(ref this.saving, 0);
        }

        /// <summary>
        /// An existing dictionary is updated in place, so any other keys it holds are kept.
        /// Metadata that is null or not a dictionary is replaced by a new dictionary that carries a
        /// marker key.
        /// </summary>
        private void UpdateMetadata()
        {
            Dictionary<object, object> dictionary = this.metadata as Dictionary<object, object>;
            Dictionary<object, object> dictionary2;
            if (dictionary != null)
            {
                dictionary2 = dictionary;
            }
            else
            {
                dictionary2 = new Dictionary<object, object>();
                dictionary2["Inserted-By-iBooks"] = true;
            }
            dictionary2["Name"] = this.name;
            dictionary2["Package Hash"] = this.packageHash;
            // The stored path has its purchases prefix removed by PurchaseSync.
            dictionary2["Path"] = PurchaseSync.StripPurchasesPrefix(this.path);
            this.metadata = dictionary2;
        }

        /// <summary>
        /// Lock-free add: the new delegate is combined with a snapshot and swapped in only if the
        /// field still holds that snapshot. Otherwise the loop retries with the value another
        /// thread wrote. The remove accessor and the other events follow the same pattern.
        /// </summary>
        internal event System.Action<BookFile> Opened
        {
            add
            {
                System.Action<BookFile> action = this.opened;
                System.Action<BookFile> action2;
                do
                {
                    action2 = action;
                    System.Action<BookFile> value2 = (System.Action<BookFile>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<System.Action<BookFile>>(ref this.opened, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                System.Action<BookFile> action = this.opened;
                System.Action<BookFile> action2;
                do
                {
                    action2 = action;
                    System.Action<BookFile> value2 = (System.Action<BookFile>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<System.Action<BookFile>>(ref this.opened, value2, action2);
                }
                while (action != action2);
            }
        }

        /// <summary>
        /// The field is copied to a local, so a concurrent remove between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        private void OnOpened()
        {
            System.Action<BookFile> action = this.opened;
            if (action != null)
            {
                action(this);
            }
        }

        /// <summary>
        /// Raised once at the end of every SaveCore, with whether the save, validators included,
        /// succeeded.
        /// </summary>
        internal event Common.Core.Action<BookFile, bool> Saved
        {
            add
            {
                Common.Core.Action<BookFile, bool> action = this.saved;
                Common.Core.Action<BookFile, bool> action2;
                do
                {
                    action2 = action;
                    Common.Core.Action<BookFile, bool> value2 = (Common.Core.Action<BookFile, bool>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<Common.Core.Action<BookFile, bool>>(ref this.saved, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Common.Core.Action<BookFile, bool> action = this.saved;
                Common.Core.Action<BookFile, bool> action2;
                do
                {
                    action2 = action;
                    Common.Core.Action<BookFile, bool> value2 = (Common.Core.Action<BookFile, bool>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<Common.Core.Action<BookFile, bool>>(ref this.saved, value2, action2);
                }
                while (action != action2);
            }
        }

        private void OnSaved(bool success)
        {
            Common.Core.Action<BookFile, bool> action = this.saved;
            if (action != null)
            {
                action(this, success);
            }
        }

        /// <summary>
        /// Handlers receive the book, the new size and the previous size, in that order.
        /// </summary>
        internal event Common.Core.Action<BookFile, long, long> Progress
        {
            add
            {
                Common.Core.Action<BookFile, long, long> action = this.progress;
                Common.Core.Action<BookFile, long, long> action2;
                do
                {
                    action2 = action;
                    Common.Core.Action<BookFile, long, long> value2 = (Common.Core.Action<BookFile, long, long>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<Common.Core.Action<BookFile, long, long>>(ref this.progress, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                Common.Core.Action<BookFile, long, long> action = this.progress;
                Common.Core.Action<BookFile, long, long> action2;
                do
                {
                    action2 = action;
                    Common.Core.Action<BookFile, long, long> value2 = (Common.Core.Action<BookFile, long, long>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<Common.Core.Action<BookFile, long, long>>(ref this.progress, value2, action2);
                }
                while (action != action2);
            }
        }

        private void OnProgress(long newSize, long oldSize)
        {
            Common.Core.Action<BookFile, long, long> action = this.progress;
            if (action != null)
            {
                action(this, newSize, oldSize);
            }
        }

        /// <summary>
        /// Carries the byte chunks that the EPUB extraction passes to OnContentReceived during a
        /// save.
        /// </summary>
        internal event System.Action<byte[]> ContentReceived
        {
            add
            {
                System.Action<byte[]> action = this.contentReceived;
                System.Action<byte[]> action2;
                do
                {
                    action2 = action;
                    System.Action<byte[]> value2 = (System.Action<byte[]>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<System.Action<byte[]>>(ref this.contentReceived, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                System.Action<byte[]> action = this.contentReceived;
                System.Action<byte[]> action2;
                do
                {
                    action2 = action;
                    System.Action<byte[]> value2 = (System.Action<byte[]>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<System.Action<byte[]>>(ref this.contentReceived, value2, action2);
                }
                while (action != action2);
            }
        }

        private void OnContentReceived(byte[] data)
        {
            System.Action<byte[]> action = this.contentReceived;
            if (action != null)
            {
                action(data);
            }
        }

        /// <summary>
        /// Carries the byte counts that the EPUB extraction reports through OnBytesWritten during a
        /// save.
        /// </summary>
        internal event System.Action<ulong> BytesWritten
        {
            add
            {
                System.Action<ulong> action = this.bytesWritten;
                System.Action<ulong> action2;
                do
                {
                    action2 = action;
                    System.Action<ulong> value2 = (System.Action<ulong>)Delegate.Combine(action2, value);
                    action = Interlocked.CompareExchange<System.Action<ulong>>(ref this.bytesWritten, value2, action2);
                }
                while (action != action2);
            }
            remove
            {
                System.Action<ulong> action = this.bytesWritten;
                System.Action<ulong> action2;
                do
                {
                    action2 = action;
                    System.Action<ulong> value2 = (System.Action<ulong>)Delegate.Remove(action2, value);
                    action = Interlocked.CompareExchange<System.Action<ulong>>(ref this.bytesWritten, value2, action2);
                }
                while (action != action2);
            }
        }

        private void OnBytesWritten(ulong count)
        {
            System.Action<ulong> action = this.bytesWritten;
            if (action != null)
            {
                action(count);
            }
        }
    }
}
