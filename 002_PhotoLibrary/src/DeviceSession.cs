/*
 * Wraps a native mobile-device connection and confines its work to one background thread running a
 * WPF Dispatcher. CreateFromHandle validates a handle, and the constructor places it in the
 * primary or secondary slot before starting that thread. Public properties and Attach/Detach pass
 * private workers through InvokeOnDispatcher, so they run on the operations thread even when
 * called from elsewhere. ActiveHandle prefers the primary handle while it is open.
 * GetDeviceDirectory builds a per-device folder from storedValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using Common.WinInterop.Helpers;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        /// <summary>
        /// Target of every InvokeOnDispatcher call; while it is null or shutting down, calls on a
        /// session that is not disposed throw InvalidOperationException.
        /// </summary>
        private Dispatcher operationsDispatcher;
        private int pendingOperations;
        private bool isSessionStarted;
        private bool isDisposed;
        private bool? pairedState;
        private bool? sessionState;
        private bool? wakeupState;
        private bool? validationState;
        private ConnectionEvents primaryNotifications;
        private ConnectionEvents secondaryNotifications;
        private int syncLockCount;
        private AfcFileStream syncLockFile;
        private AfcFileStream altLockFile;
        private Common.Core.Action applicationInstalledHandler;
        private Common.Core.Action applicationUninstalledHandler;
        private Common.Core.Action closedHandler;
        private Dictionary<string, MobileDevice> applicationMap;
        private Common.Core.Action<DeviceSession, MobileDevice> applicationUninstalledInThreadHandler;
        private Common.Core.Action<DeviceSession, MobileDevice> applicationInstalledInThreadHandler;
        private DeviceMonitor monitor;
        private bool? isActivated;
        private Action<Exception> errorHandler;
        private int hashCode;
        private string activationPublicKey;
        private string activationStateAcknowledged;
        private string basebandSerialNumber;
        private string deviceCertificate;
        private string devicePublicKey;
        private string dieID;
        private string hostAttached;
        private string imLockdownEverRegisteredKey;
        private string iTunesHasConnected;
        private string passwordProtected;
        private string productionSOC;
        private string protocolVersion;
        private string proximitySensorCalibration;
        private string sbLockdownEverRegisteredKey;
        private string softwareBehavior;
        private string supportedDeviceFamilies;
        private string telephonyCapability;
        private string timeIntervalSince1970;
        private string timeZoneOffsetFromUTC;
        private string trustedHostAttached;
        private string uniqueChipID;
        private string useActivityURL;
        private string useRaptorCerts;
        private string uses24HourClock;
        private string weDelivered;
        private string activationState;
        private string activityUrl;
        private string basebandBootloaderVersion;
        private string basebandStatus;
        private string basebandVersion;
        private string bluetoothAddress;
        private string buildVersion;
        private string cpuArchitecture;
        private string deviceClass;
        private string deviceColor;
        private LibraryField product;
        private string deviceName;
        private string deviceNameDirect;
        private string firmwareVersion;
        private string hardwareModel;
        private string hardwarePlatform;
        private string integratedCircuitCardIdentity;
        private string internationalMobileEquipmentIdentity;
        private string internationalMobileSubscriberIdentity;
        private string mlbSerialNumber;
        private string mobileSubscriberCountryCode;
        private string mobileSubscriberNetworkCode;
        private string modelNumber;
        private string partitionType;
        private string phoneNumber;
        private string productType;
        private string productVersion;
        private string regionInfo;
        private string serialNumber;
        private string simStatus;
        private string softwareBundleVersion;
        private string timeZone;
        private string uniqueDeviceId;
        private string uniqueDeviceIdViaConnection;
        private string wifiAddress;

        /// <summary>
        /// Every import uses the Cdecl convention and takes the session's DeviceHandle, except
        /// AMDeviceWakeupUsingToken, which takes a token pointer from AMDeviceCreateWakeupToken.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceConnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceConnect(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceDisconnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceDisconnect(DeviceHandle device);

        /// <summary>
        /// With no MarshalAs attribute, the bool return is marshalled as a 4-byte Win32 BOOL, so
        /// any nonzero native value reads as true.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceIsPaired", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool AMDeviceIsPaired(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDevicePair", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDevicePair(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceValidatePairing", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceValidatePairing(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartSession", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceStartSession(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStopSession", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceStopSession(DeviceHandle device);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceGetInterfaceType", CallingConvention = CallingConvention.Cdecl)]
        private static extern ConnectionKind AMDeviceGetInterfaceType(DeviceHandle device);

        /// <summary>
        /// Domain, key and returned value are raw pointers, so callers must build the native
        /// arguments and convert the result themselves.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceCopyValue(DeviceHandle device, IntPtr domain, IntPtr key);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceSetValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceSetValue(DeviceHandle device, IntPtr domain, IntPtr key, IntPtr value);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceLookupApplications", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceLookupApplications(DeviceHandle device, IntPtr options, out IntPtr applications);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCreateWakeupToken", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceCreateWakeupToken(DeviceHandle device, int flags, out IntPtr token);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceWakeupUsingToken", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceWakeupUsingToken(IntPtr token, double timeout);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMSInitialize", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMSInitialize(DeviceHandle device);

        /// <summary>
        /// Both slots start as fresh DeviceHandle objects rather than null, so ActiveHandle and the
        /// IsOpen checks never dereference null before a matching handle is attached.
        /// </summary>
        private DeviceHandle primaryHandle = new DeviceHandle();
        private DeviceHandle secondaryHandleField = new DeviceHandle();
        private Dictionary<int, string> propertyNames = new Dictionary<int, string>();
        /// <summary>
        /// Root folder under which ResolveDeviceDirectory creates the per-device directory; it
        /// starts at the temp directory path.
        /// </summary>
        private string storedValue = TempDirHelper.TempDirectoryPath;
        private bool resetAirlockTemp = true;
        private Dictionary<string, HouseArrestClient> persistentSessions = new Dictionary<string, HouseArrestClient>();
        private Dictionary<string, HouseArrestClient> transientSessions = new Dictionary<string, HouseArrestClient>();
        /// <summary>
        /// Starts with a null target; holding the notifier only weakly does not keep it alive.
        /// </summary>
        private WeakReference notifierReference = new WeakReference(null);

        /// <summary>
        /// AttachHandle runs here on the calling thread, since the operations thread is started
        /// only afterwards.
        /// </summary>
        private DeviceSession(DeviceHandle handle)
        {
            monitor = new DeviceMonitor(this);
            AttachHandle(handle);
            StartOperationsThread();
        }

        private void StartOperationsThread()
        {
            // The runner gets this session as Owner and a non-signalled AutoResetEvent, which the
            // new thread must set before construction can finish.
            DispatcherRunner runner = new DispatcherRunner
            {
                Owner = this,
                ResetEvent = new AutoResetEvent(false)
            };
            new Thread(runner.Run)
            {
                // A background thread does not keep the process alive once foreground threads end.
                IsBackground = true,
                Name = "DeviceOperationsThread"
            }.Start();
            // Blocks the constructor until the runner sets the event, so the constructor does not
            // return while the operations thread is still starting.
            runner.ResetEvent.WaitOne();
        }

        /// <summary>
        /// Runs the delegate on the operations thread and returns its result. On a disposed session
        /// it returns null without running anything, and the typed wrappers then return their
        /// result type's default (null, false, 0).
        /// </summary>
        public object InvokeOnDispatcher(Delegate method, params object[] args)
        {
            // Disposal is checked first, so a disposed session returns null quietly instead of
            // throwing over a stopped dispatcher.
            if (isDisposed)
                return null;

            if (operationsDispatcher == null || operationsDispatcher.HasShutdownStarted || operationsDispatcher.HasShutdownFinished)
                throw new InvalidOperationException("Operations dispatcher isn't in working state");

            // Already on the operations thread, the delegate runs inline through DynamicInvoke.
            // Only this path returns null for a null method; a missing args array is replaced by
            // an empty one.
            if (operationsDispatcher.CheckAccess())
            {
                if (method == null)
                    return null;
                if (args == null || args.Length == 0)
                    return method.DynamicInvoke(new object[0]);
                return method.DynamicInvoke(args);
            }

            // Dispatcher.Invoke overloads take either no argument, one argument, or one argument
            // plus a params array, so the argument list is reshaped to fit them.
            if (args == null || args.Length == 0)
                return operationsDispatcher.Invoke(DispatcherPriority.Normal, method);

            if (args.Length == 1)
                return operationsDispatcher.Invoke(DispatcherPriority.Normal, method, args[0]);

            // Splits off the first argument. For args {a, b, c}, the call becomes Invoke(Normal,
            // method, a, {b, c}), and the dispatcher calls method(a, b, c).
            object[] remaining = new object[args.Length - 1];
            Array.Copy(args, 1, remaining, 0, remaining.Length);
            return operationsDispatcher.Invoke(DispatcherPriority.Normal, method, args[0], remaining);
        }

        public void InvokeOnDispatcher(Common.Core.Action method)
        {
            // Passes an empty array, which takes the no-argument path on either thread.
            InvokeOnDispatcher((Delegate)method, new object[0]);
        }

        public void InvokeOnDispatcher<T>(Action<T> method, T arg)
        {
            InvokeOnDispatcher((Delegate)method, new object[] { arg });
        }

        public TResult InvokeOnDispatcher<TResult>(Common.Core.Func<TResult> method)
        {
            // A null result becomes default(TResult) before the cast. For TResult = bool on a
            // disposed session, null becomes false, so the cast never unboxes null.
            return (TResult)(InvokeOnDispatcher((Delegate)method, new object[0]) ?? default(TResult));
        }

        public TResult InvokeOnDispatcher<TResult, T>(Common.Core.Func<TResult, T> method, T arg)
        {
            return (TResult)(InvokeOnDispatcher((Delegate)method, new object[] { arg }) ?? default(TResult));
        }

        public TResult InvokeOnDispatcher<TResult, T1, T2>(Common.Core.Func<TResult, T1, T2> method, T1 arg1, T2 arg2)
        {
            return (TResult)(InvokeOnDispatcher((Delegate)method, new object[] { arg1, arg2 }) ?? default(TResult));
        }

        public TResult InvokeOnDispatcher<TResult, T1, T2, T3>(Common.Core.Func<TResult, T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3)
        {
            return (TResult)(InvokeOnDispatcher((Delegate)method, new object[] { arg1, arg2, arg3 }) ?? default(TResult));
        }

        public TResult InvokeOnDispatcher<TResult, T1, T2, T3, T4>(Common.Core.Func<TResult, T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            return (TResult)(InvokeOnDispatcher((Delegate)method, new object[] { arg1, arg2, arg3, arg4 }) ?? default(TResult));
        }

        public TResult InvokeOnDispatcher<TResult, T1, T2, T3, T4, T5>(Common.Core.Func<TResult, T1, T2, T3, T4, T5> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5)
        {
            return (TResult)(InvokeOnDispatcher((Delegate)method, new object[] { arg1, arg2, arg3, arg4, arg5 }) ?? default(TResult));
        }

        /// <summary>
        /// Returns the secondary slot as stored, without going through the dispatcher.
        /// </summary>
        public DeviceHandle SecondaryHandle
        {
            get { return secondaryHandleField; }
        }

        internal DeviceHandle ActiveHandle
        {
            // The result is not checked. When neither handle is open, the closed secondary handle
            // is returned.
            get
            {
                if (!primaryHandle.IsOpen)
                    return secondaryHandleField;
                return primaryHandle;
            }
        }

        public bool IsPrimaryConnected
        {
            // The IsOpen check runs on the operations thread, and the property returns false once
            // the session is disposed.
            get { return InvokeOnDispatcher<bool>(new Common.Core.Func<bool>(CheckPrimaryConnected)); }
        }

        private bool CheckPrimaryConnected()
        {
            return primaryHandle.IsOpen;
        }

        public bool IsSecondaryConnected
        {
            get { return InvokeOnDispatcher<bool>(new Common.Core.Func<bool>(CheckSecondaryConnected)); }
        }

        private bool CheckSecondaryConnected()
        {
            return secondaryHandleField.IsOpen;
        }

        public bool IsPaired
        {
            // Reports the result of CheckSessionStarted, run on the operations thread; a disposed
            // session yields false.
            get { return InvokeOnDispatcher<bool>(new Common.Core.Func<bool>(CheckSessionStarted)); }
        }

        public bool IsDisposed
        {
            // Read directly rather than through the dispatcher, so it stays usable after disposal.
            get { return isDisposed; }
        }

        public string DeviceLabel
        {
            get { return InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetStoredValue)); }
            // Runs SetStoredValue on the operations thread. On a disposed session the value is
            // dropped without an error.
            set { InvokeOnDispatcher<string>(new Action<string>(SetStoredValue), value); }
        }

        public DirectoryInfo GetDeviceDirectory()
        {
            // Returns null on a disposed session, or whenever EnsureDirectory fails.
            return InvokeOnDispatcher<DirectoryInfo>(new Common.Core.Func<DirectoryInfo>(ResolveDeviceDirectory));
        }

        private DirectoryInfo ResolveDeviceDirectory()
        {
            // Combines storedValue with ClientIdentifier and always asks EnsureDirectory to create
            // the folder if it is missing.
            return EnsureDirectory(Path.Combine(storedValue, ClientIdentifier), true);
        }

        /// <summary>
        /// Returns null for a null or empty path, the existing directory if present, and a newly
        /// created one when create is true. It returns null for a missing directory when create is
        /// false, and also when any exception is thrown, such as an invalid path or denied access.
        /// </summary>
        private static DirectoryInfo EnsureDirectory(string path, bool create)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return null;

                DirectoryInfo directory = new DirectoryInfo(path);
                if (directory.Exists)
                    return directory;

                if (create)
                {
                    directory.Create();
                    return directory;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static DeviceSession CreateFromHandle(DeviceHandle amDeviceHandle)
        {
            // Rejects unusable handles before the constructor runs, so a session is never built
            // around an invalid or closed handle.
            if (amDeviceHandle.IsInvalid || amDeviceHandle.IsClosed)
                throw new ArgumentException("Can't create device from invalid or closed handle.", "amDeviceHandle");

            return new DeviceSession(amDeviceHandle);
        }

        public void Attach(DeviceHandle handle)
        {
            // Marshals AttachHandle to the operations thread; a disposed session ignores the call.
            InvokeOnDispatcher<DeviceHandle>(new Action<DeviceHandle>(AttachHandle), handle);
        }

        private void AttachHandle(DeviceHandle handle)
        {
            // The native interface type picks the slot. A Primary handle replaces primaryHandle, a
            // Secondary handle replaces secondaryHandleField, and any other kind is not stored.
            ConnectionKind kind = AMDeviceGetInterfaceType(handle);
            if (kind == ConnectionKind.Primary)
                primaryHandle = handle;
            else if (kind == ConnectionKind.Secondary)
                secondaryHandleField = handle;

            // Runs after every attach attempt, including when the handle kind matched neither
            // slot.
            ComputeHashCode();
        }

        public void Detach(DeviceHandle handle)
        {
            // Like Attach, this runs the worker on the operations thread and does nothing on a
            // disposed session.
            InvokeOnDispatcher<DeviceHandle>(new Action<DeviceHandle>(DetachHandle), handle);
        }
    }
}
