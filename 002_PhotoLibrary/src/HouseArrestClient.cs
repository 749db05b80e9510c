using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Common.Core;
using Common.Core.Synchronization;

namespace PhotoLibrary
{
	/// <summary>
	/// Class representing Apple Filesystem within iOS device.
	/// </summary>
	public sealed class HouseArrestClient : DeviceConnection
	{
		#region constants

		/// <summary>
		/// AFC service identifier.
		/// </summary>
		public const string AfcServiceName = "com.apple.afc";

		/// <summary>
		/// AFC2 service identifier.
		/// </summary>
		public const string Afc2ServiceName = "com.apple.afc2";

		/// <summary>
		/// Special bundle identifier to access whole filesystem.
		/// </summary>
		public const string AllAppsName = "AllApps";

		/// <summary>
		/// Number of nanoseconds in one second, used for device timestamps.
		/// </summary>
		const double NanosecondsPerSecond = 1e9;
		#endregion

		#region unmanaged imports

		#region service management functions

		/// <summary>
		/// Every native entry point below uses the C calling convention; handles, CF objects and
		/// operations cross the boundary as nint. They are only called from the device dispatcher,
		/// through the Core methods.
		/// </summary>
		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceStartHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
		static extern int AMDeviceStartHouseArrestService(DeviceHandle device, nint bundleId,
			nint options, out nint serviceHandle, int context);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AMDeviceCreateHouseArrestService", CallingConvention = CallingConvention.Cdecl)]
		static extern int AMDeviceCreateHouseArrestService(DeviceHandle device, nint bundleId,
			nint options, out nint afcConnection);

		#endregion service management functions

		#region connection management functions

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionOpen", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCConnectionOpen(nint connectionHandle, uint ioTimeout, out nint afcConnection);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionIsValid", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCConnectionIsValid(nint afcConnection);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionInvalidate", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCConnectionInvalidate(nint afcConnection);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionClose", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCConnectionClose(nint afcConnection);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCConnectionCreate(nint allocator, int socket,
			bool closeOnInvalidate, nint callback, nint context);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionCopyLastErrorInfo", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCConnectionCopyLastErrorInfo(nint afcConnection);

		#endregion connection management functions

		#region operation management functions

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCConnectionProcessOperation", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCConnectionProcessOperation(nint afcConnection, nint operation, double timeout);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationGetResultStatus", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCOperationGetResultStatus(nint operation);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationGetResultObject", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationGetResultObject(nint operation);

		#region info

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDeviceInfoOpen", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCDeviceInfoOpen(nint afcConnection, out nint info);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetDeviceInfo", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateGetDeviceInfo(nint allocator, nint context);

		#endregion info

		#region info

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileInfoOpen", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCFileInfoOpen(nint afcConnection, byte[] path, out nint info);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetFileInfo", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateGetFileInfo(nint allocator, nint path, nint context);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateGetSizeOfPathContents", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateGetSizeOfPathContents(nint allocator, nint path, nint context);

		#endregion info

		#region folder

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryOpen", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCDirectoryOpen(nint afcConnection, byte[] path, out nint directory);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryRead", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCDirectoryRead(nint afcConnection, nint directory, out nint entry);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryClose", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCDirectoryClose(nint afcConnection, nint directory);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateReadDirectory", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateReadDirectory(nint allocator, nint path, nint context);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCDirectoryCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCDirectoryCreate(nint afcConnection, byte[] path);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateMakeDirectory", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateMakeDirectory(nint allocator, nint path, nint context);
		#endregion folder

		#region path

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRenamePath", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCRenamePath(nint afcConnection, byte[] oldPath, byte[] newPath);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateRenamePath", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateRenamePath(nint allocator, nint oldPath, nint newPath, nint context);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCRemovePath", CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCRemovePath(nint afcConnection, byte[] path);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateRemovePath", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateRemovePath(nint allocator, nint path, nint context);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateSetModTime", CallingConvention = CallingConvention.Cdecl)]
		static extern nint AFCOperationCreateSetModTime(nint allocator, nint path, ulong modificationTime, nint context);

		#endregion path

		#endregion operation management functions

		#endregion unmanaged imports

		#region private fields

		/// <summary>
		/// The bundle identifier, or one of the AFC service names, that this session was opened
		/// with.
		/// </summary>
		string bundleId;

		/// <summary>
		/// Set to zero by CloseCore, which makes a second Close do nothing.
		/// </summary>
		nint afcConnection = IntPtr.Zero;

		/// <summary>
		/// Open streams keyed by the exact path string passed to OpenFile. Two spellings of the
		/// same file get separate keys. One path may hold several streams, and a key is dropped
		/// once its list becomes empty.
		/// </summary>
		Dictionary<string, List<AfcFileStream>> openFiles = new Dictionary<string, List<AfcFileStream>>();
		#endregion private fields

		#region constructor

		/// <summary>
		/// Only CreateCore builds instances, so a client always starts with a connection the native
		/// layer has accepted. connectionHandle is zero for sessions opened through the house
		/// arrest service.
		/// </summary>
		private HouseArrestClient( DeviceSession device,
			string bundleId, nint connectionHandle, nint afcConnection )
			: base( device, connectionHandle )
		{
			this.bundleId = bundleId;
			this.afcConnection = afcConnection;
		}
		#endregion constructor

		#region public properties

