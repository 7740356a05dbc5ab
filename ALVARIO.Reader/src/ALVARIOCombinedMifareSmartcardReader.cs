/*
 * Drives two PC/SC readers behind one device: a MIFARE reader and a smartcard reader, named by the
 * first and second ';'-separated parts of the device name. The class turns card arrivals and
 * removals into status events. Start runs InitializeReader, which opens a context for each reader
 * and arms two one-shot timers. The status timer reruns InitializeReader about every second. The
 * read timer polls both readers every READ_TIME ms and re-arms itself. A MIFARE UID is raised
 * through DataReceived only after a one-second wait in which no smartcard arrives. SendData
 * answers certificate and in-field requests through ResponseReceived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ALVARIO.Devices;
using ALVARIO.Devices.Interfaces;
using ALVARIO.Log;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Resources;
using ALVARIO.Reader.Shared.Response;
using SysDiag = System.Diagnostics;

namespace ALVARIO.Reader {
    internal class ALVARIOCombinedMifareSmartcardReader : IRDXReader, IDisposable {

        private readonly ALVARIOEventLog eventLog;
        private readonly IDeviceBase device;
        private IRDXReaderServiceXferLayer readerService;
        /// <summary>
        /// One-shot timer that is created anew by every InitializeReader pass; its callback calls
        /// InitializeReader again, which keeps the connection check repeating.
        /// </summary>
        private Timer statusTimer;
        private Timer readTimer;

        /// <summary>
        /// Serves both as the delay of each status tick and as the wait for a smartcard after a
        /// MIFARE card is read.
        /// </summary>
        private const int WAIT_FOR_CERTIFICATE_INSERT_DELAY = 1000;
        private Timer insertTimer;

        /// <summary>
        /// Set by Start and cleared by Stop; StatusTimer_Callback reruns InitializeReader only
        /// while it is true, so Stop ends the status chain.
        /// </summary>
        private bool started;

        // variables for Mifare reader
        private bool isConnectedMifare;
        /// <summary>
        /// True while a MIFARE card handle is held open. It makes connectCardMifare check the card
        /// with SCardStatus instead of connecting again, and it makes InField/OutField events fire
        /// only when this value changes.
        /// </summary>
        private bool cardConnectedMifare;
        private IntPtr hContextMifare;
        private IntPtr hCardMifare;
        int protocolMifare;

        // variables for Smartcard reader
        private bool isConnectedSmartcard;
        private bool cardConnectedSmartcard;
        private IntPtr hContextSmartcard;
        private IntPtr hCardSmartcard;
        int protocolSmartcard;

        // additional variables
        private static string verifiedThumbprint;
        /// <summary>
        /// These fields are static, so every instance shares them. They are passed by ref to
        /// SmartCardMethods, which may write the verified certificate back between requests.
        /// </summary>
        private static int verifiedKeyNumber;
        /// <summary>
        /// Also static. Holds the uppercased UID of the MIFARE card in the field, is cleared on
        /// removal or on a failed UID read, and is reported by IsInField.
        /// </summary>
        private static string cardConnectedMifareCode;

        public ALVARIO.Devices.DeviceIdentity DeviceID => device.DeviceID;
        public event EventHandler<ReaderDataEventArgs> DataReceived;
        public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
        public event EventHandler<ReaderStatusEventArgs> OnStatus;

        /// <summary>
        /// True when either reader is connected; the port counts as occupied under the same rule.
        /// </summary>
        public bool IsConnected => isConnectedMifare || isConnectedSmartcard;
        public bool IsPortOccupied => IsConnected;

        private byte[] sendBuffMifare = new byte[263];
        private byte[] recvBuffMifare = new byte[263];

        /// <summary>
        /// Chosen lazily from readersMifare at deviceMifareIndex. The index only ever grows, on
        /// unknown-reader errors, so a switch to a later reader lasts for all later polls.
        /// </summary>
        string deviceMifareName;
        int deviceMifareIndex;
        List<string> readersMifare;

        private byte[] sendBuffSmartcard = new byte[263];
        private byte[] recvBuffSmartcard = new byte[263];

        string deviceSmartcardName;
        int deviceSmartcardIndex;
        List<string> readersSmartcard;

        /// <summary>
        /// The reader locks guard context setup and teardown in InitializeReader. The read locks
        /// serialise card polling, because both InitializeReader and the read timer call
        /// readCardMifare/readCardSmartcard from thread-pool threads.
        /// </summary>
        private object readerMifareLock = new object();
        private object readerSmartcardLock = new object();

        private object readMifareLock = new object();
        private object readSmartcardLock = new object();

        /// <summary>
        /// Only stores its dependencies; no PC/SC context is opened until Start.
        /// </summary>
        public ALVARIOCombinedMifareSmartcardReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService) {
            eventLog = new ALVARIOEventLog();
            this.device = device;
            this.readerService = readerService;
        }

        public void Start() {
            // Set before InitializeReader so that the status timer armed inside it finds started
            // true and keeps rechecking.
            started = true;
            InitializeReader();
        }

        /// <summary>
        /// Null until a card has first arrived on or left that reader, then true or false. While
        /// both are null, every InitializeReader pass sends OutField statuses for both readers.
        /// </summary>
        private bool? inFieldMifareInitied = null;
        private bool? inFieldSmartcardInitied = null;

        private void InitializeReader() {
            // Queried once, so both reader blocks act on the same connection snapshot.
            var isConnected = device.IsConnected();

            // initialize MIFARE reader
            lock (readerMifareLock) {
                // Connects only on the change from disconnected to connected. On the opposite
                // change the flag is merely cleared, and the stale context is released at the next
                // connect (see the line above SCardEstablishContext).
                if (!isConnectedMifare && isConnected) {
                    // The context of an earlier pass is released before a new one is made.
                    if (hContextMifare != IntPtr.Zero) SCardLib.SCardReleaseContext(hContextMifare);
                    var returnCode = SCardLib.SCardEstablishContext(SCardLib.SCARD_SCOPE_SYSTEM, 0, 0, ref hContextMifare);
                    if (returnCode == SCardLib.SCARD_S_SUCCESS) {
                         // readCardMifare is called at once on success, so a card already in the
                         // field is reported without waiting for the first read tick.
                         readersMifare = getReaders(hContextMifare, device.DeviceName.Split(';')[0]);

                        if (readersMifare != null && readersMifare.Count > 0) {
                            eventLog?.WriteEntry($"MIFARE Reader connected.");
                            isConnectedMifare = true;
                            readCardMifare();
                        }
                        else {
                            eventLog?.WriteEntry($"MIFARE Reader failed to detect devices.");
                        }
                    }
                    else {
                        eventLog?.WriteEntry($"MIFARE Reader failed to connect (retcode: {returnCode}).");
                    }
                }
                else if (isConnectedMifare && !isConnected) {
                    eventLog?.WriteEntry($"MIFARE Reader disconnected.");
                    isConnectedMifare = false;
                }
            }

            // initialize Smartcard reader
            lock (readerSmartcardLock) {
                if (!isConnectedSmartcard && isConnected) {
                    if (hContextSmartcard != IntPtr.Zero) SCardLib.SCardReleaseContext(hContextSmartcard);
                    var returnCode = SCardLib.SCardEstablishContext(SCardLib.SCARD_SCOPE_SYSTEM, 0, 0, ref hContextSmartcard);
                    if (returnCode == SCardLib.SCARD_S_SUCCESS) {
                        // Precondition: DeviceName must contain a ';'. Without one, Split yields a
                        // single element and index [1] throws.
                        readersSmartcard = getReaders(hContextSmartcard, device.DeviceName.Split(';')[1]);
                        if (readersSmartcard != null && readersSmartcard.Count > 0) {
                            eventLog?.WriteEntry($"Smartcard Reader connected.");
                            isConnectedSmartcard = true;
                            readCardSmartcard();
                        }
                        else {
                            eventLog?.WriteEntry($"Smartcard Reader failed to detect devices.");
                        }
                    }
                    else {
                        eventLog?.WriteEntry($"Smartcard Reader failed to connect (retcode: {returnCode}).");
                    }
                }
                else if (isConnectedSmartcard && !isConnected) {
                    eventLog?.WriteEntry($"Smartcard Reader disconnected.");
                    isConnectedSmartcard = false;
                }
            }

            // Before any card has been seen, consumers get an explicit out-of-field state for both
            // readers on every status pass.
            if (inFieldMifareInitied == null && inFieldSmartcardInitied == null) {
                OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldMifare));
                OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldSmartcard));
            }

            // The old read timer is disposed before a new one replaces it, so each status pass
            // leaves only one polling chain running.
            readTimer?.Dispose();
            readTimer = new Timer(ReadTimer_Callback, null, Configuration.READ_TIME, Timeout.Infinite);
            // Each pass assigns a new one-shot status timer. Its callback runs InitializeReader
            // again, which gives a repeating check about every 1000 ms while started is true.
            statusTimer = new Timer(StatusTimer_Callback, null, WAIT_FOR_CERTIFICATE_INSERT_DELAY, Timeout.Infinite);
        }

        /// <summary>
        /// Follows the PC/SC two-call pattern: the first SCardListReaders call returns the needed
        /// size, and the second fills the buffer with NUL-separated names. It returns null on a
        /// null name or a PC/SC error, and an empty list when nothing matches; InitializeReader
        /// treats both as no device.
        /// </summary>
        private List<string> getReaders(IntPtr hContext, string devName) {
            List<string> readers = new List<string>();

            if (devName == null) {
                return null;
            }

            int nReaders = 0;
            int ret = SCardLib.SCardListReaders(hContext, null, null, ref nReaders);
            if (ret != SCardLib.SCARD_S_SUCCESS) {
                return null;
            }

            byte[] mszReaders = new byte[nReaders];
            ret = SCardLib.SCardListReaders(hContext, null, mszReaders, ref nReaders);
            if (ret != SCardLib.SCARD_S_SUCCESS) {
                return null;
            }

            string readerNames = Encoding.UTF8.GetString(mszReaders);
            // The list ends in a double NUL, so Split yields empty entries, which the loop skips.
            string[] strReaders = readerNames.Split('\x00');

            bool isEnding = false;
            // A leading '*' turns the match into a case-insensitive suffix test. For example,
            // "*Slot 1" matches "USB Reader Slot 1", while "Slot 1" must equal a whole name,
            // ignoring case.
            if (devName.IndexOf('*') == 0) {
                isEnding = true;
                devName = devName.Substring(1, devName.Length - 1);
            }
            string devNameToCompare = devName.ToLower();

            foreach (string strReader in strReaders) {
                if (String.IsNullOrEmpty(strReader)) {
                    continue;
                }

                if ((!isEnding && strReader.ToLower().Equals(devNameToCompare)) || (isEnding && strReader.ToLower().EndsWith(devNameToCompare))) {
                    readers.Add(strReader);
                }
            }

            return readers;
        }

        /// <summary>
        /// Polls the MIFARE reader once and raises events only on changes. On arrival it sends
        /// InFieldMifare and reads the UID; on a failed connect or status check after a card was
        /// held, it disconnects and sends OutFieldMifare.
        /// </summary>
        private void readCardMifare() {

            lock (readMifareLock) {
                if (connectCardMifare()) {
                    if (!cardConnectedMifare) {
                        cardConnectedMifare = true;
                        OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.InFieldMifare));

                        // set scanned value to cardConnectedMifareCode
                        inFieldMifareInitied = true;
                        // getCardUID transmits on hCardMifare, so it is only valid here, right
                        // after connectCardMifare has succeeded.
                        string UID = getCardUID();
                        if (!String.IsNullOrEmpty(UID)) {
                            cardConnectedMifareCode = UID.ToUpper();
                            byte[] data = Encoding.ASCII.GetBytes(cardConnectedMifareCode);

                            ReaderDataEventArgs args = new ReaderDataEventArgs(DeviceID.ToString(), data, ReaderDataEventArgs.DATA_TYPE_CARD, 0);

                            // The card code is held back for WAIT_FOR_CERTIFICATE_INSERT_DELAY. If
                            // a smartcard is already present, no timer starts and DataReceived is
                            // not raised for this card; the code is still stored for IsInField.
                            if (!cardConnectedSmartcard) {
                                // Any pending wait from an earlier card is cancelled first, so
                                // only the newest UID can be delivered.
                                insertTimer?.Dispose();
                                insertTimer = null;

                                insertTimer = new Timer(InsertTimer_Ended, args, WAIT_FOR_CERTIFICATE_INSERT_DELAY, Timeout.Infinite);
                            }
                        }
                        else {
                            cardConnectedMifareCode = null;
                        }
                    }
                }
                else {
                    // if card wasn't connected before, don't callback anything
                    if (cardConnectedMifare) {
                        // Disconnects with disposition 0 (leave card). cardConnectedMifare is
                        // cleared so that the next poll connects again instead of calling
                        // SCardStatus.
                        SCardLib.SCardDisconnect(hCardMifare, 0);
                        cardConnectedMifare = false;
                        cardConnectedMifareCode = null;
                        OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldMifare));

                        inFieldMifareInitied = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors readCardMifare for the smartcard reader, but reads no UID; only InField/OutField
        /// statuses are raised.
        /// </summary>
        private void readCardSmartcard() {
            
            lock (readSmartcardLock) {
                if (connectCardSmartcard()) {
                    if (!cardConnectedSmartcard) {
                        cardConnectedSmartcard = true;
                        OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.InFieldSmartcard));
                        inFieldSmartcardInitied = true;

                        // A smartcard arriving within the wait cancels the pending MIFARE timer,
                        // so that card's DataReceived is never raised.
                        insertTimer?.Dispose();
                        insertTimer = null;
                    }
                }
                else {
                    // if card wasn't connected before, don't callback anything
                    if (cardConnectedSmartcard) {
                        SCardLib.SCardDisconnect(hCardSmartcard, 0);
                        cardConnectedSmartcard =  false;
                        OnStatus?.Invoke(null, new ReaderStatusEventArgs(DeviceID, StatusEventTypes.OutFieldSmartcard));

                        inFieldSmartcardInitied = false;
                    }
                }
            }
        }
        
        // after a Mifare card is read, wait for a certificate insert; if there is none, launch "DataReceived"
        private void InsertTimer_Ended(object state) {
            // The timer is one-shot and is released before the event, so a later MIFARE read
            // starts from a cleared field.
            insertTimer?.Dispose();
            insertTimer = null;

            ReaderDataEventArgs args = (ReaderDataEventArgs)state;
            DataReceived?.Invoke(null, args);
        }

        // mifare
        private bool connectCardMifare() {
            // no reader has been for reading
            if (readersMifare == null || readersMifare.Count <= 0) {
                return false;
            }

            // The name is only filled when still null; after that, only the unknown-reader loop
            // below changes it.
            if (deviceMifareName == null) {
                deviceMifareName = readersMifare[deviceMifareIndex];
            }

            int readerLength = 0, state = 0;
            byte atr = 0;
            int atrLength = 0;

            // if reader is already connected, get current status
            int ret;
            // While a card is held, SCardStatus on the open handle checks that the card is still
            // present. Failure is read as removal, and readCardMifare then disconnects.
            if (cardConnectedMifare) {
                ret = SCardLib.SCardStatus(hCardMifare, deviceMifareName, ref readerLength, ref state, ref protocolMifare, ref atr, ref atrLength);
            }
            else {
                // Opens the card in shared mode, letting the driver choose T=0 or T=1; the chosen
                // protocol lands in protocolMifare.
                ret = SCardLib.SCardConnect(hContextMifare, deviceMifareName, SCardLib.SCARD_SHARE_SHARED, SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, ref hCardMifare, ref protocolMifare);
            }
          
            if (ret != SCardLib.SCARD_S_SUCCESS) {
                // if reader is unknown - try the next one
                while (!cardConnectedMifare && ret == (int)SCardRetValue.SCARD_E_UNKNOWN_READER) {
                    deviceMifareIndex++;
                    if (deviceMifareIndex >= readersMifare.Count) {
                        break;
                    }

                    // else - try to connect to the next one
                    deviceMifareName = readersMifare[deviceMifareIndex];
                    ret = SCardLib.SCardConnect(hContextMifare, deviceMifareName, SCardLib.SCARD_SHARE_SHARED, SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, ref hCardMifare, ref protocolMifare);
                }

                if (ret != SCardLib.SCARD_S_SUCCESS) {
                    return false;
                }
            }

            return true;
        }
        
        // smartcard
        private bool connectCardSmartcard() {
            // no reader has been for reading
            if (readersSmartcard == null || readersSmartcard.Count <= 0) {
                return false;
            }

            // Mirrors the MIFARE logic on the smartcard handles, list and index, including the
            // unknown-reader loop.
            if (deviceSmartcardName == null) {
                deviceSmartcardName = readersSmartcard[deviceSmartcardIndex];
            }

            int readerLength = 0, state = 0;
            byte atr = 0;
            int atrLength = 0;

            // if reader is already connected, get current status
            int ret;
            if (cardConnectedSmartcard) {
                ret = SCardLib.SCardStatus(hCardSmartcard, deviceSmartcardName, ref readerLength, ref state, ref protocolSmartcard, ref atr, ref atrLength);
            }
            else {
                ret = SCardLib.SCardConnect(hContextSmartcard, deviceSmartcardName, SCardLib.SCARD_SHARE_SHARED, SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, ref hCardSmartcard, ref protocolSmartcard);
            }


            if (ret != SCardLib.SCARD_S_SUCCESS) {
                // if reader is unknown - try the next one
                while (!cardConnectedSmartcard && ret == (int)SCardRetValue.SCARD_E_UNKNOWN_READER) {
                    deviceSmartcardIndex++;
                    if (deviceSmartcardIndex >= readersSmartcard.Count) {
                        break;
                    }

                    // else - try to connect to the next one
                    deviceSmartcardName = readersSmartcard[deviceSmartcardIndex];
                    ret = SCardLib.SCardConnect(hContextSmartcard, deviceSmartcardName, SCardLib.SCARD_SHARE_SHARED, SCardLib.SCARD_PROTOCOL_T0 | SCardLib.SCARD_PROTOCOL_T1, ref hCardSmartcard, ref protocolSmartcard);
                }

                if (ret != SCardLib.SCARD_S_SUCCESS) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the PC/SC get-data APDU for the card UID and keeps the first four response
        /// bytes, reversed and in lowercase hex, padded with '0' to 16 characters; bytes 04 A1 B2
        /// C3 become "c3b2a10400000000". Returns null when the transmit fails or the card does not
        /// answer with status 90 00.
        /// </summary>
        private string getCardUID() {
            String UID = null;

            byte[] recvBuff = new byte[256];

            SCardLib.SCARD_IO_REQUEST ioRequest;
            ioRequest = new SCardLib.SCARD_IO_REQUEST();
            ioRequest.dwProtocol = SCardLib.SCARD_PROTOCOL_T1; // using t=1 protocol
            ioRequest.cbPciLength = Marshal.SizeOf(typeof(SCardLib.SCARD_IO_REQUEST));

            // GET command - get UID
            byte[] GetData = new byte[] { 0xff, 0xca, 0x00, 0x00, 0x00 }; // get Card UID
            // Goes in as the buffer capacity and comes back as the number of bytes received,
            // status word included.
            int recvLength = recvBuff.Length;

            int retCode = SCardLib.SCardTransmit(hCardMifare, ref ioRequest, ref GetData[0], GetData.Length, ref ioRequest, ref recvBuff[0], ref recvLength);
            // The status word is read from the last two received bytes. The length check keeps
            // those indexes from going below zero.
            if (retCode != SCardLib.SCARD_S_SUCCESS || recvLength < 2 || recvBuff[recvLength - 2] != 0x90 || recvBuff[recvLength - 1] != 0x00) {
                UID = null;
            }
            else {
                UID = BitConverter.ToString(recvBuff.Take(4).Reverse().ToArray()).Replace("-", string.Empty).ToLower().PadRight(16, '0');
            }

            return UID;
        }

        public void Stop() {
            // Each step has its own try, so a failure in one release does not skip the rest.
            try {
                statusTimer?.Dispose();
            } catch {

            }
            try {
                readTimer?.Dispose();
            } catch {

            }
            try {
                SCardLib.SCardDisconnect(hCardMifare, SCardLib.SCARD_RESET_CARD);
            }
            catch {
            }
            try {
                SCardLib.SCardDisconnect(hCardSmartcard, SCardLib.SCARD_RESET_CARD);
            } catch {
            }
            try {
                SCardLib.SCardReleaseContext(hContextMifare);
                SCardLib.SCardReleaseContext(hContextSmartcard);
            } catch {
            }
            // The handles are zeroed so that the next InitializeReader does not release these
            // contexts a second time.
            hContextMifare = IntPtr.Zero;
            hContextSmartcard = IntPtr.Zero;
            started = false;

            // Clearing the flags makes the next Start reconnect both readers. ReadTimer_Callback
            // then skips polling until that happens.
            isConnectedMifare = false;
            isConnectedSmartcard = false;
        }

        // every X ms check if connected
        private void StatusTimer_Callback(object state) {
            // After Stop, the callback returns without arming a new status timer, which ends the
            // chain.
            if (started) {
                InitializeReader();
            }
        }

        // every X ms check if there's an inserted cert if connected
        private void ReadTimer_Callback(object state) {
            // Each reader is polled only while its context is connected; a disconnected reader is
            // left to the status pass.
            if (isConnectedMifare) {
                readCardMifare();
            }
            if (isConnectedSmartcard) {
                readCardSmartcard();
            }

            // The one read timer is re-armed: one that a status tick has replaced or Stop has
            // disposed meanwhile starts no second chain.
            try {
                readTimer?.Change(Configuration.READ_TIME, Timeout.Infinite);
            } catch (ObjectDisposedException) {
            }
        }

        public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse) {
            // A null payload is dropped without raising ResponseReceived. Every other path raises
            // it exactly once below.
            if (data == null)
                return;

            ReaderResponseEventArgs args = null;

            try {
                // get request
                var request = new BaseSendDataCommandRequest(data);

                // An unknown command leaves args null and is answered with the bad-request error
                // below, as is a handler result whose status is None.
                switch (request.Command) {
                    case SendDataCommands.GetCertificates:
                        args = SendData_GetCertificates(pipeUid, data, tag);
                        break;
                    case SendDataCommands.VerifyCertificate:
                        args = SendData_VerifyCertificate(pipeUid, data, tag);
                        break;
                    case SendDataCommands.CertificatePinEntered:
                        args = SendData_CertificatePinEntered(pipeUid, data, tag);
                        break;
                    case SendDataCommands.IsInField:
                        args = SendData_IsInField(pipeUid, data, tag);
                        break;
                }

                if (args == null || args.Status == ResponseStatus.None) {
                    args = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, Exceptions.SendDataBadRequest, DeviceID.ToString(), data, null, tag);
                }
            }
            catch (Exception e) {
                // This also covers failures while parsing the request, so the caller always gets
                // an Error response carrying the exception message.
                args = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, e.Message, DeviceID.ToString(), data, null, tag);
            }

            // notify response
            ResponseReceived?.Invoke(null, args);
        }

        private ReaderResponseEventArgs SendData_GetCertificates(Guid pipeUid, byte[] data, Guid tag) {
            // The static verified fields are passed by ref so that the helper can read and update
            // them; a later VerifyCertificate or CertificatePinEntered call then sees the result.
            return SmartCardMethods.SendData_GetCertificates(DeviceID, pipeUid, data, tag, ref verifiedThumbprint, ref verifiedKeyNumber);
        }

        private ReaderResponseEventArgs SendData_VerifyCertificate(Guid pipeUid, byte[] data, Guid tag) {
            return SmartCardMethods.SendData_VerifyCertificate(DeviceID, pipeUid, data, tag, ref verifiedThumbprint, ref verifiedKeyNumber);
        }

        private ReaderResponseEventArgs SendData_CertificatePinEntered(Guid pipeUid, byte[] data, Guid tag) {
            return SmartCardMethods.SendData_CertificatePinEntered(DeviceID, pipeUid, data, tag, ref verifiedThumbprint, ref verifiedKeyNumber);
        }

        private ReaderResponseEventArgs SendData_IsInField(Guid pipeUid, byte[] data, Guid tag) {
            // A snapshot of the polling state as the last read tick left it; no PC/SC call is made
            // here.
            var response = new SendDataIsInFieldResponse() {
                IsInFieldMifare = cardConnectedMifare,
                IsInFieldSmartcard = cardConnectedSmartcard,
                MifareCodeInField = cardConnectedMifareCode
            };

            return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, DeviceID.ToString(), data, response.SerializeAsByteArray(), tag);
        }

        public void Dispose() {
            try {
                // Any error from Stop is swallowed, so the event log is always disposed.
                Stop();
            } catch {
            }
            eventLog?.Dispose();
        }
    }
}
