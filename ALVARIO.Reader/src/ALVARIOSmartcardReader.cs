/*
 * Watches a PC/SC smart-card reader and reports card insertion and removal as OnStatus events,
 * while answering certificate and in-field queries through SendData. Two chains of one-shot timers
 * drive it: the status chain reruns InitializeReader every second while started, opening a PC/SC
 * context and matching reader names when the device appears; the read chain reruns readCard every
 * READ_TIME while connected, turning changes in connectCard's result into InFieldSmartcard and
 * OutFieldSmartcard events. Stop ends both chains by disposing the timers and clearing started and
 * isConnected, then resets the card and releases the context.
 */
using ALVARIO.Log;
using ALVARIO.Devices;
using ALVARIO.Devices.Enums;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Reader.Shared.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using SCARD_DWORD = System.UInt32;
using SCARD_HANDLE = System.IntPtr;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ALVARIO.Reader
{
    class ALVARIOSmartcardReader : IRDXReader, IDisposable
    {
        // Event logger
        private readonly ALVARIOEventLog eventLog;

        // Parent device
        private readonly IDeviceBase device;
        private IRDXReaderServiceXferLayer readerService;

        // Connection status timer
        private System.Threading.Timer statusTimer;

        // Polling timer
        private System.Threading.Timer readTimer;

        /// <summary>
        /// started gates the status chain and isConnected gates the read chain; each timer callback
        /// checks its flag, so clearing it stops the chain even when a callback is already queued.
        /// </summary>
        private bool started = false;
        private bool isConnected = false;
        /// <summary>
        /// Records whether hCard holds a live connection; connectCard uses it to choose SCardStatus
        /// over SCardConnect, and readCard uses it to decide which transition to report.
        /// </summary>
        private bool cardConnected = false;
        /// <summary>
        /// PC/SC handles, with IntPtr.Zero meaning none; InitializeReader releases an old context
        /// before establishing a new one.
        /// </summary>
        private SCARD_HANDLE hContext = IntPtr.Zero;
        private SCARD_HANDLE hCard = IntPtr.Zero;
        private int protocol = 0;
        private byte[] sendBuff = new byte[263];
        private byte[] recvBuff = new byte[263];
        
        /// <summary>
        /// Static, so one verified certificate state is shared by every instance of this class; the
        /// certificate commands receive both fields by ref and can update them.
        /// </summary>
        private static string verifiedThumbprint;
        private static int verifiedKeyNumber;

        /// <summary>
        /// readerLock serializes reader detection in InitializeReader; readLock serializes card
        /// polling, which both InitializeReader and the read timer can enter.
        /// </summary>
        private object readerLock = new object();
        private object readLock = new object();
        
        // Reader/PC/SC related data
        private string deviceName;
        /// <summary>
        /// Index into readers of the name in use; connectCard advances it past names PC/SC reports
        /// as unknown and does not reset it.
        /// </summary>
        private int deviceIndex;
        private List<string> readers;

        /// <summary>
        /// Null until the first card transition, then true for in-field and false for out-of-field;
        /// while it is null, each status pass repeats the OutFieldSmartcard event.
        /// </summary>
        private bool? inFieldSmartcardInitied = null;
        
        // Public device id
        public DeviceIdentity DeviceID
        {
            get { return device.DeviceID; }
        }

        // Public events
        public event EventHandler<ReaderDataEventArgs> DataReceived;
        public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
        public event EventHandler<ReaderStatusEventArgs> OnStatus;

        // Public connected status
        public bool IsConnected
        {
            get { return isConnected; }
        }

        public bool IsPortOccupied { get { return IsConnected; } }

        public ALVARIOSmartcardReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService)
        {
            eventLog = new ALVARIOEventLog();

            this.device = device;
            this.readerService = readerService;
        }

        public void Start()
        {
            started = true;
            InitializeReader();
        }
        
        private void InitializeReader()
        {
            // Check device
            bool devicePresent = device.IsConnected();

            lock (readerLock)
            {
                // Only changes act: a newly present device gets a fresh context and reader list, a
                // vanished one clears isConnected, and an unchanged state does nothing inside the
                // lock.
                if (!isConnected & devicePresent) // A device has been connected
                {
                    if (hContext != IntPtr.Zero)
                    {
                        try { SCardLib.SCardReleaseContext(hContext); }
                        catch { }
                        hContext = IntPtr.Zero;
                    }

                    // Establish context
                    int res = SCardLib.SCardEstablishContext(SCardLib.SCARD_SCOPE_SYSTEM,
                        0,
                        0,
                        ref hContext);
                    if (res == (int)SCardRetValue.SCARD_S_SUCCESS)
                    {
                        // When readers comes back null or empty, isConnected stays false and the
                        // next status pass, a second later, tries again with a new context.
                        readers = getReaders(hContext, device.DeviceName);
                        if (readers != null && readers.Count > 0)
                        {
                            if (this.eventLog != null)
                                this.eventLog.WriteEntry("SC Reader connected.");
                            isConnected = true;

                            // Starts the read chain for this connection; readCard arms the first
                            // read timer itself.
                            readCard();
                        }
                        else if (this.eventLog != null)
                            this.eventLog.WriteEntry("SC Reader failed to detect devices.");
                    }
                    else if (this.eventLog != null)
                        this.eventLog.WriteEntry($"SC Reader failed to connect (retcode: {res}).");
                }
                else if (isConnected & !devicePresent)
                {
                    if (this.eventLog != null)
                        this.eventLog.WriteEntry("SC Reader disconnected.");
                    isConnected = false;
                }
            }

            // Send Status when start sending status.
            if (!inFieldSmartcardInitied.HasValue)
            {
                OnStatus?.Invoke(null,
                    new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldSmartcard));
            }
            
            // Start status timer
            statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, 1000, -1);
        }
        
        /// <summary>
        /// Lists PC/SC readers and keeps those whose names match devName ignoring case; returns
        /// null for a null devName or a PC/SC failure, and an empty list when nothing matches.
        /// </summary>
        private List<string> getReaders (SCARD_HANDLE hContext, string devName)
        {
            List<string> ret = new List<string>();
            if (devName == null)
                return null;

            // The first SCardListReaders call, with no buffer, only reports the size needed; the
            // second fills a buffer of that size.
            int readersBufferSize = 0;
            int result = SCardLib.SCardListReaders(hContext,
                null,
                null,
                ref readersBufferSize);

            if (result != (int)SCardRetValue.SCARD_S_SUCCESS)
                return null;

            byte[] rgbReaders = new byte[readersBufferSize];
            result = SCardLib.SCardListReaders(hContext,
                null,
                rgbReaders,
                ref readersBufferSize);
            
            if (result != (int)SCardRetValue.SCARD_S_SUCCESS)
                return null;
            
            // PC/SC returns the names as null-terminated strings ended by an extra null, so
            // splitting on '\0' leaves empty entries that the loop skips.
            string[] allReaders = Encoding.UTF8.GetString(rgbReaders).Split('\0');

            // Tests show that '*' should be prepended to use an expression at the end (RCC-XXX ports)
            bool endsWith = false;
            // Example: devName "*Reader 0" becomes pattern "reader 0", which matches "USB Reader
            // 0" but not "Reader 01"; without the '*' only a name equal to "reader 0", in any
            // case, matches.
            if (devName.IndexOf('*') == 0)
            {
                endsWith = true;
                devName = devName.Substring(1, devName.Length - 1);
            }
            string endsWithPattern = devName.ToLower();
            foreach (string rName in allReaders)
            {
                if (!string.IsNullOrEmpty(rName))
                {
                    if (!endsWith && rName.ToLower().Equals(endsWithPattern) ||
                        endsWith && rName.ToLower().EndsWith(endsWithPattern))
                    {
                        ret.Add(rName);
                    }
                }
            }

            return ret;
        }
        
        private void readCard()
        {
            lock (readLock)
            {
                // Events fire only on changes: the first successful connect reports
                // InFieldSmartcard, and the first failure after that disconnects with disposition
                // 0, which in PC/SC leaves the card as it is, and reports OutFieldSmartcard.
                if (connectCard())
                {
                    if (!cardConnected)
                    {
                        cardConnected = true;
                        OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.InFieldSmartcard));
                        this.inFieldSmartcardInitied = true;
                    }
                }
                else
                {
                    if (cardConnected)
                    {
                        SCardLib.SCardDisconnect(hCard, 0);
                        cardConnected = false;
                        OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldSmartcard));
                        this.inFieldSmartcardInitied = false;
                    }
                }
            }
            // Start polling timer
            readTimer = new System.Threading.Timer(ReadTimer_Callback, null, Configuration.READ_TIME, -1);
        }

        /// <summary>
        /// Returns whether a card is reachable on the chosen reader: with an open connection it
        /// asks SCardStatus whether that connection still holds, otherwise it tries SCardConnect in
        /// shared mode.
        /// </summary>
        private bool connectCard()
        {
            if (readers != null && readers.Count > 0)
            {
                // deviceName is picked once and reused on later polls.
                if (deviceName == null)
                    deviceName = readers[deviceIndex];

                int state = 0;
                int readerLength = 0;
                byte atr = 0;
                int atrLength = 0;
                int res = cardConnected ?
                    SCardLib.SCardStatus(hCard, deviceName, ref readerLength, ref state, ref protocol, ref atr, ref atrLength) :
                    SCardLib.SCardConnect(
                    hContext,
                    deviceName,
                    SCardLib.SCARD_SHARE_SHARED,
                    SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, // connection via SCardLib.SCARD_PROTOCOL_T1 works with the "specific hardware" protocol
                    ref hCard,
                    ref protocol
                    );
                // Only SCARD_E_UNKNOWN_READER during a fresh connect moves on to the next name:
                // for readers ["A", "B"] with A unknown, deviceIndex becomes 1 and B is tried,
                // while any other error, or running past the list, returns false.
                while (res != (int)SCardRetValue.SCARD_S_SUCCESS)
                {
                    // This reader is not known, try the next one
                    if (!cardConnected && res == (int)SCardRetValue.SCARD_E_UNKNOWN_READER)
                    {
                        if (++deviceIndex < readers.Count)
                        {
                            deviceName = readers[deviceIndex];
                            res = SCardLib.SCardConnect(
                                hContext,
                                deviceName,
                                SCardLib.SCARD_SHARE_SHARED,
                                SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, // connection via SCardLib.SCARD_PROTOCOL_T1 works with the "specific hardware" protocol
                                ref hCard,
                                ref protocol
                                );
                            continue;
                        }
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The card is reset on disconnect and the PC/SC context is released.
        /// </summary>
        public void Stop()
        {
            // Stop timers
            try { statusTimer?.Dispose(); }
            catch { }
            try { readTimer?.Dispose(); }
            catch { }

            // Disconnect
            try
            {
                SCardLib.SCardDisconnect(
                    hCard,
                    SCardLib.SCARD_RESET_CARD
                    );
            }
            catch { }

            if (hContext != IntPtr.Zero)
            {
                try { SCardLib.SCardReleaseContext(hContext); }
                catch { }
                hContext = IntPtr.Zero;
            }
            
            started = false;
            isConnected = false;
        }

        private void StatusTimer_Callback(object state)
        {
            if (started)
                InitializeReader();
        }

        private void ReadTimer_Callback(object state)
        {
            if (isConnected)
                readCard();
        }

        public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
        {
            if (data == null)
                return;

            ReaderResponseEventArgs responseEventArgs = null;
            try
            {
                BaseSendDataCommandRequest baseSendDataCommandRequest = new BaseSendDataCommandRequest(data);
                // Commands with no case leave responseEventArgs null, which the check below turns
                // into SendDataBadRequest, so every non-null request ends in exactly one
                // ResponseReceived call.
                switch (baseSendDataCommandRequest.Command)
                {
                    case SendDataCommands.GetCertificates:
                        responseEventArgs = SendData_GetCertificates(pipeUid, data, tag);
                        break;
                    case SendDataCommands.VerifyCertificate:
                        responseEventArgs = SendData_VerifyCertificate(pipeUid, data, tag);
                        break;
                    case SendDataCommands.CertificatePinEntered:
                        responseEventArgs = SendData_CertificatePinEntered(pipeUid, data, tag);
                        break;
                    case SendDataCommands.IsInField:
                        responseEventArgs = SendData_IsInField(pipeUid, data, tag);
                        break;
        }
            }
            catch (Exception ex)
            {
                responseEventArgs = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, ex.Message, DeviceID.ToString(), data, null, tag);
            }

            if (responseEventArgs == null || responseEventArgs.Status == ResponseStatus.None)
                responseEventArgs = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, Exceptions.SendDataBadRequest, DeviceID.ToString(), data, null, tag);

            ResponseReceived?.Invoke(null, responseEventArgs);
        }

        private ReaderResponseEventArgs SendData_GetCertificates(Guid pipeUid, byte[] data, Guid tag)
        {
            return SmartCardMethods.SendData_GetCertificates(DeviceID, pipeUid, data, tag, ref verifiedThumbprint, ref verifiedKeyNumber);
        }

        private ReaderResponseEventArgs SendData_VerifyCertificate(Guid pipeUid, byte[] data, Guid tag)
        {
            return SmartCardMethods.SendData_VerifyCertificate(DeviceID, pipeUid, data, tag, ref verifiedThumbprint, ref verifiedKeyNumber);
        }

        private ReaderResponseEventArgs SendData_CertificatePinEntered(Guid pipeUid, byte[] data, Guid tag)
        {
            return SmartCardMethods.SendData_CertificatePinEntered(DeviceID, pipeUid, data, tag, ref verifiedThumbprint, ref verifiedKeyNumber);
        }

        private ReaderResponseEventArgs SendData_IsInField(Guid pipeUid, byte[] data, Guid tag)
        {
            // Reports the card state as of the last poll rather than a fresh PC/SC query, so it
            // can lag a removal by about one polling interval.
            SendDataIsInFieldResponse response = new SendDataIsInFieldResponse()
            {
                IsInFieldSmartcard = cardConnected,
            };

            byte[] responseData = response.SerializeAsByteArray();

            return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, DeviceID.ToString(),
                    data, responseData, tag);
        }

        public void Dispose()
        {
            try { Stop(); }
            catch { }
            eventLog?.Dispose();
        }
    }
}