		/// <summary>
		/// Gets bundle identifier of iOS application.
		/// </summary>
		public string BundleId
		{
			get { return bundleId; }
			private set { bundleId = value; }
		}
		#endregion public properties

		#region internal properties
		internal nint Connection { get { return afcConnection; } }
		#endregion internal properties

		#region public static functions

		/// <summary>
		/// Starts the session with application specified and returns an instance of object representing filesystem.
		/// </summary>
		/// <param name="device">Connected device.</param>
		/// <param name="bundleId">Bundle identifier of application we are interested in.</param>
		/// <returns>Filesystem object when succeed, null otherwise.</returns>
        internal static HouseArrestClient Create(DeviceSession device, string bundleId)
		{
			// Argument problems throw here. A native failure during setup instead makes Create
			// return null.
			if (device == null)
			{
                throw new ArgumentNullException("device");
			}
			else if (!device.IsPaired)
			{
                throw new ArgumentException("Session with device must be started.", "device");
			}
			else if (String.IsNullOrEmpty(bundleId))
			{
                throw new ArgumentNullException("bundleId");
			}
			else
			{
                // Setup runs on the device dispatcher, like every other native call on this class.
                return device.InvokeOnDispatcher<HouseArrestClient,
					DeviceSession, string>(CreateCore, device, bundleId);
			}
		}

        private static HouseArrestClient CreateCore(DeviceSession device, string bundleId)
		{
			HouseArrestClient client;
			// The two AFC service names are not bundle identifiers. They start a plain AFC service
			// over a secure socket instead of a sandbox session for one app.
			if ((bundleId == AfcServiceName) || (bundleId == Afc2ServiceName))
			{
                nint serviceHandle;
                if (DeviceConnection.SecureStartService(device.ActiveHandle, CoreFoundationNative.CreateCFStringFromString(bundleId), 0, out serviceHandle) == 0)
				{
					int socket = DeviceConnection.GetServiceSocket(serviceHandle);
					// A zero socket means the service started but gave nothing to talk over, so no
					// client is built.
					if (socket != 0)
					{
						nint connection = AFCConnectionCreate(IntPtr.Zero, socket, false, IntPtr.Zero, IntPtr.Zero);
						if (connection != IntPtr.Zero)
						{
							nint secureContext = DeviceConnection.GetSecureIOContext(serviceHandle);
							// The AFC connection uses the service's secure I/O context. A client
							// is returned only if that context is attached, because an AFC
							// connection without it is not used.
							if (DeviceConnection.SetAfcSecureContext(connection, secureContext) == 0)
							{
                                client = new HouseArrestClient(device, bundleId, serviceHandle, connection);
							}
							else
							{
                                client = null;
							}
						}
						else
						{
                            client = null;
						}
					}
					else
					{
                        client = null;
					}
				}
				else
				{
                    client = null;
				}
			}
			else
			{
                nint connection;
                // Any other name is treated as an app bundle identifier, and the session is
                // confined to that app's container.
                if (AMDeviceCreateHouseArrestService(device.ActiveHandle, CoreFoundationNative.CreateCFStringFromString(bundleId),
					IntPtr.Zero, out connection) == 0)
				{
                    client = new HouseArrestClient(device, bundleId, IntPtr.Zero, connection);
				}
				else
				{
                    client = null;
				}
			}
            return client;
        }
		#endregion public static functions

		/// <summary>
		/// Gets whether Apple filesystem is started successfully.
		/// </summary>
		/// <returns>True when session is running, false otherwise.</returns>
		internal bool IsConnectionValid()
		{
			// Native calls are marshalled onto the device dispatcher. The Core methods assume they
			// already run there, so Core methods call each other directly and do not dispatch
			// again.
			return AttachedDevice.InvokeOnDispatcher<bool>(IsConnectionValidCore);
		}

		private bool IsConnectionValidCore()
		{
            // The native check reports validity as a nonzero value.
            return AFCConnectionIsValid(afcConnection) != 0;
		}


        /// <summary>
        /// Stops the session with Apple filesystem.
        /// </summary>
        internal void Close()
        {
            AttachedDevice.InvokeOnDispatcher(CloseCore);
        }

        /// <summary>
        /// Stops the session. Every stream still open is closed first, and only then is the
        /// connection closed, so no stream outlives the connection it reads through.
        /// </summary>
        private void CloseCore()
        {
            if (afcConnection != IntPtr.Zero)
            {
                // The keys are copied because CloseFilesForCore removes entries from openFiles,
                // and removing while enumerating the dictionary would throw.
                List<string> keys = new List<string>(openFiles.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    CloseFilesForCore(keys[i]);
                }

                AFCConnectionClose(afcConnection);
                // Zeroing the field marks the client as closed and keeps a later call from closing
                // the same handle twice.
                afcConnection = IntPtr.Zero;
            }
        }
		#region public methods

		/// <summary>
		/// Gets total size of iOS filesystem in bytes.
		/// </summary>
		/// <returns>Total filesystem size in bytes.</returns>
		public ulong GetTotalSpace()
		{
            ulong totalBytes;
            Dictionary<string, string> deviceInfo = GetDeviceInfo();
			string value = null;
			if ((deviceInfo == null) || 
                    (!deviceInfo.TryGetValue("FSTotalBytes", out value) || 
                        !UInt64.TryParse(value, out totalBytes)))
			{
                // Fallback when the device reports no usable FSTotalBytes: 1024 * 1024 * 1024 * 8
                // = 8589934592 bytes (8 GiB).
                totalBytes = 1024UL * 1024 * 1024 * 8;
			}
            return totalBytes;
		}

