/*
 * Finds and builds device objects for a fixed set of reader types, and sums up which usage
 * categories are present and connected. GetDevices walks the requested types in a fixed order. For
 * each one, GetDevicesByType turns the class's vendor and product constants into a ProductIdentity
 * through GetProductIdentity, and GetDeviceIDs turns that product into ID strings, either from
 * subkeys of the USB enumeration registry key or, for vendor "0000", from ExternalDeviceUtils.
 * GetDevice goes the other way, matching an existing ID's product against the same constants to
 * pick a class. GetDevicesStatus then reduces any device list to found and connected flags for the
 * card, fingerprint and certificate categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;

namespace ALVARIO.Devices
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so each call reads the registry or the
    /// external source again; nothing is cached between calls.
    /// </summary>
    internal static class DeviceUtils
    {
        /// <summary>
        /// Returns the devices of the requested types in the fixed order of the checks below, RD3
        /// first and EDK5X last, not in the order the caller lists them. For example,
        /// GetDevices(RD5, RD3) yields all RD3 devices before any RD5 device. Each type is tested
        /// once, so naming a type twice does not duplicate its devices.
        /// </summary>
        public static IList<IDeviceBase> GetDevices(params DeviceTypes[] deviceTypes)
        {
            // A null array, as in GetDevices(null), is treated as Any. Calling with no arguments
            // gives an empty array instead, which the Length == 0 test in every check below also
            // treats as all types.
            if (deviceTypes == null) deviceTypes = new DeviceTypes[] { DeviceTypes.Any };
            var result = new List<IDeviceBase>();
            // Each line adds one type when the request is empty, contains Any, or names that type.
            // Any therefore overrides narrower types passed with it: (Any, RD5) still returns
            // every type.
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD3)) result.AddRange(GetDevicesByType(DeviceTypes.RD3));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD3F)) result.AddRange(GetDevicesByType(DeviceTypes.RD3F));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD3F2)) result.AddRange(GetDevicesByType(DeviceTypes.RD3F2));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD3F3)) result.AddRange(GetDevicesByType(DeviceTypes.RD3F3));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD5)) result.AddRange(GetDevicesByType(DeviceTypes.RD5));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.CTA05)) result.AddRange(GetDevicesByType(DeviceTypes.CTA05));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.OMNIKEY_5x21)) result.AddRange(GetDevicesByType(DeviceTypes.OMNIKEY_5x21));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.SCL3711)) result.AddRange(GetDevicesByType(DeviceTypes.SCL3711));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.ACR122U)) result.AddRange(GetDevicesByType(DeviceTypes.ACR122U));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.ACR1281U)) result.AddRange(GetDevicesByType(DeviceTypes.ACR1281U));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.OMNIKEY_5422)) result.AddRange(GetDevicesByType(DeviceTypes.OMNIKEY_5422));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RD3B_TCP)) result.AddRange(GetDevicesByType(DeviceTypes.RD3B_TCP));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.AXAGON)) result.AddRange(GetDevicesByType(DeviceTypes.AXAGON));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.DELL_KB813)) result.AddRange(GetDevicesByType(DeviceTypes.DELL_KB813));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.OMNIKEY_3121)) result.AddRange(GetDevicesByType(DeviceTypes.OMNIKEY_3121));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.GEMALTO_CT30)) result.AddRange(GetDevicesByType(DeviceTypes.GEMALTO_CT30));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.AKASA)) result.AddRange(GetDevicesByType(DeviceTypes.AKASA));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.GENERIC)) result.AddRange(GetDevicesByType(DeviceTypes.GENERIC));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.RRD5)) result.AddRange(GetDevicesByType(DeviceTypes.RRD5));
            if (deviceTypes.Length == 0 || deviceTypes.Contains(DeviceTypes.Any) || deviceTypes.Contains(DeviceTypes.EDK5X)) result.AddRange(GetDevicesByType(DeviceTypes.EDK5X));
            // The list is empty when no registry or external entries match; it is never null.
            return result;
        }

        /// <summary>
        /// Reduces a device list to three categories. Card covers RFID, Mifare and TCP readers,
        /// fingerprint covers fingerprint readers, and certificate covers smartcard readers. A
        /// combined Mifare/smartcard reader counts for both card and certificate. Usage types not
        /// named in the switch leave the status unchanged, and a null list throws at the foreach.
        /// </summary>
        public static DevicesStatus GetDevicesStatus(IList<IDeviceBase> devices)
        {
            DevicesStatus result = new DevicesStatus();
            foreach (var device in devices)
            {
                switch (device.UsageType)
                {
                    case DeviceUsageTypes.RfidReader:
                    case DeviceUsageTypes.MifareReader:
                    case DeviceUsageTypes.TcpReader:
                        // Once a category is Connected, later devices of that category are skipped
                        // without calling IsConnected, so the first connected device wins. Example
                        // with card readers A (disconnected), B (connected) and C: A sets
                        // Found=true and Connected=false, B sets Connected=true, and C is never
                        // queried.
                        if (!result.CardDevice.Connected)
                        {
                            result.CardDevice.Found = true;
                            // Found stays true once set, while each queried device overwrites
                            // Connected until one reports true. A category with only disconnected
                            // devices ends with Found=true and Connected=false.
                            result.CardDevice.Connected = device.IsConnected();
                        }
                        break;
                    case DeviceUsageTypes.FingerprintReader:
                        if (!result.FingerDevice.Connected)
                        {
                            result.FingerDevice.Found = true;
                            result.FingerDevice.Connected = device.IsConnected();
                        }
                        break;
                    case DeviceUsageTypes.SmartcardReader:
                        if (!result.CertificateDevice.Connected)
                        {
                            result.CertificateDevice.Found = true;
                            result.CertificateDevice.Connected = device.IsConnected();
                        }
                        break;
                    case DeviceUsageTypes.CombinedMifareSmartcardReader:
                        if (!result.CardDevice.Connected)
                        {
                            result.CardDevice.Found = true;
                            result.CardDevice.Connected = device.IsConnected();
                        }
                        // This check runs independently of the card block above, so a combined
                        // reader may have IsConnected called twice in one pass, once for each
                        // category it fills.
                        if (!result.CertificateDevice.Connected)
                        {
                            result.CertificateDevice.Found = true;
                            result.CertificateDevice.Connected = device.IsConnected();
                        }
                        break;
                }
                // Stops the scan once all three categories are both found and connected, because
                // no later device can change any flag. Otherwise the whole list is walked.
                if (result.CardDevice.Found && result.CardDevice.Connected &&
                    result.FingerDevice.Found && result.FingerDevice.Connected &&
                    result.CertificateDevice.Found && result.CertificateDevice.Connected)
                {
                    break;
                }
            }
            // A category with no matching device keeps whatever values DevicesStatus gives it at
            // construction.
            return result;
        }

        /// <summary>
        /// Parses the ID string into a DeviceIdentity and hands it to the overload below, so an ID
        /// whose product matches no known type yields null.
        /// </summary>
        public static IDeviceBase GetDevice(string deviceID)
        {
            return GetDevice(new DeviceIdentity(deviceID));
        }

        /// <summary>
        /// Maps an identity back to its concrete class by comparing its Product with each class's
        /// vendor and product constants, passed through GetProductIdentity exactly as
        /// GetDevicesByType does.
        /// </summary>
        public static IDeviceBase GetDevice(DeviceIdentity deviceIdentity)
        {
            // Branches are tested in order and the first match wins. The order differs from
            // GetDevices, since SCL3711 is tested after OMNIKEY_5422 here. An unmatched product
            // returns null, and a null identity throws at the Product access.
            if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRD3.DEVICE_VENDOR_ID, DeviceRD3.DEVICE_PRODUCT_ID))) return new DeviceRD3(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRD3F.DEVICE_VENDOR_ID, DeviceRD3F.DEVICE_PRODUCT_ID))) return new DeviceRD3F(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRD3F2.DEVICE_VENDOR_ID, DeviceRD3F2.DEVICE_PRODUCT_ID))) return new DeviceRD3F2(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRD3F3.DEVICE_VENDOR_ID, DeviceRD3F3.DEVICE_PRODUCT_ID))) return new DeviceRD3F3(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRD5.DEVICE_VENDOR_ID, DeviceRD5.DEVICE_PRODUCT_ID))) return new DeviceRD5(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceCTA05.DEVICE_VENDOR_ID, DeviceCTA05.DEVICE_PRODUCT_ID))) return new DeviceCTA05(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceOMNIKEY_5x21.DEVICE_VENDOR_ID, DeviceOMNIKEY_5x21.DEVICE_PRODUCT_ID))) return new DeviceOMNIKEY_5x21(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceACR122U.DEVICE_VENDOR_ID, DeviceACR122U.DEVICE_PRODUCT_ID))) return new DeviceACR122U(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceACR1281U.DEVICE_VENDOR_ID, DeviceACR1281U.DEVICE_PRODUCT_ID))) return new DeviceACR1281U(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceOMNIKEY_5422.DEVICE_VENDOR_ID, DeviceOMNIKEY_5422.DEVICE_PRODUCT_ID))) return new DeviceOMNIKEY_5422(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceSCL3711.DEVICE_VENDOR_ID, DeviceSCL3711.DEVICE_PRODUCT_ID))) return new DeviceSCL3711(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRD3B_TCP.DEVICE_VENDOR_ID, DeviceRD3B_TCP.DEVICE_PRODUCT_ID))) return new DeviceRD3B_TCP(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceAXAGON.DEVICE_VENDOR_ID, DeviceAXAGON.DEVICE_PRODUCT_ID))) return new DeviceAXAGON(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceDELL_KB813.DEVICE_VENDOR_ID, DeviceDELL_KB813.DEVICE_PRODUCT_ID))) return new DeviceDELL_KB813(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceOMNIKEY_3121.DEVICE_VENDOR_ID, DeviceOMNIKEY_3121.DEVICE_PRODUCT_ID))) return new DeviceOMNIKEY_3121(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceGEMALTO_CT30.DEVICE_VENDOR_ID, DeviceGEMALTO_CT30.DEVICE_PRODUCT_ID))) return new DeviceGEMALTO_CT30(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceAKASA.DEVICE_VENDOR_ID, DeviceAKASA.DEVICE_PRODUCT_ID))) return new DeviceAKASA(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceGENERIC.DEVICE_VENDOR_ID, DeviceGENERIC.DEVICE_PRODUCT_ID))) return new DeviceGENERIC(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceRRD5.DEVICE_VENDOR_ID, DeviceRRD5.DEVICE_PRODUCT_ID))) return new DeviceRRD5(deviceIdentity);
            else if (deviceIdentity.Product.Equals(GetProductIdentity(DeviceEDK5X.DEVICE_VENDOR_ID, DeviceEDK5X.DEVICE_PRODUCT_ID))) return new DeviceEDK5X(deviceIdentity);
            else return null;
        }

        /// <summary>
        /// Opens HKLM\SYSTEM\CurrentControlSet\Enum\USB read-only, in the registry view given by
        /// Configuration.REGISTRY_VIEW. GetDeviceIDs reads product subkeys from this key.
        /// </summary>
        internal static RegistryKey GetCurrentControlSetEnumUSBRegistryKey()
        {
            try
            {
                // OpenSubKey returns null for a missing key, so a missing level makes the next
                // call in the chain throw NullReferenceException. The catch turns that into the
                // same null result as an access failure.
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW).OpenSubKey("SYSTEM", false).OpenSubKey("CurrentControlSet", false).OpenSubKey("Enum", false).OpenSubKey("USB", false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens HKLM\SYSTEM\ControlSet001\Control\COM Name Arbiter read-only. It names
        /// ControlSet001 directly, where the other SYSTEM helpers use CurrentControlSet.
        /// </summary>
        internal static RegistryKey GetControlSet001COMNameArbiterRegistryKey()
        {
            try
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW).OpenSubKey("SYSTEM", false).OpenSubKey("ControlSet001", false).OpenSubKey("Control", false).OpenSubKey("COM Name Arbiter", false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens HKLM\SYSTEM\CurrentControlSet\Services read-only. A missing level or an access
        /// failure gives null, as in the other helpers.
        /// </summary>
        internal static RegistryKey GetCurrentControlSetServicesRegistryKey()
        {
            try
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW).OpenSubKey("SYSTEM", false).OpenSubKey("CurrentControlSet", false).OpenSubKey("Services", false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens HKLM\HARDWARE\DEVICEMAP\SERIALCOMM read-only, under HARDWARE rather than SYSTEM.
        /// Callers must check for null, which is returned whenever any level is absent or cannot be
        /// opened.
        /// </summary>
        internal static RegistryKey GetDeviceMapRegistryKey()
        {
            try
            {
                return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Configuration.REGISTRY_VIEW).OpenSubKey("HARDWARE", false).OpenSubKey("DEVICEMAP", false).OpenSubKey("SERIALCOMM", false);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Produces device ID strings for one product from a single source: the USB enumeration key
        /// for ordinary vendors, or ExternalDeviceUtils when the vendor ID is "VID_0000". The two
        /// conditions below are complementary, so no product is looked up in both. The result is an
        /// empty list rather than null when nothing matches.
        /// </summary>
        private static IList<string> GetDeviceIDs(ProductIdentity product)
        {
            var result = new List<string>();
            // A missing Enum\USB key or a missing product subkey leaves the list empty instead of
            // throwing.
            if (product.VendorID != "VID_0000")
            {
                var regEnumUSB = GetCurrentControlSetEnumUSBRegistryKey();
                if (regEnumUSB != null)
                {
                    // The subkey is looked up by product.ToString(), so that string must match the
                    // registry key's name; registry names compare case-insensitively.
                    var regProduct = regEnumUSB.OpenSubKey(product.ToString(), false);
                    if (regProduct != null)
                    {
                        // Each subkey name under the product key becomes the last part of one
                        // device ID. Whether that device is attached is not checked here;
                        // GetDevicesStatus asks each device through IsConnected.
                        foreach (string productSerial in regProduct.GetSubKeyNames())
                        {
                            if (!string.IsNullOrEmpty(productSerial))
                            {
                                // Both literals are verbatim, so each separator is two backslash
                                // characters. An instance "A1" gives "USB", two backslashes, the
                                // product string, two backslashes, then "A1".
                                string deviceID = @"USB\\" + product.ToString() + @"\\" + productSerial;
                                result.Add(deviceID);
                            }
                        }
                    }
                }
            }
            // Each external ID is parsed into a DeviceIdentity and kept only when its product
            // equals the requested one. ExternalDeviceUtils may therefore return IDs for several
            // products, and each call keeps only its own.
            if (product.VendorID == "VID_0000")
            {
                foreach (var externalDeviceID in ExternalDeviceUtils.GetDeviceIDs())
                {
                    var externalDeviceIdentity = new DeviceIdentity(externalDeviceID);
                    if (externalDeviceIdentity.Product.Equals(product))
                    {
                        result.Add(externalDeviceID);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one device object per ID found for the given type, passing each ID string to that
        /// class's constructor. An enum value with no case here, such as Any, yields an empty list;
        /// GetDevices only ever passes specific types.
        /// </summary>
        private static IList<IDeviceBase> GetDevicesByType(DeviceTypes deviceType)
        {
            var result = new List<IDeviceBase>();
            switch (deviceType)
            {
                // Every case follows the same pattern: the class's DEVICE_VENDOR_ID and
                // DEVICE_PRODUCT_ID go through GetProductIdentity, and each resulting ID becomes
                // an instance of that same class. A new type needs a case here, a branch in
                // GetDevice and a check in GetDevices; otherwise one lookup path finds it and
                // another does not.
                case DeviceTypes.RD3:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRD3.DEVICE_VENDOR_ID, DeviceRD3.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRD3(deviceID));
                    }
                    break;
                case DeviceTypes.RD3F:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRD3F.DEVICE_VENDOR_ID, DeviceRD3F.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRD3F(deviceID));
                    }
                    break;
                case DeviceTypes.RD3F2:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRD3F2.DEVICE_VENDOR_ID, DeviceRD3F2.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRD3F2(deviceID));
                    }
                    break;
                case DeviceTypes.RD3F3:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRD3F3.DEVICE_VENDOR_ID, DeviceRD3F3.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRD3F3(deviceID));
                    }
                    break;
                case DeviceTypes.RD5:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRD5.DEVICE_VENDOR_ID, DeviceRD5.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRD5(deviceID));
                    }
                    break;
                case DeviceTypes.CTA05:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceCTA05.DEVICE_VENDOR_ID, DeviceCTA05.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceCTA05(deviceID));
                    }
                    break;
                case DeviceTypes.OMNIKEY_5x21:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceOMNIKEY_5x21.DEVICE_VENDOR_ID, DeviceOMNIKEY_5x21.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceOMNIKEY_5x21(deviceID));
                    }
                    break;
                case DeviceTypes.SCL3711:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceSCL3711.DEVICE_VENDOR_ID, DeviceSCL3711.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceSCL3711(deviceID));
                    }
                    break;
                case DeviceTypes.ACR122U:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceACR122U.DEVICE_VENDOR_ID, DeviceACR122U.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceACR122U(deviceID));
                    }
                    break;
                case DeviceTypes.ACR1281U:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceACR1281U.DEVICE_VENDOR_ID, DeviceACR1281U.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceACR1281U(deviceID));
                    }
                    break;
                case DeviceTypes.OMNIKEY_5422:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceOMNIKEY_5422.DEVICE_VENDOR_ID, DeviceOMNIKEY_5422.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceOMNIKEY_5422(deviceID));
                    }
                    break;
                case DeviceTypes.RD3B_TCP:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRD3B_TCP.DEVICE_VENDOR_ID, DeviceRD3B_TCP.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRD3B_TCP(deviceID));
                    }
                    break;
                case DeviceTypes.AXAGON:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceAXAGON.DEVICE_VENDOR_ID, DeviceAXAGON.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceAXAGON(deviceID));
                    }
                    break;
                case DeviceTypes.DELL_KB813:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceDELL_KB813.DEVICE_VENDOR_ID, DeviceDELL_KB813.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceDELL_KB813(deviceID));
                    }
                    break;
                case DeviceTypes.OMNIKEY_3121:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceOMNIKEY_3121.DEVICE_VENDOR_ID, DeviceOMNIKEY_3121.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceOMNIKEY_3121(deviceID));
                    }
                    break;
                case DeviceTypes.GEMALTO_CT30:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceGEMALTO_CT30.DEVICE_VENDOR_ID, DeviceGEMALTO_CT30.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceGEMALTO_CT30(deviceID));
                    }
                    break;
                case DeviceTypes.AKASA:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceAKASA.DEVICE_VENDOR_ID, DeviceAKASA.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceAKASA(deviceID));
                    }
                    break;
                case DeviceTypes.GENERIC:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceGENERIC.DEVICE_VENDOR_ID, DeviceGENERIC.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceGENERIC(deviceID));
                    }
                    break;
                case DeviceTypes.RRD5:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceRRD5.DEVICE_VENDOR_ID, DeviceRRD5.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceRRD5(deviceID));
                    }
                    break;
                // This is the last case; a type missing from the switch returns no devices even
                // when it is requested.
                case DeviceTypes.EDK5X:
                    foreach (var deviceID in GetDeviceIDs(GetProductIdentity(DeviceEDK5X.DEVICE_VENDOR_ID, DeviceEDK5X.DEVICE_PRODUCT_ID)))
                    {
                        result.Add(new DeviceEDK5X(deviceID));
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Adds the "VID_" and "PID_" prefixes to the raw constants. For example, vendor "1234" and
        /// product "ABCD" give ProductIdentity("VID_1234", "PID_ABCD"). A class whose vendor
        /// constant is "0000" therefore yields "VID_0000" and is resolved through
        /// ExternalDeviceUtils in GetDeviceIDs.
        /// </summary>
        private static ProductIdentity GetProductIdentity(string deviceVendorID, string deviceProductID)
        {
            return new ProductIdentity("VID_" + deviceVendorID, "PID_" + deviceProductID);
        }
    }
}
