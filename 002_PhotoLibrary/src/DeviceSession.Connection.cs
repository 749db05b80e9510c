using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        /// <summary>
        /// Starts the lockdown session that a gated device call runs in: connect, pair when the
        /// device does not know this host yet, validate the pairing, start the session. True when
        /// the session is open, also when it already was; on a failure the connection is closed
        /// again. Each caller that got true ends the session with RefreshStateCore; services
        /// started inside it stay usable after.
        /// </summary>
        internal bool IsDeviceReadyCore()
        {
            if (isSessionStarted)
                return true;

            DeviceHandle handle = ActiveHandle;
            if (!handle.IsOpen || AMDeviceConnect(handle) != 0)
                return false;

            // AMDevicePair makes the device ask its user to trust this host; it fails until the
            // user has answered.
            if ((AMDeviceIsPaired(handle) || AMDevicePair(handle) == 0)
                && AMDeviceValidatePairing(handle) == 0
                && AMDeviceStartSession(handle) == 0)
            {
                isSessionStarted = true;
                return true;
            }

            AMDeviceDisconnect(handle);
            return false;
        }

        /// <summary>
        /// Ends what IsDeviceReadyCore started: the session, when one is open, and the connection.
        /// A connection made without a session (DeviceNameDirect) is closed as well.
        /// </summary>
        internal void RefreshStateCore()
        {
            DeviceHandle handle = ActiveHandle;
            if (handle.IsOpen)
            {
                if (isSessionStarted)
                    AMDeviceStopSession(handle);
                AMDeviceDisconnect(handle);
            }
            isSessionStarted = false;
        }

        /// <summary>
        /// Inside a gated call the session is open already; otherwise one is started and ended
        /// again to learn whether the device accepts one.
        /// </summary>
        private bool IsSessionActive()
        {
            if (isSessionStarted)
                return true;

            bool active = IsDeviceReadyCore();
            RefreshStateCore();
            return active;
        }

        private bool HasDeviceCore()
        {
            return primaryHandle.IsOpen || secondaryHandleField.IsOpen;
        }

        public bool? IsAirTrafficSupported
        {
            get { return InvokeOnDispatcher<bool?>(IsAirTrafficSupportedCore); }
        }

        /// <summary>
        /// Air traffic came with iOS 5. Null while the device's ProductVersion cannot be read.
        /// </summary>
        private bool? IsAirTrafficSupportedCore()
        {
            Version version;
            if (!Version.TryParse(ReadProductVersion() ?? string.Empty, out version))
                return null;
            return version.Major >= 5;
        }

        /// <summary>
        /// Takes the device sync lock (see LockdownLockInThread); each true result is
        /// matched by one LockdownUnlock.
        /// </summary>
        public bool LockdownLock()
        {
            return InvokeOnDispatcher<bool>(LockdownLockInThread);
        }

        /// <summary>
        /// Target of Detach. The slot that holds the handle is emptied, and the notification
        /// connection and the AFC sessions cached over that link (persistent for the primary,
        /// transient for the secondary) are closed with it. When no link is left the session ends:
        /// its AFC sessions are closed, Closed is raised and the operations thread stops, and
        /// every later call returns without running.
        /// </summary>
        private void DetachHandle(DeviceHandle handle)
        {
            IntPtr value = handle.DangerousGetHandle();
            if (primaryHandle.DangerousGetHandle() == value)
            {
                primaryHandle = new DeviceHandle();
                primaryNotifications = null;
                foreach (string name in new List<string>(persistentSessions.Keys))
                    RemoveFromPersistentCache(name);
            }
            else if (secondaryHandleField.DangerousGetHandle() == value)
            {
                secondaryHandleField = new DeviceHandle();
                secondaryNotifications = null;
                foreach (string name in new List<string>(transientSessions.Keys))
                    RemoveFromTransientCache(name);
            }
            else
            {
                return;
            }
            ComputeHashCode();

            if (!HasDeviceCore())
            {
                List<string> names = new List<string>(persistentSessions.Keys);
                names.AddRange(transientSessions.Keys);
                foreach (string name in names)
                    CloseSessionCore(name);
                isDisposed = true;
                OnClosed();
                operationsDispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// For the device notifications that tell of a change. What the session keeps of the
        /// device's changing state is its installed-app map (the lockdown values stay cached, see
        /// the property readers), so that map is compared with the device again.
        /// </summary>
        private void RefreshDeviceInfo()
        {
            RefreshApplicationsCache();
        }

        /// <summary>
        /// The device asks to end the sync: the sync lock is released whatever its count, which
        /// removes the lock files and posts SyncDidFinish.
        /// </summary>
        private void OnSyncCancelRequested()
        {
            if (syncLockCount > 0)
            {
                syncLockCount = 1;
                LockdownUnlockInThread();
            }
        }

        /// <summary>
        /// The device asks to pause the sync: the lock files stay open but are unlocked until it
        /// asks to resume.
        /// </summary>
        private void OnSyncSuspendRequested()
        {
            if (syncLockFile != null && altLockFile != null)
            {
                syncLockFile.Unlock();
                altLockFile.Unlock();
            }
        }

        private void OnSyncResumeRequested()
        {
            if (syncLockFile != null && altLockFile != null)
            {
                syncLockFile.Lock(true);
                altLockFile.Lock(true);
            }
        }
    }
}