		/// <summary>
		/// Gets free size of iOS filesystem in bytes.
		/// </summary>
		/// <returns>Free filesystem size in bytes.</returns>
		public ulong GetFreeSpace()
		{
            ulong freeBytes;
            Dictionary<string, string> deviceInfo = GetDeviceInfo();
			string value = null;
			if ((deviceInfo == null) || (!deviceInfo.TryGetValue("FSFreeBytes", out value) || !UInt64.TryParse(value, out freeBytes)))
			{
                // Fallback when FSFreeBytes is missing or not a number: 4294967296 bytes (4 GiB).
                freeBytes = 1024UL * 1024 * 1024 * 4;
			}
			return freeBytes;
		}

		/// <summary>
		/// Gets size information about iOS filesystem parameters.
		/// </summary>
		/// <returns>Size information about iOS filesystem parameters.</returns>
		public Dictionary<string, string> GetDeviceInfo()
		{
			return AttachedDevice.InvokeOnDispatcher<Dictionary<string, string>>(GetDeviceInfoCore);
		}

		/// <summary>
		/// Returns null when the operation cannot be created or fails. Entries whose key or value
		/// is not a string are dropped, so every value is kept as text.
		/// </summary>
		private Dictionary<string, string> GetDeviceInfoCore()
		{
			Dictionary<string, string> result = null;
			nint operation = AFCOperationCreateGetDeviceInfo(IntPtr.Zero, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				if (IsOperationSuccessful(operation))
				{
                    Dictionary<object, object> values = CoreFoundationNative.ConvertCFDictionaryToObjectKeyed(AFCOperationGetResultObject(operation), false);
					if (values != null)
					{
						result = new Dictionary<string, string>();
						foreach (KeyValuePair<object, object> entry in values)
						{
                            string key = entry.Key as string;
                            string value = entry.Value as string;
							if (key != null && value != null)
							{
								result[key] = value;
							}
						}
					}
				}
				CoreFoundationNative.ReleaseCFObject(operation);
			}
			return result;
		}

		/// <summary>
		/// Gets content from specified directory.
		/// </summary>
		/// <param name="path">Directory to get content from.</param>
		/// <returns>Content list from specified directory.</returns>
		public List<string> ListDirectory(string path)
		{
			return AttachedDevice.InvokeOnDispatcher<List<string>, string>(ListDirectoryCore, path);
		}

		/// <summary>
		/// Returns null when the listing fails and an empty list when the directory is empty.
		/// Callers such as RemovePathRecursiveCore rely on that difference.
		/// </summary>
		private List<string> ListDirectoryCore(string path)
		{
			List<string> result = null;
			nint pathRef = CoreFoundationNative.CreateCFStringFromString(path);
			nint operation = AFCOperationCreateReadDirectory(IntPtr.Zero, pathRef, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				if (IsOperationSuccessful(operation))
				{
                    object[] entries = CoreFoundationNative.ConvertCFArrayToObjects(AFCOperationGetResultObject(operation), false);
					if (entries != null)
					{
                        result = new List<string>();
						for (int i = 0; i < entries.Length; i++)
						{
                            string name = entries[i] as string;
							if (name != null)
							{
								// The "." and ".." entries are skipped so callers can recurse over
								// the result without looping back into the same or the parent
								// directory.
								if (name != ".")
								{
									if (name != "..")
									{
										result.Add(name);
									}
								}
							}
						}
					}
				}
				CoreFoundationNative.ReleaseCFObject(operation);
				CoreFoundationNative.ReleaseCFObject(pathRef);
			}
			return result;
		}

		/// <summary>
		/// Gets information about path specified.
		/// Information may also be obtained about file pointed to by specified symbolic link.
		/// </summary>
		/// <param name="path">File path to get information about.</param>
		/// <returns>Information about specified file. When specifies symbolic link, information about real file is returned.
		/// Returns null when file doesn't exist.</returns>
		public Dictionary<string, string> GetFileInfo(string path)
		{
			return AttachedDevice.InvokeOnDispatcher<Dictionary<string, string>, string>(GetFileInfoCore, path);
		}

		private const int MaxLinkDepth = 32;

		// Links followed so far by the running GetFileInfoCore; it runs on the dispatcher thread.
		private int linkDepth;

