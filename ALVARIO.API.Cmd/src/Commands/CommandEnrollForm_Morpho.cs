/*
 * Runs a one-shot fingerprint enrollment on a Morpho MSO1300 reader and returns the result as
 * formatted text. Process builds a device identity from the ID string, maps the API template
 * format to the Morpho one, and configures a new acquisition component through InitAcquisition. It
 * then runs the enrollment and turns the status into template data, a cancellation marker or an
 * error. Any exception along the way becomes an Error in the requested output format.
 */
using ALVARIO.API.Cmd.Outputs;
using ALVARIO.Devices;
using System;
using System.Globalization;
using ALVARIO.API.Cmd.Enums;
using Morpho.MorphoAcquisition;
using ALVARIO.API.Enums;

namespace ALVARIO.API.Cmd.Commands
{
	internal class CommandEnrollForm_Morpho
	{
		public static string Process(string deviceId, ALVARIO.API.Enums.FingerprintTemplateFormat fingerprintTemplateFormat, Enums.OutputFormats outputFormat)
		{
			try
			{
				using (new OutputSink())
				{
					var deviceIdentity = new DeviceIdentity(deviceId);

					// save system culture values
					var cultureInfo = CultureInfo.CurrentCulture;
					// Both cultures are captured before setup, which calls SetCulture, and written
					// back after RunEnroll, so the thread ends up with the cultures it had before
					// enrollment.
					var cultureInfoUI = CultureInfo.CurrentUICulture;

					var acqComponent = new MorphoAcquisitionComponent(DeviceType.MSO1300);
					var templateFormat = ConvertFingerprintTemplateFormat(fingerprintTemplateFormat);
					InitAcquisition(deviceIdentity.SerialNumber, templateFormat, ref acqComponent);


					var result = acqComponent.RunEnroll();

					// restore system culture values
					CultureInfo.CurrentCulture = cultureInfo;
					CultureInfo.CurrentUICulture = cultureInfoUI;

					if (result.Status == Morpho.MorphoAcquisition.ErrorCodes.Ok)
					{
						// The reported format is the caller's API enum value cast to Int32, not
						// the Morpho value it was mapped to.
						var receivedData = new ReceivedData(new DataEventArgs(deviceId, result.Template, (Int16)ReaderTypes.Fingerprint, (Int32)fingerprintTemplateFormat));
						return receivedData.OutputByFormat(outputFormat);
					}
					else if (result.Status == Morpho.MorphoAcquisition.ErrorCodes.OperationCanceled)
					{
						var cancelled = new ReceivedData("Cancelled");
						return cancelled.OutputByFormat(outputFormat);
					}
					else
					{
						return new Error("Error status: " + result.Status.ToString()).OutputByFormat(outputFormat);
					}
				}
			}
			catch (Exception ex)
			{
				return new Error(ex.Message).OutputByFormat(outputFormat);
			}
		}

		private static void InitAcquisition(string deviceSerialNumber, Morpho.MorphoAcquisition.TemplateFormat templateFormat, ref MorphoAcquisitionComponent acqComponent)
		{
			try
			{
				// For a serial number ABC the name becomes USB;SerialNumber=ABC;TYPE=MSO1300-E3L.
				acqComponent.DeviceName = "USB;SerialNumber=" + deviceSerialNumber + ";TYPE=MSO1300-E3L";
				acqComponent.CoderAlgorithm = CoderAlgorithm.MorphoQualoColorC;
				acqComponent.TemplateFormat = templateFormat;
				acqComponent.JuvenileMode = false;
				acqComponent.Consolidation = true;
				acqComponent.LiveQualityThreshold = 60;
				acqComponent.RetryAcquisition = true;
				acqComponent.AcceptBadQualityEnrollment = false;
				acqComponent.ShowLiveQualityBar = true;
				acqComponent.ShowLiveQualityThreshold = false;
				acqComponent.Timeout = 15;
				acqComponent.TimeoutQualityCoder = 500;

				// Extended Security Level settings
				acqComponent.ExtSecurityLevel = ExtendedSecurityLevel.None;
				// End of extended security level settings

				acqComponent.AcquisitionModeStrategy = AcquisitionModeStrategy.ProcessState;

				// If any setter here throws MethodNotImplementedException or
				// NullReferenceException, the catch blocks below swallow it, the settings after
				// that point are not applied, and enrollment still goes ahead.
				acqComponent.SetCulture("en-US");
			}
			catch (MethodNotImplementedException)
			{
			}
			catch (System.NullReferenceException)
			{
			}
		}

		/// <summary>
		/// Any value other than Minex or Morpho falls back to MINEX_M1, the same result as Minex.
		/// </summary>
		private static Morpho.MorphoAcquisition.TemplateFormat ConvertFingerprintTemplateFormat(ALVARIO.API.Enums.FingerprintTemplateFormat fingerprintTemplateFormat)
		{
			switch (fingerprintTemplateFormat)
			{
				case ALVARIO.API.Enums.FingerprintTemplateFormat.Minex:
					return Morpho.MorphoAcquisition.TemplateFormat.MINEX_M1;
				case ALVARIO.API.Enums.FingerprintTemplateFormat.Morpho:
					return Morpho.MorphoAcquisition.TemplateFormat.MORPHO_1;
				default:
					return Morpho.MorphoAcquisition.TemplateFormat.MINEX_M1;
			}
		}
	}
}
