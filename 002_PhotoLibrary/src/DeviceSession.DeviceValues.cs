/*
 * Reads identity, hardware, firmware and carrier values from a connected device and exposes each
 * one as a string property on the session, plus a resolved LibraryField product. Every public
 * getter hands a private Get method to InvokeOnDispatcher, so the device work runs through that
 * helper and not directly on the caller's path. Each Get method caches its result in a field. It
 * queries the device only while that field is null. It keeps only non-empty answers, so a failed
 * or empty read is retried on the next access. Most reads are gated on IsDeviceReadyCore and
 * followed by RefreshStateCore; a few use a different gate or none.
 */
using System;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        /// <summary>
        /// The public getter does no device work itself; the private GetUses24HourClock below holds
        /// the lookup and caching logic.
        /// </summary>
        public string Uses24HourClock
        {
            get
            {
                // Wrapping the method group in a Common.Core.Func lets InvokeOnDispatcher run it
                // and hand back its string result. Every property in this file uses the same
                // shape.
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetUses24HourClock));
            }
        }
        /// <summary>
        /// Unlike most getters here, this one neither checks IsDeviceReadyCore nor calls
        /// RefreshStateCore. It queries the handle whenever the cache is empty, whatever the device
        /// state.
        /// </summary>
        private string GetUses24HourClock(){
            // The null field means "not yet known". Once a non-empty value is stored, later calls
            // return it without touching the device again.
            if (uses24HourClock == null)
            {
                string Value = null;
                // Any exception from the native call or the string conversion is swallowed,
                // leaving Value null. The caller then sees null rather than an error.
                try
                {
                    // The key is turned into a CFString and passed to AMDeviceCopyValue with a
                    // zero pointer as the domain argument. The CFString result is then converted
                    // back to a .NET string.
                    Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("Uses24HourClock")), true);
                }
                catch
                {
                }
                // Both null and "" are left uncached. For example, a first read that yields ""
                // returns null, and the next access asks the device again.
                if (!string.IsNullOrEmpty(Value))
                {
                    uses24HourClock = Value;
                }
            }
            // Returns null if the read failed or came back empty, otherwise the cached string.
            return uses24HourClock;
        }
        public string WeDelivered
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetWeDelivered));
            }
        }
        /// <summary>
        /// Same ungated pattern as GetUses24HourClock: no readiness check and no state refresh
        /// around the query.
        /// </summary>
        private string GetWeDelivered(){
            if (weDelivered == null)
            {
                string Value = null;
                try
                {
                    Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("WeDelivered")), true);
                }
                catch
                {
                }
                if (!string.IsNullOrEmpty(Value))
                {
                    // The cache is written only here, so a value read once is never refreshed from
                    // the device during this session object's life.
                    weDelivered = Value;
                }
            }
            return weDelivered;
        }
        public string ActivationState
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetActivationState));
            }
        }
        /// <summary>
        /// This getter and most of those after it add a readiness gate. When IsDeviceReadyCore is
        /// false, the device is not queried at all and the method returns whatever is cached, which
        /// is null on a first call.
        /// </summary>
        private string GetActivationState(){
            if (activationState == null)
            {
                // If the device is not ready, this whole block is skipped and nothing is cached,
                // so a later call after the device becomes ready will still try.
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        // The key string must match the device's key exactly. The literal, not the
                        // property name, is what is sent.
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("ActivationState")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        activationState = Value;
                    }
                    // RefreshStateCore runs after every attempted read, whether the read
                    // succeeded, came back empty or threw. It does not run when the readiness gate
                    // failed.
                    RefreshStateCore();
                }
            }
            // Possible results: the cached value; null when the device was not ready; or null when
            // the read failed or returned empty.
            return activationState;
        }
        public string ActivityUrl
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetActivityUrl));
            }
        }
        /// <summary>
        /// Gated read cached in activityUrl, following the same order: check the cache, check
        /// readiness, read, store if non-empty, refresh.
        /// </summary>
        private string GetActivityUrl(){
            if (activityUrl == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        // The key is spelled "ActivityURL", differing in case from the property
                        // name, so renaming the property must leave this literal unchanged.
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("ActivityURL")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        activityUrl = Value;
                    }
                    RefreshStateCore();
                }
            }
            return activityUrl;
        }
        public string BasebandBootloaderVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetBasebandBootloaderVersion));
            }
        }
        /// <summary>
        /// Gated cached read of the "BasebandBootloaderVersion" key, identical in flow to
        /// GetActivationState.
        /// </summary>
        private string GetBasebandBootloaderVersion(){
            if (basebandBootloaderVersion == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("BasebandBootloaderVersion")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        basebandBootloaderVersion = Value;
                    }
                    RefreshStateCore();
                }
            }
            return basebandBootloaderVersion;
        }
        public string BasebandStatus
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetBasebandStatus));
            }
        }
        /// <summary>
        /// This is the only getter here that calls RefreshStateCore both before and after the
        /// device query.
        /// </summary>
        private string GetBasebandStatus(){
            if (basebandStatus == null)
            {
                if (IsDeviceReadyCore())
                {
                    // This first refresh runs after the readiness check passed and before
                    // AMDeviceCopyValue, so the query sees whatever state RefreshStateCore leaves
                    // behind.
                    RefreshStateCore();
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("BasebandStatus")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        basebandStatus = Value;
                    }
                    // The second refresh runs after the attempt regardless of outcome, as in the
                    // other gated getters.
                    RefreshStateCore();
                }
            }
            return basebandStatus;
        }
        public string BasebandVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetBasebandVersion));
            }
        }
        /// <summary>
        /// Gated cached read of "BasebandVersion". It retries on later calls while the device keeps
        /// returning nothing.
        /// </summary>
        private string GetBasebandVersion(){
            if (basebandVersion == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("BasebandVersion")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        basebandVersion = Value;
                    }
                    RefreshStateCore();
                }
            }
            return basebandVersion;
        }
        public string BluetoothAddress
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetBluetoothAddress));
            }
        }
        /// <summary>
        /// Gated cached read of "BluetoothAddress". An exception during the read leaves
        /// bluetoothAddress null and still triggers the refresh.
        /// </summary>
        private string GetBluetoothAddress(){
            if (bluetoothAddress == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("BluetoothAddress")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        bluetoothAddress = Value;
                    }
                    RefreshStateCore();
                }
            }
            return bluetoothAddress;
        }
        public string BuildVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetBuildVersion));
            }
        }
        /// <summary>
        /// Gated cached read of "BuildVersion", following the same check, read, store and refresh
        /// order.
        /// </summary>
        private string GetBuildVersion(){
            if (buildVersion == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("BuildVersion")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        buildVersion = Value;
                    }
                    RefreshStateCore();
                }
            }
            return buildVersion;
        }
        public string CpuArchitecture
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetCpuArchitecture));
            }
        }
        private string GetCpuArchitecture(){
            if (cpuArchitecture == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        // The key literal "CPUArchitecture" differs in casing from the property
                        // and field names. The device is asked with this exact spelling.
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("CPUArchitecture")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        cpuArchitecture = Value;
                    }
                    RefreshStateCore();
                }
            }
            return cpuArchitecture;
        }
        public string DeviceClass
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetDeviceClass));
            }
        }
        /// <summary>
        /// Gated cached read of "DeviceClass", stored in deviceClass only when non-empty.
        /// </summary>
        private string GetDeviceClass(){
            if (deviceClass == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("DeviceClass")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        deviceClass = Value;
                    }
                    RefreshStateCore();
                }
            }
            return deviceClass;
        }
        public string DeviceColor
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetDeviceColor));
            }
        }
        /// <summary>
        /// Besides backing DeviceColor, this method is called directly by GetProduct. A color read
        /// triggered there fills the same deviceColor cache.
        /// </summary>
        private string GetDeviceColor(){
            if (deviceColor == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("DeviceColor")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        deviceColor = Value;
                    }
                    RefreshStateCore();
                }
            }
            return deviceColor;
        }
        /// <summary>
        /// Unlike the string properties, this one returns a LibraryField built from several device
        /// values rather than one raw key.
        /// </summary>
        public LibraryField Product
        {
            get
            {
                return this.InvokeOnDispatcher<LibraryField>(new Common.Core.Func<LibraryField>(GetProduct));
            }
        }
        /// <summary>
        /// There is no null check on product. Each access recomputes it and overwrites the field,
        /// so it reflects whatever the three inputs return at that moment.
        /// </summary>
        private LibraryField GetProduct(){
            // The private GetModelNumber and GetDeviceColor are called directly, not through their
            // public properties. This code already runs inside the dispatcher call made by
            // Product. Each of them may hit the device once if its cache is still empty, then
            // serves the cached value. If one returns null, ResolveModel receives that null.
            product = DeviceResolver.ResolveModel(ReadProductType(), GetModelNumber(), GetDeviceColor());
            return product;
        }
        public string DeviceName
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetDeviceName));
            }
        }
        /// <summary>
        /// Gated cached read of the "DeviceName" key. Its cache is separate from deviceNameDirect
        /// even though both read the same key.
        /// </summary>
        private string GetDeviceName(){
            if (deviceName == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("DeviceName")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        deviceName = Value;
                    }
                    RefreshStateCore();
                }
            }
            return deviceName;
        }
        public string DeviceNameDirect
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetDeviceNameDirect));
            }
        }
        /// <summary>
        /// Reads the same "DeviceName" key as GetDeviceName but uses its own cache and its own
        /// gate. Filling one of the two caches does not fill the other.
        /// </summary>
        private string GetDeviceNameDirect(){
            if (deviceNameDirect == null)
            {
                // Instead of IsDeviceReadyCore, this calls AMDeviceConnect on the handle and
                // proceeds only when it returns 0. Any other return skips the query and leaves the
                // method returning the cached value, which is null on a first call.
                if (AMDeviceConnect(ActiveHandle) == 0)
                {
                    string Value = null;
                    try
                    {
                        // Same key as GetDeviceName, so both properties read one device value
                        // through different gates.
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("DeviceName")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        deviceNameDirect = Value;
                    }
                    // The refresh runs after the attempt, but only on the path where
                    // AMDeviceConnect returned 0.
                    RefreshStateCore();
                }
            }
            return deviceNameDirect;
        }
        public string FirmwareVersion
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetFirmwareVersion));
            }
        }
        /// <summary>
        /// Gated cached read of "FirmwareVersion". An empty answer stays uncached and is asked for
        /// again next time.
        /// </summary>
        private string GetFirmwareVersion(){
            if (firmwareVersion == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("FirmwareVersion")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        firmwareVersion = Value;
                    }
                    RefreshStateCore();
                }
            }
            return firmwareVersion;
        }
        public string HardwareModel
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetHardwareModel));
            }
        }
        /// <summary>
        /// Gated cached read of "HardwareModel", following the same order as the other gated
        /// getters.
        /// </summary>
        private string GetHardwareModel(){
            if (hardwareModel == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("HardwareModel")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        hardwareModel = Value;
                    }
                    RefreshStateCore();
                }
            }
            return hardwareModel;
        }
        public string HardwarePlatform
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetHardwarePlatform));
            }
        }
        /// <summary>
        /// Gated cached read of "HardwarePlatform"; a failed read returns null and still triggers
        /// the state refresh.
        /// </summary>
        private string GetHardwarePlatform(){
            if (hardwarePlatform == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("HardwarePlatform")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        hardwarePlatform = Value;
                    }
                    RefreshStateCore();
                }
            }
            return hardwarePlatform;
        }
        public string IntegratedCircuitCardIdentity
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetIntegratedCircuitCardIdentity));
            }
        }
        /// <summary>
        /// Gated cached read of "IntegratedCircuitCardIdentity". When the device gives no value,
        /// null is returned and the key is asked for again on each later access.
        /// </summary>
        private string GetIntegratedCircuitCardIdentity(){
            if (integratedCircuitCardIdentity == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("IntegratedCircuitCardIdentity")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        integratedCircuitCardIdentity = Value;
                    }
                    RefreshStateCore();
                }
            }
            return integratedCircuitCardIdentity;
        }
        public string InternationalMobileEquipmentIdentity
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetInternationalMobileEquipmentIdentity));
            }
        }
        /// <summary>
        /// Gated cached read of "InternationalMobileEquipmentIdentity", with the same retry on null
        /// or empty.
        /// </summary>
        private string GetInternationalMobileEquipmentIdentity(){
            if (internationalMobileEquipmentIdentity == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("InternationalMobileEquipmentIdentity")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        internationalMobileEquipmentIdentity = Value;
                    }
                    RefreshStateCore();
                }
            }
            return internationalMobileEquipmentIdentity;
        }
        public string InternationalMobileSubscriberIdentity
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetInternationalMobileSubscriberIdentity));
            }
        }
        /// <summary>
        /// Gated cached read of "InternationalMobileSubscriberIdentity". The cache holds only the
        /// first non-empty value seen.
        /// </summary>
        private string GetInternationalMobileSubscriberIdentity(){
            if (internationalMobileSubscriberIdentity == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("InternationalMobileSubscriberIdentity")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        internationalMobileSubscriberIdentity = Value;
                    }
                    RefreshStateCore();
                }
            }
            return internationalMobileSubscriberIdentity;
        }
        public string MlbSerialNumber
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetMlbSerialNumber));
            }
        }
        /// <summary>
        /// Gated cached read whose key literal differs in casing from the property name.
        /// </summary>
        private string GetMlbSerialNumber(){
            if (mlbSerialNumber == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        // The device is queried with the exact spelling "MLBSerialNumber", not the
                        // property's casing.
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("MLBSerialNumber")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        mlbSerialNumber = Value;
                    }
                    RefreshStateCore();
                }
            }
            return mlbSerialNumber;
        }
        public string MobileSubscriberCountryCode
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetMobileSubscriberCountryCode));
            }
        }
        /// <summary>
        /// Gated cached read of "MobileSubscriberCountryCode"; nothing is stored until the device
        /// returns a non-empty string.
        /// </summary>
        private string GetMobileSubscriberCountryCode(){
            if (mobileSubscriberCountryCode == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("MobileSubscriberCountryCode")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        mobileSubscriberCountryCode = Value;
                    }
                    RefreshStateCore();
                }
            }
            return mobileSubscriberCountryCode;
        }
        public string MobileSubscriberNetworkCode
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetMobileSubscriberNetworkCode));
            }
        }
        /// <summary>
        /// Gated cached read of "MobileSubscriberNetworkCode", using the same readiness gate and
        /// the refresh afterwards.
        /// </summary>
        private string GetMobileSubscriberNetworkCode(){
            if (mobileSubscriberNetworkCode == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("MobileSubscriberNetworkCode")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        mobileSubscriberNetworkCode = Value;
                    }
                    RefreshStateCore();
                }
            }
            return mobileSubscriberNetworkCode;
        }
        public string ModelNumber
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetModelNumber));
            }
        }
        /// <summary>
        /// Also called directly by GetProduct, so a Product access can fill this cache before
        /// ModelNumber is ever read through its property.
        /// </summary>
        private string GetModelNumber(){
            if (modelNumber == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("ModelNumber")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        modelNumber = Value;
                    }
                    RefreshStateCore();
                }
            }
            return modelNumber;
        }
        public string PartitionType
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(GetPartitionType));
            }
        }
        /// <summary>
        /// Gated cached read of "PartitionType"; a not-ready device yields null without any query.
        /// </summary>
        private string GetPartitionType(){
            if (partitionType == null)
            {
                if (IsDeviceReadyCore())
                {
                    string Value = null;
                    try
                    {
                        Value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, default(IntPtr), CoreFoundationNative.CreateCFStringFromString("PartitionType")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(Value))
                    {
                        partitionType = Value;
                    }
                    RefreshStateCore();
                }
            }
            return partitionType;
        }
        /// <summary>
        /// The getter delegates to ReadPhoneNumber through the dispatcher. No cache field or
        /// readiness gate is applied here.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(ReadPhoneNumber));
            }
        }
    }
}
