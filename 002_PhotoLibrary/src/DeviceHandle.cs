/*
 * Wraps a native device pointer in a SafeHandle that holds one retained reference and releases it
 * once, when disposed or finalized. DeviceNotificationEventArgs carries such a handle together
 * with the notification's cookie.
 */
using System;
using System.Runtime.InteropServices;

namespace PhotoLibrary {
	public sealed class DeviceHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid {
		[DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AMDeviceRelease(IntPtr connection);
		[DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AMDeviceRetain(IntPtr connection);

		/// <summary>
		/// Starts with a zero handle, which counts as invalid, so ReleaseHandle does nothing for
		/// it.
		/// </summary>
		public DeviceHandle() : base(true) { }

		/// <summary>
		/// Retains the pointer (a notification only lends it); disposing releases that reference.
		/// </summary>
		public DeviceHandle(IntPtr handle) : base(true) { AMDeviceRetain(handle); this.handle = handle; }

		/// <summary>
		/// Swallows any failure from the native release and returns true in every case, so the
		/// runtime never reports a failed release.
		/// </summary>
		protected override bool ReleaseHandle() {
			if (!this.IsInvalid) {
				try {
					AMDeviceRelease(this.handle);
				} catch {
				}
				this.handle = IntPtr.Zero;
			}

			return true;
		}

		public bool IsOpen {
			get {
				return !this.IsInvalid && !this.IsClosed;
			}
		}
	}

	/// Provides information regarding a device's connection.
	public sealed class DeviceNotificationEventArgs {
		/// <summary>
		/// State receives the cookie that the notification callback passed along.
		/// </summary>
		public DeviceNotificationEventArgs(DeviceHandle handle, uint connectionState) {
			AMDeviceHandle = handle;
			State = connectionState;
		}

		public DeviceHandle AMDeviceHandle {
			get;
			private set;
		}

		public uint State {
			get;
			private set;
		}
	}
}
