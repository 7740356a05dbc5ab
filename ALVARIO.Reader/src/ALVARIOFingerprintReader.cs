/*
 * Runs a fingerprint capture loop on its own thread and raises each good template as DataReceived.
 * Start either launches that thread or, while the device is absent, arms a one-shot timer that
 * calls Start again a second later; a loop that ends on an error arms the same timer, so the
 * reader keeps retrying until Stop. The thread and Stop share deviceThreadRunning and
 * morphoSmartDevice: Stop clears the flag, waits for the thread, then disposes the device.
 * SendData accepts no commands and answers every request with an error.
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
using Morpho.MorphoSmart;
using Morpho.MorphoAcquisition;
using System;
using System.Threading;

namespace ALVARIO.Reader
{
    class ALVARIOFingerprintReader : IRDXReader, IDisposable
    {
        private readonly ALVARIOEventLog eventLog;

        private readonly IDeviceBase device;
        private IRDXReaderServiceXferLayer readerService;
        private MorphoSmartDevice morphoSmartDevice;
        private Thread deviceThread;
        private bool deviceThreadRunning;
        private System.Threading.Timer statusTimer;

        public DeviceIdentity DeviceID
        {
            get { return device.DeviceID; }
        }

        public event EventHandler<ReaderDataEventArgs> DataReceived;
        public event EventHandler<ReaderResponseEventArgs> ResponseReceived;
        public event EventHandler<ReaderStatusEventArgs> OnStatus;

        public bool IsConnected
        {
            // Tracks only whether a device object exists: it turns true on the capture thread's
            // first pass, stays true after the loop ends on an error, and turns false when Stop
            // sets the field to null.
            get { return morphoSmartDevice != null; }
        }

        public bool IsPortOccupied { get { return IsConnected; } }

        public ALVARIOFingerprintReader(IDeviceBase device, IRDXReaderServiceXferLayer readerService)
        {
            eventLog = new ALVARIOEventLog();

            this.device = device;
            this.readerService = readerService;
        }

        /// <summary>
        /// This attribute lets the catch blocks in this method receive corrupted-state exceptions
        /// such as access violations, which the .NET Framework otherwise does not hand to managed
        /// handlers.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        private void InitDeviceThread()
        {
            while (deviceThreadRunning)
            {
                // Each pass builds a fresh device object and applies the full configuration before
                // one enrollment attempt, so a change in readerService, such as the template
                // format, takes effect on the next pass.
                try { morphoSmartDevice?.Dispose(); }
                catch (Exception) { }
                morphoSmartDevice = new MorphoSmartDevice();

                morphoSmartDevice.SetActiveDevice(@"USB;SerialNumber=" + DeviceID.SerialNumber + ";TYPE=MSO1300-E3L");    // MSO1300-E3L
                morphoSmartDevice.SetCoderAlgorithm(CoderAlgorithm.MORPHO_COD);
                // DataReceived reports this service enum value as DataFormat, not the converted
                // TemplateFormat that the device is given.
                FingerprintTemplateFormats fingerprintTemplateFormat = readerService.ActiveFingerprintTemplateFormat;
                TemplateFormat templateFormat = ConvertFingerprintTemplateFormat(readerService.ActiveFingerprintTemplateFormat);
                morphoSmartDevice.SetTemplateFormat(templateFormat);
                morphoSmartDevice.SetJuvenileMode(false);
                morphoSmartDevice.SetConsolidation(false);
                morphoSmartDevice.SetLiveQualityThreshold(60);
                morphoSmartDevice.SetTimeout(1);
                morphoSmartDevice.SetExtendedSecurityLevel(ExtendedSecurityLevel.MORPHO_SECURITY_LEVEL_1);

                try
                {
                    EnrollmentResult enrollmentResult = null;
                    if (deviceThreadRunning)
                    {
                        try
                        {
                            enrollmentResult = morphoSmartDevice.Enroll();
                        }
                        catch (EnrollmentException ex) { }
                        catch (Exception ex)
                        {
                            // A finger-detection timeout retries after 10 ms; any other exception
                            // from Enroll waits 1000 ms, and an EnrollmentException retries with
                            // no pause and no REPEAT_ENROLL wait.
                            if (ex.Message == @"The finger detection timeout has expired.")
                                Thread.Sleep(10);
                            else
                                Thread.Sleep(1000);
                        }
                    }
                    if (enrollmentResult != null)
                    {
                        // Only a MORPHO_OK status raises DataReceived; any returned result,
                        // successful or not, is followed by the REPEAT_ENROLL pause before the
                        // next pass.
                        if (enrollmentResult.Status != ErrorCodes.MORPHOERR_NOT_A_FINGER_ON_SENSOR)
                            if (enrollmentResult.Status == ErrorCodes.MORPHO_OK)
                            {
                                ReaderDataEventArgs readerDataEventArgs =
                                    new ReaderDataEventArgs(DeviceID.ToString(), enrollmentResult.Template,
                                        ReaderDataEventArgs.DATA_TYPE_FINGERPRINT, (int)fingerprintTemplateFormat);
                                // The event is raised with a null sender; handlers tell readers
                                // apart by the DeviceID string in the arguments.
                                DataReceived?.Invoke(null, readerDataEventArgs);
                            }
                        Thread.Sleep(Configuration.REPEAT_ENROLL);
                    }
                }
                catch (CommunicationException dcEx)
                {
                    // Communication failures end the loop; as for an absent device, Start runs
                    // again a second later with a new capture thread.
                    deviceThreadRunning = false;
                    statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, 1000, -1);
                }
                catch (Exception ex2)
                {
                    // Any other exception in this block, including one thrown by a DataReceived
                    // handler, also ends the loop and schedules Start again.
                    deviceThreadRunning = false;
                    statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, 1000, -1);
                }
            }
        }

        public void Start()
        {
            // With no device nothing starts; the one-shot timer calls Start again after 1000 ms,
            // so presence is polled once a second until the device appears or Stop disposes the
            // timer.
            if (!device.IsConnected())
            {
                statusTimer = new System.Threading.Timer(StatusTimer_Callback, null, 1000, -1);
            } else {
                deviceThreadRunning = true;
                deviceThread = new System.Threading.Thread(new System.Threading.ThreadStart(InitDeviceThread));
                deviceThread.Start();
            }
        }

        public void Stop()
        {
            statusTimer?.Dispose();
            statusTimer = null;

            deviceThreadRunning = false;
            // Join waits for the current pass, which can include an Enroll call and the
            // REPEAT_ENROLL pause, so the device is disposed only after the thread has stopped
            // using it.
            deviceThread?.Join();

            try
            {
                morphoSmartDevice?.Dispose();
            }
            catch (Exception ex)
            {}
            morphoSmartDevice = null;
            deviceThread = null;
        }

        public void SendData(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
        {
            if (data == null)
                return;

            ReaderResponseEventArgs responseEventArgs = null;
            try
            {
                // The request is parsed only to validate it: a parse failure yields an Error
                // carrying the exception message, and a valid request falls through to
                // SendDataBadRequest, so every non-null call ends in one error response.
                BaseSendDataCommandRequest baseSendDataCommandRequest = new BaseSendDataCommandRequest(data);
                SendDataCommands sendDataCommand = baseSendDataCommandRequest.Command;
            }
            catch (Exception ex)
            {
                responseEventArgs = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, ex.Message, DeviceID.ToString(), data, null, tag);
            }

            if (responseEventArgs == null || responseEventArgs.Status == ResponseStatus.None)
                responseEventArgs = new ReaderResponseEventArgs(pipeUid, ResponseStatus.Error, Exceptions.SendDataBadRequest, DeviceID.ToString(), data, null, tag);

            ResponseReceived?.Invoke(null, responseEventArgs);
        }

        private void StatusTimer_Callback(object state)
        {
            Start();
        }

        /// <summary>
        /// ISO_19794_2_FMR and any unlisted format both map to MANDATORY; only PKCOMPV2 maps to a
        /// different device format.
        /// </summary>
        private TemplateFormat ConvertFingerprintTemplateFormat(FingerprintTemplateFormats fingerprintTemplateFormat)
        {
            switch (fingerprintTemplateFormat)
            {
                case FingerprintTemplateFormats.ISO_19794_2_FMR:
                    return TemplateFormat.MANDATORY;
                case FingerprintTemplateFormats.PKCOMPV2:
                    return TemplateFormat.PKCOMPV2;
                default:
                    return TemplateFormat.MANDATORY;
            }
        }

        public void Dispose()
        {
            try { Stop(); }
            catch { }
            eventLog?.Dispose();
        }
    }
}
