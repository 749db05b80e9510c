using System;
using System.Runtime.InteropServices;

namespace PhotoLibrary
{
    /// <summary>
    /// Client of the device's installation proxy, which the session keeps for uninstalling apps
    /// (DeviceSession.GetProgressNotifier). It is created and used on the session's dispatcher;
    /// the proxy is spoken to over the service's socket, which is what
    /// AMDeviceUninstallApplication takes.
    /// </summary>
    internal sealed class ProgressNotifier : DeviceConnection
    {
        public const string InstallationProxyServiceName = "com.apple.mobile.installation_proxy";

        /// <summary>
        /// Called for each step of the work with a CFDictionary (Status, PercentComplete) and the
        /// context passed to the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ProgressCallback(nint info, nint context);

        [DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceUninstallApplication", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AMDeviceUninstallApplication(nint socket, nint bundleId, nint options, ProgressCallback callback, nint context);

        private nint socket;

        private ProgressNotifier(DeviceSession device, nint serviceConnection, nint socket)
            : base(device, serviceConnection)
        {
            this.socket = socket;
        }

        /// <summary>
        /// Starts the installation proxy inside the caller's started session. Null when the
        /// service or its socket cannot be had.
        /// </summary>
        public static ProgressNotifier Create(DeviceSession device)
        {
            nint serviceConnection;
            int socket = StartServiceSocket(device, InstallationProxyServiceName, out serviceConnection);
            if (socket == 0)
                return null;
            return new ProgressNotifier(device, serviceConnection, socket);
        }

        /// <summary>
        /// Removes the app and returns once the device is done; callback runs for each progress
        /// step meanwhile, on this thread. True when the app was removed.
        /// </summary>
        public bool Uninstall(string bundleId, ProgressCallback callback)
        {
            nint cfBundleId = CoreFoundationNative.CreateCFStringFromString(bundleId);
            int result = AMDeviceUninstallApplication(socket, cfBundleId, IntPtr.Zero, callback, IntPtr.Zero);
            CoreFoundationNative.ReleaseCFObject(cfBundleId);
            // The delegate must outlive the native call that calls it back.
            GC.KeepAlive(callback);
            return result == 0;
        }
    }
}