		/// <summary>
		/// Returns null when the path does not exist or the query fails. Values stay strings, for
		/// example st_size holds a byte count in decimal text.
		/// </summary>
		private Dictionary<string, string> GetFileInfoCore(string path)
		{
			Dictionary<string, string> result = null;
			nint pathRef = CoreFoundationNative.CreateCFStringFromString(path);
			nint operation = AFCOperationCreateGetFileInfo(IntPtr.Zero, pathRef, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				if (IsOperationSuccessful(operation))
				{
					Dictionary<object, object> values = CoreFoundationNative.ConvertCFDictionaryToObjectKeyed(AFCOperationGetResultObject(operation), false);
					if (values != null)
					{
						result = new Dictionary<string, string>();
						foreach (KeyValuePair<object, object> entry in values)
						{
							string key = entry.Key as string;
							string value = entry.Value as string;
							if (key != null && value != null)
							{
								result[key] = value;
							}
						}
                        string fileType;
                        if (result.TryGetValue("st_ifmt", out fileType))
                        {
                            // Symbolic links are followed by calling this method again on the
                            // target, so a chain of links resolves to its last target. A link
                            // entry without LinkTarget is returned as the link's own info.
                            if (fileType == "S_IFLNK")
                            {
                                string linkTarget;
                                if (result.TryGetValue("LinkTarget", out linkTarget))
                                {
                                    // If the target does not exist, the whole result becomes null
                                    // even though the link itself exists. So does a loop of links,
                                    // cut after MaxLinkDepth of them.
                                    result = null;
                                    if (linkDepth < MaxLinkDepth)
                                    {
                                        linkDepth++;
                                        try
                                        {
                                            result = GetFileInfoCore(linkTarget);
                                        }
                                        finally
                                        {
                                            linkDepth--;
                                        }
                                    }
                                    if (result != null)
                                    {
                                        // RealPath is added only when absent. With chained links,
                                        // the innermost call adds it first, so the deepest target
                                        // path is the one kept.
                                        if (!result.ContainsKey("RealPath"))
                                        {
                                            result.Add("RealPath", linkTarget);
                                        }
                                    }
                                }
                            }
                        }
					}
				}
				// The result object belongs to the operation, so it goes with it.
				CoreFoundationNative.ReleaseCFObject(operation);
				CoreFoundationNative.ReleaseCFObject(pathRef);
			}
			return result;
		}

		/// <summary>
		/// Gets whether specified file information obtained by calling GetFileInfo is directory entry.
		/// </summary>
		/// <param name="fileInfo">Information about file obtained by calling GetFileInfo.</param>
		/// <returns>True when information represents directory, false otherwise.</returns>
		public static bool IsDirectory(Dictionary<string, string> fileInfo)
		{
            string fileType;
			// Accepts null and returns false, so it can take GetFileInfo's result without a prior
			// check.
			return fileInfo != null && fileInfo.TryGetValue("st_ifmt", out fileType) && fileType == "S_IFDIR";
        }

		/// <summary>
		/// Gets whether specified file information obtained by calling GetFileInfo is file entry.
		/// </summary>
		/// <param name="fileInfo">Information about file obtained by calling GetFileInfo.</param>
		/// <returns>True when information represents file, false otherwise.</returns>
		public static bool IsRegularFile(Dictionary<string, string> fileInfo)
		{
            string fileType;
			return fileInfo != null && fileInfo.TryGetValue("st_ifmt", out fileType) && fileType == "S_IFREG";
        }

		/// <summary>
		/// Gets file size from file information obtained by calling GetFileInfo.
		/// </summary>
		/// <param name="fileInfo">Information about file obtained by calling GetFileInfo.</param>
		/// <returns>File size in bytes.</returns>
		public static ulong GetFileSize(Dictionary<string, string> fileInfo)
		{
            // Zero is returned for directories, links, missing info and unparsable sizes alike, so
            // a zero result does not prove the file is empty.
            ulong result = 0;
			if (IsRegularFile(fileInfo))
			{
                string value;
                ulong size;
				if (fileInfo.TryGetValue("st_size", out value) && UInt64.TryParse(value, out size))
				{
                    result = size;
				}
            }
            return result;
        }

		/// <summary>
		/// Gets file modify date from file information obtained by calling GetFileInfo.
		/// </summary>
		/// <param name="fileInfo">Information about file obtained by calling GetFileInfo.</param>
		/// <returns>Date when specified file was last modified.</returns>
		public static DateTime? GetModificationTime(Dictionary<string, string> fileInfo)
		{
			// The device reports times as nanoseconds since 1970-01-01. For example,
			// 1500000000000000000 / 1e9 = 1500000000 seconds, which lands in July 2017. Unlike
			// IsDirectory, this method expects a non-null dictionary.
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            string value;
            ulong time;
			// st_mtime is preferred, and st_birthtime is used only when st_mtime is missing or not
			// a number. Null means neither is present.
			if (fileInfo.TryGetValue("st_mtime", out value) && UInt64.TryParse(value, out time))
			{
                return epoch.AddSeconds(time / NanosecondsPerSecond);
			}
			if (fileInfo.TryGetValue("st_birthtime", out value) && UInt64.TryParse(value, out time))
			{
                return epoch.AddSeconds(time / NanosecondsPerSecond);
			}
            return null;
        }

		/// <summary>
		/// Creates directory with specified name on device filesystem.
		/// </summary>
		/// <param name="path">Path of directory to create.</param>
		/// <returns>True when directory was created, false otherwise.</returns>
		public bool CreateDirectory(string path)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, string>(CreateDirectoryCore, path);
		}

		/// <summary>
		/// Returns true only when the device both processes the operation and reports a zero
		/// status.
		/// </summary>
		private bool CreateDirectoryCore(string path)
		{
			bool result = false;
			nint pathRef = CoreFoundationNative.CreateCFStringFromString(path);
			nint operation = AFCOperationCreateMakeDirectory(IntPtr.Zero, pathRef, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				result = IsOperationSuccessful(operation);
				CoreFoundationNative.ReleaseCFObject(operation);
				CoreFoundationNative.ReleaseCFObject(pathRef);
			}
			return result;
		}

