/*
 * Answers whether a device session may be activated and whether it already is, and reads a set of
 * named string values from the device. Activation and every value property hand their work to
 * InvokeOnDispatcher, and the private helpers they wrap do the real work against monitor,
 * DeviceMonitor or the device. Each string value is fetched with AMDeviceCopyValue on ActiveHandle
 * under its own key. The first non-empty answer is kept in a per-value field, and failures or
 * empty answers are not kept. Equality, hashing and handle matching all rest on the raw pointer
 * values of primaryHandle and secondaryHandleField, and dispatcher exceptions are forwarded to
 * ErrorOccurred subscribers.
 */
using System;
using System.Windows.Threading;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        bool CanActivate()
        {
            // The support flag is read once into a local, so HasValue and Value come from the same
            // answer. Example: support is null and the primary connection is present, so the
            // result is true. Support is true and the primary connection is present, so the code
            // falls through to the session and monitor checks.
            bool? airTrafficSupported = IsAirTrafficSupported;
            // A null answer on support counts the same as false. When the primary connection is
            // present, that alone permits activation, without the session or monitor checks below.
            if ((!airTrafficSupported.HasValue || !airTrafficSupported.Value) && IsPrimaryConnected)
                return true;
            // Both the session and the monitor must be usable; either one missing blocks
            // activation.
            return IsSessionActive() && monitor.IsAvailable();
        }

        /// <summary>
        /// Activate gives no result and does not call CanActivate. Whether the device ended up
        /// activated is read separately through IsActivated.
        /// </summary>
        public void Activate()
        {
            // Activation is started on the dispatcher thread, the same thread every device read
            // below uses, so monitor calls are not made concurrently with them.
            InvokeOnDispatcher(() => ActivateCore());
        }

        /// <summary>
        /// There are no checks here, only a request to the monitor, so a caller that needs the
        /// CanActivate gate must call it before Activate.
        /// </summary>
        void ActivateCore()
        {
            monitor.BeginActivation();
        }

        public bool IsActivated
        {
            // Every read goes through the dispatcher. Once isActivated holds a value, a read costs
            // no device query.
            get { return InvokeOnDispatcher(() => ResolveActivated()); }
        }

        /// <summary>
        /// There are three outcomes: a value already held in isActivated, an early false when no
        /// activation was requested and support is not confirmed, or the live answer from
        /// DeviceMonitor.
        /// </summary>
        bool ResolveActivated()
        {
            // A value already held in isActivated decides the answer, and the device is not asked
            // again.
            if (isActivated.HasValue)
                return isActivated.Value;

            // The comparison `!= true` treats a null support answer like false. Example:
            // ActivationRequested is false and IsAirTrafficSupportedCore returns null, so the
            // result is false and nothing is stored, so a later read evaluates again.
            if (!monitor.ActivationRequested && IsAirTrafficSupportedCore() != true)
                return false;

            // A positive answer is kept: a device does not go back to unactivated.
            if (DeviceMonitor.IsActivated)
                isActivated = true;
            // A false answer is not stored in isActivated, so the next read asks DeviceMonitor
            // again.
            return DeviceMonitor.IsActivated;
        }

        /// <summary>
        /// Dispatcher exceptions are passed on to ErrorOccurred subscribers. One that reached a
        /// subscriber counts as handled, so the operations thread goes on; with none it stays
        /// unhandled.
        /// </summary>
        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is decided before any subscriber runs, from whether one is attached at that
            // moment.
            e.Handled = ErrorOccurred != null;
            RaiseErrorOccurred(e.Exception);
        }

        public event Action<Exception> ErrorOccurred;
        /// <summary>
        /// Copying the delegate to a local makes the null check and the call use the same
        /// invocation list. An unsubscribe on another thread between them therefore cannot lead to
        /// calling a null delegate.
        /// </summary>
        void RaiseErrorOccurred(Exception ex)
        {
            var handler = ErrorOccurred;
            if (handler != null)
                handler(ex);
        }

        /// <summary>
        /// Two sessions are equal when their stored hash codes match, so equality follows whatever
        /// ComputeHashCode last produced for each. A null or non-DeviceSession argument fails the
        /// as cast and gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var device = obj as DeviceSession;
            if (device != null)
                return (device.GetHashCode() == GetHashCode());
            return false;
        }

        /// <summary>
        /// The hash combines the handle pointers with XOR, each taken as a 64-bit value and hashed
        /// to an int. The result is kept in a field instead of being returned.
        /// </summary>
        void ComputeHashCode()
        {
            int hash = 0;
            // An invalid handle contributes nothing, so a session with only the primary handle
            // valid hashes the same as one holding just that pointer. If both handles are invalid,
            // the hash is 0.
            if (!primaryHandle.IsInvalid)
                hash = hash ^ primaryHandle.DangerousGetHandle().ToInt64().GetHashCode();
            if (!secondaryHandleField.IsInvalid)
                hash = hash ^ secondaryHandleField.DangerousGetHandle().ToInt64().GetHashCode();
            // GetHashCode and Equals read this stored value, so they reflect a handle change only
            // after ComputeHashCode runs again.
            this.hashCode = hash;
        }

        public override int GetHashCode()
        {
            // No work happens here. The value is whatever ComputeHashCode last stored.
            return hashCode;
        }

        public static bool operator ==(DeviceSession device1, DeviceSession device2)
        {
            // The casts to object make these comparisons reference null checks, so the operator
            // does not call itself recursively.
            var device1IsNull = ((object)device1) == null;
            var device2IsNull = ((object)device2) == null;
            if (device1IsNull && device2IsNull)
                return true;
            else if (device1IsNull)
                return false;
            // Here device1 is not null. A null device2 reaches Equals, which returns false through
            // its cast.
            return device1.Equals(device2);
        }

        public static bool operator !=(DeviceSession device1, DeviceSession device2)
        {
            // Defining != as the negation of == keeps the two operators consistent for every pair,
            // including nulls.
            return !(device1 == device2);
        }

        public override string ToString()
        {
            // Both raw pointer values are printed after the base type's text, whether or not the
            // handles are valid.
            return string.Format("{0} USB Handle: {1}, WiFi Handle: {2}", base.ToString(), primaryHandle.DangerousGetHandle(), secondaryHandleField.DangerousGetHandle());
        }

        public bool MatchesHandle(DeviceHandle handle)
        {
            // The handle is passed as the lambda's argument rather than captured. The comparison
            // itself is CompareHandle, run on the dispatcher.
            return InvokeOnDispatcher((lh) => CompareHandle(lh), handle);
        }

        public bool CompareHandle(DeviceHandle handle)
        {
            var theHandle = handle.DangerousGetHandle();
            // This is true when the given pointer equals either stored pointer. Unlike
            // ComputeHashCode, IsInvalid is not consulted here.
            return ((primaryHandle.DangerousGetHandle() == theHandle) || (secondaryHandleField.DangerousGetHandle() == theHandle));
        }

        public string ActivationPublicKey
        {
            // Each string value below follows one pattern: a public getter routed through
            // InvokeOnDispatcher and a private reader that caches the first non-empty answer.
            get { return InvokeOnDispatcher(() => ReadActivationPublicKey()); }
        }

        string ReadActivationPublicKey()
        {
            // The field serves as both the cache and its empty marker: null means no non-empty
            // answer has been read yet.
            if (this.activationPublicKey == null)
            {
                string value = null;
                // Any exception from creating the key, the native copy or the conversion is
                // swallowed and leaves value null.
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ActivationPublicKey")), true); }
                catch { }
                // Only a non-empty reply is stored. A null or empty reply leaves the field null,
                // so the next access queries the device again.
                if (!string.IsNullOrEmpty(value)) this.activationPublicKey = value;
            }
            return this.activationPublicKey;
        }

        public string ActivationStateAcknowledged
        {
            get { return InvokeOnDispatcher(() => ReadActivationStateAcknowledged()); }
        }

        string ReadActivationStateAcknowledged()
        {
            // This uses the same cache-once pattern for the "ActivationStateAcknowledged" key. A
            // stored answer is returned even if the device later reports something else.
            if (this.activationStateAcknowledged == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ActivationStateAcknowledged")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.activationStateAcknowledged = value;
            }
            return this.activationStateAcknowledged;
        }

        public string BasebandSerialNumber
        {
            get { return InvokeOnDispatcher(() => ReadBasebandSerialNumber()); }
        }

        string ReadBasebandSerialNumber()
        {
            // Once basebandSerialNumber is set, this method never calls AMDeviceCopyValue again
            // for the life of the session.
            if (this.basebandSerialNumber == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("BasebandSerialNumber")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.basebandSerialNumber = value;
            }
            return this.basebandSerialNumber;
        }

        public string DeviceCertificate
        {
            get { return InvokeOnDispatcher(() => ReadDeviceCertificate()); }
        }

        string ReadDeviceCertificate()
        {
            // A failed or empty read of "DeviceCertificate" costs a fresh native call on every
            // later access until one succeeds.
            if (this.deviceCertificate == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("DeviceCertificate")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.deviceCertificate = value;
            }
            return this.deviceCertificate;
        }

        public string DevicePublicKey
        {
            get { return InvokeOnDispatcher(() => ReadDevicePublicKey()); }
        }

        string ReadDevicePublicKey()
        {
            // The cache test is on the field, not on value, so a stored key is returned without
            // any device call.
            if (this.devicePublicKey == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("DevicePublicKey")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.devicePublicKey = value;
            }
            return this.devicePublicKey;
        }

        public string DieID
        {
            get { return InvokeOnDispatcher(() => ReadDieID()); }
        }

        string ReadDieID()
        {
            // The "DieID" lookup follows the same steps. Errors are not reported, and a caller
            // sees only null.
            if (this.dieID == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("DieID")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.dieID = value;
            }
            return this.dieID;
        }

        public string HostAttached
        {
            get { return InvokeOnDispatcher(() => ReadHostAttached()); }
        }

        string ReadHostAttached()
        {
            // The value is kept as the raw string the device returns. No parsing into a bool or
            // number happens here.
            if (this.hostAttached == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("HostAttached")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.hostAttached = value;
            }
            return this.hostAttached;
        }

        public string IMLockdownEverRegisteredKey
        {
            get { return InvokeOnDispatcher(() => ReadIMLockdownEverRegisteredKey()); }
        }

        string ReadIMLockdownEverRegisteredKey()
        {
            // The field and key names differ only in case. The key passed to the device is the
            // exact string shown.
            if (this.imLockdownEverRegisteredKey == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("IMLockdownEverRegisteredKey")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.imLockdownEverRegisteredKey = value;
            }
            return this.imLockdownEverRegisteredKey;
        }

        public string ITunesHasConnected
        {
            get { return InvokeOnDispatcher(() => ReadITunesHasConnected()); }
        }

        string ReadITunesHasConnected()
        {
            // The device key here starts with a lowercase letter, unlike the property name
            // ITunesHasConnected.
            if (this.iTunesHasConnected == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("iTunesHasConnected")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.iTunesHasConnected = value;
            }
            return this.iTunesHasConnected;
        }

        public string PasswordProtected
        {
            get { return InvokeOnDispatcher(() => ReadPasswordProtected()); }
        }

        string ReadPasswordProtected()
        {
            // PasswordProtected is stored once read, so a later change on the device is not seen
            // through this property.
            if (this.passwordProtected == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("PasswordProtected")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.passwordProtected = value;
            }
            return this.passwordProtected;
        }

        public string ProductionSOC
        {
            get { return InvokeOnDispatcher(() => ReadProductionSOC()); }
        }

        string ReadProductionSOC()
        {
            // The same read-once pattern applies. Callers cannot tell a missing value from a
            // failed call, since both return null.
            if (this.productionSOC == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ProductionSOC")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.productionSOC = value;
            }
            return this.productionSOC;
        }

        public string ProtocolVersion
        {
            get { return InvokeOnDispatcher(() => ReadProtocolVersion()); }
        }

        string ReadProtocolVersion()
        {
            // The protocol version is stored as the device's text. Any comparison with a number is
            // left to the caller.
            if (this.protocolVersion == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ProtocolVersion")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.protocolVersion = value;
            }
            return this.protocolVersion;
        }

        public string ProximitySensorCalibration
        {
            get { return InvokeOnDispatcher(() => ReadProximitySensorCalibration()); }
        }

        string ReadProximitySensorCalibration()
        {
            // After one non-empty answer, repeat reads of "ProximitySensorCalibration" skip the
            // native call.
            if (this.proximitySensorCalibration == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("ProximitySensorCalibration")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.proximitySensorCalibration = value;
            }
            return this.proximitySensorCalibration;
        }

        public string SBLockdownEverRegisteredKey
        {
            get { return InvokeOnDispatcher(() => ReadSBLockdownEverRegisteredKey()); }
        }

        string ReadSBLockdownEverRegisteredKey()
        {
            // This works like the IMLockdownEverRegisteredKey reader, with its own field and key.
            if (this.sbLockdownEverRegisteredKey == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("SBLockdownEverRegisteredKey")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.sbLockdownEverRegisteredKey = value;
            }
            return this.sbLockdownEverRegisteredKey;
        }

        public string SoftwareBehavior
        {
            get { return InvokeOnDispatcher(() => ReadSoftwareBehavior()); }
        }

        string ReadSoftwareBehavior()
        {
            // The value is read lazily on first access, not when the session is created.
            if (this.softwareBehavior == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("SoftwareBehavior")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.softwareBehavior = value;
            }
            return this.softwareBehavior;
        }

        public string SupportedDeviceFamilies
        {
            get { return InvokeOnDispatcher(() => ReadSupportedDeviceFamilies()); }
        }

        string ReadSupportedDeviceFamilies()
        {
            // The result is a single string, and no splitting into families is done here.
            if (this.supportedDeviceFamilies == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("SupportedDeviceFamilies")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.supportedDeviceFamilies = value;
            }
            return this.supportedDeviceFamilies;
        }

        public string TelephonyCapability
        {
            get { return InvokeOnDispatcher(() => ReadTelephonyCapability()); }
        }

        string ReadTelephonyCapability()
        {
            // As with the other readers, an exception inside the try is discarded without reaching
            // ErrorOccurred.
            if (this.telephonyCapability == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("TelephonyCapability")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.telephonyCapability = value;
            }
            return this.telephonyCapability;
        }

        public string TimeIntervalSince1970
        {
            get { return InvokeOnDispatcher(() => ReadTimeIntervalSince1970()); }
        }

        string ReadTimeIntervalSince1970()
        {
            // The value is cached like the others, so it reflects the device's answer at the first
            // successful read, not the current time.
            if (this.timeIntervalSince1970 == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("TimeIntervalSince1970")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.timeIntervalSince1970 = value;
            }
            return this.timeIntervalSince1970;
        }

        public string TimeZoneOffsetFromUTC
        {
            get { return InvokeOnDispatcher(() => ReadTimeZoneOffsetFromUTC()); }
        }

        string ReadTimeZoneOffsetFromUTC()
        {
            // The offset is kept as returned text. Once stored, it is not refreshed.
            if (this.timeZoneOffsetFromUTC == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("TimeZoneOffsetFromUTC")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.timeZoneOffsetFromUTC = value;
            }
            return this.timeZoneOffsetFromUTC;
        }

        public string SyncAgentName
        {
            get { return InvokeOnDispatcher(() => ReadTrustedHostAttached()); }
        }

        string ReadTrustedHostAttached()
        {
            // The device is queried under the "TrustedHostAttached" key, and the answer is cached
            // in trustedHostAttached.
            if (this.trustedHostAttached == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("TrustedHostAttached")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.trustedHostAttached = value;
            }
            return this.trustedHostAttached;
        }

        public string UniqueChipID
        {
            get { return InvokeOnDispatcher(() => ReadUniqueChipID()); }
        }

        string ReadUniqueChipID()
        {
            // The chip identifier is returned as the device's string, with no numeric conversion
            // here.
            if (this.uniqueChipID == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("UniqueChipID")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.uniqueChipID = value;
            }
            return this.uniqueChipID;
        }

        public string UseActivityURL
        {
            get { return InvokeOnDispatcher(() => ReadUseActivityURL()); }
        }

        string ReadUseActivityURL()
        {
            // On a null or empty reply, useActivityURL stays null and the next read retries the
            // device.
            if (this.useActivityURL == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("UseActivityURL")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.useActivityURL = value;
            }
            return this.useActivityURL;
        }

        public string UseRaptorCerts
        {
            get { return InvokeOnDispatcher(() => ReadUseRaptorCerts()); }
        }

        string ReadUseRaptorCerts()
        {
            // This is the last reader in the same pattern. Its field is set only by this method,
            // and only with a non-empty string.
            if (this.useRaptorCerts == null)
            {
                string value = null;
                try { value = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("UseRaptorCerts")), true); }
                catch { }
                if (!string.IsNullOrEmpty(value)) this.useRaptorCerts = value;
            }
            return this.useRaptorCerts;
        }
    }
}
