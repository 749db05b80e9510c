using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace PhotoLibrary
{
    /// <summary>
    /// What a device offers beside sync: air traffic (the "com.apple.atc" service), the developer
    /// image mounter and activation. The session calls it on its dispatcher; every device call
    /// here runs in a lockdown session of its own (IsDeviceReadyCore ... RefreshStateCore).
    /// </summary>
    internal sealed class DeviceMonitor : DeviceConnection
    {
        public const string AirTrafficServiceName = "com.apple.atc";

        /// <summary>
        /// What AMDeviceMountImage returns when the image is mounted already.
        /// </summary>
        private const int ImageAlreadyMounted = unchecked((int)0xE8000076);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceMountImage", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceMountImage(DeviceHandle device, IntPtr imagePath, IntPtr options, IntPtr callback, IntPtr context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCopyValue", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AMDeviceCopyValue(DeviceHandle device, IntPtr domain, IntPtr key);

        /// <summary>
        /// The host follows one activation at a time: the monitor whose device last began one,
        /// and whether that device last reported itself activated.
        /// </summary>
        private static DeviceMonitor activating;
        private static bool activated;

        private IntPtr airTrafficConnection = IntPtr.Zero;
        private ConnectionEvents activationEvents;
        private bool activationRequested;

        /// <summary>
        /// Runs in the session's constructor, before its operations thread exists, so nothing is
        /// asked of the device here.
        /// </summary>
        public DeviceMonitor(DeviceSession device)
            : base(device, IntPtr.Zero)
        {
        }

        /// <summary>
        /// Called once device discovery runs: no activation is being followed yet.
        /// </summary>
        public static void Initialize()
        {
            activating = null;
            activated = false;
        }

        /// <summary>
        /// Whether the device whose activation was last begun reported itself activated.
        /// </summary>
        public static bool IsActivated
        {
            get { return activated; }
        }

        public bool ActivationRequested
        {
            get { return activationRequested; }
        }

        /// <summary>
        /// An image can be mounted only while the device is attached.
        /// </summary>
        public bool IsValid
        {
            get { return AttachedDevice.ActiveHandle.IsOpen; }
        }

        /// <summary>
        /// True once the air traffic service has been started.
        /// </summary>
        public bool IsAvailable()
        {
            return airTrafficConnection != IntPtr.Zero;
        }

        /// <summary>
        /// Starts the air traffic service and keeps its connection. One already open is kept
        /// unless restart is set, which releases it (closing it) and starts a new one.
        /// </summary>
        public bool StartAirTraffic(bool restart)
        {
            if (airTrafficConnection != IntPtr.Zero)
            {
                if (!restart)
                    return true;
                CoreFoundationNative.ReleaseCFObject(airTrafficConnection);
                airTrafficConnection = IntPtr.Zero;
            }

            if (!AttachedDevice.IsDeviceReadyCore())
                return false;
            IntPtr serviceName = CoreFoundationNative.CreateCFStringFromString(AirTrafficServiceName);
            IntPtr connection;
            if (SecureStartService(AttachedDevice.ActiveHandle, serviceName, 0, out connection) == 0)
                airTrafficConnection = connection;
            CoreFoundationNative.ReleaseCFObject(serviceName);
            AttachedDevice.RefreshStateCore();
            return airTrafficConnection != IntPtr.Zero;
        }

        /// <summary>
        /// Mounts a developer disk image. Such images are built per iOS version: imageVersion is
        /// the image's (major.minor, as 7.1), and a device of another version is not offered it.
        /// signaturePath is the image's signature file. True when the image is mounted, also when
        /// it was mounted already.
        /// </summary>
        public bool MountImage(double imageVersion, string imagePath, string signaturePath)
        {
            Version version;
            if (!Version.TryParse(AttachedDevice.ProductVersion ?? string.Empty, out version)
                || double.Parse(version.Major + "." + version.Minor, CultureInfo.InvariantCulture) != imageVersion)
                return false;

            byte[] signature;
            try
            {
                signature = File.ReadAllBytes(signaturePath);
            }
            catch
            {
                return false;
            }

            if (!AttachedDevice.IsDeviceReadyCore())
                return false;
            IntPtr path = CoreFoundationNative.CreateCFStringFromString(imagePath);
            IntPtr options = CoreFoundationNative.CreateCFDictionary(new Dictionary<object, object>()
            {
                { "ImageType", "Developer" },
                { "ImageSignature", signature }
            });
            int result = AMDeviceMountImage(AttachedDevice.ActiveHandle, path, options, IntPtr.Zero, IntPtr.Zero);
            CoreFoundationNative.ReleaseCFObject(options);
            CoreFoundationNative.ReleaseCFObject(path);
            AttachedDevice.RefreshStateCore();
            return result == 0 || result == ImageAlreadyMounted;
        }

        /// <summary>
        /// Begins following this device's activation, which the device carries out itself: its
        /// state is read now and again whenever it reports a change through the notification
        /// proxy.
        /// </summary>
        public void BeginActivation()
        {
            activationRequested = true;
            activating = this;
            if (activationEvents == null && AttachedDevice.IsDeviceReadyCore())
            {
                activationEvents = ConnectionEvents.Create(AttachedDevice);
                if (activationEvents != null)
                {
                    activationEvents.NotificationReceived += OnActivationNotification;
                    activationEvents.ObserveNotification(ConnectionEvents.DeviceNotification.ActivationState);
                }
                AttachedDevice.RefreshStateCore();
            }
            ReadActivated();
        }

        private void OnActivationNotification(ConnectionEvents.DeviceNotification notification)
        {
            if (notification == ConnectionEvents.DeviceNotification.ActivationState)
                ReadActivated();
        }

        /// <summary>
        /// The lockdown ActivationState decides: "Activated", "FactoryActivated" and
        /// "WildcardActivated" count, "Unactivated" and the mismatch states do not. Only the device
        /// being followed sets the answer.
        /// </summary>
        private void ReadActivated()
        {
            if (activating != this || !AttachedDevice.IsDeviceReadyCore())
                return;
            IntPtr key = CoreFoundationNative.CreateCFStringFromString("ActivationState");
            string state = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(AttachedDevice.ActiveHandle, IntPtr.Zero, key), true);
            CoreFoundationNative.ReleaseCFObject(key);
            AttachedDevice.RefreshStateCore();
            activated = state != null && state.EndsWith("Activated", StringComparison.Ordinal);
        }
    }
}