		/// <summary>
		/// Deletes file or empty directory with specified name.
		/// </summary>
		/// <param name="path">Path to delete.</param>
		/// <returns>True when deletion succeed.</returns>
		public bool RemovePath(string path)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, string>(RemovePathCore, path);
		}

		private bool RemovePathCore(string path)
		{
			bool result = false;
			nint pathRef = CoreFoundationNative.CreateCFStringFromString(path);
			nint operation = AFCOperationCreateRemovePath(IntPtr.Zero, pathRef, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				result = IsOperationSuccessful(operation);
				CoreFoundationNative.ReleaseCFObject(operation);
				CoreFoundationNative.ReleaseCFObject(pathRef);
			}
			return result;
		}

		/// <summary>
		/// Deletes specified directory and all its content.
		/// </summary>
		/// <param name="path">Path to delete.</param>
		/// <returns>True when deletion succeed.</returns>
		public bool RemovePathRecursive(string path)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, string>(RemovePathRecursiveCore, path);
		}

		/// <summary>
		/// Deletes depth first, because the device only removes empty directories. The loop uses a
		/// non-short-circuit "&amp;" in its condition, but it still stops after the first failed
		/// entry.
		/// </summary>
		private bool RemovePathRecursiveCore(string path)
		{
			bool result = true;
			List<string> entries = ListDirectoryCore(path);
			if (entries != null)
			{
				for (int i = 0; (i < entries.Count) & result; i++)
				{
					// Entry paths are joined with "/", so path should not end with a separator.
					string entryPath = path + "/" + entries[i];
					Dictionary<string, string> entryInfo = GetFileInfoCore(entryPath);
					// Entries that are neither directories nor regular files are skipped. If any
					// remain, the final removal of the directory itself fails and the result is
					// false. A link to a directory (its info has RealPath) is removed itself, not
					// emptied, since its target lies outside the tree.
					if (IsDirectory(entryInfo) && !entryInfo.ContainsKey("RealPath"))
					{
						result &= RemovePathRecursiveCore(entryPath);
					}
					else if (IsDirectory(entryInfo) || IsRegularFile(entryInfo))
					{
						result &= RemovePathCore(entryPath);
					}
				}
			}
			else
			{
				result = false;
			}
			// The directory itself is removed only after all its contents were removed. A failed
			// child leaves the directory in place.
			if (result)
			{
				result &= RemovePathCore(path);
			}
			return result;
		}

		/// <summary>
		/// Renames or moves folder from one place to another.
		/// </summary>
		/// <param name="sourcePath">Source path to move.</param>
		/// <param name="destinationPath">Destination path.</param>
		/// <returns>True when success, false otherwise.</returns>
		public bool RenamePath(string sourcePath, string destinationPath)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, string, string>(RenamePathCore, sourcePath, destinationPath);
		}

		private bool RenamePathCore(string sourcePath, string destinationPath)
		{
			bool result = false;
			nint sourceRef = CoreFoundationNative.CreateCFStringFromString(sourcePath);
			nint destinationRef = CoreFoundationNative.CreateCFStringFromString(destinationPath);
			nint operation = AFCOperationCreateRenamePath(IntPtr.Zero, sourceRef, destinationRef, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				result = IsOperationSuccessful(operation);
				CoreFoundationNative.ReleaseCFObject(operation);
				CoreFoundationNative.ReleaseCFObject(sourceRef);
				CoreFoundationNative.ReleaseCFObject(destinationRef);
			}
			return result;
		}

		/// <summary>
		/// Updates specified file with the date specified.
		/// </summary>
		/// <param name="path">Path to file to update.</param>
		/// <param name="modificationTime">Mod date to apply to file.</param>
		/// <returns>True when success, false otherwise.</returns>
		public bool SetModificationTime(string path, DateTime modificationTime)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, string, DateTime>(SetModificationTimeCore, path, modificationTime);
		}

		private bool SetModificationTimeCore(string path, DateTime modificationTime)
		{
			bool result = false;
			nint pathRef = CoreFoundationNative.CreateCFStringFromString(path);
			// This is the inverse of GetModificationTime. Seconds since 1970 are scaled to
			// nanoseconds, so 1500000000 s becomes 1500000000000000000. The DateTime is used as
			// given, with no time zone conversion.
			ulong time = (ulong)((modificationTime - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds * NanosecondsPerSecond);
			nint operation = AFCOperationCreateSetModTime(IntPtr.Zero, pathRef, time, IntPtr.Zero);
			if (operation != IntPtr.Zero)
			{
				result = IsOperationSuccessful(operation);
				CoreFoundationNative.ReleaseCFObject(operation);
				CoreFoundationNative.ReleaseCFObject(pathRef);
			}
			return result;
		}

		/// <summary>
		/// Opens specified file on target device for reading or writing.
		/// </summary>
		/// <param name="path">Path to file to open.</param>
		/// <param name="access">Desired access to file.</param>
		/// <param name="share">Desired file share mode.</param>
		/// <param name="mode">Desired file mode.</param>
		/// <returns>Opened file object when succeed, null otherwise.</returns>
		public AfcFileStream OpenFile(string path, FileAccess access,
			FileShare share, FileMode mode)
		{
			// A null factory lets AfcFileStream.Open choose its default stream type.
			return AttachedDevice.InvokeOnDispatcher<AfcFileStream,
                string, FileAccess, FileShare, FileMode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, nint, bool, bool, FileShare>>(OpenFileCore,
					path, access, share, mode, null);
		}


		/// <summary>
		/// Opens specified file on target device for reading or writing.
		/// </summary>
		/// <param name="path">Path to file to open.</param>
		/// <param name="access">Desired access to file.</param>
		/// <param name="share">Desired file share mode.</param>
		/// <param name="mode">Desired file mode.</param>
		/// <param name="keepCache">True to keep the cached content once the file is closed, false to discard it.</param>
		/// <returns>Opened file object when succeed, null otherwise.</returns>
		public AfcFileStream OpenFileWithFlag(string path, FileAccess access,
			FileShare share, FileMode mode, bool keepCache)
		{
            Common.Core.Func<AfcFileStream, HouseArrestClient, string, nint, bool, bool, FileShare> streamFactory;
            // The factory captures keepCache, so each stream opened through this path is a
            // ContentCachingStream carrying that flag.
            streamFactory = delegate(HouseArrestClient client, string filePath, nint fileHandle, bool canRead, bool canWrite, FileShare fileShare)
                {
                    return new ContentCachingStream(client, filePath, fileHandle, canRead, canWrite, fileShare, keepCache);
                }
            ;
            return AttachedDevice.InvokeOnDispatcher<AfcFileStream,
                string, FileAccess, FileShare, FileMode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, nint, bool, bool, FileShare>>(OpenFileCore,
					path, access, share, mode, streamFactory);
		}


        /// <summary>
        /// Any exception from opening becomes a null result. A stream is registered in openFiles
        /// only after it has opened, so the map never holds a failed open.
        /// </summary>
        private AfcFileStream OpenFileCore(string path, FileAccess access,
            FileShare share, FileMode mode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, nint, bool, bool, FileShare> streamFactory)
        {
            AfcFileStream file;
            try
            {
                file = AfcFileStream.Open(this, path, access, share,
                    mode, streamFactory);
                if (file != null)
                {
                    List<AfcFileStream> files;
                    if (openFiles.TryGetValue(path, out files))
                    {
                        files.Add(file);
                    }
                    else
                    {
                        files = new List<AfcFileStream>();
                        files.Add(file);
                        openFiles.Add(path, files);
                    }
                }
            }
            catch (Exception)
            {
                file = null;
            }
            return file;
        }


		/// <summary>
		/// Downloads content of file at path specified to stream provided.
		/// </summary>
		/// <param name="path">Path to file to download.</param>
		/// <param name="destination">Stream to save content to.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to download file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel download of the file.</param>
		/// <returns>True when downloaded succeed, false otherwise.</returns>
		public bool DownloadFile(string path, Stream destination,
                            int chunkSize = 1024 * 4, bool resetPosition = false, CancelationObject cancelation = null)
        {
            return AttachedDevice.InvokeOnDispatcher<bool, string, Stream, int, bool, CancelationObject>(DownloadFileCore, path,
                    destination, chunkSize, resetPosition, cancelation);
		}

        private bool DownloadFileCore(string path, Stream destination,
                                    int chunkSize, bool resetPosition, CancelationObject cancelation = null)
        {
            bool result;
            try
            {
                // FileShare.None and FileMode.Open are used, so a missing file makes the download
                // return false instead of creating one.
                AfcFileStream file = OpenFileCore(path, FileAccess.Read, FileShare.None, FileMode.Open, null);
                if (file != null)
                {
                    result = DownloadFileCore(file, destination, chunkSize, resetPosition, cancelation);
                    // The stream is closed through CloseFileCore, not file.Close, so it is also
                    // removed from openFiles.
                    CloseFileCore(file);
                }
                else
                {
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }


		/// <summary>
		/// Downloads content of file at path specified to stream provided.
		/// </summary>
		/// <param name="file">Opened file to read content from.</param>
		/// <param name="destination">Stream to save content to.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to download file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel download of the file.</param>
		/// <returns>True when downloaded succeed, false otherwise.</returns>
		public bool DownloadFile(AfcFileStream file, Stream destination,
			int chunkSize = 1024 * 4, bool resetPosition = false, CancelationObject cancelation = null)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, AfcFileStream, Stream, int, bool, CancelationObject>(DownloadFileCore, file,
				destination, chunkSize, resetPosition, cancelation);
		}

		/// <summary>
		/// Reads the whole file from offset zero in chunks, whatever the stream's current position.
		/// Writing into destination starts at its current position unless resetPosition is set and
		/// the stream can seek.
		/// </summary>
		private bool DownloadFileCore(AfcFileStream file, Stream destination,
			int chunkSize, bool resetPosition, CancelationObject cancelation)
		{
			if (cancelation == null)
			{
				// A local object lets the loop and SetFinished run the same way when the caller
				// passes none.
				cancelation = new CancelationObject();
			}
			bool result;
			try
			{
				if (file != null)
				{
					long fileSize = file.GetFileSize();
					if (resetPosition)
					{
						if (destination.CanSeek)
						{
							destination.Position = 0;
						}
					}
					bool proceed = !cancelation.IsCancelationRequested;
					long offset = 0;
					// The chunk is the smaller of chunkSize and the bytes left. For example, 10000
					// bytes in 4096-byte chunks gives 4096, 4096 and 1808, then zero, which ends
					// the loop. An empty file skips the loop and succeeds.
					int length = ((fileSize - offset) > chunkSize) ? chunkSize : (int)(fileSize - offset);
					while (length > 0 && proceed)
					{
                        byte[] buffer;
						// offset advances by the bytes actually returned, not by the bytes
						// requested. An empty read before the promised size would never advance
						// it, so it ends the loop as a failed download.
						if (file.ReadBytes(offset, (uint)length, out buffer) && buffer.Length > 0)
						{
							destination.Write(buffer, 0, buffer.Length);
							offset += buffer.Length;
							length = ((fileSize - offset) >= chunkSize) ? chunkSize : (int)(fileSize - offset);
							// Cancellation is checked between chunks only. A cancelled transfer
							// stops after the current chunk and returns false.
							proceed = !cancelation.IsCancelationRequested;
							// Progress is reported after each chunk with the running total. The
							// long counts are passed as float.
							OnTransferProgress(file.Path, (uint)buffer.Length, offset, fileSize);
						}
						else
						{
							proceed = false;
						}
					}
					result = proceed;
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			// SetFinished runs on success, failure, cancellation and exceptions alike, so anyone
			// waiting on the cancellation object is always released.
			cancelation.SetFinished();
			return result;
		}


		/// <summary>
		/// Downloads content of file at path specified to stream provided.
		/// </summary>
		/// <param name="path">Path to file to download.</param>
		/// <param name="destination">Stream to save content to.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to download file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel download of the file.</param>
		/// <returns>True when downloaded succeed, false otherwise.</returns>
		public bool DownloadFileNoLock(string path, Stream destination,
			int chunkSize = 1024 * 4, bool resetPosition = false, CancelationObject cancelation = null)
		{
			// Unlike DownloadFile, only the open and close steps go through the dispatcher. The
			// copy loop runs on the caller's thread.
			bool result;
			try
			{
                AfcFileStream file = OpenFile(path, FileAccess.Read, FileShare.None, FileMode.Open);
				if (file != null)
				{
					result = DownloadFileNoLock(file, destination, chunkSize, resetPosition, cancelation);
					CloseFile(file);
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}


		/// <summary>
		/// Downloads content of file at path specified to stream provided.
		/// </summary>
		/// <param name="file">Opened file to read content from.</param>
		/// <param name="destination">Stream to save content to.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to download file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel download of the file.</param>
		/// <returns>True when downloaded succeed, false otherwise.</returns>
		public bool DownloadFileNoLock(AfcFileStream file, Stream destination,
			int chunkSize = 1024 * 4, bool resetPosition = false, CancelationObject cancelation = null)
		{
			return DownloadFileCore(file, destination, chunkSize, resetPosition, cancelation);
		}


		/// <summary>
		/// Uploads content from stream provided to file at path specified.
		/// </summary>
		/// <param name="path">Path to file on device to write content to.</param>
		/// <param name="source">Stream to read content of file from.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to upload file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel upload of the file.</param>
		/// <returns>True when uploaded succeed, false otherwise.</returns>
		public bool UploadFile(string path, Stream source,
			int chunkSize = 1024 * 4, bool resetPosition = true, CancelationObject cancelation = null)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, string, Stream, int, bool, CancelationObject>(UploadFileCore, path,
				source, chunkSize, resetPosition, cancelation);
		}

		private bool UploadFileCore(string path, Stream source,
			int chunkSize, bool resetPosition, CancelationObject cancelation = null)
		{
			bool result;
			try
			{
				// FileMode.Create truncates an existing file or creates a new one before anything
				// is written.
				AfcFileStream file = OpenFileCore(path, FileAccess.Write,
					FileShare.None, FileMode.Create, null);
				if (file != null)
				{
					result = UploadFileCore(file, source, chunkSize, resetPosition, cancelation);
					CloseFileCore(file);
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}


		/// <summary>
		/// Uploads content from stream provided to opened file.
		/// </summary>
		/// <param name="file">Opened file to write content to.</param>
		/// <param name="source">Stream to read content of file from.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to upload file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel upload of the file.</param>
		/// <returns>True when uploaded succeed, false otherwise.</returns>
		public bool UploadFile(AfcFileStream file, Stream source,
			int chunkSize = 1024 * 4, bool resetPosition = true, CancelationObject cancelation = null)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, AfcFileStream, Stream, int, bool, CancelationObject>(UploadFileCore, file,
				source, chunkSize, resetPosition, cancelation);
		}

		/// <summary>
		/// Writes start at offset zero of the device file. Reading from source starts at its
		/// current position, or at zero when resetPosition is set and the stream can seek.
		/// </summary>
		private bool UploadFileCore(AfcFileStream file, Stream source,
			int chunkSize, bool resetPosition, CancelationObject cancelation)
		{
			if (cancelation == null)
			{
				cancelation = new CancelationObject();
			}
			bool result;
			try
			{
				if (file != null)
				{
					if (resetPosition)
					{
						if (source.CanSeek)
						{
							source.Position = 0;
						}
					}
					bool proceed = !cancelation.IsCancelationRequested;
					// Each read may return fewer bytes than chunkSize, and only the bytes actually
					// read are written. An empty source writes nothing and returns true.
					byte[] buffer = new byte[chunkSize];
					long offset = 0;
					int read = 0;
					while (proceed && ((read = source.Read(buffer, 0, buffer.Length)) > 0))
					{
						if (file.WriteBytes(buffer, offset, (uint)read))
						{
							offset += read;
							// Cancellation is checked after each written chunk. A cancelled upload
							// returns false and leaves a partial file on the device. This loop
							// reports no progress and does not call SetFinished.
							proceed = !cancelation.IsCancelationRequested;
						}
						else
						{
							proceed = false;
						}
					}
					result = proceed;
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}


		/// <summary>
		/// Uploads content from stream provided to file at path specified.
		/// </summary>
		/// <param name="path">Path to file on device to write content to.</param>
		/// <param name="source">Stream to read content of file from.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to upload file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel upload of the file.</param>
		/// <returns>True when uploaded succeed, false otherwise.</returns>
		public bool UploadFileNoLock(string path, Stream source,
			int chunkSize = 1024 * 4, bool resetPosition = true, CancelationObject cancelation = null)
		{
			// Only the open and close steps are dispatched. The copy loop runs on the caller's
			// thread.
			bool result;
			try
			{
				AfcFileStream file = OpenFile(path, FileAccess.Write,
					FileShare.None, FileMode.Create);
				if (file != null)
				{
					result = UploadFileNoLock(file, source, chunkSize, resetPosition, cancelation);
					CloseFile(file);
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}


		/// <summary>
		/// Uploads content from stream provided to opened file.
		/// </summary>
		/// <param name="file">Opened file to write content to.</param>
		/// <param name="source">Stream to read content of file from.</param>
		/// <param name="chunkSize">Size in bytes of one chunk to upload file with.</param>
		/// <param name="resetPosition">True when stream position should be set to zero, false otherwise.</param>
		/// <param name="cancelation">Optional cancelation object to cancel upload of the file.</param>
		/// <returns>True when uploaded succeed, false otherwise.</returns>
		public bool UploadFileNoLock(AfcFileStream file, Stream source,
			int chunkSize = 1024 * 4, bool resetPosition = true, CancelationObject cancelation = null)
		{
			return UploadFileCore(file, source, chunkSize, resetPosition, cancelation);
		}


		/// <summary>
		/// Gets all opened instances of file at path specified.
		/// </summary>
		/// <param name="path">Path to search to.</param>
		/// <returns>Array of opened instances of file at path specified.</returns>
		public AfcFileStream[] GetOpenFiles(string path)
		{
			return AttachedDevice.InvokeOnDispatcher<AfcFileStream[], string>(GetOpenFilesCore, path);
		}

		/// <summary>
		/// Returns a copy, so callers can close the streams while they iterate over it. An unknown
		/// path yields an empty array, never null.
		/// </summary>
		private AfcFileStream[] GetOpenFilesCore(string path)
		{
			List<AfcFileStream> files;
			if (!openFiles.TryGetValue(path, out files) || files == null)
			{
				files = new List<AfcFileStream>();
			}
			return files.ToArray();
		}

		/// <summary>
		/// Closes specified file on target device.
		/// </summary>
		/// <param name="file">File to close.</param>
		public void CloseFile(AfcFileStream file)
		{
			AttachedDevice.InvokeOnDispatcher<AfcFileStream>(CloseFileCore, file);
		}

		private void CloseFileCore(AfcFileStream file)
		{
			// The path is read before Close so the stream can still be found in openFiles under
			// its key.
			string path = file.Path;
			file.Close();
			List<AfcFileStream> files;
			if (openFiles.TryGetValue(path, out files))
			{
				if (files != null)
				{
					files.Remove(file);
					// The emptied list is removed so closed paths do not stay as keys.
					if (files.Count == 0)
					{
						openFiles.Remove(path);
					}
				}
			}
		}

		/// <summary>
		/// Closes all opened instances of file at path specified.
		/// </summary>
		/// <param name="path">Path to search to.</param>
		public void CloseFilesFor(string path)
		{
			AttachedDevice.InvokeOnDispatcher<string>(CloseFilesForCore, path);
		}

		/// <summary>
		/// Iterates over a copy from GetOpenFilesCore, because the key is removed only after every
		/// stream has been closed.
		/// </summary>
		private void CloseFilesForCore(string path)
		{
			foreach (AfcFileStream file in GetOpenFilesCore(path))
			{
				file.Close();
			}
			openFiles.Remove(path);
		}
		#endregion public methods

		#region internal methods

		internal bool IsOperationSuccessful(nint operation)
		{
			return AttachedDevice.InvokeOnDispatcher<bool, nint>(IsOperationSuccessfulCore, operation);
		}

		/// <summary>
		/// Runs the operation synchronously on this connection with a zero timeout. It succeeds
		/// only when both the processing call and the operation's own status return zero.
		/// Exceptions from the native layer count as failure.
		/// </summary>
		private bool IsOperationSuccessfulCore(nint operation)
		{
			try
			{
				return (AFCConnectionProcessOperation(afcConnection, operation, 0) == 0)
					&&
						(AFCOperationGetResultStatus(operation) == 0);
			}
			catch
			{
				return false;
			}
		}

		internal nint GetResultObject(nint operation)
		{
			return AttachedDevice.InvokeOnDispatcher<nint, nint>(GetResultObjectCore, operation);
		}

		private nint GetResultObjectCore(nint operation)
		{
			return AFCOperationGetResultObject(operation);
		}
		#endregion internal methods

		#region public events
		public event Common.Core.Action<string, uint, float, float> TransferProgress;
		/// <summary>
		/// Raised on the dispatcher thread during DownloadFileCore, once per chunk. The arguments
		/// are the path, the chunk length, the bytes so far and the file size.
		/// </summary>
		private void OnTransferProgress(string path, uint chunkLength, long transferred, long total)
		{
			Common.Core.Action<string, uint, float, float> handler = TransferProgress;
			if (handler != null)
			{
				handler(path, chunkLength, transferred, total);
			}
		}
		#endregion public events
	}
}
