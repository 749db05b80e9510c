/*
 * Manages the shared device session's sync lock, its cache of installed user apps with the install
 * and uninstall events raised from that cache, the progress notifier, air traffic start and image
 * mounting. Each public method passes an InThread worker to InvokeOnDispatcher and returns that
 * worker's result. LockdownLockInThread and LockdownUnlockInThread share syncLockCount,
 * syncLockFile and altLockFile, and every true result from the first must be paired with one call
 * to the second. GetApplicationsInThread fills applicationMap once and hands out copies of it.
 * RefreshApplicationsCacheInThread then compares that map with a fresh device lookup to raise the
 * app events.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Threading;
using Common.Core.Logging;
using TagLib;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        #region Lock

        /// <summary>
        /// Takes the device sync lock, reference-counted in syncLockCount: only the first caller
        /// talks to the device, and later callers just bump the count. Returns true when the lock
        /// is held or was already held; each true result must be matched by one
        /// LockdownUnlockInThread call.
        /// </summary>
        bool LockdownLockInThread()
        {
            // Holds this call's result; syncLockCount is incremented only when it ends true, so
            // failed calls need no matching unlock.
            bool locked;
            // Only the first holder does the device handshake and file locking; nested callers
            // skip straight to the counter.
            if (syncLockCount == 0)
            {
                try
                {
                    // A null notification connection means nothing is posted or locked, and the
                    // call returns false.
                    ConnectionEvents lockdown_connection = GetNotificationConnection();
                    if (lockdown_connection != null)
                    {
                        // The cancel, suspend and resume requests are registered before
                        // SyncWillStart is posted, so the connection observes them for as long as
                        // the lock is held.
                        lockdown_connection.ObserveNotification(
                            ConnectionEvents.DeviceNotification.SyncCancelRequest);

                        lockdown_connection.ObserveNotification(
                            ConnectionEvents.DeviceNotification.SyncSuspendRequest);

                        lockdown_connection.ObserveNotification(
                            ConnectionEvents.DeviceNotification.SyncResumeRequest);

                        // SyncWillStart must be accepted before any lock file is touched; if
                        // posting fails, locked stays false and nothing else is sent.
                        locked = lockdown_connection.PostNotification(
                            ConnectionEvents.SyncNotification.SyncWillStart);
                        if (locked)
                        {
                            // The result of the lock request is not checked; only SyncWillStart
                            // and the lock files decide the outcome.
                            lockdown_connection.PostNotification(
                                ConnectionEvents.SyncNotification.SyncLockRequest);
                            
                            const string SyncLockAfcServiceName = "com.apple.afc";
                            // An existing file session for the service is reused, and a new one is
                            // opened only when none is cached.
                            HouseArrestClient sync_lock_afc_client = GetCachedSession(SyncLockAfcServiceName)
                                ?? OpenSessionCore(SyncLockAfcServiceName);

                            if (sync_lock_afc_client != null)
                            {
                                const string SyncLockFilePath = "/com.apple.itunes.lock_sync";
                                const string AltLockFilePath = "/iTunes_Control/iTunes/iTunesLock";

                                // FileMode.Create with FileShare.None creates the lock file if it
                                // is absent; Lock(true) then takes the exclusive lock on it. A
                                // null handle or a failed lock leaves locked false.
                                AfcFileStream sync_lock_afc_file_handle = sync_lock_afc_client.OpenFile(SyncLockFilePath, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, FileMode.Create);
                                // For example, a non-null handle whose Lock(true) returns false
                                // gives locked false, and the else-if below closes that handle.
                                locked = sync_lock_afc_file_handle != null && sync_lock_afc_file_handle.Lock(true);
                                if (locked)
                                {
                                    // The second lock file is tried only after the first is
                                    // locked. If this one fails, the first is unlocked and both
                                    // are closed, since LockdownUnlockInThread never sees them.
                                    AfcFileStream alt_lock_afc_file_handle = sync_lock_afc_client.OpenFile(AltLockFilePath, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, FileMode.Create);
                                    locked = alt_lock_afc_file_handle != null && alt_lock_afc_file_handle.Lock(true);
                                    if (locked)
                                    {
                                        // Both handles are kept in fields so that
                                        // LockdownUnlockInThread can unlock, close and remove
                                        // these same files later.
                                        syncLockFile = sync_lock_afc_file_handle;
                                        altLockFile = alt_lock_afc_file_handle;
                                    }
                                    else
                                    {
                                        if (alt_lock_afc_file_handle != null)
                                            sync_lock_afc_client.CloseFile(alt_lock_afc_file_handle);
                                        sync_lock_afc_file_handle.Unlock();
                                        sync_lock_afc_client.CloseFile(sync_lock_afc_file_handle);
                                    }
                                }
                                else if (sync_lock_afc_file_handle != null)
                                {
                                    // The first file was opened but not locked, so it is closed
                                    // here and nothing stays held.
                                    sync_lock_afc_client.CloseFile(sync_lock_afc_file_handle);
                                }
                            }
                            else
                            {
                                // No file session, so no lock file is locked.
                                locked = false;
                            }

                            // SyncDidStart is posted whenever SyncWillStart was accepted, even if
                            // the AFC session or a lock failed, and its result does not change locked.
                            lockdown_connection.PostNotification(
                                ConnectionEvents.SyncNotification.SyncDidStart);
                        }
                    }
                    else
                    {
                        locked = false;
                    }
                }
                catch
                {
                    // Any exception during the handshake or file locking makes the call fail, and
                    // syncLockCount is left unchanged.
                    locked = false;
                }
            }
            else
            {
                // A nested request always succeeds without touching the device; for example, a
                // count of 2 becomes 3 below.
                locked = true;
            }
            if (locked)
            {
                // The count records how many successful lock calls are still waiting for their
                // unlock.
                syncLockCount++;
            }
            return locked;
        }

        #endregion 

        #region Unlock

        /// <summary>
        /// Marshals the unlock onto the dispatcher; unlike GetApplications, nothing is returned to
        /// the caller.
        /// </summary>
        public void LockdownUnlock()
        {
            InvokeOnDispatcher(new Common.Core.Action(LockdownUnlockInThread));
        }

        /// <summary>
        /// Undoes one successful LockdownLockInThread, and only the last release does the teardown.
        /// </summary>
        public void LockdownUnlockInThread()
        {
            // An unlock made with no lock held is ignored, so the count never goes below zero.
            if (syncLockCount > 0)
            {
                syncLockCount--;
                // For example, a count of 2 drops to 1 and nothing else happens; a count of 1
                // drops to 0 and the files and notifications are released.
                if (syncLockCount == 0)
                {
                    // Exceptions are swallowed, and the count has already been decremented, so a
                    // failed release still frees the counter.
                    try
                    {
                        ConnectionEvents lockdown_connection;
                        // The files are released only when both handles exist and neither is
                        // closed.
                        if (syncLockFile != null && altLockFile != null)
                        {
                            if (!syncLockFile.IsClosed
                                && !altLockFile.IsClosed)
                            {
                                // Both exclusive locks are released before the handles are closed.
                                syncLockFile.Unlock();
                                altLockFile.Unlock();
                                const string SyncLockAfcServiceName = "com.apple.afc";

                                // Only an already cached file session is used here; no new session
                                // is opened for the release.
                                HouseArrestClient sync_lock_afc_client = GetCachedSession(SyncLockAfcServiceName);
                                if (sync_lock_afc_client != null)
                                {
                                    sync_lock_afc_client.CloseFile(syncLockFile);
                                    // Removing the lock files after closing them keeps a later
                                    // LockdownLockInThread from finding stale files.
                                    sync_lock_afc_client.RemovePath(syncLockFile.Path);
                                    sync_lock_afc_client.CloseFile(altLockFile);
                                    sync_lock_afc_client.RemovePath(altLockFile.Path);
                                }


                                // Both fields are cleared whenever the handles were open,
                                // including when no cached session was found to close them.
                                syncLockFile = null;
                                altLockFile = null;
                            }
                        }
                        
                        // SyncDidFinish is posted whenever the count reaches zero, even if no lock
                        // files were held.
                        lockdown_connection = GetNotificationConnection();
                        if (lockdown_connection != null)
                        {
                            lockdown_connection.PostNotification(
                                ConnectionEvents.SyncNotification.SyncDidFinish);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        #region Applications

        #region ApplicationInstalledEvent

        /// <summary>
        /// This event is stored in applicationInstalledHandler, and OnApplicationInstalled invokes it
        /// synchronously on the calling thread.
        /// </summary>
        public event Common.Core.Action ApplicationInstalled
        {
            // Subscribers are added to and removed from applicationInstalledHandler.
            add
            {
                applicationInstalledHandler += value;
            }
            remove
            {
                applicationInstalledHandler -= value;
            }
        }

        void OnApplicationInstalled()
        {
            // The delegate is copied to a local first, so a concurrent unsubscribe between the
            // null check and the call cannot leave a null delegate to invoke.
            Common.Core.Action handler = applicationInstalledHandler;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion 

        #region ApplicationUninstalledEvent

        /// <summary>
        /// Stored in applicationUninstalledHandler; RefreshApplicationsCacheInThread raises it once
        /// for each removed app, after starting the background uninstall handler.
        /// </summary>
        public event Common.Core.Action ApplicationUninstalled
        {
            add
            {
                applicationUninstalledHandler += value;
            }
            remove
            {
                applicationUninstalledHandler -= value;
            }
        }

        void OnApplicationUninstalled()
        {
            // The handler is copied to a local so the null check and the call use the same
            // delegate.
            Common.Core.Action handler = applicationUninstalledHandler;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion 

        #region ClosedEvent

        /// <summary>
        /// Subscribers are kept in closedHandler, which OnClosed invokes synchronously.
        /// </summary>
        public event Common.Core.Action Closed
        {
            add
            {
                closedHandler += value;
            }
            remove
            {
                closedHandler -= value;
            }
        }

        void OnClosed()
        {
            // The handler is read into a local so that the null check and the call see the same
            // value.
            Common.Core.Action handler = closedHandler;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion 

        /// <summary>
        /// Marshals the lookup onto the dispatcher and returns a copy of the app map keyed by
        /// bundle id, or null when no map could be loaded.
        /// </summary>
        public Dictionary<string, MobileDevice> GetApplications()
        {
            return InvokeOnDispatcher<Dictionary<string, MobileDevice>>(GetApplicationsInThread);
        }

        Dictionary<string, MobileDevice> GetApplicationsInThread()
        {
            // The map is built only once; after a successful load, later calls return copies of
            // the cached map, and RefreshApplicationsCacheInThread keeps it up to date.
            if (applicationMap == null)
            {
                // App install, uninstall and list-change notifications are registered each time a
                // load is tried while the map is still null.
                ConnectionEvents lockdown_connection = GetNotificationConnection();
                if (lockdown_connection != null)
                {
                    lockdown_connection.ObserveNotification(
                        ConnectionEvents.DeviceNotification.ApplicationInstalled);
                    lockdown_connection.ObserveNotification(
                        ConnectionEvents.DeviceNotification.ApplicationUninstalled);
                    lockdown_connection.ObserveNotification(
                        ConnectionEvents.DeviceNotification.ApplicationListChanged);
                }

                // When the device is not ready, the map stays null, the method returns null, and a
                // later call tries again.
                if (IsDeviceReadyCore())
                {
                    DeviceHandle ptrDevice = ActiveHandle;
                    // The lookup options ask the device only for apps whose ApplicationType is
                    // User.
                    IntPtr ptrBundleIds = CoreFoundationNative.CreateCFDictionary(new Dictionary<object, object>()
                    {
                        {
                            "ApplicationType",
                            "User"
                        }
                    });

                    IntPtr ptrResult;
                    // Zero is the success code. On failure applicationMap stays null, so the
                    // next call tries the lookup again.
                    if (AMDeviceLookupApplications(ptrDevice, ptrBundleIds, out ptrResult) == 0)
                    {
                        Dictionary<string, object> mapResult = CoreFoundationNative.ConvertCFDictionaryToStringKeyed(ptrResult, true);
                        if (mapResult != null)
                        {
                            // Capacity is the count of returned entries; entries that fail
                            // conversion are skipped, so the map may hold fewer.
                            applicationMap = new Dictionary<string, MobileDevice>(mapResult.Count);
                            foreach (var vp in mapResult)
                            {
                                Dictionary<object, object> mapProperties = vp.Value as Dictionary<object, object>;
                                // For example, if three entries are returned and one has no
                                // ApplicationType, only the two User apps are stored.
                                MobileDevice ai = AMDeviceApplicationInfoCreate(vp.Key, mapProperties);
                                if (MobileDevice.IsNotEqual(ai, null))
                                {
                                    applicationMap[vp.Key] = ai;
                                }
                            }
                        }
                    }
                    // The session state is refreshed after every lookup attempt, whether it
                    // succeeded or failed.
                    RefreshStateCore();
                }
            }

            if (applicationMap != null)
            {
                // Callers get a shallow copy of the map, so adding or removing keys does not
                // change the cache, though the MobileDevice values are shared.
                return new Dictionary<string, MobileDevice>(applicationMap);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a MobileDevice from one lookup entry, or returns null when the properties are
        /// missing, ApplicationType is absent or empty, or the type is anything other than User.
        /// </summary>
        MobileDevice AMDeviceApplicationInfoCreate(string strBundleId, Dictionary<object, object> mapInfo)
        {
            if (mapInfo != null)
            {
                object objApplicationType;
                if (mapInfo.TryGetValue("ApplicationType", out objApplicationType))
                {
                    string strApplicationType;
                    // The type must be a non-empty string; a value that is not a string gives null
                    // through the as cast and is rejected.
                    if (string.IsNullOrEmpty(strApplicationType = objApplicationType as string) == false)
                    {
                        if (strApplicationType == "User")
                        {
                            object objExecutable;
                            string strExecutable;
                            // A missing, non-string or empty executable name becomes null.
                            if (mapInfo.TryGetValue("CFBundleExecutable", out objExecutable) == false
                                || string.IsNullOrEmpty(strExecutable = objExecutable as string))
                            {
                                strExecutable = null;
                            }

                            object objName;
                            string strDisplayName;
                            // The display name falls back in order from CFBundleDisplayName to
                            // CFBundleName, then the executable, then the bundle id.
                            if (mapInfo.TryGetValue("CFBundleDisplayName", out objName) == false
                                || string.IsNullOrEmpty(strDisplayName = objName as string))
                            {
                                if (mapInfo.TryGetValue("CFBundleName", out objName) == false || string.IsNullOrEmpty(strDisplayName = objName as string))
                                {
                                    // For example, with both names empty and CFBundleExecutable
                                    // set to Foo, the title is Foo; with no executable either, the
                                    // title is the bundle id.
                                    if (strExecutable != null)
                                    {
                                        strDisplayName = strExecutable;
                                    }
                                    else
                                    {
                                        strDisplayName = strBundleId;
                                    }
                                }
                            }

                            object objContainer;
                            string strContainer;
                            // A missing, non-string or empty container becomes null.
                            if (mapInfo.TryGetValue("Container", out objContainer) == false
                                || string.IsNullOrEmpty(strContainer = objContainer as string))
                            {
                                strContainer = null;
                            }


                            object objPath;
                            string strPath;
                            // The Path value is handled the same way and becomes null when it is
                            // missing or empty.
                            if (mapInfo.TryGetValue("Path", out objPath) == false
                                || string.IsNullOrEmpty(strPath = objPath as string))
                            {
                                strPath = null;
                            }

                            object objCFBundleIconFiles;
                            object[] arrCFBundleIconFiles;
                            string[] arrIconName;
                            // Icon names are read only when the value is an object array; any
                            // other type, or a missing key, gives null instead of an empty array.
                            if (mapInfo.TryGetValue("CFBundleIconFiles", out objCFBundleIconFiles) == false
                                || (arrCFBundleIconFiles = objCFBundleIconFiles as object[]) == null)
                            {
                                arrIconName = null;
                            }
                            else
                            {
                                List<string> lIconName = new List<string>(arrCFBundleIconFiles.Length);
                                for (int i = 0; i < arrCFBundleIconFiles.Length; i++)
                                {
                                    string strIconFile;
                                    // Null, empty and non-string items are dropped, so an array of
                                    // two names and one empty string gives a two-item array.
                                    if (string.IsNullOrEmpty(strIconFile = arrCFBundleIconFiles[i] as string) == false)
                                    {
                                        lIconName.Add(strIconFile);
                                    }
                                }
                                arrIconName = lIconName.ToArray();
                            }

                            // The values are stored under these properties: display name as Title,
                            // container as Artist, path as Album, executable as Genre, and icon
                            // files as Tags.
                            return new MobileDevice(
                                this,
                                strBundleId)
                            {
                                Title = strDisplayName,
                                Artist = strContainer,
                                Album = strPath,
                                Genre = strExecutable,
                                Tags = arrIconName
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Marshals the single-app lookup onto the dispatcher.
        /// </summary>
        public MobileDevice GetApplication(string strBundleId)
        {
            return InvokeOnDispatcher<MobileDevice, string>(GetApplicationInThread, strBundleId);
        }

        MobileDevice GetApplicationInThread(string strBundleId)
        {
            // A null or empty bundle id returns null without loading the app map.
            if (string.IsNullOrEmpty(strBundleId) == false)
            {
                // This loads the map on first use and returns a copy, so the lookup reads a
                // snapshot.
                Dictionary<string, MobileDevice> mapApplications = GetApplicationsInThread();
                MobileDevice ai;
                if (mapApplications != null && mapApplications.TryGetValue(strBundleId, out ai))
                {
                    return ai;
                }
            }
            return null;
        }

        /// <summary>
        /// Marshals the cache refresh onto the dispatcher and returns its success flag.
        /// </summary>
        bool RefreshApplicationsCache()
        {
            return InvokeOnDispatcher<bool>(RefreshApplicationsCacheInThread);
        }

        bool RefreshApplicationsCacheInThread()
        {
            // With no map loaded yet, the else branch does a first full load and raises no install
            // or uninstall events.
            if (applicationMap != null)
            {
                bool bResult = false;
                // If the device is not ready, the map is left as it is and the result is false.
                if (IsDeviceReadyCore())
                {
                    DeviceHandle ptrDevice = ActiveHandle;
                    IntPtr ptrBundleIds = CoreFoundationNative.CreateCFDictionary(new Dictionary<object, object>()
                    {
                        {
                            "ApplicationType",
                            "User"
                        }
                    });

                    IntPtr ptrResult;
                    if (AMDeviceLookupApplications(ptrDevice, ptrBundleIds, out ptrResult) == 0)
                    {
                        Dictionary<string, object> mapResult = CoreFoundationNative.ConvertCFDictionaryToStringKeyed(ptrResult, true);
                        if (mapResult != null)
                        {
                            // First pass: apps in the cache that are missing from the new lookup
                            // count as uninstalled.
                            foreach (KeyValuePair<string, MobileDevice> vp in applicationMap)
                            {
                                if (mapResult.ContainsKey(vp.Key) == false)
                                {
                                    // An entry whose IsFinished is already true is skipped, so
                                    // each app's uninstall is raised only while it is still
                                    // unfinished.
                                    if (vp.Value.IsFinished == false)
                                    {
                                        vp.Value.MarkPending();
                                        Logger.Log("AMDevice RefreshApplicationsInThread Found uninstalled app. BundleId: " + vp.Value.DeviceId, LogMessageLevel.Info);
                                        // The background handler thread is started before the
                                        // synchronous event is raised.
                                        OnApplicationUninstalledInThread(vp.Value);
                                        OnApplicationUninstalled();
                                    }
                                }
                            }

                            // Second pass: the map is changed only inside this loop, which
                            // iterates the lookup result and not applicationMap.
                            foreach (KeyValuePair<string, object> vp in mapResult)
                            {
                                // Bundle ids not yet in the map count as new, and so does an app
                                // that was removed and then reinstalled: its finished entry is
                                // replaced.
                                if (applicationMap.ContainsKey(vp.Key) == false || applicationMap[vp.Key].IsFinished)
                                {
                                    Dictionary<object, object> mapProperties = vp.Value as Dictionary<object, object>;
                                    MobileDevice ai = AMDeviceApplicationInfoCreate(vp.Key, mapProperties);
                                    if (MobileDevice.IsNotEqual(ai, null))
                                    {
                                        applicationMap[vp.Key] = ai;
                                        Logger.Log("AMDevice RefreshApplicationsInThread Found just installed app. BundleId: " + ai.DeviceId, LogMessageLevel.Info);
                                        OnApplicationInstalledInThread(ai);
                                        OnApplicationInstalled();
                                    }
                                }
                            }

                            // True means the lookup and conversion worked, even if no app changed.
                            bResult = true;
                        }
                    }
                    // The state is refreshed after every lookup attempt while the device is ready.
                    RefreshStateCore();
                }
                return bResult;
            }
            else
            {
                // Here the result only tells whether the first load produced a map.
                return GetApplicationsInThread() != null;
            }
        }

        /// <summary>
        /// Each handler call runs on a new background thread, so subscribers do not block the
        /// dispatcher and their order is not fixed. The handler is stored in
        /// applicationInstalledInThreadHandler and is exposed as ApplicationInstalledInThread.
        /// </summary>
        void OnApplicationInstalledInThread(MobileDevice ai)
        {
            Common.Core.Action<DeviceSession, MobileDevice> handler = applicationInstalledInThreadHandler;
            if (handler != null)
            {
                // The lambda captures this handler and this app, so later changes to the field do
                // not affect a thread that has already started.
                Thread t = new Thread(() => handler(this, ai));
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>
        /// Subscribers receive the session and the newly found app on a background thread.
        /// </summary>
        public event Common.Core.Action<DeviceSession, MobileDevice> ApplicationInstalledInThread
        {
            add
            {
                applicationInstalledInThreadHandler += value;
            }
            remove
            {
                applicationInstalledInThreadHandler -= value;
            }
        }

        /// <summary>
        /// Runs on a background thread in the same way; the handler is stored in
        /// applicationUninstalledInThreadHandler and is exposed as ApplicationUninstalledInThread.
        /// </summary>
        void OnApplicationUninstalledInThread(MobileDevice ai)
        {
            Common.Core.Action<DeviceSession, MobileDevice> handler = applicationUninstalledInThreadHandler;
            if (handler != null)
            {
                // As in the install case, each raise starts its own background thread, so the
                // process can exit without waiting for the handlers.
                Thread t = new Thread(() => handler(this, ai));
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>
        /// Subscribers receive the session and the removed app on a background thread.
        /// </summary>
        public event Common.Core.Action<DeviceSession, MobileDevice> ApplicationUninstalledInThread
        {
            add
            {
                applicationUninstalledInThreadHandler += value;
            }
            remove
            {
                applicationUninstalledInThreadHandler -= value;
            }
        }

        #endregion

        #region Notifier and monitor

        ProgressNotifier GetProgressNotifierInThread()
        {
            // The ProgressNotifier is held only through notifierReference.Target, and a new one is
            // created when Target is null. If the device is not ready or creation throws, null is
            // stored and returned, and the next call tries again.
            ProgressNotifier notifier = (ProgressNotifier)notifierReference.Target;
            if (notifier == null)
            {
                try
                {
                    if (IsDeviceReadyCore())
                    {
                        notifier = ProgressNotifier.Create(this);
                    }
                    else
                    {
                        notifier = null;
                    }
                }
                catch (Exception)
                {
                    notifier = null;
                }
                // The state is refreshed after each creation attempt, whether it succeeded, found
                // the device not ready, or threw.
                RefreshStateCore();
                notifierReference.Target = notifier;
            }
            return notifier;
        }

        /// <summary>
        /// Marshals notifier creation or reuse onto the dispatcher.
        /// </summary>
        internal ProgressNotifier GetProgressNotifier()
        {
            return InvokeOnDispatcher<ProgressNotifier>(GetProgressNotifierInThread);
        }

        /// <summary>
        /// Returns the monitor field directly, without going through the dispatcher.
        /// </summary>
        internal DeviceMonitor Monitor
        {
            get
            {
                return monitor;
            }
        }
        #endregion 

        #region AirTraffic

        /// <summary>
        /// Marshals the air traffic start onto the dispatcher.
        /// </summary>
        public bool StartAirTraffic()
        {
            return InvokeOnDispatcher<bool>(StartAirTrafficInThread);
        }

        /// <summary>
        /// Returns false without calling monitor when air traffic is not supported.
        /// </summary>
        bool StartAirTrafficInThread()
        {
            if (IsAirTrafficSupportedCore() == true)
            {
                // The monitor's own result is returned unchanged.
                return monitor.StartAirTraffic(false);
            }
            return false;
        }
        #endregion

        #region Mount

        /// <summary>
        /// Marshals the mount onto the dispatcher and passes the signature and both paths through
        /// unchanged.
        /// </summary>
        public bool MountImage(double dImageSignature, string strImagePath, string strManifestPath)
        {
            return InvokeOnDispatcher<bool, double, string, string>(MountImageInThread, dImageSignature, strImagePath, strManifestPath);
        }

        bool MountImageInThread(double dImageSignature, string strImagePath, string strManifestPath)
        {
            // A null or invalid monitor gives false without attempting the mount.
            if (Monitor == null || Monitor.IsValid == false)
            {
                return false;
            }
            else
            {
                return Monitor.MountImage(dImageSignature, strImagePath, strManifestPath);
            }
        }

        /// <summary>
        /// Runs CanActivate on the dispatcher and returns its result.
        /// </summary>
        public bool CanActivateDevice()
        {
            return InvokeOnDispatcher<bool>(CanActivate);
        }
        #endregion
    }
}
