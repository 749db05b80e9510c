/*
 * Converts between .NET values and CoreFoundation objects (strings, numbers, booleans, data,
 * arrays, dictionaries and property lists) over P/Invoke, and reads key/value lists from the
 * device library. Reading goes through ConvertCFTypeToObject, which checks the runtime type ID and
 * sends the handle to the matching converter; dictionaries and arrays call back into it for each
 * child. Writing goes the other way through ConvertObjectToCFType, which builds new objects that
 * the caller owns. Where CFIndex or CFRange crosses the boundary, the code picks 32- or 64-bit
 * overloads from PlistReader.CurrentPlatform. Each reader's release flag says whether the caller
 * hands over its reference.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Common.WinInterop.Helpers;
using Common.WinInterop.Win32;

namespace PhotoLibrary
{

    /// <summary>
    /// Static helpers only; no instance state is kept, and every handle passed in or returned is a
    /// raw CoreFoundation reference whose ownership follows the release flags and the Create/Get
    /// rules noted below.
    /// </summary>
    public sealed class CoreFoundationNative
    {
        #region P/Invoke

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool CFDictionaryContainsKey(IntPtr theDict, IntPtr key);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr __CFStringMakeConstantString(byte[] cStr);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringCreateWithBytes(IntPtr allocator, byte[] bytes,
                                                             int numBytes, StringEncoding encoding, bool isExternal);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] cStr, StringEncoding encoding);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFStringGetLength(IntPtr handle);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CFStringGetCString(IntPtr str, IntPtr buffer, int bufferSize, StringEncoding encoding);

        /// <summary>
        /// CFIndex-wide overload for 64-bit processes; the return value is the number of characters
        /// converted, and usedBufLen receives the number of bytes written.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern long CFStringGetBytes(IntPtr theString, NativeRange64 range, StringEncoding encoding, byte lossByte, bool isExternalRepresentation, IntPtr buffer, long maxBufLen, out long usedBufLen);

        /// <summary>
        /// Same call with 32-bit CFIndex and CFRange, used when the process is x86.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFStringGetBytes(IntPtr theString, NativeRange32 range, StringEncoding encoding, byte lossByte, bool isExternalRepresentation, IntPtr buffer, int maxBufLen, out int usedBufLen);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFStringGetCStringPtr(IntPtr str, StringEncoding encoding);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFDictionaryGetCount(IntPtr dict);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFDictionaryGetKeysAndValues(IntPtr dict, IntPtr[] keys, IntPtr[] values);

        /// <summary>
        /// Overload with a 64-bit count, picked by CreateCFDictionary when the process is x64 so
        /// the count matches the pointer-sized CFIndex.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, long count,
                                                        IntPtr dictionaryKeyCallbacks, IntPtr dictionaryValueCallbacks);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, int count,
                                                        IntPtr dictionaryKeyCallbacks, IntPtr dictionaryValueCallbacks);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CFBooleanGetValue(IntPtr boolean);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern NumberType CFNumberGetType(IntPtr number);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CFNumberGetValue(IntPtr number, NumberType theType, IntPtr valuePtr);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFNumberCreate(IntPtr allocator, NumberType theType, IntPtr valuePtr);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFArrayGetCount(IntPtr theArray);

        /// <summary>
        /// The 32- and 64-bit overloads differ only in the range struct, whose fields must match
        /// the width of CFIndex in the loaded library.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFArrayGetValues(IntPtr theArray, NativeRange32 range, IntPtr[] values);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFArrayGetValues(IntPtr theArray, NativeRange64 range, IntPtr[] values);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFArrayCreate(IntPtr allocator, IntPtr[] values, int numValues, IntPtr callBacks);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFDataCreate(IntPtr allocator, byte[] bytes, int length);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFDataGetLength(IntPtr data);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CFDataGetBytePtr(IntPtr data);

        /// <summary>
        /// Returns a new property list the caller owns; format and error are passed as zero, so
        /// neither the detected format nor an error object is reported back.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFPropertyListCreateWithData(IntPtr allocator, IntPtr data,
                                                                PropertyListMutability options, IntPtr format, IntPtr error);

        /// <summary>
        /// Serializes a property list into a new CFData object that the caller owns and must
        /// release.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CFPropertyListCreateData(IntPtr allocator, IntPtr propertyList,
                                                                    PropertyListFormat format, int options, IntPtr error);

        /// <summary>
        /// Type IDs are compared against the per-type getters below to decide which converter
        /// handles an opaque handle.
        /// </summary>
        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFGetTypeID(IntPtr obj);

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFStringGetTypeID();

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFNumberGetTypeID();

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFBooleanGetTypeID();

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFDictionaryGetTypeID();

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFArrayGetTypeID();

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int CFDataGetTypeID();

        [DllImport("CoreFoundation.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void CFRelease(IntPtr cf);

        /// <summary>
        /// Returns 0 while another key/value pair was read, and yields pointers to NUL-terminated
        /// strings for the key and value.
        /// </summary>
        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCKeyValueRead(IntPtr data, out IntPtr key, out IntPtr value);

        [DllImport("iTunesMobileDevice.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int AFCKeyValueClose(IntPtr data);

        #endregion

        #region Conversion member functions

        /// <summary>
        /// Encodes to UTF-8 and appends one zero byte: "ab" becomes 3 bytes, the last one 0. The
        /// new array starts zeroed, so the terminator needs no explicit write.
        /// </summary>
        private static byte[] GetCStringBytes(string s)
        {
            byte[] encodedString = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] cString = new byte[encodedString.Length + 1];
            Array.Copy(encodedString, 0, cString, 0, encodedString.Length);
            return cString;
        }

        /// <summary>
        /// Returns the UTF-8 bytes without a terminator, for calls that take an explicit byte
        /// count.
        /// </summary>
        public static byte[] GetUtf8Bytes(string s)
        {
            return System.Text.Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Passing the byte count means no terminator is needed; the result follows the Create
        /// rule, so the caller must release it.
        /// </summary>
        public static IntPtr CreateCFStringFromString(string s)
        {
            byte[] bytes = GetUtf8Bytes(s);
            return CFStringCreateWithBytes(IntPtr.Zero, bytes, bytes.Length, StringEncoding.Utf8, false);
        }

        /// <summary>
        /// Builds a constant string from the NUL-terminated UTF-8 bytes; such strings are not meant
        /// to be released by the caller.
        /// </summary>
        private static IntPtr CStringToCFString(string s)
        {
            return __CFStringMakeConstantString(GetCStringBytes(s));
        }

        /// <summary>
        /// Needs the terminated bytes from GetCStringBytes because the native call reads up to the
        /// first zero byte.
        /// </summary>
        private static IntPtr CreateCFStringFromCString(string s)
        {
            byte[] bytes = GetCStringBytes(s);

            return CFStringCreateWithCString(IntPtr.Zero, bytes, StringEncoding.Utf8);
        }

        /// <summary>
        /// Converts via CFStringGetBytes into an unmanaged buffer. The result is null for a zero
        /// handle or any exception, and empty when nothing was converted, as for an empty string.
        /// With release true the handle is released only when no exception came first.
        /// </summary>
        public static string ConvertCFStringToString(IntPtr handle, bool release = true)
        {
            string retVal = string.Empty;

            if (handle != IntPtr.Zero)
            {
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    int len = CFStringGetLength(handle);
                    // The buffer is sized from the UTF-16 length (len * 3 + 1): one UTF-16 unit
                    // takes at most 3 UTF-8 bytes, so CJK text is not cut. A 3-character string
                    // gets 10 bytes.
                    buffer = Marshal.AllocHGlobal(len * 3 + 1);

                    int usedBufLen;

                    // The platform check picks the range and count width; on any other platform
                    // value neither branch runs and the empty string is returned.
                    if (PlistReader.CurrentPlatform == Platform.X64)
                    {
                        NativeRange64 chars = new NativeRange64 { Length = len, Location = 0 };
                        // '_' is written in place of any character that cannot be converted.
                        // Passing false for the external representation means no byte-order mark
                        // is added.
                        // The length and count are CFIndex, 8 bytes wide here.
                        long usedBufLen64;
                        long bytesCopied = CFStringGetBytes(handle, chars, StringEncoding.Utf8, (byte)'_', false, buffer, (len * 3 + 1), out usedBufLen64);

                        // Only the bytesCopied count of characters is tested; the copy length
                        // comes from usedBufLen64, which holds the actual UTF-8 byte count.
                        if (bytesCopied > 0)
                        {
                            byte[] unmarshalledBytes = new byte[usedBufLen64];
                            // The cast to int is sound because the byte count is bounded by the
                            // int-sized buffer length passed in.
                            Marshal.Copy(buffer, unmarshalledBytes, 0, (int)usedBufLen64);

                            retVal = System.Text.Encoding.UTF8.GetString(unmarshalledBytes);
                        }
                    }
                    else if (PlistReader.CurrentPlatform == Platform.X86)
                    {
                        NativeRange32 chars = new NativeRange32 { Length = len, Location = 0 };
                        int bytesCopied = CFStringGetBytes(handle, chars, StringEncoding.Utf8, (byte)'_', false, buffer, (len * 3 + 1), out usedBufLen);

                        if (bytesCopied > 0)
                        {
                            byte[] unmarshalledBytes = new byte[usedBufLen];
                            Marshal.Copy(buffer, unmarshalledBytes, 0, usedBufLen);

                            retVal = System.Text.Encoding.UTF8.GetString(unmarshalledBytes);
                        }
                    }

                    // Releasing after the copy keeps the string alive while its bytes are read.
                    if (release)
                    {
                        CFRelease(handle);
                    }
                }
                catch
                {
                    // Any failure, in the native call or in decoding, turns into a null result
                    // rather than an exception.
                    retVal = null;
                }
                finally
                {
                    // The finally frees the buffer on every path, including after an exception.
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Variant that uses CFStringGetCString, which writes NUL-terminated UTF-8, and then reads
        /// at most len bytes back. Null comes from a zero handle or an exception; empty means the
        /// native conversion reported failure.
        /// </summary>
        public static string ReadCFStringWithCString(IntPtr handle, bool release = true)
        {
            string retVal;

            if (handle != IntPtr.Zero)
            {
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    // One UTF-16 unit takes at most 3 UTF-8 bytes, plus the terminator.
                    int len = CFStringGetLength(handle) * 3 + 1;
                    buffer = Marshal.AllocHGlobal(len);

                    if (CFStringGetCString(handle, buffer, len, StringEncoding.Utf8))
                    {
                        // Passing len makes ReadNativeString copy the whole buffer and scan for
                        // the terminator inside it instead of scanning open-ended memory.
                        retVal = ReadNativeString(buffer, len);
                    }
                    else
                    {
                        retVal = string.Empty;
                    }

                    if (release)
                    {
                        CFRelease(handle);
                    }
                }
                catch
                {
                    retVal = null;
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Same as ReadCFStringWithCString with release false, except the result is read by
        /// scanning to the first zero byte with no length bound.
        /// </summary>
        public static string ReadCFStringNoRelease(IntPtr handle)
        {
            string retVal;

            if (handle != IntPtr.Zero)
            {
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    int len = CFStringGetLength(handle);
                    buffer = Marshal.AllocHGlobal(len * 3 + 1);

                    if (CFStringGetCString(handle, buffer, len * 3 + 1, StringEncoding.Utf8))
                    {
                        retVal = ReadNativeString(buffer);
                    }
                    else
                    {
                        retVal = string.Empty;
                    }
                }
                catch
                {
                    retVal = null;
                }
                finally
                {
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Reads the string's bytes straight from memory at a fixed offset from the object handle,
        /// copying CFStringGetLength bytes, so the result rests on the string's in-memory layout
        /// rather than on a conversion call. An empty string yields "" and a zero handle yields
        /// null; the handle is never released.
        /// </summary>
        public static string ReadCFStringInlineBytes(IntPtr handle)
        {
            string retVal;

            if (handle != IntPtr.Zero)
            {
                int len = CFStringGetLength(handle);

                // The array is sized from the string length, which counts UTF-16 units, and that
                // count is also used as the number of bytes copied.
                byte[] unmarshalledBytes = new byte[len];

                if (len > 0)
                {
                    Marshal.Copy(IntPtr.Add(handle, 17), unmarshalledBytes, 0, len);

                    retVal = System.Text.Encoding.UTF8.GetString(unmarshalledBytes);
                }
                else
                {
                    retVal = string.Empty;
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Reads a NUL-terminated UTF-8 string from unmanaged memory. With maxLength negative it
        /// scans byte by byte to the terminator; otherwise it copies exactly maxLength bytes first
        /// and decodes up to the first zero in that copy. With maxLength 5 and bytes 'h','i',0,x,y
        /// the result is "hi".
        /// </summary>
        public static string ReadNativeString(IntPtr ptr, int maxLength = -1)
        {
            string retVal;

            if (ptr != IntPtr.Zero)
            {
                if (maxLength < 0)
                {
                    int offset = 0;

                    // Each step is a separate unmanaged read; offset ends at the terminator, so it
                    // equals the byte count of the text.
                    while (Marshal.ReadByte(ptr, offset) != 0)
                    {
                        ++offset;
                    }

                    byte[] unmarshalledBytes = new byte[offset];
                    Marshal.Copy(ptr, unmarshalledBytes, 0, unmarshalledBytes.Length);

                    retVal = System.Text.Encoding.UTF8.GetString(unmarshalledBytes);
                }
                else
                {
                    // The full maxLength bytes are copied even when the text is shorter, so the
                    // buffer must be at least that long.
                    byte[] unmarshalledBytes = new byte[maxLength];
                    Marshal.Copy(ptr, unmarshalledBytes, 0, unmarshalledBytes.Length);

                    int pos = 0;

                    // The loop body is empty; pos stops at the first zero byte and becomes the
                    // decode length.
                    for (;
                        unmarshalledBytes[pos] != 0;
                        ++pos);

                    retVal = System.Text.Encoding.UTF8.GetString(unmarshalledBytes, 0, pos);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Drains the device library's key/value reader into a managed dictionary, then always
        /// closes the handle, even when an exception escapes. A zero handle returns null and
        /// nothing is closed.
        /// </summary>
        public static Dictionary<string, string> ReadAfcKeyValuePairs(IntPtr handle)
        {
            Dictionary<string, string> retVal;

            if (handle != IntPtr.Zero)
            {
                try
                {
                    retVal = new Dictionary<string, string>();
                    IntPtr keyPtr, valuePtr;

                    // Reading stops at the first non-zero result, which ends the list.
                    while ((AFCKeyValueRead(handle, out keyPtr, out valuePtr) == 0))
                    {
                        string key = ReadNativeString(keyPtr), value;

                        // An empty key or a null value also stops reading; the short-circuit means
                        // the value is only read once the key is non-empty, and pairs already
                        // added are kept.
                        if (string.IsNullOrEmpty(key) || (value = ReadNativeString(valuePtr)) == null)
                        {
                            break;
                        }

                        // Add throws on a repeated key; the finally still closes the handle and
                        // the exception reaches the caller.
                        retVal.Add(key, value);
                    }
                }
                finally
                {
                    AFCKeyValueClose(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a string-keyed dictionary from a CFDictionary. Keys that are not CFStrings, or
        /// that fail to convert, are skipped with their values. Children are converted with release
        /// false because the references from CFDictionaryGetKeysAndValues follow the Get rule and
        /// are not owned here.
        /// </summary>
        public static Dictionary<string, object> ConvertCFDictionaryToStringKeyed(IntPtr handle, bool release = true)
        {
            Dictionary<string, object> retVal;

            if (handle != IntPtr.Zero)
            {
                // The count sizes both parallel arrays; the native call fills them in matching
                // order, so keys[i] pairs with values[i].
                int count = CFDictionaryGetCount(handle);
                retVal = new Dictionary<string, object>(count);

                IntPtr[] keys = new IntPtr[count];
                IntPtr[] values = new IntPtr[count];

                CFDictionaryGetKeysAndValues(handle, keys, values);

                for (var i = 0; i < count; i++)
                {
                    if (CFGetTypeID(keys[i]) == CFStringGetTypeID())
                    {
                        string k;

                        if ((k = ConvertCFStringToString(keys[i], false)) != null)
                        {
                            object value = ConvertCFTypeToObject(values[i], false);
                            // Add is safe here only because keys in one CFDictionary are distinct
                            // and their string forms normally are too; a repeated converted key
                            // would throw.
                            retVal.Add(k, value);
                        }
                    }
                }

                // The parent is released after all children were converted, since they stay valid
                // only while it is alive.
                if (release)
                {
                    CFRelease(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Like the string-keyed version but accepts any key type ConvertCFTypeToObject can handle.
        /// Keys that convert to null are skipped, along with their values.
        /// </summary>
        public static Dictionary<object, object> ConvertCFDictionaryToObjectKeyed(IntPtr handle, bool release = true)
        {
            Dictionary<object, object> retVal;

            if (handle != IntPtr.Zero)
            {
                int count = CFDictionaryGetCount(handle);
                retVal = new Dictionary<object, object>(count);

                IntPtr[] keys = new IntPtr[count];
                IntPtr[] values = new IntPtr[count];

                CFDictionaryGetKeysAndValues(handle, keys, values);

                for (var i = 0; i < count; i++)
                {
                   
                    object k;

                    if ((k = ConvertCFTypeToObject(keys[i], false)) != null)
                    {
                        object value = ConvertCFTypeToObject(values[i], false);
                        // The indexer overwrites rather than throws, so two native keys that
                        // convert to equal managed values keep the later value. Converted
                        // dictionary or array keys compare by reference, so they never collide
                        // this way.
                        retVal[k] = value;
                    }

                }

                if (release)
                {
                    CFRelease(handle);
                }


            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a new CFDictionary from any IDictionary. A pair is dropped when either its key or
        /// value cannot be converted, and a converted key is released when its value fails. The
        /// result is owned by the caller; for a null input, or on a platform that is neither x64
        /// nor x86, the result is zero.
        /// </summary>
        public static IntPtr CreateCFDictionary(IDictionary d)
        {
            IntPtr retVal = IntPtr.Zero;

            if (d != null)
            {
                List<IntPtr> keys = new List<IntPtr>();
                List<IntPtr> values = new List<IntPtr>();

                foreach (DictionaryEntry item in d)
                {
                    IntPtr k;

                    // The value is converted only after the key succeeds, so a failed key never
                    // leaves an unreleased value.
                    if ((k = ConvertObjectToCFType(item.Key)) != IntPtr.Zero)
                    {
                        IntPtr v;

                        if ((v = ConvertObjectToCFType(item.Value)) != IntPtr.Zero)
                        {
                            keys.Add(k);
                            values.Add(v);
                        }
                        else
                        {
                            ReleaseCFObject(k);
                        }
                    }
                }

                if (PlistReader.CurrentPlatform == Platform.X64)
                {
                    // The type callbacks are passed by address because the native call expects
                    // pointers to the callback structs, not the struct contents.
                    retVal = CFDictionaryCreate(
                        IntPtr.Zero,
                        keys.ToArray(),
                        values.ToArray(),
                        (long)keys.Count,
                        GetAddressOfConstant("kCFTypeDictionaryKeyCallBacks"),
                        GetAddressOfConstant("kCFTypeDictionaryValueCallBacks"));
                }
                else if (PlistReader.CurrentPlatform == Platform.X86)
                {
                    retVal = CFDictionaryCreate(
                        IntPtr.Zero,
                        keys.ToArray(),
                        values.ToArray(),
                        keys.Count,
                        GetAddressOfConstant("kCFTypeDictionaryKeyCallBacks"),
                        GetAddressOfConstant("kCFTypeDictionaryValueCallBacks"));
                }

                // The dictionary retains its keys and values, so the references made above go.
                keys.ForEach(ReleaseCFObject);
                // The release calls run even when no dictionary was created, so the per-entry
                // references are never left behind.
                values.ForEach(ReleaseCFObject);
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        /// <summary>
        /// Dispatches on the runtime type ID to the converter for that type and passes release
        /// through. Results are string, boxed number, bool?, Dictionary&lt;object, object&gt;,
        /// object[] or byte[]; unknown types and a zero handle give null, and an unknown type is
        /// not released even when release is true.
        /// </summary>
        public static object ConvertCFTypeToObject(IntPtr obj, bool release = true)
        {
            object retVal = null;

            if (obj != IntPtr.Zero)
            {
                int typeId = CFGetTypeID(obj);

                if (typeId == CFStringGetTypeID())
                {
                    retVal = ConvertCFStringToString(obj, release);
                }
                else if (typeId == CFNumberGetTypeID())
                {
                    retVal = ConvertCFNumberToObject(obj, release);
                }
                else if (typeId == CFBooleanGetTypeID())
                {
                    retVal = ConvertCFBooleanToNullableBool(obj, release);
                }
                else if (typeId == CFDictionaryGetTypeID())
                {
                    retVal = ConvertCFDictionaryToObjectKeyed(obj, release);
                }
                else if (typeId == CFArrayGetTypeID())
                {
                    retVal = ConvertCFArrayToObjects(obj, release);
                }
                else if (typeId == CFDataGetTypeID())
                {
                    retVal = ConvertCFDataToBytes(obj, release);
                }
                else
                {
                    retVal = null;
                }

            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Maps managed values to new CoreFoundation objects; the order of checks matters because
        /// byte[] is also an Array and must become CFData, not a CFArray of numbers. Booleans come
        /// back as the shared constants rather than new objects. Null and unsupported types yield
        /// zero.
        /// </summary>
        public static IntPtr ConvertObjectToCFType(object obj)
        {
            IntPtr retVal;

            if (obj != null)
            {
                if (obj is string)
                {
                    retVal = CreateCFStringFromString((string)obj);
                }
                else if (obj is byte)
                {
                    retVal = CreateCFNumber((byte)obj);
                }
                else if (obj is short)
                {
                    retVal = CreateCFNumber((short)obj);
                }
                else if (obj is ushort)
                {
                    retVal = CreateCFNumber((ushort)obj);
                }
                else if (obj is int)
                {
                    retVal = CreateCFNumber((int)obj);
                }
                else if (obj is uint)
                {
                    retVal = CreateCFNumber((uint)obj);
                }
                else if (obj is long)
                {
                    retVal = CreateCFNumber((long)obj);
                }
                else if (obj is ulong)
                {
                    retVal = CreateCFNumber((ulong)obj);
                }
                else if (obj is float)
                {
                    retVal = CreateCFNumber((float)obj);
                }
                else if (obj is double)
                {
                    retVal = CreateCFNumber((double)obj);
                }
                else if (obj is bool)
                {
                    retVal = GetCFBooleanConstant((bool)obj);
                }
                else if (obj is byte[])
                {
                    retVal = CreateCFDataFromBytes((byte[])obj);
                }
                else if (obj is Array)
                {
                    retVal = CreateCFArrayFromArray((Array)obj);
                }
                else if (obj is IDictionary)
                {
                    retVal = CreateCFDictionary((IDictionary)obj);
                }
                else
                {
                    retVal = IntPtr.Zero;
                }
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        #region CFDataRef

        /// <summary>
        /// Copies a CFData's bytes into a managed array. Zero length gives an empty array without
        /// asking for the byte pointer; a zero byte pointer gives null; a zero handle gives null
        /// and releases nothing.
        /// </summary>
        public static byte[] ConvertCFDataToBytes(IntPtr handle, bool release = true)
        {
            byte[] retVal;

            if (handle != IntPtr.Zero)
            {
                int length = CFDataGetLength(handle);

                if (length == 0)
                {
                    retVal = new byte[0];
                }
                else
                {
                    IntPtr dataPtr = CFDataGetBytePtr(handle);

                    if (dataPtr != IntPtr.Zero)
                    {
                        retVal = new byte[length];
                        Marshal.Copy(dataPtr, retVal, 0, length);
                    }
                    else
                    {
                        retVal = null;
                    }
                }

                if (release)
                {
                    CFRelease(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Creates CFData from the whole array when length is negative, or from its first length
        /// bytes: 10 bytes with length 4 copies bytes 0 to 3. A length larger than the array, or a
        /// null array, gives zero.
        /// </summary>
        public static IntPtr CreateCFDataFromBytes(byte[] data, int length = -1)
        {
            IntPtr retVal;

            if (data != null)
            {
                if (data.Length >= length)
                {
                    retVal = CFDataCreate(IntPtr.Zero, data, length < 0 ? data.Length : length);
                }
                else
                {
                    retVal = IntPtr.Zero;
                }
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        #endregion

        #region CFArrayRef

        /// <summary>
        /// Copies all element handles in one call, then converts each with release false because
        /// CFArrayGetValues returns unowned references. On a platform that is neither x64 nor x86
        /// the handles stay zero and every element converts to null.
        /// </summary>
        public static object[] ConvertCFArrayToObjects(IntPtr handle, bool release = true)
        {
            object[] retVal;

            if (handle != IntPtr.Zero)
            {
                int count = CFArrayGetCount(handle);
                // Both ranges are built up front; only the one matching the platform's CFIndex
                // width is passed.
                NativeRange64 range64 = new NativeRange64 { Location = 0, Length = count };
                NativeRange32 range32 = new NativeRange32 { Location = 0, Length = count };
                IntPtr[] vals = new IntPtr[count];

                if (PlistReader.CurrentPlatform.Equals(Platform.X64))
                {
                    CFArrayGetValues(handle, range64, vals);
                }
                else if (PlistReader.CurrentPlatform.Equals(Platform.X86))
                {
                    CFArrayGetValues(handle, range32, vals);
                }

                retVal = new object[count];

                for (int i = 0; i < count; i++)
                {
                    retVal[i] = ConvertCFTypeToObject(vals[i], false);
                }

                if (release)
                {
                    CFRelease(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Builds a CFArray from a one-dimensional array; other ranks and null give zero. Elements
        /// that cannot be converted are skipped, so indices shift: {1, null, 2} becomes a CFArray
        /// of two numbers.
        /// </summary>
        public static IntPtr CreateCFArrayFromArray(Array array)
        {
            IntPtr retVal;

            if (array != null)
            {
                if (array.Rank == 1)
                {
                    List<IntPtr> objs = new List<IntPtr>();
                    for (var i = 0; i < array.Length; i++)
                    {
                        IntPtr obj;

                        if ((obj = ConvertObjectToCFType(array.GetValue(i))) != IntPtr.Zero)
                        {
                            objs.Add(obj);
                        }
                    }

                    retVal = CFArrayCreate(
                        IntPtr.Zero, 
                        objs.ToArray(), 
                        objs.Count, 
                        GetAddressOfConstant("kCFTypeArrayCallBacks")
                    );
                    // The array retains its elements, so the references made above go.
                    objs.ForEach(ReleaseCFObject);
                }
                else
                {
                    retVal = IntPtr.Zero;
                }
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        #endregion

        #region CFBooleanRef

        /// <summary>
        /// CFBooleanGetValue reads the value; the nullable result only distinguishes a zero handle,
        /// which gives null.
        /// </summary>
        public static bool? ConvertCFBooleanToNullableBool(IntPtr handle, bool release = true)
        {
            bool? retVal;

            if (handle != IntPtr.Zero)
            {
                retVal = CFBooleanGetValue(handle);

                if (release)
                {
                    CFRelease(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the shared boolean constant read from the library export, not a new object.
        /// </summary>
        public static IntPtr GetCFBooleanConstant(bool value)
        {
            return GetConstant(value ? "kCFBooleanTrue" : "kCFBooleanFalse");
        }

        #endregion

        #region CFNumberRef

        /// <summary>
        /// Reads a CFNumber into an 8-byte unmanaged buffer, the width of the largest type handled,
        /// then decodes by the number's own stored type. Each integer or float width maps to the
        /// matching .NET type; Char and SInt8 come back as a byte. Unknown types, a failed read or
        /// any exception give null.
        /// </summary>
        public static object ConvertCFNumberToObject(IntPtr handle, bool release = true)
        {
            object retVal;

            if (handle != IntPtr.Zero)
            {
                try
                {
                    NumberType type = CFNumberGetType(handle);
                    // CFNumberGetValue writes only as many bytes as the stored type needs; the
                    // rest of the 8 bytes are not read for narrower types.
                    IntPtr value = Marshal.AllocHGlobal(8);

                    if (CFNumberGetValue(handle, type, value))
                    {
                        byte[] rawData = new byte[8];

                        // The value is copied out before the buffer is freed, and the switch then
                        // works on the managed copy.
                        Marshal.Copy(value, rawData, 0, rawData.Length);
                        Marshal.FreeHGlobal(value);

                        switch (type)
                        {
                            case NumberType.SInt8:
                            case NumberType.Char:
                                retVal = rawData[0];
                                break;
                            case NumberType.SInt16:
                            case NumberType.Short:
                                retVal = BitConverter.ToInt16(rawData, 0);
                                break;
                            case NumberType.SInt32:
                            case NumberType.Int:
                            case NumberType.Long:
                                // C long is 32 bits on Windows, also in a 64-bit process.
                                retVal = BitConverter.ToInt32(rawData, 0);
                                break;
                            case NumberType.CFIndex:
                            case NumberType.NSInteger:
                                // CFIndex and NSInteger are pointer-sized: 8 bytes on x64.
                                retVal = PlistReader.CurrentPlatform == Platform.X64 ? (object)BitConverter.ToInt64(rawData, 0) : BitConverter.ToInt32(rawData, 0);
                                break;
                            case NumberType.SInt64:
                            case NumberType.LongLong:
                                retVal = BitConverter.ToInt64(rawData, 0);
                                break;
                            case NumberType.Float32:
                            case NumberType.Float:
                            case NumberType.CGFloat:
                                retVal = BitConverter.ToSingle(rawData, 0);
                                break;
                            case NumberType.Float64:
                            case NumberType.Double:
                                retVal = BitConverter.ToDouble(rawData, 0);
                                break;
                            default:
                                retVal = null;
                                break;
                        }
                    }
                    else
                    {
                        retVal = null;
                    }
                }
                catch
                {
                    retVal = null;
                }

                // Release happens after decoding and also after a caught exception, because it
                // sits outside the try.
                if (release)
                {
                    CFRelease(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Pins the boxed value so its bytes have a fixed address while CFNumberCreate reads them;
        /// the CFNumber keeps its own copy, so the pin is dropped right after. The type code tells
        /// the library how many bytes to read at that address.
        /// </summary>
        private static IntPtr CreateCFNumber(Object o, NumberType type)
        {
            IntPtr retVal;

            GCHandle data = default(GCHandle);

            try
            {
                data = GCHandle.Alloc(o, GCHandleType.Pinned);
                retVal = CFNumberCreate(IntPtr.Zero, type, data.AddrOfPinnedObject());
            }
            catch
            {
                retVal = IntPtr.Zero;
            }
            finally
            {
                data.Free();
            }

            return retVal;
        }

        /// <summary>
        /// Each public overload boxes its argument and picks the type code whose width matches the
        /// .NET type, so the pinned bytes and the declared width agree.
        /// </summary>
        public static IntPtr CreateCFNumber(Double obj)
        {
            return CreateCFNumber(obj, NumberType.Float64);
        }

        public static IntPtr CreateCFNumber(Single obj)
        {
            return CreateCFNumber(obj, NumberType.Float32);
        }

        public static IntPtr CreateCFNumber(Int64 obj)
        {
            return CreateCFNumber(obj, NumberType.SInt64);
        }

        public static IntPtr CreateCFNumber(UInt64 obj)
        {
            return CreateCFNumber(obj, NumberType.SInt64);
        }

        public static IntPtr CreateCFNumber(Int32 obj)
        {
            return CreateCFNumber(obj, NumberType.SInt32);
        }

        public static IntPtr CreateCFNumber(UInt32 obj)
        {
            return CreateCFNumber(obj, NumberType.SInt32);
        }

        public static IntPtr CreateCFNumber(Int16 obj)
        {
            return CreateCFNumber(obj, NumberType.SInt16);
        }

        public static IntPtr CreateCFNumber(UInt16 obj)
        {
            return CreateCFNumber(obj, NumberType.SInt16);
        }

        public static IntPtr CreateCFNumber(Byte obj)
        {
            return CreateCFNumber(obj, NumberType.SInt8);
        }

        #endregion

        #region CFPropertyListRef

        /// <summary>
        /// Reads the whole file into memory, wraps the bytes in CFData, parses it as a property
        /// list and converts the result to managed objects. A null file or a failed read gives
        /// null; the memory stream is closed in every case.
        /// </summary>
        public static object ConvertCFPropertyListFromStream(AfcFileStream file)
        {
            object retVal;
            MemoryStream ms = new MemoryStream();
            try
            {
                if (file != null)
                {
                    if (file.ImportFrom(ms, 4096, false))
                    {
                        // release true makes ConvertCFPropertyListData drop the CFData created
                        // just here once parsing is done.
                        retVal = ConvertCFPropertyListData(CreateCFDataFromBytes(ms.ToArray()), true);
                    }
                    else
                    {
                        retVal = null;
                    }
                }
                else
                {
                    retVal = null;
                }
            }
            finally
            {
                ms.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Parses CFData into a property list and converts it; the parsed object is created by the
        /// call and so is owned here, which is why it is converted with release true. A parse
        /// failure gives a zero handle, which converts to null.
        /// </summary>
        public static object ConvertCFPropertyListData(IntPtr handle, bool release = true)
        {
            object retVal;

            if (handle != IntPtr.Zero)
            {
                retVal = ConvertCFTypeToObject(CFPropertyListCreateWithData(IntPtr.Zero, handle,
                                                                 PropertyListMutability.Immutable,
                                                                IntPtr.Zero, IntPtr.Zero), true);

                if (release)
                {
                    ReleaseCFObject(handle);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Serializes a managed value to XML or binary property list bytes and writes them to the
        /// file. A null file, or a value that cannot be converted or serialized, gives false
        /// without writing.
        /// </summary>
        public static bool WritePropertyListToStream(AfcFileStream file, object oPLData, bool isBinary = false)
        {
            bool retVal;

            if (file != null)
            {
                // The serialized CFData is released once its bytes are copied out.
                byte[] data = ConvertCFDataToBytes(CreateCFPropertyListFromObject(oPLData, isBinary), true);

                if (data != null)
                {
                    retVal = file.ExportTo(new MemoryStream(data), 4096, true);
                }
                else
                {
                    retVal = false;
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Converts the value to a temporary CoreFoundation object, serializes it, then releases
        /// the temporary; the returned CFData is new and must be released by the caller.
        /// </summary>
        public static IntPtr CreateCFPropertyListFromObject(object value, bool isBinary = false)
        {
            IntPtr retVal;

            IntPtr data = ConvertObjectToCFType(value);

            if (data != IntPtr.Zero)
            {
                PropertyListFormat format = isBinary ? PropertyListFormat.Binary : PropertyListFormat.Xml;
                retVal = CFPropertyListCreateData(IntPtr.Zero, data, format, 0, IntPtr.Zero);
                ReleaseCFObject(data);
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        #endregion

        #region General

        /// <summary>
        /// Reads the pointer stored in an exported data symbol, for exports that hold an object
        /// reference such as the boolean or allocator constants. A missing export gives zero.
        /// </summary>
        private static IntPtr GetConstant(string name)
        {
            IntPtr retVal;

            IntPtr address = GetAddressOfConstant(name);

            if (address != IntPtr.Zero)
            {
                retVal = Marshal.ReadIntPtr(address);
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the address of a named export in the already loaded CoreFoundation module; used
        /// directly for the callback structs, which are passed by address. If the module lookup
        /// yields zero, so does the result.
        /// </summary>
        private static IntPtr GetAddressOfConstant(string name)
        {
            IntPtr retVal;

            IntPtr dllHandle = NativeCode.GetModuleHandle("CoreFoundation.dll");

            if (dllHandle != IntPtr.Zero)
            {
                retVal = NativeCode.GetProcAddress(dllHandle, name);
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        /// <summary>
        /// Ignores zero handles, so it is safe to pass results of failed conversions.
        /// </summary>
        public static void ReleaseCFObject(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                CFRelease(handle);
            }
        }

        internal static IntPtr GetCFAllocatorNull()
        {
            return GetConstant("kCFAllocatorNull");
        }

        /// <summary>
        /// Parses the bytes into a new property list the caller owns; the intermediate CFData is
        /// released here whether or not parsing succeeded.
        /// </summary>
        public static IntPtr CreateCFPropertyListFromBytes(byte[] data)
        {
            IntPtr retVal;

            IntPtr dataPtr = CreateCFDataFromBytes(data);

            if (dataPtr != IntPtr.Zero)
            {
                retVal = CFPropertyListCreateWithData(IntPtr.Zero, dataPtr, PropertyListMutability.Immutable,
                                                        IntPtr.Zero, IntPtr.Zero);
                ReleaseCFObject(dataPtr);
            }
            else
            {
                retVal = IntPtr.Zero;
            }

            return retVal;
        }

        /// <summary>
        /// Serializes a property list object to XML bytes; the intermediate CFData is always
        /// released, and obj is released only when release is true.
        /// </summary>
        public static byte[] ConvertPropertyListToXmlBytes(IntPtr obj, bool release = true)
        {
            byte[] retVal;

            if (obj != IntPtr.Zero)
            {
                retVal = ConvertCFDataToBytes(CFPropertyListCreateData(IntPtr.Zero, obj, PropertyListFormat.Xml, 0,
                                                                       IntPtr.Zero), true);

                if (release)
                {
                    ReleaseCFObject(obj);
                }
            }
            else
            {
                retVal = null;
            }

            return retVal;
        }
        #endregion

        #endregion

        #region Managed Types

        /// <summary>
        /// Mirrors CFRange with 8-byte CFIndex fields; field order, location then length, must
        /// match the native layout.
        /// </summary>
        private struct NativeRange64
        {
            public long Location;
            public long Length;
        }

        /// <summary>
        /// Values are CoreFoundation's CFNumberType codes and are passed to and from the library
        /// unchanged.
        /// </summary>
        private enum NumberType
        {
            SInt8 = 1,
            SInt16 = 2,
            SInt32 = 3,
            SInt64 = 4,
            Float32 = 5,
            Float64 = 6,
            Char = 7,
            Short = 8,
            Int = 9,
            Long = 10,
            LongLong = 11,
            Float = 12,
            Double = 13,
            CFIndex = 14,
            NSInteger = 15,
            CGFloat = 16,
            /// <summary>
            /// Shares the code of CGFloat, so both names map to the same value.
            /// </summary>
            CGFloatAlias = 16
        };

        /// <summary>
        /// CFRange layout for processes where CFIndex is 4 bytes.
        /// </summary>
        private struct NativeRange32
        {
            public int Location;
            public int Length;
        }

        /// <summary>
        /// Values are CFStringEncoding codes; only Utf8 is used in the calls above.
        /// </summary>
        private enum StringEncoding
        {
            Invalid = -1,
            MacRoman = 0,
            WindowsLatin1 = 0x0500,
            MacCentralEurope = 0x0201,
            MacCyrillic = 0x0B01,
            Ascii = 0x0600,
            Unicode = 0x0100,
            Utf8 = 0x08000100,
            Lossy = 0x0BFF,
            /// <summary>
            /// Has the same code as Unicode.
            /// </summary>
            UnicodeAlias = 0x0100,
            Utf16BigEndian = 0x10000100,
            Utf32 = 0x14000100,
            Utf16LittleEndian = 0x0C000100,
            Utf32BigEndian = 0x18000100,
            Utf32LittleEndian = 0x1C000100
        };

        /// <summary>
        /// Passed to the parse call; Immutable is the only value used here.
        /// </summary>
        private enum PropertyListMutability
        {
            Immutable = 0,
            Mutable = 1,
            MutableContainersAndLeaves = 2
        }

        /// <summary>
        /// Serialization formats for CFPropertyListCreateData; the writers choose between Xml and
        /// Binary.
        /// </summary>
        private enum PropertyListFormat
        {
            OpenStep = 1,
            Xml = 100,
            Binary = 200
        }

        #endregion
    }
}
