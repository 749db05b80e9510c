/*
 * Reads identity and configuration strings from a connected device, caches each one after the
 * first non-empty answer, and formats them into a text summary. Each public property passes its
 * private Read method to InvokeOnDispatcher instead of calling it directly. A Read method queries
 * the device only while its cached field is null and IsDeviceReadyCore reports ready. It swallows
 * any exception from the native read and calls RefreshStateCore after each attempt. The dispatcher
 * helpers at the end start a dispatcher on the current thread, set an event once its loop is
 * running, and bind a two-argument handler to fixed arguments so it can be queued as a
 * parameterless action.
 */
#region Using Directives

using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

using Common.Core;

#endregion

namespace PhotoLibrary{
	#region DeviceSession
	/// <summary>
	/// Provides a managed metadata class interface for interaction with device related tasks.
	/// </summary>
	public sealed partial class DeviceSession{

		#region Private methods

		#region Connect

		/// <summary>
		/// None is zero, so a field of this type left at its default value reads as None.
		/// </summary>
		private enum ConnectionKind : int{
			None = 0,
			Primary = 1,
			Secondary = 2
		}

		/// <summary>
		/// This returns true only for a strictly positive syncLockCount. Zero and negative counts
		/// count as false.
		/// </summary>
		private bool IsSyncLockHeld(){
			return this.syncLockCount > 0;
		}
		
		#endregion
		
		#region Read
		
