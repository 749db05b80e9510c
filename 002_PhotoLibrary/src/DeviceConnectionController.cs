/*
 * Subscribes to native device notifications and turns each one into a static .NET event.
 * StartDeviceDiscovery registers the static callback and stores the returned notification handle
 * in the shared SyncState, and StopDeviceDiscovery unsubscribes with that handle. Native code then
 * calls the callback, which maps the notification type to DeviceConnected, DeviceDisconnected or
 * StatusChanged and wraps the raw pointer in a new DeviceHandle each time. Starting, stopping and
 * dispatching all take the lock on syncState, so event handlers run while it is held.
 */
using System;
using System.Runtime.InteropServices;
using Common.Core.Logging;

namespace PhotoLibrary
{
    public sealed class DeviceConnectionController
    {
        /// <summary>
        /// Serves as the lock object and records the active subscription. A second start returns
        /// early while IsDiscovering is true, so this class keeps at most one native subscription
        /// at a time.
        /// </summary>
        private static SyncState syncState = new SyncState();

        /// <summary>
        /// The static readonly field keeps the delegate reachable for as long as native code holds
        /// the function pointer made from it. If the delegate were collected, native code would
        /// call into freed memory.
        /// </summary>
        private static readonly NotificationCallback callback = (ref NotificationCallbackInfo callbackInfo, uint cookie) =>
            {
                lock (syncState)
                {
                    Logger.DebugLog(String.Format("DeviceConnectionController OnAMDeviceNotificationReceived type = {0}, handle = {1}", callbackInfo.Type, callbackInfo.DeviceHandle));
                    // Exceptions thrown by event handlers are caught and logged here, so none of
                    // them escapes back into the native caller.
                    try
                    {
                        // Only types 1, 2 and 4 raise events. Unknown (3) and any other value are
                        // logged above and otherwise ignored.
                        switch (callbackInfo.Type)
                        {
                            case NotificationType.Connected:
                                // Each notification gets its own DeviceHandle, which retains the
                                // device. Whoever keeps the handle must dispose it to release that
                                // reference.
                                OnDeviceConnected(new DeviceHandle(callbackInfo.DeviceHandle), cookie);
                                break;
                            case NotificationType.Disconnected:
                                OnDeviceDisconnected(new DeviceHandle(callbackInfo.DeviceHandle), cookie);
                                break;
                            case NotificationType.Notified:
                                OnStatusChanged(new DeviceHandle(callbackInfo.DeviceHandle), cookie);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.DebugLog(String.Format("DeviceConnectionController OnAMDeviceNotificationReceived type = {0}, handle = {1}, Exception = {2}", callbackInfo.Type, callbackInfo.DeviceHandle, ex));
                    }
                }
            };

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSetLogLevel(int logLevel);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDSetLogLevel(long logLevel);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceNotificationSubscribe(
            NotificationCallback callback,
            uint cookie,
            uint flag1,
            uint flag2,
            out IntPtr notification);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceNotificationUnsubscribe(IntPtr notification);

        public static void StartDeviceDiscovery()
        {
            lock (syncState)
            {
                if (syncState.IsDiscovering)
                    return;

                IntPtr notification;
                // Passes cookie 0, so every notification from this subscription reaches the
                // handlers with cookie 0. Any nonzero return counts as failure and leaves the
                // state untouched.
                if (AMDeviceNotificationSubscribe(callback, 0, 0, 3145, out notification) != 0)
                {
                    throw new ApplicationException("Can't subscribe for AMDevices discovery");
                }
                syncState.IsDiscovering = true;
                syncState.NotificationHandle = notification;

                // Runs after the state is recorded, still under the lock, once for each start that
                // actually subscribes.
                DeviceMonitor.Initialize();
            }
        }

        public static void StopDeviceDiscovery()
        {
            lock (syncState)
            {
                if (!syncState.IsDiscovering)
                {
                    return;
                }

                // On a nonzero result the method returns with IsDiscovering still true and the
                // handle kept, so a later call can try to unsubscribe again.
                if (AMDeviceNotificationUnsubscribe(syncState.NotificationHandle) != 0)
                {
                    return;
                }

                // Clearing both fields lets the next StartDeviceDiscovery subscribe afresh.
                syncState.IsDiscovering = false;
                syncState.NotificationHandle = IntPtr.Zero;
            }
        }

        #region Events

        public static event Common.Core.Action<DeviceHandle, uint> StatusChanged;

        public static event System.Action<DeviceNotificationEventArgs> DeviceConnected;

        public static event System.Action<DeviceNotificationEventArgs> DeviceDisconnected;

        private static void OnDeviceConnected(DeviceHandle deviceHandle, uint cookie)
        {
            // Copying the event to a local before the null check stops a handler removed on
            // another thread, between the check and the call, from causing a
            // NullReferenceException.
            System.Action<DeviceNotificationEventArgs> deviceConnectedEvent = DeviceConnected;
            if (deviceConnectedEvent != null)
                deviceConnectedEvent(new DeviceNotificationEventArgs(deviceHandle, cookie));
        }

        private static void OnDeviceDisconnected(DeviceHandle deviceHandle, uint cookie)
        {
            System.Action<DeviceNotificationEventArgs> deviceDisconnectedEvent = DeviceDisconnected;
            if (deviceDisconnectedEvent != null)
                deviceDisconnectedEvent(new DeviceNotificationEventArgs(deviceHandle, cookie));
        }

        private static void OnStatusChanged(DeviceHandle deviceHandle, uint cookie)
        {
            Common.Core.Action<DeviceHandle, uint> statusChangedEvent = StatusChanged;
            if (statusChangedEvent != null)
                statusChangedEvent(deviceHandle, cookie);
        }

        #endregion

        /// <summary>
        /// Its properties lock the instance itself, which is the same object the controller locks.
        /// Monitor locks are reentrant, so reading them inside lock (syncState) does not block.
        /// </summary>
        private sealed class SyncState
        {
            private bool isDiscovering;

            private IntPtr notificationHandle = IntPtr.Zero;

            public IntPtr NotificationHandle
            {
                get
                {
                    lock (this)
                        return notificationHandle;
                }
                set
                {
                    lock (this)
                        notificationHandle = value;
                }
            }

            public bool IsDiscovering
            {
                get
                {
                    lock (this)
                        return isDiscovering;
                }
                set
                {
                    lock (this)
                        isDiscovering = value;
                }
            }
        }

        private enum NotificationType : uint
        {
            Connected = 1,
            Disconnected = 2,
            Unknown = 3,
            Notified = 4,
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SubscriptionInfo
        {
            internal uint Reserved1;
            internal uint Reserved2;
            internal uint Reserved3;
            internal NotificationCallback Callback;
            internal uint Context;
        }

        /// <summary>
        /// Cdecl matches the calling convention of the imported functions, which receive this
        /// delegate as a function pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NotificationCallback(ref NotificationCallbackInfo callbackInfo, uint cookie);

        /// <summary>
        /// Sequential layout with Pack = 1 places Type directly after the pointer with no padding
        /// between the two fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct NotificationCallbackInfo
        {
            internal IntPtr DeviceHandle;
            internal NotificationType Type;
        }
    }
}
