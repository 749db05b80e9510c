using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common.Core.Logging;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        private bool FileExists(string path)
        {
            // The file is opened only to see that it is there, so it is closed again at once.
            HouseArrestClient afc = this.OpenSessionCore("com.apple.afc");
            AfcFileStream file = afc?.OpenFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
            if (file != null)
                afc.CloseFile(file);
            return file != null;
        }

        public Dictionary<object, object> ReadPropertyList2(string path)
        {
            return this.InvokeOnDispatcher<Dictionary<object, object>, string>(this.ReadPropertyList, path);
        }

        private Dictionary<object, object> ReadPropertyList(string path)
        {
            HouseArrestClient afc = this.OpenSessionCore("com.apple.afc");
            AfcFileStream stream = afc?.OpenFile(path, FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
            if (stream == null)
                return null;

            try
            {
                return CoreFoundationNative.ConvertCFPropertyListFromStream(stream) as Dictionary<object, object>;
            }
            finally
            {
                afc.CloseFile(stream);
            }
        }

        public Library LoadMusicLibrary()
        {
            return this.InvokeOnDispatcher<Library>(this.LoadMusicLibraryCore);
        }

        private Library LoadMusicLibraryCore()
        {
            Library _result = null;
            try
            {
                const string serviceName = "com.apple.afc";
                // First, check if the connection already exists (on our local list).
                HouseArrestClient afc = this.GetCachedSession(serviceName);
                bool alreadyConnected = afc != null;
                if (!alreadyConnected)
                    afc = this.OpenSessionCore(serviceName);

                if (afc != null)
                {
                    // Check if the device was already provisioned.
                    bool iTunesDBAlreadyPresent = false;
                    AfcFileStream itunesCDB = afc.OpenFile("iTunes_Control/iTunes/iTunesCDB", FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
                    // An empty compact database is handled like a missing one, so a zero-length
                    // file left by a failed earlier write falls through to the classic database or
                    // to provisioning.
                    if (itunesCDB != null && itunesCDB.GetFileSize() != 0)
                    {
                        iTunesDBAlreadyPresent = true;
                    }
                    else
                    {
                        // An empty compact database that was opened is closed before its handle
                        // is replaced, and so is an empty classic one below.
                        if (itunesCDB != null)
                            afc.CloseFile(itunesCDB);
                        itunesCDB = afc.OpenFile("iTunes_Control/iTunes/iTunesDB", FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
                        // A classic database counts only when it holds at least one byte; if it is
                        // missing or empty, a blank compact database is written in its place.
                        iTunesDBAlreadyPresent = itunesCDB != null && itunesCDB.GetFileSize() > 0;

                        if (!iTunesDBAlreadyPresent)
                        {
                            // Provision the device.
                            if (itunesCDB != null)
                                afc.CloseFile(itunesCDB);
                            itunesCDB = afc.OpenFile("iTunes_Control/iTunes/iTunesCDB", FileAccess.ReadWrite, FileShare.None, FileMode.Create);
                            try
                            {
                                // The blank database is an embedded resource named after the
                                // executing assembly, so renaming the assembly without renaming
                                // the resource stops provisioning: the stream comes back null and
                                // nothing is written.
                                using (Stream iTunesCDB = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + ".ModuleData.iTunesCDB"))
                                {
                                    if (iTunesCDB != null)
                                    {
                                        if (iTunesCDB.CanRead)
                                        {
                                            if (iTunesCDB.Length > 0)
                                            {
                                                var data = new byte[iTunesCDB.Length];
                                                // A single Read may return fewer bytes than the
                                                // buffer holds, so only the count actually read is
                                                // passed on to the device.
                                                int read = iTunesCDB.Read(data, 0, data.Length);
                                                itunesCDB.WriteBytes(data, 0, (uint)read);
                                                itunesCDB.CanFlush();
                                                iTunesDBAlreadyPresent = true;
                                            }
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    if (iTunesDBAlreadyPresent)
                    {
                        try
                        {
                            // Prepare the temporary directory.
                            if (!HouseArrestClient.IsDirectory(afc.GetFileInfo("/AirlockTemp")))
                            {
                                afc.CreateDirectory("/AirlockTemp");
                            }
                            else if (this.resetAirlockTemp)
                            {
                                afc.RemovePathRecursive("/AirlockTemp");
                                afc.CreateDirectory("/AirlockTemp");
                            }

                            this.resetAirlockTemp = false;

                            this.GetMaxArtworkIdCore();
                            _result = MediaLibraryHelper.ReadSyncDatabase(iTunesDBAlreadyPresent ? itunesCDB : null, null, this.ClientIdentifier);
                        }
                        finally
                        {
                            // The closing guard mirrors the outer one, which only runs when a
                            // database is present, so the file handle is always closed once it was
                            // read.
                            if (iTunesDBAlreadyPresent)
                            {
                                try
                                {
                                    // Make sure to close the file, or the system will have the file locked until the process exits.
                                    afc.CloseFile(itunesCDB);
                                }
                                catch { }
                            }
                        }
                    }
                }

                // A session found in the cache belongs to someone else and is left open; only a
                // session this method opened itself is closed here.
                if (!alreadyConnected)
                {
                    // Since we had to connect ourselves, disconnect now.
                    this.CloseSessionCore(serviceName);
                }
            }
            catch
            {
                _result = null;
            }

            return _result;
        }

        public PageCache OpenSyncedMusicLibrary2()
        {
            return this.InvokeOnDispatcher<PageCache>(this.LoadBooksCore);
        }

        private PageCache LoadBooksCore()
        {
            PageCache _result;
            try
            {
                const string serviceName = "com.apple.afc";
                // First, check if the connection already exists (on our local list).
                HouseArrestClient afc = this.GetCachedSession(serviceName);
                bool alreadyConnected = afc != null;
                if (!alreadyConnected)
                    afc = this.OpenSessionCore(serviceName);

                // This loads the music library through its private method on this thread, not
                // through the dispatcher wrapper, since this method itself already runs on the
                // dispatcher.
                _result = afc != null ? PurchaseSync.LoadPurchases(afc, this.LoadMusicLibraryCore()) : null;

                if (!alreadyConnected)
                {
                    // Since we had to connect ourselves, disconnect now.
                    this.CloseSessionCore(serviceName);
                }
            }
            catch
            {
                _result = null;
            }
            return _result;
        }

        public PhotoLibrary2 LoadPhotoLibrary()
        {
            return this.InvokeOnDispatcher<PhotoLibrary2>(this.LoadPhotoLibraryCore);
        }

        private PhotoLibrary2 LoadPhotoLibraryCore()
        {
            PhotoLibrary2 _result = null;
            try
            {
                const string serviceName = "com.apple.afc";
                // First, check if the connection already exists (on our local list).
                HouseArrestClient afc = this.GetCachedSession(serviceName);
                bool alreadyConnected = afc != null;
                if (!alreadyConnected)
                    afc = this.OpenSessionCore(serviceName);

                if (afc != null)
                {
                    // Get the sqlite database.
                    string fileLocation = null;
                    bool photosSQLiteWasWritten = false;
                    // The photo database is copied to a local directory because SQLite needs a
                    // real file; without that directory no copy is made and null is returned.
                    var di = this.ResolveDeviceDirectory();

                    if (di != null)
                    {
                        AfcFileStream photosSQLite;
                        if ((photosSQLite = afc.OpenFile("PhotoData/Photos.sqlite", FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
                        {
                            try
                            {
                                string directoryPath = di.FullName;
                                fileLocation = Path.Combine(directoryPath, "Photos.sqlite");
                                using (var local = File.Open(fileLocation, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                {
                                    // The copy moves in chunks of 5242880 bytes, which is 5 MiB.
                                    photosSQLiteWasWritten = photosSQLite.ImportFrom(local, 5242880, false);
                                }
                                // The shared-memory and write-ahead log files are copied only
                                // after the main database copied successfully. Failures on them
                                // are ignored, so the library may open without recent
                                // uncheckpointed changes.
                                if (photosSQLiteWasWritten)
                                {
                                    AfcFileStream photosSQLite_SHM;
                                    if ((photosSQLite_SHM = afc.OpenFile("PhotoData/Photos.sqlite-shm", FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
                                    {
                                        try
                                        {
                                            using (var local = File.Open(Path.Combine(directoryPath, "Photos.sqlite-shm"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                            {
                                                photosSQLite_SHM.ImportFrom(local, 5242880, false);
                                            }
                                        }
                                        catch { }
                                        finally
                                        {
                                            afc.CloseFile(photosSQLite_SHM);
                                        }
                                    }

                                    AfcFileStream photosSQLite_WAL;
                                    if ((photosSQLite_WAL = afc.OpenFile("PhotoData/Photos.sqlite-wal", FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
                                    {
                                        try
                                        {
                                            using (var local = File.Open(Path.Combine(directoryPath, "Photos.sqlite-wal"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                                            {
                                                photosSQLite_WAL.ImportFrom(local, 5242880, false);
                                            }
                                        }
                                        catch { }
                                        finally
                                        {
                                            afc.CloseFile(photosSQLite_WAL);
                                        }
                                    }

                                    photosSQLiteWasWritten = true;
                                }
                                else
                                    photosSQLiteWasWritten = false;
                            }
                            catch
                            {
                                // If the main copy throws, the path is cleared so the factory is
                                // never handed a partial file.
                                fileLocation = null;
                                photosSQLiteWasWritten = false;
                            }
                            finally
                            {
                                afc.CloseFile(photosSQLite);
                            }
                        }
                    }

                    if (photosSQLiteWasWritten)
                    {
                        try
                        {
                            // A missing or unparsable product version falls back to 5.0, so a bad
                            // version string never stops the library from loading.
                            var version = new Version(5, 0);
                            try
                            {
                                var versionString = this.ReadProductVersion();
                                version = versionString != null ? new Version(versionString) : new Version(5, 0);
                            }
                            catch
                            {
                            }

                            _result = PhotoLibraryFactory.CreateLibrary(photosSQLiteWasWritten ? fileLocation : null,
                                                                        version, this.ClientIdentifier);
                        }
                        finally
                        {
                            if (photosSQLiteWasWritten)
                            {
                                try
                                {
                                    // The local copies are deleted even when the factory throws.
                                    // Any delete error is ignored, so a file still held open may
                                    // stay on disk.
                                    File.Delete(fileLocation);
                                    File.Delete(fileLocation + "-shm");
                                    File.Delete(fileLocation + "-wal");
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }

                if (!alreadyConnected)
                {
                    // Since we had to connect ourselves, disconnect now.
                    this.CloseSessionCore(serviceName);
                }
            }
            catch
            {
                _result = null;
            }

            return _result;
        }

        public bool ContainsFile2(string serviceName, bool reconnect)
        {
            return this.InvokeOnDispatcher<bool, string, bool>(this.EnsureSessionCore, serviceName, reconnect);
        }

        private bool EnsureSessionCore(string serviceName, bool reconnect)
        {
            bool inPersistentCache = this.persistentSessions.ContainsKey(serviceName);
            bool inTransientCache = this.transientSessions.ContainsKey(serviceName);
            // Both caches are checked because a session is stored in the persistent cache when the
            // primary connection is up and in the transient cache otherwise.
            if (inPersistentCache | inTransientCache)
            {
                if (reconnect)
                {
                    // Must disconnect and reconnect.
                    this.CloseSessionCore(serviceName);
                    return this.OpenAndCacheSession(serviceName) != null;
                }
                else
                {
                    // With the primary connection up, a session found only in the transient cache
                    // does not count, so a fresh session is opened and stored in the persistent
                    // cache.
                    if (inPersistentCache || !this.IsPrimaryConnected)
                        return true;
                    else
                    {
                        return this.OpenAndCacheSession(serviceName) != null;
                    }
                }
            }
            else
            {
                return this.OpenAndCacheSession(serviceName) != null;
            }
        }

        /// <summary>
        /// Creates a session and stores it in the cache that matches the current primary-connection
        /// state. Returns null when the device is not ready or creation fails, and always refreshes
        /// state afterwards.
        /// </summary>
        private HouseArrestClient OpenAndCacheSession(string serviceName)
        {
            try
            {
                if (this.IsDeviceReadyCore())
                {
                    HouseArrestClient _result = HouseArrestClient.Create(this, serviceName);
                    if (_result != null)
                    {
                        if (this.IsPrimaryConnected)
                        {
                            this.persistentSessions[serviceName] = _result;
                            return _result;
                        }

                        this.transientSessions[serviceName] = _result;
                        return _result;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.RefreshStateCore();
            }

            return null;
        }

        public HouseArrestClient GetSession(string serviceName)
        {
            return this.InvokeOnDispatcher<HouseArrestClient, string>(this.GetCachedSession, serviceName);
        }

        private HouseArrestClient GetCachedSession(string serviceName)
        {
            // The transient cache is looked at only while the primary connection is down; a
            // persistent entry always wins.
            if (!this.persistentSessions.TryGetValue(serviceName, out HouseArrestClient session) &&
                (this.IsPrimaryConnected ||
                    !this.transientSessions.TryGetValue(serviceName, out session)))
                session = null;

            return session;
        }

        private HouseArrestClient GetPersistentSession(string serviceName)
        {
            if (!this.persistentSessions.TryGetValue(serviceName, out var session))
                session = null;

            return session;
        }

        private HouseArrestClient GetTransientSession(string serviceName)
        {
            if (!this.transientSessions.TryGetValue(serviceName, out var session))
                session = null;

            return session;
        }

        public HouseArrestClient OpenSession(string serviceName)
        {
            return this.InvokeOnDispatcher<HouseArrestClient, string>(this.OpenSessionCore, serviceName);
        }

        private HouseArrestClient OpenSessionCore(string serviceName)
        {
            // The cached session is reused only while its connection is valid; a stale one is
            // closed and replaced before any caller sees it.
            HouseArrestClient _result = this.GetCachedSession(serviceName);
            if (_result == null)
            {
                // First check if we can create the connection.
                if (this.EnsureSessionCore(serviceName, false))
                {
                    // We succeeded.
                    _result = this.GetCachedSession(serviceName);
                }
            }
            else if (!_result.IsConnectionValid())
            {
                this.CloseSessionCore(_result);

                // The connection must have been lost, try to reconnect.
                if (this.EnsureSessionCore(serviceName, false))
                {
                    // We succeeded.
                    _result = this.GetCachedSession(serviceName);
                }
                else
                    _result = null;
            }

            return _result;
        }

        public void CloseSession(string serviceName)
        {
            this.InvokeOnDispatcher<string>(this.CloseSessionCore, serviceName);
        }

        private void CloseSessionCore(string serviceName)
        {
            // Both caches are cleared so that a session left over from the other connection state
            // is closed as well.
            this.RemoveFromTransientCache(serviceName);
            this.RemoveFromPersistentCache(serviceName);
        }

        private void RemoveFromPersistentCache(string serviceName)
        {
            if (this.GetPersistentSession(serviceName) is HouseArrestClient session)
                session.Close();

            this.persistentSessions.Remove(serviceName);
        }

        private void RemoveFromTransientCache(string serviceName)
        {
            if (this.GetTransientSession(serviceName) is HouseArrestClient session)
                session.Close();

            this.transientSessions.Remove(serviceName);
        }

        public void CloseSession(HouseArrestClient session)
        {
            this.InvokeOnDispatcher<HouseArrestClient>(this.CloseSessionCore, session);
        }

        /// <summary>
        /// The session is closed even when it is in neither cache. The cache entry is then removed
        /// by the session's bundle id, so this relies on the cache key equalling that id.
        /// </summary>
        private void CloseSessionCore(HouseArrestClient session)
        {
            session.Close();

            if (this.persistentSessions.ContainsValue(session))
            {
                this.persistentSessions.Remove(session.BundleId);
            }
            else if (this.transientSessions.ContainsValue(session))
            {
                this.transientSessions.Remove(session.BundleId);
            }
        }

        private ConnectionEvents GetNotificationConnection()
        {
            ConnectionEvents _result;
            // Mirrors the session lookup: the primary connection's client wins, and the secondary
            // one is used only while the primary connection is down. When none applies, a new one is
            // created.
            if ((_result = this.primaryNotifications) == null &&
                (this.IsPrimaryConnected ||
                    (_result = this.secondaryNotifications) == null))
            {
                // Open a connection to retrieve the notifications through the Notification Proxy.
                try
                {
                    if (this.IsDeviceReadyCore())
                    {
                        var events = ConnectionEvents.Create(this);
                        if (events != null)
                        {
                            // Register notifications.
                            events.NotificationReceived += this.OnDeviceNotification;

                            if (this.IsPrimaryConnected)
                                this.primaryNotifications = events;
                            else
                                this.secondaryNotifications = events;

                            return events;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    this.RefreshStateCore();
                }

                return null;
            }
            return _result;
        }

        private void OnDeviceNotification(ConnectionEvents.DeviceNotification notification)
        {
            Logger.Log("AMDevice OnNotificationProxyNotificationReceived. Notification = " + notification, LogMessageLevel.Debug);

            // Notifications not listed here are logged and otherwise ignored.
            switch (notification)
            {
                case ConnectionEvents.DeviceNotification.SyncWillStart:
                case ConnectionEvents.DeviceNotification.SyncDidStart:
                case ConnectionEvents.DeviceNotification.SyncDidFinish:
                case ConnectionEvents.DeviceNotification.SyncLockRequest:
                case ConnectionEvents.DeviceNotification.PhoneNumberChanged:
                case ConnectionEvents.DeviceNotification.DeviceNameChanged:
                case ConnectionEvents.DeviceNotification.TimeZoneChanged:
                case ConnectionEvents.DeviceNotification.TrustedHostAttached:
                case ConnectionEvents.DeviceNotification.HostDetached:
                case ConnectionEvents.DeviceNotification.HostAttached:
                case ConnectionEvents.DeviceNotification.RegistrationFailed:
                case ConnectionEvents.DeviceNotification.ActivationState:
                case ConnectionEvents.DeviceNotification.BrickState:
                case ConnectionEvents.DeviceNotification.DiskUsageChanged:
                case ConnectionEvents.DeviceNotification.DataSyncDomainChanged:
                case ConnectionEvents.DeviceNotification.BackupDomainChanged:
                case ConnectionEvents.DeviceNotification.ApplicationInstalled:
                case ConnectionEvents.DeviceNotification.ApplicationUninstalled:
                case ConnectionEvents.DeviceNotification.DeveloperImageMounted:
                case ConnectionEvents.DeviceNotification.AddressBookPreferenceChanged:
                case ConnectionEvents.DeviceNotification.LanguageChanged:
                case ConnectionEvents.DeviceNotification.ApplicationListChanged:
                    this.RefreshDeviceInfo();
                    break;
                case ConnectionEvents.DeviceNotification.SyncCancelRequest:
                    this.OnSyncCancelRequested();
                    break;
                case ConnectionEvents.DeviceNotification.SyncSuspendRequest:
                    this.OnSyncSuspendRequested();
                    break;
                case ConnectionEvents.DeviceNotification.SyncResumeRequest:
                    this.OnSyncResumeRequested();
                    break;
            }
        }

        public bool IsDeviceAvailable => this.InvokeOnDispatcher<bool>(this.IsSyncLockHeld);

        public bool HasDevice()
        {
            return this.InvokeOnDispatcher<bool>(this.HasDeviceCore);
        }
    }
}