		/// <summary>
		/// Lazy read with a per-field cache: once a non-empty value is stored, later calls return
		/// it without touching the device.
		/// </summary>
		private string ReadPhoneNumber(){
			if (this.phoneNumber == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						// The key string picks which device value is read, and the same pattern
						// repeats below with one key per field. If the native call or the
						// conversion throws, the empty catch leaves text null.
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("PhoneNumber")), true);
					}
					catch{}
					// Null or empty results are not cached, so the field stays null and the next
					// call queries the device again. For example, an empty phone number causes a
					// fresh read on every call.
					if (!string.IsNullOrEmpty(text)){
						this.phoneNumber = text;
					}
					// Runs after every attempt made while the device was ready, whether or not a
					// value was obtained.
					this.RefreshStateCore();
				}
			}
			// Returns null when the device was not ready and nothing was cached by an earlier
			// call.
			return this.phoneNumber;
		}
		
		/// <summary>
		/// Same lazy-cache pattern as ReadPhoneNumber, keyed on ProductType, with the same retry on
		/// null or empty results.
		/// </summary>
		private string ReadProductType(){
			if (this.productType == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ProductType")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.productType = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.productType;
		}
		/// <summary>
		/// The getter returns whatever InvokeOnDispatcher returns from ReadProductType, including
		/// null when nothing could be read.
		/// </summary>
		public string ProductType{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadProductType));
			}
		}
		
		private string ReadProductVersion(){
			if (this.productVersion == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ProductVersion")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.productVersion = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.productVersion;
		}
		public string ProductVersion{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadProductVersion));
			}
		}
		
		private string ReadRegionInfo(){
			if (this.regionInfo == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("RegionInfo")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.regionInfo = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.regionInfo;
		}
		public string RegionInfo{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadRegionInfo));
			}
		}
		
		private string ReadSerialNumber(){
			if (this.serialNumber == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("SerialNumber")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.serialNumber = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.serialNumber;
		}
		public string SerialNumber{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadSerialNumber));
			}
		}
		
		private string ReadSimStatus(){
			if (this.simStatus == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("SIMStatus")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.simStatus = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.simStatus;
		}
		public string SimStatus{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadSimStatus));
			}
		}
		
		private string ReadSoftwareBundleVersion(){
			if (this.softwareBundleVersion == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("SoftwareBundleVersion")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.softwareBundleVersion = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.softwareBundleVersion;
		}
		public string SoftwareBundleVersion{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadSoftwareBundleVersion));
			}
		}
		
		private string ReadTimeZone(){
			if (this.timeZone == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("TimeZone")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.timeZone = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.timeZone;
		}
		public string TimeZone{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadTimeZone));
			}
		}
		
		private string ReadUniqueDeviceId(){
			if (this.uniqueDeviceId == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("UniqueDeviceID")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.uniqueDeviceId = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.uniqueDeviceId;
		}
		/// <summary>
		/// Exposes the value read under the UniqueDeviceID key, cached in uniqueDeviceId, which is
		/// separate from the UniqueDeviceIdViaConnection cache.
		/// </summary>
		public string ClientIdentifier{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadUniqueDeviceId));
			}
		}
		
		private string ReadUniqueDeviceIdViaConnection(){
			if (this.uniqueDeviceIdViaConnection == null){
				// Opens its own connection instead of checking IsDeviceReadyCore, and reads only
				// when the connect call returns zero. It never calls RefreshStateCore. Its cache
				// is independent of ReadUniqueDeviceId, so both methods may query the device for
				// the same key.
				if (AMDeviceConnect(this.ActiveHandle) == 0){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("UniqueDeviceID")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.uniqueDeviceIdViaConnection = text;
					}
					// The disconnect result is never checked, so a failed disconnect
					// goes unnoticed. The cached id is kept either way.
					AMDeviceDisconnect(this.ActiveHandle);
				}
			}
			// Stays null if the connect call returned nonzero, and the next call attempts a new
			// connection.
			return this.uniqueDeviceIdViaConnection;
		}
		public string UniqueDeviceIdViaConnection{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadUniqueDeviceIdViaConnection));
			}
		}
		
		private string ReadWifiAddress(){
			if (this.wifiAddress == null){
				if (this.IsDeviceReadyCore()){
					string text = null;
					try{
						text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("WiFiAddress")), true);
					}
					catch{}
					if (!string.IsNullOrEmpty(text)){
						this.wifiAddress = text;
					}
					this.RefreshStateCore();
				}
			}
			return this.wifiAddress;
		}
		/// <summary>
		/// The property name differs from both the field and the WiFiAddress label that
		/// GetDeviceSummary prints for it.
		/// </summary>
		public string WiFiAddressValue{
			get {
				return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(this.ReadWifiAddress));
			}
		}
		
		#endregion
	
		#endregion

		#region To string
		
		/// <summary>
		/// Builds one line per value. Each label is right-aligned in a 40-character column and
		/// followed by the value or the text Null. For example, "TimeZone:" is 9 characters, so it
		/// gets 31 leading spaces. Every line ends with CRLF, including the last.
		/// </summary>
		public string GetDeviceSummary(){
			// Every getter in this expression runs when the summary is built. Each property
			// defined in this file makes its own InvokeOnDispatcher call, and any value not yet
			// cached may trigger a device read.
			return
				 "DeviceName:".PadLeft(40) + (DeviceName ?? "Null") + "\r\n" +
				 "DeviceClass:".PadLeft(40) + (DeviceClass ?? "Null") + "\r\n" +
				 "DeviceColor:".PadLeft(40) + (DeviceColor ?? "Null") + "\r\n" +
				 "SerialNumber:".PadLeft(40) + (SerialNumber ?? "Null") + "\r\n" +
				 "HardwareModel:".PadLeft(40) + (HardwareModel ?? "Null") + "\r\n" +
				 "HardwarePlatform:".PadLeft(40) + (HardwarePlatform ?? "Null") + "\r\n" +
				 "FirmwareVersion:".PadLeft(40) + (FirmwareVersion ?? "Null") + "\r\n" +
				 "BuildVersion:".PadLeft(40) + (BuildVersion ?? "Null") + "\r\n" +
				 "ProductType:".PadLeft(40) + (ProductType ?? "Null") + "\r\n" +
				 "UniqueDeviceID:".PadLeft(40) + (ClientIdentifier ?? "Null") + "\r\n" +
				 "PhoneNumber:".PadLeft(40) + (PhoneNumber ?? "Null") + "\r\n" +
				 "SIMStatus:".PadLeft(40) + (SimStatus ?? "Null") + "\r\n" +
				 "ModelNumber:".PadLeft(40) + (ModelNumber ?? "Null") + "\r\n" +
				 "ProductVersion:".PadLeft(40) + (ProductVersion ?? "Null") + "\r\n" +
				 "BasebandBootloaderVersion:".PadLeft(40) + (BasebandBootloaderVersion ?? "Null") + "\r\n" +
				 "BasebandVersion:".PadLeft(40) + (BasebandVersion ?? "Null") + "\r\n" +
				 "BasebandStatus:".PadLeft(40) + (BasebandStatus ?? "Null") + "\r\n" +
				 "BluetoothAddress:".PadLeft(40) + (BluetoothAddress ?? "Null") + "\r\n" +
				 "CPUArchitecture:".PadLeft(40) + (CpuArchitecture ?? "Null") + "\r\n" +
				 "ActivationState:".PadLeft(40) + (ActivationState ?? "Null") + "\r\n" +
				 "ActivityURL:".PadLeft(40) + (ActivityUrl ?? "Null") + "\r\n" +
				 "IntegratedCircuitCardIdentity:".PadLeft(40) + (IntegratedCircuitCardIdentity ?? "Null") + "\r\n" +
				 "InternationalMobileEquipmentIdentity:".PadLeft(40) + (InternationalMobileEquipmentIdentity ?? "Null") + "\r\n" +
				 "InternationalMobileSubscriberIdentity:".PadLeft(40) + (InternationalMobileSubscriberIdentity ?? "Null") + "\r\n" +
				 "MLBSerialNumber:".PadLeft(40) + (MlbSerialNumber ?? "Null") + "\r\n" +
				 "MobileSubscriberCountryCode:".PadLeft(40) + (MobileSubscriberCountryCode ?? "Null") + "\r\n" +
				 "MobileSubscriberNetworkCode:".PadLeft(40) + (MobileSubscriberNetworkCode ?? "Null") + "\r\n" +
				 "PartitionType:".PadLeft(40) + (PartitionType ?? "Null") + "\r\n" +
				 "RegionInfo:".PadLeft(40) + (RegionInfo ?? "Null") + "\r\n" +
				 "SoftwareBundleVersion:".PadLeft(40) + (SoftwareBundleVersion ?? "Null") + "\r\n" +
				 "TimeZone:".PadLeft(40) + (TimeZone ?? "Null") + "\r\n" +
				 "WiFiAddress:".PadLeft(40) + (WiFiAddressValue ?? "Null") + "\r\n";
		}
		
		#endregion
		
		#region Private information
		
		/// <summary>
		/// Plain accessors over session fields with no validation; SetStoredValue accepts null.
		/// </summary>
		private bool CheckSessionStarted(){
			return this.isSessionStarted;
		}
		
		private string GetStoredValue(){
			return this.storedValue;
		}
		
		private void SetStoredValue(string value){
			this.storedValue = value;
		}
		
		#endregion

		#region Dispatcher helpers

		/// <summary>
		/// Run must be called on the thread meant to own the operations dispatcher, because
		/// Dispatcher.CurrentDispatcher returns, or creates, the dispatcher of the calling thread.
		/// </summary>
		private sealed class DispatcherRunner{
			public DeviceSession Owner;
			public AutoResetEvent ResetEvent;
			public Common.Core.Action Callback;

			internal void Run(){
				// The owner's field is assigned and the exception handler attached before anything
				// is queued, so the handler is already in place when the first callback runs.
				Owner.operationsDispatcher = Dispatcher.CurrentDispatcher;
				Owner.operationsDispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(Owner.OnDispatcherUnhandledException);
				Dispatcher dispatcher = Owner.operationsDispatcher;
				Common.Core.Action callback = Callback;
				// When no Callback is given, SignalComplete becomes the default and is stored back
				// into Callback. That default needs ResetEvent to be non-null.
				if (callback == null){
					callback = Callback = new Common.Core.Action(SignalComplete);
				}
				// The callback cannot run yet because this thread is not pumping messages. It runs
				// only after Dispatcher.Run starts the loop, so when it is SignalComplete, the
				// event marks the dispatcher as live.
				dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate)callback);
				// Blocks this thread, processing queued work until the dispatcher shuts down.
				Dispatcher.Run();
			}

			/// <summary>
			/// Sets the AutoResetEvent, which releases one waiting thread and then resets
			/// automatically.
			/// </summary>
			internal void SignalComplete(){
				ResetEvent.Set();
			}
		}

		/// <summary>
		/// Captures a handler with its two arguments so that Invoke can be passed where a
		/// parameterless delegate is expected. Invoke throws NullReferenceException if Handler is
		/// null.
		/// </summary>
		private sealed class FirstActionInvoker{
			public Common.Core.Action<DeviceSession, MobileDevice> Handler;
			public DeviceSession Owner;
			public MobileDevice State;

			internal void Invoke(){
				Handler.Invoke(Owner, State);
			}
		}

		/// <summary>
		/// Has the same shape as FirstActionInvoker and binds its own handler, owner and state, so
		/// the two can be queued independently.
		/// </summary>
		private sealed class SecondActionInvoker{
			public Common.Core.Action<DeviceSession, MobileDevice> Handler;
			public DeviceSession Owner;
			public MobileDevice State;

			internal void Invoke(){
				Handler.Invoke(Owner, State);
			}
		}

		#endregion
	}
	#endregion
}
