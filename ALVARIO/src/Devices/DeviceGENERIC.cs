using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Devices.Resources;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Stands for the first smart card reader that no named reader class claims; its IDs and name
    /// come from a system scan.
    /// </summary>
    internal class DeviceGENERIC
    : DeviceBase
    {
        /// <summary>
        /// Guards the lazily filled, process-wide reader info shared by every instance.
        /// </summary>
        private static readonly ReaderWriterLockSlim smartCardReaderLock = new ReaderWriterLockSlim();

        internal class ReaderIDsModel
        {
            public string VID { get; set; }
            public string PID { get; set; }

            public ReaderIDsModel() {
                // XXXX marks that no generic reader was found; it matches no real four-digit hex
                // ID.
                VID = "XXXX";
                PID = "XXXX";
            }

            public ReaderIDsModel(string vid, string pid) {
                VID = vid;
                PID = pid;
            }
        }

        internal class SmartCardReaderInfo
        {
            public string DeviceName { get; set; }
            public ReaderIDsModel IDs { get; set; }

            public SmartCardReaderInfo() {
                // A name of "0" marks that no generic reader was found.
                DeviceName = "0";
                IDs = new ReaderIDsModel();
            }
            public SmartCardReaderInfo(string deviceName) {
                DeviceName = deviceName;
                IDs = new ReaderIDsModel();
            }
            public SmartCardReaderInfo(string vid, string pid) {
                DeviceName = "0";
                IDs = new ReaderIDsModel(vid, pid);
            }
            public SmartCardReaderInfo(string deviceName, string vid, string pid) {
                DeviceName = deviceName;
                IDs = new ReaderIDsModel(vid, pid);
            }

            public SmartCardReaderInfo(string deviceName, ReaderIDsModel ids) {
                DeviceName = deviceName;
                IDs = ids;
            }
            public SmartCardReaderInfo(ReaderIDsModel ids) {
                DeviceName = "0";
                IDs = ids;
            }
        }

        private static SmartCardReaderInfo smartCardReader;
        /// <summary>
        /// Double-checked lookup: readers share the cached value, and the null test is repeated
        /// under the write lock so the scan runs only once when callers race.
        /// </summary>
        private static SmartCardReaderInfo SmartCardReader {
            get {
                smartCardReaderLock.EnterReadLock();
                try {
                    if (smartCardReader != null) {
                        return smartCardReader;
                    }
                } finally {
                    smartCardReaderLock.ExitReadLock();
                }
                smartCardReaderLock.EnterWriteLock();
                try {
                    if (smartCardReader == null) {
                        smartCardReader = GetGenericSmartCardReader();
                    }
                    return smartCardReader;
                } finally {
                    smartCardReaderLock.ExitWriteLock();
                }
            }
        }

        private static string SmartCardReaderDeviceName => SmartCardReader.DeviceName;

        private static string SmartCardReaderVID => SmartCardReader.IDs.VID;

        private static string SmartCardReaderPID => SmartCardReader.IDs.PID;

        /// <summary>
        /// Static readonly, so the IDs are fixed when the class is first used; a reader plugged in
        /// later does not change them.
        /// </summary>
        public static readonly string DEVICE_VENDOR_ID = SmartCardReaderVID;

        public static readonly string DEVICE_PRODUCT_ID = SmartCardReaderPID;

        public override string VendorId => DEVICE_VENDOR_ID;

        public override string ProductId => DEVICE_PRODUCT_ID;

        public override DeviceTypes DeviceType => DeviceTypes.GENERIC;

        public override DeviceUsageTypes UsageType
              => DeviceUsageTypes.SmartcardReader;

        public override ConnectionTypes ConnectionType => ConnectionTypes.Win32_PnPEntity;

        public override string Name => Resources.Devices.NameGENERIC;

        /// <summary>
        /// Read through the cached lookup rather than fixed at class load like the IDs.
        /// </summary>
        public override string DeviceName => SmartCardReaderDeviceName;

        public override Image DeviceImage => Assets.GENERIC;

        public override int Config => 0;

        public DeviceGENERIC(string deviceID)
        : base(deviceID)
        {
        }

        public DeviceGENERIC(DeviceIdentity deviceID)
        : base(deviceID)
        {
        }

        public override IDeviceBase Clone()
        {
            return new DeviceGENERIC(DeviceID.ToString());
        }

        /// <summary>
        /// Returns the first reader whose vendor and product pair does not belong to a named reader
        /// class, or placeholder info if none is left.
        /// </summary>
        private static SmartCardReaderInfo GetGenericSmartCardReader() {
            List<SetupApiLib.SmartCardReader> smartCardReaders = SetupApiLib.GetSmartCardReaders();

            //
            // Go through each one until we find the right one we want,
            // i.e., choose the first generic one now.
            //
            SetupApiLib.SmartCardReader smartCardReader = null;
            foreach (SetupApiLib.SmartCardReader smartCardRdr in smartCardReaders) {
                // Stops once a reader is chosen, so the first unclaimed one wins.
                if (smartCardReader != null) {
                    break;
                }

                string vid = smartCardRdr.VID;
                string pid = smartCardRdr.PID;
                if (DeviceAKASA.DEVICE_VENDOR_ID == vid && DeviceAKASA.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }
                if (DeviceAXAGON.DEVICE_VENDOR_ID == vid && DeviceAXAGON.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }
                if (DeviceDELL_KB813.DEVICE_VENDOR_ID == vid && DeviceDELL_KB813.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }
                if (DeviceGEMALTO_CT30.DEVICE_VENDOR_ID == vid && DeviceGEMALTO_CT30.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }
                if (DeviceOMNIKEY_3121.DEVICE_VENDOR_ID == vid && DeviceOMNIKEY_3121.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }
                if (DeviceOMNIKEY_5422.DEVICE_VENDOR_ID == vid && DeviceOMNIKEY_5422.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }
                if (DeviceSCL3711.DEVICE_VENDOR_ID == vid && DeviceSCL3711.DEVICE_PRODUCT_ID == pid) {
                    continue;
                }

                smartCardReader = smartCardRdr;
            }

            if (smartCardReader != null) {
                // The name is built like the other reader names: an asterisk, the bus description,
                // then " 0".
                return new SmartCardReaderInfo("*" + smartCardReader.BusDesc + " 0", new ReaderIDsModel(smartCardReader.VID, smartCardReader.PID));
            }

            return new SmartCardReaderInfo();
        }
    }
}
