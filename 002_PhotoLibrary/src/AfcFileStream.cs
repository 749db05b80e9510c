/*
 * Wraps a file opened through the native AFC library as a handle plus access flags and a share
 * mode. Each public operation runs its private Core counterpart on the device session's dispatcher
 * via InvokeOnDispatcher. A Core method builds a native operation for the handle, asks the client
 * whether it succeeded, reads any result, and releases the operation. Open turns a FileMode and
 * FileAccess pair into an AFC open mode and passes the resulting handle to a creator delegate, so
 * subclasses can supply their own stream type. Close and the finalizer both end in CloseCore,
 * which sets Closed before issuing the native close.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
namespace PhotoLibrary {
public class AfcFileStream {
/// <summary>
/// Each entry point returns a native operation object, or zero when it cannot be built; callers
/// check for zero before asking the client for the outcome.
/// </summary>
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCOperationCreateOpenFile", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateOpenFileOperation(IntPtr allocator, IntPtr path, AfcOpenMode mode, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateReadOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateReadOperation(IntPtr descriptor, IntPtr buffer, IntPtr bufferDeallocator, uint length, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateWriteOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateWriteOperation(IntPtr descriptor, IntPtr data, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateGetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateGetPositionOperation(IntPtr descriptor, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetPositionOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateSetPositionOperation(IntPtr descriptor, SeekOrigin origin, long offset, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateSetSizeOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateSetSizeOperation(IntPtr descriptor, ulong size, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateCloseOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateCloseOperation(IntPtr descriptor, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateLockOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateLockOperation(IntPtr descriptor, [MarshalAs(UnmanagedType.I1)] bool exclusive, IntPtr context);
[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCFileDescriptorCreateUnlockOperation", CallingConvention = CallingConvention.Cdecl)]
private static extern IntPtr CreateUnlockOperation(IntPtr descriptor, IntPtr context);
private HouseArrestClient client;
private string path;
/// <summary>
/// Native file descriptor from the open operation; every Core method passes it to the native calls.
/// </summary>
private IntPtr handle = IntPtr.Zero;
private bool canRead;
private bool canWrite;
private FileShare share;
/// <summary>
/// Set by CloseCore and checked by Close and the finalizer so the native close is issued at most
/// once through those paths.
/// </summary>
protected bool Closed;
protected AfcFileStream(HouseArrestClient client, string path, IntPtr handle, bool canRead, bool canWrite, FileShare share) {
this.client = client;
this.path = path;
this.handle = handle;
this.canRead = canRead;
this.canWrite = canWrite;
this.share = share;
}
public HouseArrestClient Device {
get {
return client;
}
}
public string Path {
get {
return path;
}
}
public bool CanRead {
get {
return canRead;
}
}
public bool CanWrite {
get {
return canWrite;
}
}
public FileShare Share {
get {
return share;
}
}
public virtual bool IsClosed {
get {
// Read on the dispatcher so the check is ordered with a CloseCore running there.
return client.Device.InvokeOnDispatcher<bool>(new Common.Core.Func<bool>(GetIsClosed));
}
}
/// <summary>
/// Returns null when the mode pair has no mapping or any native step fails. Without a creator, a
/// plain AfcFileStream is built; the delegate and arguments go to the dispatcher as an object array
/// and the result is cast back.
/// </summary>
internal static AfcFileStream Open(HouseArrestClient client, string path, FileAccess access, FileShare share, FileMode mode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, IntPtr, bool, bool, FileShare> creator = null) {
DeviceSession session = client.Device;
Common.Core.Func<AfcFileStream, HouseArrestClient, string, FileAccess, FileShare, FileMode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, IntPtr, bool, bool, FileShare>> open = new Common.Core.Func<AfcFileStream, HouseArrestClient, string, FileAccess, FileShare, FileMode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, IntPtr, bool, bool, FileShare>>(OpenCore);
Common.Core.Func<AfcFileStream, HouseArrestClient, string, IntPtr, bool, bool, FileShare> streamCreator = creator ?? ((owner, filePath, fileHandle, readable, writable, fileShare) => new AfcFileStream(owner, filePath, fileHandle, readable, writable, fileShare));
return (AfcFileStream)session.InvokeOnDispatcher(open, new object[] { client, path, access, share, mode, streamCreator });
}
private static AfcFileStream OpenCore(HouseArrestClient client, string path, FileAccess access, FileShare share, FileMode mode, Common.Core.Func<AfcFileStream, HouseArrestClient, string, IntPtr, bool, bool, FileShare> creator) {
AfcFileStream stream = null;
AfcOpenMode? openMode = null;
// Examples: Create with Read falls to the last branch and opens CreateReadWrite; Open with Read
// opens Read; Append only works with Write and opens Write. Any other pair, including
// OpenOrCreate, leaves openMode null and yields null.
switch (mode) {
case FileMode.CreateNew:
case FileMode.Create:
case FileMode.Truncate:
if (access == FileAccess.Write) {
openMode = AfcOpenMode.CreateWrite;
}
else if (access == FileAccess.ReadWrite) {
openMode = AfcOpenMode.CreateReadWrite;
}
else {
openMode = AfcOpenMode.CreateReadWrite;
}
break;
case FileMode.Open:
if (access == FileAccess.Read) {
openMode = AfcOpenMode.Read;
}
else if (access == FileAccess.Write) {
openMode = AfcOpenMode.Write;
}
else if (access == FileAccess.ReadWrite) {
openMode = AfcOpenMode.ReadWrite;
}
break;
case FileMode.Append:
if (access == FileAccess.Write) {
openMode = AfcOpenMode.Write;
}
break;
}
if (openMode != null) {
// The CFString path is released after the open attempt whether or not it succeeded.
IntPtr cfPath = CoreFoundationNative.CreateCFStringFromString(path);
if (cfPath != IntPtr.Zero) {
IntPtr operation = CreateOpenFileOperation(IntPtr.Zero, cfPath, openMode.Value, IntPtr.Zero);
if (operation != IntPtr.Zero) {
if (client.IsOperationSuccessful(operation)) {
IntPtr fileHandle = client.GetResultObject(operation);
if (fileHandle != IntPtr.Zero) {
// Flags come from the access bits, not the open mode: ReadWrite gives both true, while Create with
// Read reports only CanRead even though it opened CreateReadWrite.
stream = creator(client, path, fileHandle, (access & FileAccess.Read) != 0, (access & FileAccess.Write) != 0, share);
}
}
}
CoreFoundationNative.ReleaseCFObject(cfPath);
}
}
return stream;
}
public bool ImportFrom(Stream stream, int bufferSize = 4096, bool closeStream = false) {
// Hands this stream and the target to the client's DownloadFile. The default leaves the target
// open, which CreateStream needs so it can rewind it.
return client.DownloadFile(this, stream, bufferSize, closeStream, null);
}
public bool ExportTo(Stream stream, int bufferSize = 4096, bool closeStream = true) {
// Hands this stream and the source to the client's UploadFile; by default the source stream is
// closed afterwards.
return client.UploadFile(this, stream, bufferSize, closeStream, null);
}
/// <summary>
/// The file's content as a Stream positioned at its start: the device file is read whole into
/// memory. Null when the download fails.
/// </summary>
public virtual Stream CreateStream() {
MemoryStream content = new MemoryStream();
if (!ImportFrom(content)) {
return null;
}
content.Position = 0;
return content;
}
public virtual long GetPosition() {
return client.Device.InvokeOnDispatcher<long>(new Common.Core.Func<long>(GetPositionCore));
}
private long GetPositionCore() {
// Stays -1 when the operation cannot be built or fails, which never equals a valid offset in the
// read and write checks.
long position = -1;
IntPtr operation = CreateGetPositionOperation(handle, IntPtr.Zero);
if (operation != IntPtr.Zero) {
if (client.IsOperationSuccessful(operation)) {
// The result belongs to the operation, which is released once it has been read.
position = Convert.ToInt64(CoreFoundationNative.ConvertCFNumberToObject(client.GetResultObject(operation), false));
}
CoreFoundationNative.ReleaseCFObject(operation);
}
return position;
}
public virtual bool Seek(long offset, SeekOrigin origin) {
return client.Device.InvokeOnDispatcher<bool, long, SeekOrigin>(new Common.Core.Func<bool, long, SeekOrigin>(SeekCore), offset, origin);
}
private bool SeekCore(long offset, SeekOrigin origin) {
bool success = false;
IntPtr operation = CreateSetPositionOperation(handle, origin, offset, IntPtr.Zero);
if (operation != IntPtr.Zero) {
success = client.IsOperationSuccessful(operation);
CoreFoundationNative.ReleaseCFObject(operation);
}
return success;
}
public virtual bool SetLength(ulong size) {
return client.Device.InvokeOnDispatcher<bool, ulong>(new Common.Core.Func<bool, ulong>(SetLengthCore), size);
}
private bool SetLengthCore(ulong size) {
bool success = false;
IntPtr operation = CreateSetSizeOperation(handle, size, IntPtr.Zero);
if (operation != IntPtr.Zero) {
success = client.IsOperationSuccessful(operation);
CoreFoundationNative.ReleaseCFObject(operation);
}
return success;
}
public virtual long GetFileSize() {
// Size comes from the client's file info for the path, not from the open handle.
return (long)HouseArrestClient.GetFileSize(client.GetFileInfo(path));
}
public virtual bool ReadBytes(long offset, uint count, out byte[] data) {
data = client.Device.InvokeOnDispatcher<byte[], long, uint>(new Common.Core.Func<byte[], long, uint>(ReadBytesCore), offset, count);
return data != null;
}
/// <summary>
/// Returns null on any failure. The count is capped below int.MaxValue because AllocHGlobal takes
/// an int; a count of 3,000,000,000 fits a uint but returns null here.
/// </summary>
private byte[] ReadBytesCore(long offset, uint count) {
byte[] data = null;
if (count < int.MaxValue) {
// Seeking is skipped when the descriptor already sits at the offset, so sequential reads such as
// 4096 bytes at 0, then at 4096, avoid a seek.
if (GetPositionCore() == offset || SeekCore(offset, SeekOrigin.Begin)) {
IntPtr buffer = Marshal.AllocHGlobal((int)count);
if (buffer != IntPtr.Zero) {
// The scratch buffer is given a null deallocator, so this method owns it; conversion to a managed
// array must stay before the FreeHGlobal below.
IntPtr operation = CreateReadOperation(handle, buffer, CoreFoundationNative.GetCFAllocatorNull(), count, IntPtr.Zero);
if (operation != IntPtr.Zero) {
if (client.IsOperationSuccessful(operation)) {
data = CoreFoundationNative.ConvertCFDataToBytes(client.GetResultObject(operation), false);
}
CoreFoundationNative.ReleaseCFObject(operation);
}
Marshal.FreeHGlobal(buffer);
}
}
}
return data;
}
public virtual bool WriteBytes(byte[] data, long offset, uint length) {
return client.Device.InvokeOnDispatcher<bool, byte[], long, uint>(new Common.Core.Func<bool, byte[], long, uint>(WriteBytesCore), data, offset, length);
}
private bool WriteBytesCore(byte[] data, long offset, uint length) {
bool success = false;
// Same position check as ReadBytesCore; a failed seek skips the write and returns false.
if (GetPositionCore() == offset || SeekCore(offset, SeekOrigin.Begin)) {
// Only the first length bytes of data go into the CFData, which is released after the write
// operation.
IntPtr cfData = CoreFoundationNative.CreateCFDataFromBytes(data, (int)length);
if (cfData != IntPtr.Zero) {
IntPtr operation = CreateWriteOperation(handle, cfData, IntPtr.Zero);
if (operation != IntPtr.Zero) {
success = client.IsOperationSuccessful(operation);
CoreFoundationNative.ReleaseCFObject(operation);
}
CoreFoundationNative.ReleaseCFObject(cfData);
}
}
return success;
}
public virtual bool CanFlush() {
// Always true; no native flush is issued.
return true;
}
public virtual bool Lock(bool exclusive = true) {
// Defaults to an exclusive lock; Unlock releases whichever kind was taken.
return client.Device.InvokeOnDispatcher<bool, bool>(new Common.Core.Func<bool, bool>(LockCore), exclusive);
}
private bool LockCore(bool exclusive) {
bool success = false;
IntPtr operation = CreateLockOperation(handle, exclusive, IntPtr.Zero);
if (operation != IntPtr.Zero) {
success = client.IsOperationSuccessful(operation);
CoreFoundationNative.ReleaseCFObject(operation);
}
return success;
}
public virtual bool Unlock() {
return client.Device.InvokeOnDispatcher<bool>(new Common.Core.Func<bool>(UnlockCore));
}
private bool UnlockCore() {
bool success = false;
IntPtr operation = CreateUnlockOperation(handle, IntPtr.Zero);
if (operation != IntPtr.Zero) {
success = client.IsOperationSuccessful(operation);
CoreFoundationNative.ReleaseCFObject(operation);
}
return success;
}
internal virtual void Close() {
// Exceptions from the dispatcher are swallowed, so a call from the finalizer cannot throw.
if (!Closed) {
try {
client.Device.InvokeOnDispatcher(new Common.Core.Action(CloseCore));
}
catch {
}
}
}
private void CloseCore() {
// Set before the native close, so even a failed close leaves the stream counted as closed and it
// is not retried.
Closed = true;
IntPtr operation = CreateCloseOperation(handle, IntPtr.Zero);
if (operation != IntPtr.Zero) {
// The outcome is checked but ignored; only the operation's release matters here.
client.IsOperationSuccessful(operation);
CoreFoundationNative.ReleaseCFObject(operation);
}
}
~AfcFileStream() {
// Closing from the finalizer still goes through the dispatcher via Close.
if (!Closed) {
try {
Close();
}
catch {
}
}
}
private bool GetIsClosed() {
return Closed;
}
/// <summary>
/// Values are passed as the mode argument of the native open call; OpenCore only produces Read,
/// Write, ReadWrite, CreateWrite and CreateReadWrite.
/// </summary>
private enum AfcOpenMode : ulong {
None = 0,
Read = 1,
ReadWrite = 2,
CreateWrite = 3,
CreateReadWrite = 4,
Write = 5,
Append = 6,
Reserved7 = 7
}
}
}
