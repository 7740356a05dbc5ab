/*
 * Byte-backed enums classifying readers and the applications that use them; ReaderTypes is public
 * but hidden from COM, while AppTypes stays internal.
 */
using System.Runtime.InteropServices;

namespace ALVARIO.Reader.Shared
{
    [ComVisible(false)]
    public enum ReaderTypes : byte
    {
        /// <summary>
        /// All is 0x00, so a default ReaderTypes value means All.
        /// </summary>
        All = 0x00,
        CardReaders = 0x01,
        FingerprintReaders = 0x02,
        CertificateReaders = 0x03,
    }

    /// <summary>
    /// The first block runs from 0x01 to 0x06, later entries run contiguously from 0x64 to 0x7A,
    /// and Other sits at 0xFF, the largest value a byte can hold.
    /// </summary>
    internal enum AppTypes : byte
    {
        None = 0x00,
        CredentialProvider = 0x01,
        Keyboard = 0x02,
        Tools = 0x03,
        Server = 0x04,
        PasswordManager = 0x05,

        // Additional values
        TestApiKey = 0x64,
        GarriTec = 0x65,
        DeviceServer = 0x66,
        DeviceServerWeb = 0x67,
        CALNONOR = 0x68,
        GARBEDOR = 0x69,
        OBDEFEN = 0x6A,
        PelsaTra8629 = 0x6B,
        ZenleNix81 = 0x6C,
        DradeRia = 0x6D,
        BraroDor = 0x6E,
        MVCWeb8 = 0x6F,
        MVCWebEuro = 0x70,
        MVCWebDemoOld = 0x71,
        CustomAskConfigAppType = 0x72,
        DeviceServerService = 0x73,
        ReadersConfigurator = 0x74,
        CometCardReader = 0x75,
        ShopCardsUpdater = 0x76,
        ZenmetixExporter = 0x77,
        DataReaderUtility = 0x78,
        DataReaderUtilityMVC = 0x79,
        WebSocketServer = 0x7A,
        
        Other = 0xFF
    }
}
