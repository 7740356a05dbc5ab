using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Lists the smart card readers present in the system through the Windows setup API. Off
    /// Windows there is no setup API and the list is empty. Never throws: DeviceGENERIC runs it
    /// from a static initializer.
    /// </summary>
    internal static class SetupApiLib
    {
        internal class SmartCardReader
        {
            public string VID { get; set; }
            public string PID { get; set; }
            public string BusDesc { get; set; }
        }

        private static readonly Guid GUID_DEVCLASS_SMARTCARDREADER = new Guid("50DD5230-BA8A-11D1-BF5D-0000F805F530");
        private static readonly DEVPROPKEY DEVPKEY_Device_BusReportedDeviceDesc = new DEVPROPKEY { fmtid = new Guid("540B947E-8B40-45BC-A8A2-6A0B894CBDA2"), pid = 4 };

        private const int DIGCF_PRESENT = 0x02;
        private const int SPDRP_HARDWAREID = 0x01;
        private const int SPDRP_DEVICEDESC = 0x00;

        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEVPROPKEY
        {
            public Guid fmtid;
            public int pid;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceRegistryProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, int property, out int propertyRegDataType, byte[] propertyBuffer, int propertyBufferSize, out int requiredSize);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetupDiGetDeviceProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey, out int propertyType, byte[] propertyBuffer, int propertyBufferSize, out int requiredSize, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        public static List<SmartCardReader> GetSmartCardReaders()
        {
            var result = new List<SmartCardReader>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return result;
            }

            try
            {
                var classGuid = GUID_DEVCLASS_SMARTCARDREADER;
                IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
                if (deviceInfoSet == IntPtr.Zero || deviceInfoSet == new IntPtr(-1))
                {
                    return result;
                }
                try
                {
                    var deviceInfoData = new SP_DEVINFO_DATA { cbSize = Marshal.SizeOf(typeof(SP_DEVINFO_DATA)) };
                    for (int i = 0; SetupDiEnumDeviceInfo(deviceInfoSet, i, ref deviceInfoData); i++)
                    {
                        var buffer = new byte[2048];
                        if (!SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref deviceInfoData, SPDRP_HARDWAREID, out _, buffer, buffer.Length, out _))
                        {
                            continue;
                        }
                        // The first of the hardware IDs, e.g. "USB\VID_08E6&PID_3437&REV_0200".
                        var hardwareID = Encoding.Unicode.GetString(buffer).Split('\0')[0].ToUpperInvariant();
                        var ids = Regex.Match(hardwareID, @"VID_([0-9A-F]{4}).*PID_([0-9A-F]{4})");
                        if (!ids.Success)
                        {
                            continue;
                        }

                        var key = DEVPKEY_Device_BusReportedDeviceDesc;
                        var description = new byte[1024];
                        if (!SetupDiGetDeviceProperty(deviceInfoSet, ref deviceInfoData, ref key, out _, description, description.Length, out _, 0)
                            && !SetupDiGetDeviceRegistryProperty(deviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC, out _, description, description.Length, out _))
                        {
                            continue;
                        }

                        result.Add(new SmartCardReader
                        {
                            VID = ids.Groups[1].Value,
                            PID = ids.Groups[2].Value,
                            BusDesc = Encoding.Unicode.GetString(description).Split('\0')[0]
                        });
                    }
                }
                finally
                {
                    SetupDiDestroyDeviceInfoList(deviceInfoSet);
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
