/*
 * Keeps a device app's book store under /Books/Purchases in step with its Purchases.plist list,
 * through a HouseArrestClient file session. LoadPurchases reads the plist into a PageCache of
 * BookFile items, then deletes directory entries the cache does not hold, then adds books from the
 * library's Book section. Each cached item gets a size, a modification time, an optional ZipStream
 * built from entry sizes, and a content reader that reopens the device session for each read.
 * ExtractEpub unpacks an archive into a folder on the device, hashing its .opf package and
 * reporting a cover, and SavePurchases writes the list back through a temporary file. Books of
 * format Option2 are kept as unpacked folders; books of other formats are single files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Common.Core.Synchronization;

using Common.WinInterop.Helpers;
using Common.WinInterop.Compression.Zip;
using Common.WinInterop.Cryptography;

using WelteVio.Media;

namespace PhotoLibrary
{
    /// <summary>
    /// All members are static and the class holds no state; each call works only through the
    /// HouseArrestClient passed to it.
    /// </summary>
    public sealed class PurchaseSync
    {
        #region Constants

        /// <summary>
        /// Device paths always use '/' separators; ToLocalPath and ToDevicePath convert them
        /// whenever System.IO.Path helpers are applied to them.
        /// </summary>
        internal const string BooksPath = "/Books";
        internal const string PurchasesPath = BooksPath + "/Purchases";
        const string PurchasesPlistPath = PurchasesPath + "/Purchases.plist";

        #endregion

        #region Loading Functions

        /// <summary>
        /// Returns null when client is null, or when the Purchases folder is missing and cannot be
        /// created; otherwise it returns a cache, which is empty if nothing valid is found.
        /// </summary>
        internal static PageCache LoadPurchases(HouseArrestClient client, Library library)
        {
            if (client != null
                && (HouseArrestClient.IsDirectory(client.GetFileInfo(PurchasesPath))
                    || client.CreateDirectory(PurchasesPath)))
            {
                var cache = new PageCache(client.Device.ClientIdentifier);

                AfcFileStream plistStream;
                // If the plist cannot be opened, the plist phase is skipped, but the sweep and the
                // library phase still run.
                if ((plistStream = client.OpenFile(PurchasesPlistPath, FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
                {
                    // A plist whose root is not a dictionary yields null here, and then no plist
                    // books are loaded.
                    var plist = CoreFoundationNative.ConvertCFPropertyListFromStream(plistStream) as Dictionary<object, object>;
                    // The list is in memory now, so the device file is closed before it is saved over.
                    client.CloseFile(plistStream);
                    if (plist != null)
                    {
                        object booksValue;
                        if (plist.TryGetValue("Books", out booksValue))
                        {
                            if (booksValue is object[])
                            {
                                object[] books = (object[])booksValue;
                                // Entries that are not dictionaries, or that lack a string "Path",
                                // are skipped, and so their files are later removed by the sweep
                                // below.
                                for (int index = 0; index < books.Length; index++)
                                {
                                    var book = books[index] as Dictionary<object, object>;
                                    if (book != null)
                                    {
                                        object value;
                                        if (book.TryGetValue("Path", out value))
                                        {
                                            string relativePath;
                                            if ((relativePath = value as string) != null)
                                            {
                                                string bookPath = PurchasesPath + "/" + relativePath;
                                                AvailabilityState format;
                                                // IsValidBookPath requires a regular file for most
                                                // formats and a directory for Option2; a path of the
                                                // wrong kind is not cached and is therefore swept.
                                                if (IsValidBookPath(bookPath, client, out format))
                                                {
                                                    long size;
                                                    DateTime? modified;
                                                    ZipStream manifest;
                                                    if (format != AvailabilityState.Option2)
                                                    {
                                                        var fileInfo = client.GetFileInfo(bookPath);
                                                        // For single-file books the device file size is used
                                                        // directly as the item size.
                                                        size = (long)HouseArrestClient.GetFileSize(fileInfo);
                                                        modified = HouseArrestClient.GetModificationTime(fileInfo);
                                                        manifest = null;
                                                    }
                                                    else
                                                    {
                                                        modified = HouseArrestClient.GetModificationTime(client.GetFileInfo(bookPath));
                                                        // An Option2 book's size is the Length of a
                                                        // ZipStream built from the sizes of every file in
                                                        // its folder, since the folder itself has no single
                                                        // file size.
                                                        var entrySizes = GetEpubEntrySizes(bookPath, client);
                                                        if (entrySizes != null)
                                                        {
                                                            manifest = new ZipStream(entrySizes, 0);
                                                            size = manifest.Length;
                                                        }
                                                        else
                                                        {
                                                            // A size of -1 marks a folder that could not be
                                                            // walked, and the book is left out of the cache.
                                                            size = -1L;
                                                            manifest = null;
                                                        }
                                                    }
                                                    if (size >= 0L)
                                                    {
                                                        string packageHash, name;
                                                        // "Package Hash" is optional; a missing or
                                                        // non-string value leaves it null.
                                                        if (!book.TryGetValue("Package Hash", out value) || (packageHash = value as string) == null)
                                                        {
                                                            packageHash = null;
                                                        }
                                                        if (!book.TryGetValue("Name", out value) || String.IsNullOrEmpty(name = value as string))
                                                        {
                                                            // Name falls back to the package hash, then to the
                                                            // file name: with Path "abc.pdf", no name and no
                                                            // hash, the name becomes "abc".
                                                            name = packageHash ?? Path.GetFileNameWithoutExtension(relativePath);
                                                        }

                                                        bool? isSample;
                                                        object sampleValue;
                                                        // isSample is false unless the plist holds a real
                                                        // bool; the raw plist dictionary is passed along
                                                        // with the item.
                                                        var bookFile = new BookFile(name, packageHash, (book.TryGetValue("isSample", out sampleValue) && (isSample = sampleValue as bool?).HasValue) ? isSample.Value : false, bookPath, size, modified, book);
                                                        bookFile.ContentStream = manifest;
                                                        // The reader does not use this client directly; it
                                                        // reopens a session for each read, so items stay
                                                        // readable after this session closes.
                                                        bookFile.ContentReader = CreateContentReader(client);
                                                        cache.AddItem(bookFile);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                List<string> entries;
                // This sweep runs before library tracks are added, so only books cached from the
                // plist keep a directory entry from removal.
                if ((entries = client.ListDirectory(PurchasesPath)) != null)
                {
                    // One cancelation object serves every removal; ClearPurchasePath marks it
                    // finished after each call.
                    var cancelation = new CancelationObject();
                    for (int index = 0; index < entries.Count; index++)
                    {
                        // The path is built once and captured by the predicate below.
                        var candidate = new { Path = PurchasesPath + "/" + entries[index] };
                        // Comparison ignores case; the plist itself is kept, while a leftover
                        // "Purchases.plist.tmp" from SavePurchases is removed.
                        if (!candidate.Path.Equals(PurchasesPlistPath, StringComparison.OrdinalIgnoreCase)
                            && cache.FindItem(new Predicate<BookFile>(item => item.Path.Equals(candidate.Path, StringComparison.OrdinalIgnoreCase))) == null)
                        {
                            ClearPurchasePath(candidate.Path, client, cancelation);
                        }
                    }
                }

                TracksSection section;
                if (library != null && library.TryGetSection(TracksSectionType.Book, out section) && section != null)
                {
                    var tracks = section.Tracks;
                    for (int index = 0; index < tracks.Count; index++)
                    {
                        // Any exception for one track skips only that track.
                        try
                        {
                            MediaItem track = tracks[index];
                            string name = Path.GetFileNameWithoutExtension(track.FileName);
                            // The package hash is the device file name without extension:
                            // "/Books/Purchases/abc.epub" gives "abc".
                            string packageHash = Path.GetFileNameWithoutExtension(ToLocalPath(track.FilePath));
                            AvailabilityState format;
                            if (IsValidBookPath(track.FilePath, client, out format))
                            {
                                long size;
                                DateTime? modified;
                                ZipStream manifest;
                                if (format != AvailabilityState.Option2)
                                {
                                    var fileInfo = client.GetFileInfo(track.FilePath);
                                    size = track.ReleaseYear;
                                    modified = HouseArrestClient.GetModificationTime(fileInfo);
                                    manifest = null;
                                }
                                else
                                {
                                    modified = HouseArrestClient.GetModificationTime(client.GetFileInfo(track.FilePath));
                                    var entrySizes = GetEpubEntrySizes(track.FilePath, client);
                                    if (entrySizes != null)
                                    {
                                        manifest = new ZipStream(entrySizes, 0);
                                        size = manifest.Length;
                                    }
                                    else
                                    {
                                        size = -1L;
                                        manifest = null;
                                    }
                                }
                                if (size >= 0L)
                                {
                                    // Library items carry the track in place of a plist dictionary
                                    // and have no sample flag.
                                    BookFile entry = new FileEntry(name, packageHash, track.FilePath, size, modified, track);
                                    entry.ContentStream = manifest;
                                    entry.ContentReader = CreateContentReader(client);
                                    cache.AddItem(entry);
                                }
                            }
                        }
                        catch { }
                    }
                }

                return cache;
            }
            return null;
        }

        /// <summary>
        /// Walks an unpacked book folder breadth-first and maps each file's path relative to
        /// rootPath to its size. Returns null if any listing fails, if an entry is neither a file
        /// nor a directory, if the root has no "mimetype" entry, or if anything throws, for example
        /// on a duplicate key.
        /// </summary>
        static Dictionary<string, uint> GetEpubEntrySizes(string rootPath, HouseArrestClient client)
        {
            try
            {
                Queue<string> pending = new Queue<string>();
                pending.Enqueue(rootPath);

                bool valid = true, isRoot = true;
                var sizes = new Dictionary<string, uint>();
                // The loop stops after the first failure; '&' evaluates both sides, which has no
                // effect here.
                while (pending.Count > 0 & valid)
                {
                    // The prefix is the folder's path relative to the root, ending in '/': the
                    // root gives "" and "<root>/OEBPS" gives "OEBPS/".
                    string directory = pending.Dequeue(), prefix = (directory.Remove(0, rootPath.Length) + "/").TrimStart('/');
                    List<string> names;
                    if ((names = client.ListDirectory(directory)) != null)
                    {
                        if (isRoot)
                        {
                            int mimeIndex;
                            // At the root, "mimetype" is moved to the front and the order of the
                            // other names is kept: ["META-INF","OEBPS","mimetype"] has index 2 and
                            // becomes ["mimetype","META-INF","OEBPS"].
                            if ((mimeIndex = names.IndexOf("mimetype")) > 0)
                            {
                                var ordered = new List<string>(names.Count);
                                ordered.Add(names[mimeIndex]);
                                ordered.AddRange(names.GetRange(0, mimeIndex));

                                // The tail is added only when mimetype was not the last name; for
                                // index 2 of 3 names it is skipped.
                                if (mimeIndex < names.Count - 1)
                                {
                                    ordered.AddRange(names.GetRange(mimeIndex + 1, names.Count - 1 - mimeIndex));
                                }

                                names = ordered;
                            }
                            else if (mimeIndex == 0)
                            {
                                valid = true;
                            }
                            else
                            {
                                // An index of -1 means the root has no mimetype entry, and the
                                // folder is rejected.
                                valid = false;
                            }

                            // Only the first listing is the root; subfolders are listed without
                            // reordering.
                            isRoot = false;
                        }

                        for (int index = 0; index < names.Count & valid; index++)
                        {
                            string entryPath;
                            var fileInfo = client.GetFileInfo(entryPath = directory + "/" + names[index]);
                            if (HouseArrestClient.IsDirectory(fileInfo))
                            {
                                pending.Enqueue(entryPath);
                            }
                            else if (HouseArrestClient.IsRegularFile(fileInfo))
                            {
                                string entryName = prefix + names[index];
                                // Sizes are stored as uint, so each file is taken to be under 4
                                // GB.
                                uint entrySize = (uint)HouseArrestClient.GetFileSize(fileInfo);

                                sizes.Add(entryName, entrySize);
                            }
                            else
                            {
                                valid = false;
                            }
                        }
                    }
                    else
                    {
                        valid = false;
                    }
                }

                return valid ? sizes : null;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// The format is detected from the file name alone, after converting separators so that
        /// Path.GetFileName splits correctly; the kind of entry on the device must then match that
        /// format.
        /// </summary>
        static bool IsValidBookPath(string path, HouseArrestClient client, out AvailabilityState format)
        {
            string fileName = Path.GetFileName(ToLocalPath(path));
            format = BookFile.DetectFormat(fileName);

            var fileInfo = client.GetFileInfo(path);
            return (format != AvailabilityState.Option2) ?
                HouseArrestClient.IsRegularFile(fileInfo) :
                HouseArrestClient.IsDirectory(fileInfo);
        }

        static string ToDevicePath(string localPath)
        {
            return localPath.Replace(Path.DirectorySeparatorChar, '/');
        }

        static string ToLocalPath(string devicePath)
        {
            return devicePath.Replace('/', Path.DirectorySeparatorChar);
        }

        #endregion

        #region Common Functions

        /// <summary>
        /// Each call returns a new, unique name under the Purchases folder. Option2 gets ".epub"
        /// and Option1 gets ".pdf"; any other format keeps the extension of fileName, so
        /// "notes.txt" gives "/Books/Purchases/&lt;guid&gt;.txt", and a name without an extension
        /// gives none.
        /// </summary>
        public static string CreateBookPath(string fileName, AvailabilityState format)
        {
            if (format == AvailabilityState.Option2)
            {
                string epubName = Guid.NewGuid().ToString() + ".epub";
                return PurchasesPath + "/" + epubName;
            }
            else if (format == AvailabilityState.Option1)
            {
                string pdfName = Guid.NewGuid().ToString() + ".pdf";
                return PurchasesPath + "/" + pdfName;
            }
            string otherName = Guid.NewGuid().ToString() + Path.GetExtension(fileName);
            return PurchasesPath + "/" + otherName;
        }

        /// <summary>
        /// Removes a file, or a folder with its contents. It returns true when the path is neither
        /// of these, which includes a path that does not exist, and false if anything throws. The
        /// cancelation object is marked finished on every path, through finally.
        /// </summary>
        internal static bool ClearPurchasePath(string path, HouseArrestClient client, CancelationObject cancelation)
        {
            try
            {
                var fileInfo = client.GetFileInfo(path);
                if (HouseArrestClient.IsRegularFile(fileInfo))
                {
                    return client.RemovePath(path);
                }
                else if (HouseArrestClient.IsDirectory(fileInfo))
                {
                    return client.RemovePathRecursive(path);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                cancelation.SetFinished();
            }
        }

        /// <summary>
        /// Unpacks the archive in source into the device folder at path, creating that folder if it
        /// is missing. It returns true only if every file entry was uploaded without cancelation.
        /// On success manifest maps relative entry paths to sizes and packageHash is the MD5 of the
        /// first .opf entry. coverLoaded is called unconditionally, so a null delegate throws and
        /// the method returns false.
        /// </summary>
        internal static bool ExtractEpub(Stream source, string path, HouseArrestClient client, CancelationObject cancelation, 
            Action<ulong> progress, Action<byte[]> coverLoaded, out string packageHash, out Stream manifest)
        {
            try
            {
                if (!HouseArrestClient.IsDirectory(client.GetFileInfo(path))
                    && !client.CreateDirectory(path))
                {
                    packageHash = null;
                    manifest = null;
                    return false;
                }
                using (var zip = new ZipFile(source))
                {
                    //Check for embedded book cover
                    bool coverFound = false;
                    // The loop keeps the last entry whose name contains ".opf", and covers are
                    // then matched on that base name.
                    string packageName = string.Empty;
                    for (int index = 0; index < zip.Count; ++index)
                    {
                        if (zip[index].IsFile)
                        {
                            if (zip[index].Name.Contains(".opf"))
                            {
                                packageName = Path.GetFileNameWithoutExtension(zip[index].Name);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(packageName))
                    {
                        for (int index = 0; index < zip.Count; ++index)
                        {
                            // Every entry whose name contains the base name followed by .jpg,
                            // .jpeg or .png is passed to coverLoaded, so the callback can run more
                            // than once.
                            if ((zip[index].IsFile && zip[index].Name.Contains(packageName + ".jpg"))
                                || (zip[index].Name.Contains(packageName + ".jpeg")
                                || (zip[index].Name.Contains(packageName + ".png"))))
                            {
                                using (var cover = new MemoryStream())
                                {
                                    StreamHelper.Copy(zip.GetInputStream(zip[index]), cover, 4096);
                                    coverLoaded(cover.ToArray());
                                    coverFound = true;
                                }
                            }
                        }
                    }

                    if (!coverFound)
                    {
                        // When no cover is found, coverLoaded is called once with null.
                        coverLoaded(null);
                    }

                    // Progress is an even share of the archive's byte length per entry: 1,000,000
                    // bytes over 40 entries reports 25000 for each file entry.
                    float stepSize = (float)source.Length / (float)zip.Count;
                    zip.IsStreamOwner = true;

                    // If cancelation was already requested, no entry is processed and the method
                    // returns false.
                    bool success = !cancelation.IsCancelationRequested;
                    bool hashComputed = false;
                    packageHash = null;

                    var entrySizes = new Dictionary<string, uint>();

                    // Directory entries are skipped; folders are created from the paths of the
                    // files they hold.
                    for (int index = 0; success && index < zip.Count; index++)
                    {
                        ZipEntry entry;
                        if ((entry = zip[index]).IsFile)
                        {
                            // Any entry with a ".." segment fails the whole extraction, so nothing
                            // is written outside path.
                            if (!IsEntryInsideFolder(entry.Name))
                            {
                                success = false;
                                continue;
                            }

                            string devicePath = path + "/" + entry.Name;
                            // The round trip turns backslashes in entry names into '/' on Windows:
                            // "OEBPS\a.html" becomes "OEBPS/a.html".
                            string localPath = ToLocalPath(devicePath);
                            devicePath = ToDevicePath(localPath);

                            // The key is relative to the book folder; a duplicate key throws, and
                            // the outer catch returns false.
                            entrySizes.Add(devicePath.Remove(0, path.Length + 1), (uint)entry.Size);

                            string directory = ToDevicePath(Path.GetDirectoryName(localPath));
                            if (!HouseArrestClient.IsDirectory(client.GetFileInfo(directory)))
                            {
                                success = client.CreateDirectory(directory);
                            }

                            if (progress != null)
                            {
                                // Progress is reported before the upload and also when creating
                                // the folder failed.
                                progress((ulong)stepSize);
                            }

                            if (success)
                            {
                                // Only the first .opf entry is buffered in memory, so that it can
                                // be hashed and then uploaded from the same buffer.
                                if (!hashComputed && String.Equals(Path.GetExtension(localPath), ".opf", StringComparison.OrdinalIgnoreCase))
                                {
                                    var package = new MemoryStream();
                                    try
                                    {
                                        StreamHelper.Copy(zip.GetInputStream(entry), package, 4096);

                                        package.Position = 0L;
                                        packageHash = HashesEvaluator.GetMD5HashString(package);

                                        hashComputed = true;
                                        // A cancelation noticed after a successful upload still
                                        // counts as failure.
                                        success = client.UploadFileNoLock(devicePath, package, 4096, true, cancelation.CreateNested()) && !cancelation.IsCancelationRequested;
                                    }
                                    catch
                                    {
                                        success = false;
                                    }
                                    package.Close();
                                }
                                else
                                {
                                    success = client.UploadFileNoLock(devicePath, zip.GetInputStream(entry), 4096, true, cancelation.CreateNested()) && !cancelation.IsCancelationRequested;
                                }
                            }
                        }
                    }

                    if (success)
                    {
                        manifest = new ZipStream(entrySizes, 0);
                        return true;
                    }

                    // On failure, files already uploaded stay on the device; this method does not
                    // remove them.
                    manifest = null;
                    return false;
                }
            }
            catch (Exception)
            {
                // Both out values must be assigned on every path, including after an exception.
                packageHash = null;
                manifest = null;
                return false;
            }
        }

        /// <summary>
        /// Rejects null and any name with a ".." segment split on either slash; "a/../x" is
        /// rejected, while "..a" passes.
        /// </summary>
        private static bool IsEntryInsideFolder(string entryName)
        {
            if (entryName == null)
            {
                return false;
            }
            foreach (string segment in entryName.Split('/', '\\'))
            {
                if (segment == "..")
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads the whole file into memory and returns its MD5 string, or null if the download
        /// fails or throws. The cancelation object is marked finished in either case.
        /// </summary>
        internal static string ComputeFileHash(string path, HouseArrestClient client, CancelationObject cancelation)
        {
            var buffer = new MemoryStream();
            string hash = null;

            try
            {
                if (client.DownloadFileNoLock(path, buffer, 4096, false, cancelation.CreateNested()))
                {
                    buffer.Position = 0L;
                    hash = HashesEvaluator.GetMD5HashString(buffer);
                }
            }
            catch
            {
            }

            buffer.Close();
            cancelation.SetFinished();
            return hash;
        }

        /// <summary>
        /// Reads a range of a book's device file. The session that loaded the book may be closed
        /// before the book is read, so each read takes the AFC session of the book's device at
        /// that time: the cached one, or one that it opens.
        /// </summary>
        internal static Common.Core.Func<byte[], string, uint, uint> CreateContentReader(HouseArrestClient client)
        {
            // The delegate keeps the device and bundle id rather than the client, and returns null
            // when no session or file can be opened.
            DeviceSession device = client.Device;
            string serviceName = client.BundleId;
            return delegate(string path, uint offset, uint length)
            {
                HouseArrestClient session;
                AfcFileStream file;
                byte[] data = null;
                if ((session = device.OpenSession(serviceName)) != null
                    && (file = session.OpenFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
                {
                    file.ReadBytes(offset, length, out data);
                    session.CloseFile(file);
                }
                return data;
            };
        }

        /// <summary>
        /// Turns "/Books/Purchases/abc.epub" into "abc.epub"; null and paths outside the folder are
        /// returned unchanged.
        /// </summary>
        internal static string StripPurchasesPrefix(string path)
        {
            if (path != null && path.StartsWith(PurchasesPath + "/"))
            {
                return path.Remove(0, PurchasesPath.Length + 1);
            }

            return path;
        }

        /// <summary>
        /// Builds a new plist whose root holds only "Books", so no other keys are written. It
        /// returns false if the temporary file cannot be opened, if the write fails, or if the
        /// rename fails.
        /// </summary>
        internal static bool SavePurchases(object[] books, HouseArrestClient client)
        {
            var plist = new Dictionary<object, object>();
            plist["Books"] = books;

            AfcFileStream stream;
            // The list is written to a temporary file and then renamed over the plist, so a failed
            // write leaves the previous list in place. Create truncates a leftover .tmp, and the
            // file is closed before the rename.
            if ((stream = client.OpenFile(PurchasesPlistPath + ".tmp", FileAccess.Write, FileShare.ReadWrite, FileMode.Create)) != null)
            {
                bool written = CoreFoundationNative.WritePropertyListToStream(stream, plist, false);
                client.CloseFile(stream);
                return written &&
                       client.RenamePath(PurchasesPlistPath + ".tmp", PurchasesPlistPath);
            }

            return false;
        }

        #endregion
    }
}
