using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace PhotoLibrary
{
    /// <summary>
    /// Client of the device's notification proxy: it tells the device which notifications to
    /// send, raises NotificationReceived for each one that arrives, and posts the sync
    /// notifications. The proxy is spoken to over the service's socket, which is what
    /// AMDObserveNotification, AMDPostNotification and AMDListenForNotifications take.
    /// </summary>
    public sealed class ConnectionEvents : DeviceConnection
    {
        public const string NotificationProxyServiceName = "com.apple.mobile.notification_proxy";

        /// <summary>
        /// Notifications sent by the device; DeviceNotificationNames holds their names in the same
        /// order.
        /// </summary>
        public enum DeviceNotification
        {
            SyncWillStart,
            SyncDidStart,
            SyncDidFinish,
            SyncLockRequest,
            PhoneNumberChanged,
            DeviceNameChanged,
            TimeZoneChanged,
            TrustedHostAttached,
            HostDetached,
            HostAttached,
            RegistrationFailed,
            ActivationState,
            BrickState,
            DiskUsageChanged,
            DataSyncDomainChanged,
            BackupDomainChanged,
            ApplicationInstalled,
            ApplicationUninstalled,
            DeveloperImageMounted,
            AddressBookPreferenceChanged,
            LanguageChanged,
            SyncCancelRequest,
            SyncSuspendRequest,
            SyncResumeRequest,
            ApplicationListChanged
        }

        /// <summary>
        /// Notifications the host posts around a sync; SyncNotificationNames holds their names in
        /// the same order.
        /// </summary>
        public enum SyncNotification
        {
            SyncWillStart,
            SyncLockRequest,
            SyncDidStart,
            SyncDidFinish
        }

        private static readonly string[] DeviceNotificationNames = new string[]
        {
            "com.apple.itunes-mobdev.syncWillStart",
            "com.apple.itunes-mobdev.syncDidStart",
            "com.apple.itunes-mobdev.syncDidFinish",
            "com.apple.itunes-mobdev.syncLockRequest",
            "com.apple.mobile.lockdown.phone_number_changed",
            "com.apple.mobile.lockdown.device_name_changed",
            "com.apple.mobile.lockdown.timezone_changed",
            "com.apple.mobile.lockdown.trusted_host_attached",
            "com.apple.mobile.lockdown.host_detached",
            "com.apple.mobile.lockdown.host_attached",
            "com.apple.mobile.lockdown.registration_failed",
            "com.apple.mobile.lockdown.activation_state",
            "com.apple.mobile.lockdown.brick_state",
            "com.apple.mobile.lockdown.disk_usage_changed",
            "com.apple.mobile.data_sync.domain_changed",
            "com.apple.mobile.backup.domain_changed",
            "com.apple.mobile.application_installed",
            "com.apple.mobile.application_uninstalled",
            "com.apple.mobile.developer_image_mounted",
            "com.apple.AddressBook.PreferenceChanged",
            "com.apple.language.changed",
            "com.apple.itunes-client.syncCancelRequest",
            "com.apple.itunes-client.syncSuspendRequest",
            "com.apple.itunes-client.syncResumeRequest",
            "com.apple.LaunchServices.ApplicationsChanged"
        };

        private static readonly string[] SyncNotificationNames = new string[]
        {
            "com.apple.itunes-mobdev.syncWillStart",
            "com.apple.itunes-mobdev.syncLockRequest",
            "com.apple.itunes-mobdev.syncDidStart",
            "com.apple.itunes-mobdev.syncDidFinish"
        };

        /// <summary>
        /// The name is a CFString that the proxy keeps; the callback only borrows it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NotificationCallback(IntPtr name, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDObserveNotification", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDObserveNotification(IntPtr socket, IntPtr name);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDPostNotification", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDPostNotification(IntPtr socket, IntPtr name, IntPtr userInfo);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDListenForNotifications", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDListenForNotifications(IntPtr socket, NotificationCallback callback, IntPtr context);

        private IntPtr socket;

        /// <summary>
        /// Held in a field so the delegate handed to native code lives as long as this client.
        /// </summary>
        private NotificationCallback callback;

        private Dispatcher dispatcher;

        /// <summary>
        /// Raised on the session's dispatcher, so handlers run where the session's device work
        /// runs.
        /// </summary>
        public event Action<DeviceNotification> NotificationReceived;

        private ConnectionEvents(DeviceSession device, IntPtr serviceConnection, IntPtr socket)
            : base(device, serviceConnection)
        {
            this.socket = socket;
            this.callback = new NotificationCallback(OnNotification);
            // Create runs on the session's operations thread, so this is the session's dispatcher.
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Starts the notification proxy and installs the listener. Called on the session's
        /// dispatcher inside a started session; null when the service, its socket or the listener
        /// cannot be had.
        /// </summary>
        public static ConnectionEvents Create(DeviceSession device)
        {
            IntPtr serviceConnection;
            int socket = StartServiceSocket(device, NotificationProxyServiceName, out serviceConnection);
            if (socket == 0)
                return null;

            ConnectionEvents events = new ConnectionEvents(device, serviceConnection, new IntPtr(socket));
            // The listener goes first: notifications observed before it is installed may be lost.
            if (AMDListenForNotifications(events.socket, events.callback, IntPtr.Zero) != 0)
                return null;
            return events;
        }

        /// <summary>
        /// Asks the device to send the notification from now on. True when the device accepted.
        /// </summary>
        public bool ObserveNotification(DeviceNotification notification)
        {
            return AttachedDevice.InvokeOnDispatcher<bool, string>(ObserveNotificationCore, DeviceNotificationNames[(int)notification]);
        }

        private bool ObserveNotificationCore(string name)
        {
            IntPtr cfName = CoreFoundationNative.CreateCFStringFromString(name);
            int result = AMDObserveNotification(socket, cfName);
            CoreFoundationNative.ReleaseCFObject(cfName);
            return result == 0;
        }

        /// <summary>
        /// Posts the notification to the device. True when the device accepted it.
        /// </summary>
        public bool PostNotification(SyncNotification notification)
        {
            return AttachedDevice.InvokeOnDispatcher<bool, string>(PostNotificationCore, SyncNotificationNames[(int)notification]);
        }

        private bool PostNotificationCore(string name)
        {
            IntPtr cfName = CoreFoundationNative.CreateCFStringFromString(name);
            int result = AMDPostNotification(socket, cfName, IntPtr.Zero);
            CoreFoundationNative.ReleaseCFObject(cfName);
            return result == 0;
        }

        /// <summary>
        /// Called by the device library on whatever thread it listens on. A known name is queued
        /// to the session's dispatcher; others (for example the proxy's own failure notice) are
        /// dropped. Nothing may unwind into the native caller.
        /// </summary>
        private void OnNotification(IntPtr name, IntPtr context)
        {
            try
            {
                int index = Array.IndexOf(DeviceNotificationNames, CoreFoundationNative.ConvertCFStringToString(name, false));
                if (index >= 0)
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<DeviceNotification>(RaiseNotificationReceived), (DeviceNotification)index);
            }
            catch
            {
            }
        }

        private void RaiseNotificationReceived(DeviceNotification notification)
        {
            Action<DeviceNotification> handler = NotificationReceived;
            if (handler != null)
                handler(notification);
        }
    }
}
