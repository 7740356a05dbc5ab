/*
 * Answers three smart-card requests from a pipe client by enumerating the certificates
 * SmartCardCryptoProvider reports and identifying each by the hash of its public key. The caller
 * owns the verified thumbprint and key number, passed by ref so they persist between calls.
 * SendData_VerifyCertificate sets them once a PIN is accepted, while the other two methods read
 * them and reset the thumbprint to null when the PIN check no longer succeeds. Each method
 * serializes its response and returns it as the body of a Success ReaderResponseEventArgs, echoing
 * the request data and tag.
 */
using Morpho.MorphoAcquisition;
using Morpho.MorphoSmart;
using ALVARIO.Devices;
using ALVARIO.Reader.Shared;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Models;
using ALVARIO.Reader.Shared.Requests;
using ALVARIO.Reader.Shared.Response;
using ALVARIO.Utils.Cryptography;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ALVARIO.Reader
{
    internal class SmartCardMethods
    {
        /// <summary>
        /// Lists every certificate with its container, key number, public key and thumbprint.
        /// VerifiedThumbprint is reported only when the request asks for it and the stored
        /// thumbprint's key still passes HasPinForPrivateKey.
        /// </summary>
        internal static ReaderResponseEventArgs SendData_GetCertificates(DeviceIdentity deviceIdentity, Guid pipeUid, byte[] data, Guid tag, ref string verifiedThumbprint, ref int verifiedKeyNumber)
        {
            var hashProvider = new HashProvider();

            var request = new SendDataGetCertificatesRequest(data);
            var response = new SendDataGetCertificatesResponse();

            var allCertificates = SmartCardCryptoProvider.GetAllCertificates();

            foreach (var certificate in allCertificates)
            {
                // An exception for one certificate is swallowed so the others are still listed;
                // before Add it drops that certificate, after Add the certificate stays listed
                // without the verified check.
                try
                {
                    var publicKey = certificate.PublicKey;
                    var thumbprint = hashProvider.ComputeHash(publicKey);

                    var certificateItem = new CertificateItem(certificate.Container, certificate.KeyNumber, publicKey, thumbprint);

                    response.Certificates.Add(certificateItem);

                    if (request.AddVerifiedThumbprint
                        &&
                        verifiedThumbprint != null
                        &&
                        verifiedThumbprint == thumbprint)
                    {
                        // we have stored the verified thumbprint BUT
                        // is the pin for this certificate STILL valid?

                        var pinIsStillValid = SmartCardCryptoProvider.HasPinForPrivateKey(certificate.ProviderName, certificate.Container, (KeyNumber)verifiedKeyNumber, out _);

                        // The check above uses the stored verifiedKeyNumber, not
                        // certificate.KeyNumber; on failure the caller's thumbprint is cleared so
                        // later calls stop treating it as verified.
                        if (pinIsStillValid)
                        {
                            response.VerifiedThumbprint = verifiedThumbprint;
                        }
                        else
                        {
                            verifiedThumbprint = null;
                        }
                    }
                }
                catch
                {
                }
            }

            var body = response.SerializeAsByteArray();

            // Status is Success even when no certificate could be read, in which case the list is
            // empty.
            return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, deviceIdentity.ToString(), data, body, tag);
        }

        /// <summary>
        /// Finds the certificate matching the requested thumbprint, gets its private key by a
        /// stored-PIN check or the supplied PIN, then signs or verifies the thumbprint and
        /// optionally encrypts or decrypts text. If nothing matches, only Thumbprint is set.
        /// </summary>
        internal static ReaderResponseEventArgs SendData_VerifyCertificate(DeviceIdentity deviceIdentity, Guid pipeUid, byte[] data, Guid tag, ref string verifiedThumbprint, ref int verifiedKeyNumber)
        {
            var hashProvider = new HashProvider();

            var request = new SendDataVerifyCertificateRequest(data);
            var response = new SendDataVerifyCertificateResponse();

            response.Thumbprint = request.Thumbprint;

            var allCertificates = SmartCardCryptoProvider.GetAllCertificates();

            foreach (var certificate in allCertificates)
            {
                var thumbprint = hashProvider.ComputeHash(certificate.PublicKey);

                if (thumbprint == request.Thumbprint) // only test the certificate with the matching thumbprint
                {
                    RSACryptoServiceProvider privateKey = null;

                    // if we have stored a verified thumbprint
                    // and the request comes in without a pin
                    // we can check whether the pin for this private key has already
                    // been entered

                    if (verifiedThumbprint != null && string.IsNullOrEmpty(request.Pin))
                    {
                        response.PinValid = SmartCardCryptoProvider.HasPinForPrivateKey(certificate.ProviderName, certificate.Container, (KeyNumber)request.KeyNumber, out privateKey);
                    }

                    // Reached without a stored thumbprint, when the request carries a PIN, or when
                    // the stored-PIN check failed; request.Pin may then be empty.
                    if (!response.PinValid)
                    {
                        response.PinValid = SmartCardCryptoProvider.SetPinForPrivateKey(certificate.ProviderName, certificate.Container, (KeyNumber)request.KeyNumber, request.Pin, out privateKey);
                    }

                    // Set before the PIN result is acted on, so a failed PIN still serializes
                    // these values.
                    response.ChainValid = true;
                    response.SignedThumbprintValid = false;

                    if (!response.PinValid)
                    {
                        // we can't test anything else without a valid private key
                        break;
                    }

                    // Stored only after a PIN succeeds, letting the other two methods later
                    // re-check this key without a PIN.
                    verifiedThumbprint = request.Thumbprint;
                    verifiedKeyNumber = request.KeyNumber;

                    // check signed thumbprint if supplied

                    if (!string.IsNullOrEmpty(request.SignedThumbprint))
                    {
                        try
                        {
                            // The signed data is the ASCII bytes of the thumbprint string with
                            // SHA-256; a malformed Base64 signature or any exception leaves
                            // SignedThumbprintValid false.
                            var dataToVerify = Encoding.ASCII.GetBytes(thumbprint);
                            var signature = Convert.FromBase64String(request.SignedThumbprint);

                            var verified = privateKey.VerifyData(dataToVerify, SHA256.Create(), signature);

                            response.SignedThumbprintValid = verified;
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        try
                        {
                            // With no signature to check, the key signs the thumbprint and returns
                            // it Base64-encoded, so a client can send it back later as
                            // SignedThumbprint.
                            var dataToSign = Encoding.ASCII.GetBytes(thumbprint);
                            var signature = privateKey.SignData(dataToSign, SHA256.Create());
                            var signatureString = Convert.ToBase64String(signature);
                            response.SignedThumbprint = signatureString;
                        }
                        catch (Exception) { }
                    }

                    if (!string.IsNullOrEmpty(request.Enc))
                    {
                        try
                        {
                            // The true argument selects OAEP padding; Enc goes UTF-8 in and Base64
                            // out, Dec below the reverse, and each failure only leaves its own
                            // field unset.
                            var encrypted = privateKey.Encrypt(Encoding.UTF8.GetBytes(request.Enc), true);
                            var dataString = Convert.ToBase64String(encrypted);
                            response.Enc = dataString;
                        }
                        catch (Exception) { }
                    }
                    if (!string.IsNullOrEmpty(request.Dec))
                    {
                        try
                        {
                            var decrypted = privateKey.Decrypt(Convert.FromBase64String(request.Dec), true);
                            var text = Encoding.UTF8.GetString(decrypted);
                            response.Dec = text;
                        }
                        catch (Exception) { }
                    }
                    // Only the first matching certificate is handled.
                    break;
                }
            }

            var body = response.SerializeAsByteArray();

            return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, deviceIdentity.ToString(), data, body, tag);
        }

        /// <summary>
        /// Reports whether the PIN for the stored verified thumbprint is still usable; the request
        /// data is only echoed.
        /// </summary>
        internal static ReaderResponseEventArgs SendData_CertificatePinEntered(DeviceIdentity deviceIdentity, Guid pipeUid, byte[] data, Guid tag, ref string verifiedThumbprint, ref int verifiedKeyNumber)
        {
            var hashProvider = new HashProvider();

            var response = new SendDataCertificatePinEnteredResponse();
            // Set before the check, so a thumbprint that fails below is still reported alongside
            // PinValid false.
            response.Thumbprint = verifiedThumbprint;

            var allCertificates = SmartCardCryptoProvider.GetAllCertificates();

            foreach (var certificate in allCertificates)
            {
                // we check the certificates that match our already verified thumbprint
                var thumbprint = hashProvider.ComputeHash(certificate.PublicKey);

                // With no stored thumbprint PinValid is never set; if several certificates match,
                // the last decides.
                if ((verifiedThumbprint != null) && (thumbprint == verifiedThumbprint))
                {
                    response.PinValid = SmartCardCryptoProvider.HasPinForPrivateKey(certificate.ProviderName, certificate.Container, (KeyNumber)verifiedKeyNumber, out RSACryptoServiceProvider privateKey);

                    if (!response.PinValid)
                    {
                        verifiedThumbprint = null;
                    }
                }
            }

            var body = response.SerializeAsByteArray(); ;

            return new ReaderResponseEventArgs(pipeUid, ResponseStatus.Success, null, deviceIdentity.ToString(), data, body, tag);
        }
    }
}
