/*
 * Wraps Windows SetupAPI and registry calls to work with the device tree. It lists present devices
 * with their driver versions and enables or disables devices whose description contains given
 * words. It also registers for device-change notifications and reads a monitor's physical size
 * from its EDID. The enumerating methods open a device-information set, step an index through
 * SetupDiEnumDeviceInfo until it fails, read each device's description, then destroy the set.
 * GetAll and SetDeviceState rethrow any exception wrapped in a general Exception, while the
 * notification and state-change helpers return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace AuxiliaryFunctions.Hardware
{
    public class nqHardwareHelperLib
    {
        /// <summary>
        /// Filter for GetAll: receives a device description and returns true to keep that device.
        /// </summary>
        public delegate bool DeviceNameMatchDelegate(string deviceName);

        /// <summary>
        /// Setup class used by GetSizeForDevID so that only monitor devices are enumerated.
        /// </summary>
        private static Guid GUID_CLASS_MONITOR = new Guid(0x4d36e96e, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);

        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_MORE_DATA = 234;
        /// <summary>
        /// Ends the value loop in GetMonitorSizeFromEDID and the device loop in GetSizeForDevID
        /// once the index passes the last item.
        /// </summary>
        public const uint ERROR_NO_MORE_ITEMS = 259;
		public const int ERROR_INSUFFICIENT_BUFFER = 122;

		private Version m_Version = new Version(2, 0, 0);
        
        /// <summary>
        /// Character capacity for registry value names read in GetMonitorSizeFromEDID.
        /// </summary>
        private const int NAME_SIZE = 128;
        /// <summary>
        /// Byte size of the EDID buffer and of the unmanaged buffer for the driver version string.
        /// </summary>
        private const int EDID_LENGTH = 1024;

        public nqHardwareHelperLib()
        {
            
        }

        /// <summary>
        /// Returns a lookup from device description to driver version. Devices sharing a
        /// description fall under one key with several versions, in enumeration order. count is the
        /// number of entries added.
        /// </summary>
        public ILookup<string, Version> GetAll(DeviceNameMatchDelegate deviceNameMatch, out int count)
        {
            count = 0;

            List<KeyValuePair<string, Version>> keyValuePairs = new List<KeyValuePair<string, Version>>();
            // SetupAPI exists only on Windows; elsewhere no device is listed.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return keyValuePairs.ToLookup(kvp => kvp.Key, kvp => kvp.Value);
            try
            {
                Guid pguidClass = Guid.Empty;
                // DIGCF_ALLCLASSES with an empty class GUID requests present devices of every
                // setup class.
                IntPtr CONST_HANDLE_VAL = Native.SetupDiGetClassDevs(ref pguidClass, 0U, IntPtr.Zero, Native.DIGCF_ALLCLASSES | Native.DIGCF_PRESENT);
                if (CONST_HANDLE_VAL.ToInt64() == -1L)
                    throw new Exception("Invalid Handle");

                Native.SP_DEVINFO_DATA DeviceInfoData = new Native.SP_DEVINFO_DATA();

                // SetupAPI requires cbSize to hold the marshalled struct size before the structure
                // is passed to it.
                DeviceInfoData.cbSize = Marshal.SizeOf(DeviceInfoData);

                DeviceInfoData.devInst = 0;
                DeviceInfoData.classGuid = Guid.Empty;
                DeviceInfoData.reserved = 0;
                
                uint deviceMemberIndex;
                
                StringBuilder sb = new StringBuilder("");
                sb.Capacity = 1000;
                // The same DeviceInfoData is overwritten each round; the loop ends when
                // SetupDiEnumDeviceInfo returns false after the last device.
                for (deviceMemberIndex = 0; Native.SetupDiEnumDeviceInfo(CONST_HANDLE_VAL, deviceMemberIndex, DeviceInfoData); ++deviceMemberIndex)
                {
                    // A device whose description cannot be read is skipped without an entry; the
                    // StringBuilder is reused for every device.
                    if (Native.SetupDiGetDeviceRegistryProperty(CONST_HANDLE_VAL, DeviceInfoData, Native.SPDRP_DEVICEDESC, 0U, sb, 1000U, IntPtr.Zero))
                    {
                        // A null filter keeps every device.
                        if (deviceNameMatch != null && !deviceNameMatch(sb.ToString()))
                        {
                            continue;
                        }
                        
                        int requiredSize = 0;
                        int bufferSize = EDID_LENGTH;
                        // Unmanaged buffer for the version text; it is freed right after the text
                        // is copied out, before the next device.
                        IntPtr pPropertyBuffer = Marshal.AllocHGlobal(bufferSize);
                        ulong PROPERTY_TYPE;
                        bool res = Native.SetupDiGetDevicePropertyW(CONST_HANDLE_VAL, DeviceInfoData, ref Native.DEVPKEY_Device_DriverVersion, out PROPERTY_TYPE, pPropertyBuffer, bufferSize, out requiredSize, 0U);

                        // Read immediately after the native call, before any other call can
                        // overwrite the thread's last error.
                        int lastError = Marshal.GetLastWin32Error();

                        // A failed read gives a null version. The Version constructor throws
                        // on text not shaped like "a.b[.c[.d]]".
                        // That exception is wrapped at the catch below and ends the whole
                        // enumeration.
                        Version version = res ? new Version(Marshal.PtrToStringAuto(pPropertyBuffer)) : null;

                        if (pPropertyBuffer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(pPropertyBuffer);
                        }
                        if (0 == 0 || res || lastError != int.MaxValue)
                        {
                            // Every device that passed the filter gets an entry keyed by its
                            // description text.
                            keyValuePairs.Add(new KeyValuePair<string, Version>(sb.ToString(), version));
                            count++;
                        }
                    }
                }

                // Releases the device-information set after the loop, since every SetupDi call
                // above uses this handle.
                Native.SetupDiDestroyDeviceInfoList(CONST_HANDLE_VAL);
            }
            catch (Exception ex)
            {
                // Callers see a single exception type with the real cause as the inner exception,
                // including a malformed version string.
                throw new Exception("Failed to enumerate device tree!", ex);
            }
            
            return keyValuePairs.ToLookup(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Enables or disables each present device whose description contains every string in
        /// match. It returns false only if the device set cannot be opened. The per-device result
        /// from ChangeIt does not affect the returned true.
        /// </summary>
        public bool SetDeviceState(string[] match, bool bEnable)
        {
            try
            {
                Guid pguidClass = Guid.Empty;
                IntPtr CONST_HANDLE_VAL = Native.SetupDiGetClassDevs(ref pguidClass, 0U, IntPtr.Zero, Native.DIGCF_ALLCLASSES | Native.DIGCF_PRESENT);
                if (CONST_HANDLE_VAL.ToInt64() == -1L)
                    return false;

                Native.SP_DEVINFO_DATA DeviceInfoData = new Native.SP_DEVINFO_DATA();

                DeviceInfoData.cbSize = Marshal.SizeOf(DeviceInfoData);

                DeviceInfoData.devInst = 0;
                DeviceInfoData.classGuid = Guid.Empty;
                DeviceInfoData.reserved = 0;

                uint deviceMemberIndex;
                
                StringBuilder sb = new StringBuilder("");
                sb.Capacity = 1000;

                for (deviceMemberIndex = 0; Native.SetupDiEnumDeviceInfo(CONST_HANDLE_VAL, deviceMemberIndex, DeviceInfoData); ++deviceMemberIndex)
                {
                    if(!Native.SetupDiGetDeviceRegistryProperty(CONST_HANDLE_VAL, DeviceInfoData, Native.SPDRP_DEVICEDESC, 0U, sb, 1000U, IntPtr.Zero))
                    {
                        continue;
                    }

                    bool bAllMatch = true;

                    // An empty match array leaves bAllMatch true, so every device with a readable
                    // description is changed.
                    foreach(var item in match)
                    {
                        // Both sides are lowercased, so matching ignores case: "usb" matches a
                        // description containing "USB".
                        if (!sb.ToString().ToLower().Contains(item.ToLower()))
                        {
                            bAllMatch = false;
                            break;
                        }
                    }
                    
                    if(bAllMatch)
                        ChangeIt(CONST_HANDLE_VAL, DeviceInfoData, bEnable);
                    
                }

                Native.SetupDiDestroyDeviceInfoList(CONST_HANDLE_VAL);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to enumerate device tree!", ex);
            }

            return true;
        }

        /// <summary>
        /// Registers the handle in callback for device-interface notifications across all interface
        /// classes. UseWindowHandle selects whether it is passed as a window handle or a service
        /// handle. Returns true unless building the structure or the call throws.
        /// </summary>
        public bool HookHardwareNotifications(IntPtr callback, bool UseWindowHandle)
        {
            try
            {
                // Register for device change notifications

                Native.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Native.DEV_BROADCAST_DEVICEINTERFACE();
                // The broadcast structure must carry its own marshalled size for the native call
                // to accept it.
                devBroadcastDeviceInterface.dbcc_size = Marshal.SizeOf(devBroadcastDeviceInterface);
                devBroadcastDeviceInterface.dbcc_reserved = 0;
                devBroadcastDeviceInterface.dbcc_devicetype = Native.DBT_DEVTYP_DEVICEINTERFACE;

                if(UseWindowHandle)
                { 
                    // DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES
                    Native.RegisterDeviceNotification(callback, devBroadcastDeviceInterface, 4u);
                }
                else
                {
                    // DEVICE_NOTIFY_SERVICE_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES
                    Native.RegisterDeviceNotification(callback, devBroadcastDeviceInterface, 5u);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Passes the given pointer to UnregisterDeviceNotification and ignores any exception, so
        /// this method never throws.
        /// </summary>
        public void CutLooseHardwareNotifications(IntPtr callback)
        {
            try
            {
                Native.UnregisterDeviceNotification(callback);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Applies a property-change request to one device. Each request is copied into unmanaged
        /// memory together with the device structure, registered with SetupDiSetClassInstallParams,
        /// then run by SetupDiCallClassInstaller. Returns false on any failure instead of throwing.
        /// </summary>
        private bool ChangeIt(IntPtr hDevInfo, Native.SP_DEVINFO_DATA devInfoData, bool bEnable)
        {
            try
            {
                IntPtr ptrToStruct;
                IntPtr devInfoDataPtr;

                Native.SP_PROPCHANGE_PARAMS propChangeParams = new Native.SP_PROPCHANGE_PARAMS();

                if (bEnable)
                {
                    // if re-enabling device, first enable globally
                    propChangeParams.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Native.SP_CLASSINSTALL_HEADER));
                    propChangeParams.ClassInstallHeader.InstallFunction = Native.DIF_PROPERTYCHANGE;
                    propChangeParams.StateChange = Native.DICS_ENABLE;
                    propChangeParams.Scope = Native.DICS_FLAG_GLOBAL;
                    propChangeParams.HwProfile = 0;

                    ptrToStruct = Marshal.AllocHGlobal(Marshal.SizeOf(propChangeParams));
                    Marshal.StructureToPtr(propChangeParams, ptrToStruct, true);

                    devInfoDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(devInfoData));
                    Marshal.StructureToPtr(devInfoData, devInfoDataPtr, false);

                    // The global enable runs only if its parameters were accepted and its outcome
                    // is not checked; the config-specific step below runs either way.
                    if (Native.SetupDiSetClassInstallParams(hDevInfo, devInfoDataPtr, ptrToStruct,
                        Marshal.SizeOf(typeof(Native.SP_PROPCHANGE_PARAMS))))
                    {
                        Native.SetupDiCallClassInstaller(Native.DIF_PROPERTYCHANGE, hDevInfo, devInfoDataPtr);
                    }

                    // now enable in current config only
                    propChangeParams.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Native.SP_CLASSINSTALL_HEADER));
                    propChangeParams.ClassInstallHeader.InstallFunction = Native.DIF_PROPERTYCHANGE;
                    propChangeParams.StateChange = Native.DICS_ENABLE;
                    propChangeParams.Scope = Native.DICS_FLAG_CONFIGSPECIFIC;
                    // HwProfile 0 selects the current hardware profile.
                    propChangeParams.HwProfile = 0;
                }
                else
                {
                    // disable in current config only
                    propChangeParams.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Native.SP_CLASSINSTALL_HEADER));
                    propChangeParams.ClassInstallHeader.InstallFunction = Native.DIF_PROPERTYCHANGE;
                    propChangeParams.StateChange = Native.DICS_DISABLE;
                    propChangeParams.Scope = Native.DICS_FLAG_CONFIGSPECIFIC;
                    propChangeParams.HwProfile = 0;
                }

                ptrToStruct = Marshal.AllocHGlobal(Marshal.SizeOf(propChangeParams));
                Marshal.StructureToPtr(propChangeParams, ptrToStruct, true);

                devInfoDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(devInfoData));
                Marshal.StructureToPtr(devInfoData, devInfoDataPtr, true);

                bool resInstallParam = Native.SetupDiSetClassInstallParams(hDevInfo, devInfoDataPtr, ptrToStruct,
                    Marshal.SizeOf(typeof(Native.SP_PROPCHANGE_PARAMS)));

                bool resClInstaller = Native.SetupDiCallClassInstaller(Native.DIF_PROPERTYCHANGE, hDevInfo, devInfoDataPtr);

                // If either step fails, the exception raised here is turned into false by the
                // catch below.
                if (!resInstallParam || !resClInstaller)
                {
                    throw new Exception("Unable to change device state!");
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks the values of an open device registry key by index until it finds one named EDID,
        /// then reads the physical width and height in millimetres from that data. Returns false
        /// with both sizes 0 when no such value exists.
        /// </summary>
        private static bool GetMonitorSizeFromEDID(IntPtr hDevRegKey, out int sizeH_mm, out int sizeV_mm)
        {
            uint nameSize = 0;
            uint valueMaxByteSize = NAME_SIZE;
            StringBuilder name = new StringBuilder(NAME_SIZE);
            sizeV_mm = sizeH_mm = 0;

            byte[] EDIDdata = new byte[EDID_LENGTH];
            // Pinned so the native call can write into the managed array at a fixed address; the
            // handle is freed in finally even on early return.
            GCHandle pinnedEDIDdata = GCHandle.Alloc(EDIDdata, GCHandleType.Pinned);
            IntPtr pEDIDdata = pinnedEDIDdata.AddrOfPinnedObject();
            uint EDIDdataSize = (uint)EDID_LENGTH;

            try
            {
                uint index = 0;
                uint rc = 0;
                while (rc != ERROR_NO_MORE_ITEMS)
                {
                    // Both sizes are in/out parameters, so they are reset every round because each
                    // call overwrites them with the length actually written.
                    valueMaxByteSize = NAME_SIZE;
                    EDIDdataSize = (uint)EDID_LENGTH;
                    // A result other than success or no-more-items just advances the index,
                    // skipping that value.
                    rc = Native.RegEnumValue(hDevRegKey, index, name, ref valueMaxByteSize, IntPtr.Zero, ref nameSize, pEDIDdata, ref EDIDdataSize);
                    if (rc == ERROR_SUCCESS)
                    {
                        if (name.ToString() == "EDID")
                        {
                            // Each size is 12 bits: a nibble of byte 68 gives the high four bits
                            // and a full byte gives the rest. Example: byte 68 = 0x31 and byte 66
                            // = 0x2C give (0x30 << 4) + 44 = 768 + 44 = 812.
                            sizeH_mm = ((EDIDdata[68] & 0xF0) << 4) + EDIDdata[66];
                            // The vertical size uses the low nibble shifted by 8: byte 68 = 0x31
                            // and byte 67 = 0xD5 give 256 + 213 = 469.
                            sizeV_mm = ((EDIDdata[68] & 0x0F) << 8) + EDIDdata[67];

                            return true;
                        }
                    }

                    index++;
                }
            }
            finally
            {
                pinnedEDIDdata.Free();
            }

            return false;
        }


        /// <summary>
        /// Finds the present monitor whose device instance ID contains TargetDevID, ignoring case,
        /// and reads its size from the EDID in its registry key. Returns false if the set cannot be
        /// opened, no monitor matches, or no EDID is found. The attribute lets the catch below
        /// receive access violations raised in native code.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        static public bool GetSizeForDevID(string TargetDevID, out int sizeH_mm, out int sizeV_mm)
        {
            bool bRes = false;

            sizeV_mm = sizeH_mm = 0;

            try
            {
                var Class_Monitor = GUID_CLASS_MONITOR;

                IntPtr devInfo = Native.SetupDiGetClassDevs(ref Class_Monitor, 0, IntPtr.Zero, Native.DIGCF_PRESENT);

                if (IntPtr.Zero == devInfo || devInfo.ToInt64() == -1L)
                    return false;

                bRes = false;

                // Stops once a size is found or when the thread's last error is
                // ERROR_NO_MORE_ITEMS, which SetupDiEnumDeviceInfo sets after the last device.
                for (uint i = 0; ERROR_NO_MORE_ITEMS != Marshal.GetLastWin32Error() && !bRes; ++i)
                {
                    Native.SP_DEVINFO_DATA devInfoData = new Native.SP_DEVINFO_DATA();

                    devInfoData.cbSize = Marshal.SizeOf(devInfoData);
                    devInfoData.devInst = 0;
                    devInfoData.classGuid = Guid.Empty;
                    devInfoData.reserved = 0;

                    StringBuilder szDesc = new StringBuilder(1000);

                    // Devices that fail enumeration or have no readable description are skipped.
                    if (false == Native.SetupDiEnumDeviceInfo(devInfo, i, devInfoData) || false == Native.SetupDiGetDeviceRegistryProperty(devInfo, devInfoData, Native.SPDRP_DEVICEDESC, 0, szDesc, (uint)szDesc.Capacity, IntPtr.Zero))
                    {
                        continue;
                    }

                    // Starts with capacity 1, so the first call typically fails with
                    // ERROR_INSUFFICIENT_BUFFER and reports the size needed for the second call.
                    StringBuilder szInstanceID = new StringBuilder(1);

                    int iNeedInstanceIdSize = 0;

                    bool bInstanceId = Native.SetupDiGetDeviceInstanceId(devInfo, devInfoData, szInstanceID, szInstanceID.Capacity, out iNeedInstanceIdSize);

                    if (false == bInstanceId && ERROR_INSUFFICIENT_BUFFER == Marshal.GetLastWin32Error())
                    {
                        szInstanceID.Capacity = iNeedInstanceIdSize;

                        bInstanceId = Native.SetupDiGetDeviceInstanceId(devInfo, devInfoData, szInstanceID, szInstanceID.Capacity, out iNeedInstanceIdSize);
                    }

                    if (false == bInstanceId)
                    {
                        // Any other failure to get the instance ID ends the search with an
                        // exception, which the catch below does not wrap.
                        throw new System.ComponentModel.Win32Exception("Native.SetupDiGetDeviceInstanceId failed");
                    }

                    //match the target part of the PNP Device ID e.g ACI2C03
                    if (szInstanceID.ToString().ToLower().Contains(TargetDevID.ToLower()))
                    {
                        // 1 = KEY_QUERY_VALUE
                        IntPtr hDevRegKey = Native.SetupDiOpenDevRegKey(devInfo, devInfoData, Native.DICS_FLAG_GLOBAL, 0, Native.DIREG_DEV, 1);

                        // Both zero and -1 are treated as an invalid key handle.
                        if (!(hDevRegKey == IntPtr.Zero) && !(hDevRegKey.ToInt64() == -1))
                        {
                            bRes = GetMonitorSizeFromEDID(hDevRegKey, out sizeH_mm, out sizeV_mm);

                            // The key is closed after the EDID read, whether or not a size was
                            // found.
                            Native.RegCloseKey(hDevRegKey);
                        }
                    }
                }

                Native.SetupDiDestroyDeviceInfoList(devInfo);
            }
            catch(AccessViolationException e)
            {
                throw new Exception("AccessViolation in native code converted to normal exception", e);
            }

            return bRes;
        }
    }
}
