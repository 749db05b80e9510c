/*
 * Builds an in-memory photo library from a device photo database and sorts its photos into albums
 * by keyword, next to a base class for opening secure services on an attached device.
 * PhotoLibraryFactory picks a database reader by library version and hands it to PhotoLibrary2,
 * whose constructor turns each indexed record into a Photo. Each photo added to the library is
 * also placed into the albums named by its keywords, or into the default album when none apply.
 * Photo and PhotoGroup keep both sides of that link in step, and each group keeps its photo list,
 * a running total size and the latest photo date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Common.Core;

namespace PhotoLibrary {
    /// <summary>
    /// With only a protected constructor, instances come only from derived types, which also reach
    /// the native entry points declared here.
    /// </summary>
    public class DeviceConnection {
        #region AMDeviceStartService

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartService", CallingConvention=CallingConvention.Cdecl)]
        protected static extern int StartService(DeviceHandle device, IntPtr serviceName, out IntPtr serviceConnection);

        #endregion AMDeviceStartService

        #region AMDeviceSecureStartService

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSecureStartService", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int SecureStartService(DeviceHandle device, IntPtr serviceName, Int32 flags, out IntPtr serviceConnection);

        #endregion AMDeviceSecureStartService

        #region AMDServiceConnectionGetSocket

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSocket", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int GetServiceSocket(IntPtr serviceConnection);

        #endregion AMDServiceConnectionGetSocket

        #region AMDServiceConnectionGetSecureIOContext

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDServiceConnectionGetSecureIOContext", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr GetSecureIOContext(IntPtr serviceConnection);

        #endregion AMDServiceConnectionGetSecureIOContext

        #region AFCConnectionSetSecureContext

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionSetSecureContext", CallingConvention = CallingConvention.Cdecl)]
        protected static extern Int32 SetAfcSecureContext(IntPtr afcConnection, IntPtr secureContext);

        #endregion AFCConnectionSetSecureContext

        protected IntPtr ConnectionHandle = IntPtr.Zero;

        /// <summary>
        /// Starts the named service on the device and returns the socket to talk to it over; 0
        /// when the service does not start or gives no socket.
        /// </summary>
        protected static int StartServiceSocket(DeviceSession device, string name, out IntPtr serviceConnection) {
            // The native call takes a CoreFoundation string, so the managed name is converted
            // first and released right after the call, whether or not the service started.
            IntPtr serviceName = CoreFoundationNative.CreateCFStringFromString(name);
            // Flags are passed as 0; a result of 0 is treated as success.
            int result = SecureStartService(device.ActiveHandle, serviceName, 0, out serviceConnection);
            CoreFoundationNative.ReleaseCFObject(serviceName);
            // The socket is asked for only on success; on failure the caller gets 0 and
            // serviceConnection holds whatever the native call left in it.
            return result == 0 ? GetServiceSocket(serviceConnection) : 0;
        }

        protected DeviceConnection(DeviceSession attachedDevice, IntPtr connectionHandle) {
            this.AttachedDevice = attachedDevice;
            this.ConnectionHandle = connectionHandle;
        }

        protected DeviceSession AttachedDevice;
        public DeviceSession Device { get { return AttachedDevice; } private set { AttachedDevice = value; } }
    }

    /// <summary>
    /// An album built without a name takes the default name below and is flagged UsesDefaultName,
    /// which GetAlbums uses to drop it when a photo has other albums.
    /// </summary>
    public sealed class UnknownAlbum : PhotoGroup {

        public UnknownAlbum() {
        }

        public UnknownAlbum(String name) :
            base(name) {
        }

        /// <summary>
        /// Called from the PhotoGroup constructor before this class's own constructor body runs, so
        /// it returns a constant and uses no instance state.
        /// </summary>
        protected override string DefaultName() {
            return "Unknown Album";
        }
    }

    /// <summary>
    /// Library root: holds every photo read from the record lookup plus the keyword albums, and is
    /// set as Parent of each album it creates.
    /// </summary>
    public sealed class PhotoLibrary2 : PhotoGroup {

        private IRecordLookup recordLookup;
        private AlbumCollection<UnknownAlbum> albums = new AlbumCollection<UnknownAlbum>();

        internal PhotoLibrary2(string name, IRecordLookup lookup) :
            base(name) {
            this.recordLookup = lookup;

            // Each record becomes a photo whose path is the record's sort name; records without
            // one are skipped, and an exception from one record is swallowed so the rest still
            // load.
            foreach (KeyValuePair<long, ITrackSummary> entry in lookup.GetIndex()) {
                try {
                    ITrackSummary record = entry.Value;
                    String sortName = record.SortName();
                    if (sortName != null) {
                        Photo photo = new Photo(sortName, record);
                        this.AddPhoto(photo);
                    }
                } catch { }
            }
        }

        /// <summary>
        /// Shared zero-length array for RootPhotos when there is no default album; as an array it
        /// cannot be added to through IList.
        /// </summary>
        private static readonly IList<Photo> EmptyPhotos = new Photo[0];
        public AlbumCollection<UnknownAlbum> Albums { get { return albums; } }

        internal override void AddPhoto(Photo photo) {
            // The lock covers both the library list and the album placement, so a photo is either
            // fully placed or not at all for other code taking the same lock.
            lock (PhotoItems) {
                base.AddPhoto(photo);

                // Every photo lands in at least one album, since GetAlbums falls back to the
                // default album.
                List<UnknownAlbum> photoAlbums = this.GetAlbums(photo.Keywords);
                for (int i = 0; i < photoAlbums.Count; i++) {
                    UnknownAlbum album = photoAlbums[i];
                    photo.AddToAlbum(album);
                }
            }
        }

        /// <summary>
        /// Maps keywords to distinct albums, creating missing ones. Example: [Trips, Trips, Beach]
        /// gives [Trips, Beach]; [] gives [default]; [Unknown Album, Trips] resolves to [default,
        /// Trips], then the default is dropped because another album exists, leaving [Trips].
        /// </summary>
        private List<UnknownAlbum> GetAlbums(IList<string> keywords) {
            List<UnknownAlbum> result = new List<UnknownAlbum>();

            for (int j = 0; j < keywords.Count; j++) {
                UnknownAlbum album = this.GetOrCreateAlbum(keywords[j]);
                // Keywords that are equal, or whose sanitized names match, resolve to the same
                // album object, so it is listed once.
                if (!result.Contains(album))
                    result.Add(album);
            }

            if (result.Count <= 0) {
                result.Add(this.GetOrCreateAlbum(null));
            } else if (result.Count > 1) {
                result.RemoveAll(candidate => candidate.UsesDefaultName);
            }
            return result;
        }

        /// <summary>
        /// A null name, or one equal to the default album's name under the collection's comparer,
        /// yields the default album; otherwise an existing album with that sanitized name, or else
        /// the one built here.
        /// </summary>
        private UnknownAlbum GetOrCreateAlbum(String albumName) {
            // Built up front so the lookup uses its sanitized Name rather than the raw keyword.
            UnknownAlbum requestedAlbum = albumName == null ? null : new UnknownAlbum(albumName);
            UnknownAlbum defaultAlbum = (UnknownAlbum)albums.FindDefault();
            // A default album built here is stored only if this call returns it, because the other
            // branches overwrite isNew.
            Boolean isNew = defaultAlbum == null;
            if (isNew)
                defaultAlbum = new UnknownAlbum();

            UnknownAlbum album;
            if (requestedAlbum == null || albums.Comparer.Equals(requestedAlbum.Name, defaultAlbum.Name)) {
                album = defaultAlbum;
            } else if (albums.TryGetValue(requestedAlbum.Name, out album)) {
                isNew = false;
            } else {
                album = requestedAlbum;
                isNew = true;
            }

            if (isNew) {
                // Links the album to this library so GetLibrary on the album finds it.
                album.Parent = this;
                albums.Add(album); 
            }

            return album;
        }


        /// <summary>
        /// A photo is only detached from its albums when the library really held it. It leaves
        /// each album, so the albums' lists and sizes drop it too, and its own list is cleared.
        /// </summary>
        internal override bool RemovePhoto(Photo photo) {
            lock (PhotoItems) {
                Boolean removed = base.RemovePhoto(photo);
                if (removed) {
                    // ToList copies first because Albums is a live read-only view of the list
                    // RemoveFromAlbum shrinks; enumerating it directly while removing would throw.
                    foreach (UnknownAlbum album in photo.Albums.ToList())
                        photo.RemoveFromAlbum(album);
                }
                return removed;
            }
        }

        /// <summary>
        /// Only the default album's photos; a photo placed only in keyword albums is not listed
        /// here.
        /// </summary>
        public IList<Photo> RootPhotos {
            get {
                PhotoGroup defaultGroup = albums.FindDefault();
                return defaultGroup == null ? EmptyPhotos : defaultGroup.Photos;
            }
        }

        /// <summary>
        /// Like RootPhotos, this and FindAllPhotos search only the default album, giving null or a
        /// new empty list when there is none.
        /// </summary>
        public Photo FindFirstPhoto(Predicate<Photo> match) {
            PhotoGroup defaultGroup = albums.FindDefault();
            return defaultGroup == null ? null : defaultGroup.Find(match);
        }

        public List<Photo> FindAllPhotos(Predicate<Photo> match) {
            PhotoGroup defaultGroup = albums.FindDefault();
            return defaultGroup == null ? new List<Photo>() : defaultGroup.FindAll(match);
        }
        
        internal override PhotoLibrary2 GetLibrary() {
            return this;
        }
    }

    public sealed class PhotoLibraryFactory {
        /// <summary>
        /// Returns null when the path is null, the version fits no range, or opening throws, so
        /// callers must check for null. Example: version 6.2 is at least 6.0 and at most 6.9, so
        /// PhotoDatabase opens the file; 9.0 matches no branch.
        /// </summary>
        internal static PhotoLibrary2 CreateLibrary(String databasePath, Version version, String name) {
            PhotoLibrary2 library;

            IRecordLookup lookup;
            if (databasePath != null) {
                try {
                    if (version <= new Version(4, 9)) {
                        lookup = LegacyLibraryDatabase.Open(databasePath);
                    } else if (version >= new Version(5, 0) && version <= new Version(5, 9)) {
                        lookup = PhotoLibrary3.Open(databasePath);
                    } else if (version >= new Version(6, 0) && version <= new Version(6, 9)) {
                        lookup = PhotoDatabase.Open(databasePath);
                    } else if (version >= new Version(7, 0) && version <= new Version(7, 9)) {
                        lookup = LegacyPhotoDatabase.Open(databasePath);
                    } else if (version >= new Version(8, 0) && version <= new Version(8, 9)) {
                        lookup = LibraryDatabase.Open(databasePath);
                    } else {
                        lookup = null;
                    }
                } catch {
                    lookup = null;
                }
            } else {
                lookup = null;
            }

            if (lookup != null) {
                library = new PhotoLibrary2(name, lookup);
            } else {
                library = null;
            }

            return library;
        }
    }

    /// <summary>
    /// One photo: its record, path, derived file name, size, date, keywords and the albums that
    /// hold it.
    /// </summary>
    public sealed class Photo {

        private static char[] InvalidChars = System.IO.Path.GetInvalidFileNameChars();

        private ITrackSummary record;
        private String title;
        private String fileName;
        private String path;
        private Int64 size;
        private DateTime date;

        /// <summary>
        /// Path is set before Title, so the file name stays null until Title is set. Without a
        /// record the photo gets size 0, the current time, no title or file name and no keywords,
        /// which puts it in the default album.
        /// </summary>
        internal Photo(String photoPath, ITrackSummary photoRecord) {
            this.record = photoRecord;
            this.Path = photoPath;

            if (photoRecord != null) {
                this.size = photoRecord.Duration();
                this.date = photoRecord.DateAdded();
                this.Title = photoRecord.Title();
                keywords.AddRange(photoRecord.Tags());
            } else {
                this.size = 0;
                this.date = DateTime.Now;
                this.Title = null;
            }
        }

        internal ITrackSummary Record { get { return record; } set { record = value; } }
        public Int64? RecordId { get { return this.record == null ? (Int64?)null : record.FileSize(); } }
        public String Title { get { return this.title; } private set { title = value; this.UpdateFileName(); } }
        public String FileName { get { return this.fileName; } }

        private List<UnknownAlbum> albums = new List<UnknownAlbum>();

        public IList<UnknownAlbum> Albums { get { return albums.AsReadOnly(); } }
        /// <summary>
        /// Null and an album already held are ignored, so a photo is never counted twice in an
        /// album's list or size total.
        /// </summary>
        internal void AddToAlbum(UnknownAlbum album) {
            if (album != null) {
                if (!albums.Contains(album)) {
                    albums.Add(album);
                    album.AddPhoto(this);
                }
            }
        }
        /// <summary>
        /// The album drops the photo, adjusting its total and latest date, before the photo drops
        /// the album.
        /// </summary>
        internal void RemoveFromAlbum(UnknownAlbum album) {
            if (album != null) {
                if (albums.Contains(album)) {
                    album.RemovePhoto(this);
                    albums.Remove(album);
                }
            }
        }

        private List<String> keywords = new List<String>();

        public IList<string> Keywords { get { return keywords.AsReadOnly(); } }
        public String Path { get { return path; } internal set { path = value; this.UpdateFileName(); } }
        public Int64 Size { get { return size; } set { if (this.size != value) { this.size = value; } } }

        public DateTime Date { get { return date; } }

        /// <summary>
        /// Replaces every invalid file-name character in the title with '_' and appends the path's
        /// extension with its dot. Example: title 'Beach/Day' and path 'IMG_1.JPG' give
        /// 'Beach_Day.JPG'. A null title or path gives null.
        /// </summary>
        private void UpdateFileName() {
            if (title == null || this.path == null) {
                fileName = null;
            } else {
                string safeTitle = title;
                for (int i = 0; i < InvalidChars.Length; i++)
                    safeTitle = safeTitle.Replace(InvalidChars[i], '_');

                fileName = safeTitle + System.IO.Path.GetExtension(path);
            }
        }
    }

    /// <summary>
    /// Base for the library and its albums, with a Parent link used to reach the owning library.
    /// </summary>
    public abstract class PhotoGroup {

        private static char[] InvalidChars = Path.GetInvalidFileNameChars();

        private PhotoGroup parent;
        private String name;
        private String displayName;
        private Boolean usesDefaultName;
        private Int64 totalSize;

        public PhotoGroup() :
            this(null) {
        }

        internal virtual PhotoGroup Parent { get { return parent; } set { parent = value; } }
        /// <summary>
        /// Name is the given text with invalid file-name characters replaced by '_' and trimmed,
        /// e.g. ' Trips/Beach ' becomes 'Trips_Beach'; the constructor never passes null here.
        /// </summary>
        public virtual String Name { get { return name; } private set { string safeName = value; for (int i = 0; i < InvalidChars.Length; i++) { safeName = safeName.Replace(InvalidChars[i], '_'); } name = safeName.Trim(); } }
        /// <summary>
        /// DisplayName keeps the text as given; setting it also sets the sanitized Name.
        /// </summary>
        public String DisplayName { get { return displayName; } private set { displayName = value; this.Name = value; } }
        public Boolean UsesDefaultName { get { return usesDefaultName; } }

        protected List<Photo> PhotoItems = new List<Photo>();

        public IList<Photo> Photos { get { return PhotoItems.AsReadOnly(); } }

        /// <summary>
        /// Floor for the latest photo date; an empty group reports it, and RemovePhoto restarts its
        /// rescan from it.
        /// </summary>
        private DateTime date = new DateTime(1904, 1, 1);

        /// <summary>
        /// A null name sets UsesDefaultName and takes the type's DefaultName; a given name, even
        /// one equal to the default text, leaves the flag false.
        /// </summary>
        public PhotoGroup(string name) {
            if (name == null) {
                usesDefaultName = true;
                name = this.DefaultName();
            }

            this.DisplayName = name;
        }

        public Int64 TotalSize { get { return totalSize; } }

        public DateTime Date { get { return date; } }

        protected virtual string DefaultName() {
            return "Unknown Photos Group";
        }

        /// <summary>
        /// No duplicate check here; Photo.AddToAlbum guards album adds. The date only moves forward
        /// to the newest photo date seen.
        /// </summary>
        internal virtual void AddPhoto(Photo photo) {
            PhotoItems.Add(photo);

            totalSize += photo.Size;

            if (date < photo.Date) {
                date = photo.Date;
            }
        }

        /// <summary>
        /// The latest date is rescanned only when the removed photo held it. Example: dates d1 &lt;
        /// d2; removing d2 leaves d1, removing d1 keeps d2, removing the last photo resets to the
        /// floor.
        /// </summary>
        internal virtual bool RemovePhoto(Photo photo) {
            Boolean removed = PhotoItems.Remove(photo);

            if (removed) {
                totalSize -= photo.Size;
                if (date == photo.Date) {
                    DateTime latestDate = new DateTime(1904, 1, 1);
                    for (int i = 0; i < PhotoItems.Count; i++) {
                        if (latestDate < PhotoItems[i].Date) {
                            latestDate = PhotoItems[i].Date;
                        }
                    }
                    date = latestDate;
                }
            }

            return removed;
        }

        private void UpdateSize(Photo photo, Int64 newSize, Int64 oldSize) {
            totalSize += newSize - oldSize;
        }

        /// <summary>
        /// Returns the first match in insertion order, or null when none matches.
        /// </summary>
        public virtual Photo Find(Predicate<Photo> match) {
            return PhotoItems.Find(match);
        }

        public virtual List<Photo> FindAll(Predicate<Photo> match) {
            return PhotoItems.FindAll(match);
        }

        /// <summary>
        /// Walks Parent links upward until a PhotoLibrary2 is found, returning null if the chain
        /// ends first.
        /// </summary>
        internal virtual PhotoLibrary2 GetLibrary() {
            PhotoLibrary2 library;
            PhotoGroup group = this;
            for (; (library = group as PhotoLibrary2) == null && group != null; group = group.Parent) { }
            return library;
        }
    }
}
