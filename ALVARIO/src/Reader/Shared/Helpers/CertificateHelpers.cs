/*
 * Finds certificates in the current user's personal store whose public key hashes to one of the
 * given values, for use as reader keys. Both search methods open the store read-only with
 * OpenExistingOnly and keep only certificates valid at the current local time that have a private
 * key. They hash each public key's XML form with HashProvider, match the hash against the input
 * list, and close the store in a finally block. GetCertificate is a single-value wrapper around
 * the list search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ALVARIO.Utils.Cryptography;

namespace ALVARIO.Reader.Shared.Helpers
{
    internal class CertificateHelpers
    {
        /// <summary>
        /// The value passed in is matched against the public-key hash, not the certificate's own
        /// X.509 thumbprint. Returns null when nothing matches; when several match, the first in
        /// store order wins.
        /// </summary>
        public static X509Certificate2 GetCertificate(string thumbprint)
        {
            IList<X509Certificate2> certs = CertificateHelpers.GetCertificates(new List<string>() { thumbprint });

            if (certs.Count > 0)
            {
                return certs[0];
            }

            return null;
        }

        /// <summary>
        /// Returns reader's certificates whos thumbprints are in the list
        /// </summary>
        /// <param name="thumbprints"></param>
        /// <returns></returns>
        public static IList<X509Certificate2> GetCertificates(IEnumerable<string> thumbprints)
        {
            List<X509Certificate2> certs = new List<X509Certificate2>();
            HashProvider computeHash = new HashProvider();

            X509Store store = null;
            try
            {
                store = new System.Security.Cryptography.X509Certificates.X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                // The final false turns off chain validation, so the only filter at this point is
                // the validity period.
                foreach (var cert in store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false))
                {
                    // Only the public key is exported here; HashProvider turns its XML text into
                    // the string compared against the input list.
                    var pubkeyString = cert.PublicKey.Key.ToXmlString(false);
                    var pubkeyHash = computeHash.ComputeHash(pubkeyString);

                    // The list is searched once for each certificate in the store, using plain
                    // string equality.
                    if (thumbprints.Contains(pubkeyHash))
                    {
                        if (cert.HasPrivateKey)
                        {
                            certs.Add(cert);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when Open or the key export throws, so the store is always closed.
                if (store != null)
                {
                    store.Close();
                    store = null;
                }
            }

            return certs;
        }

        /// <summary>
        /// Same search as GetCertificates, but keyed by the matched hash. It holds at most one
        /// certificate per hash, while GetCertificates can return several certificates that share a
        /// key.
        /// </summary>
        public static Dictionary<string, X509Certificate2> GetCertificatesByThumbprint(IEnumerable<string> thumbprints)
        {
            Dictionary<string, X509Certificate2> certs = new Dictionary<string, X509Certificate2>();
            HashProvider computeHash = new HashProvider();

            X509Store store = null;
            try
            {
                store = new System.Security.Cryptography.X509Certificates.X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);

                foreach (var cert in store.Certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, false))
                {
                    var pubkeyString = cert.PublicKey.Key.ToXmlString(false);
                    var pubkeyHash = computeHash.ComputeHash(pubkeyString);

                    if (thumbprints.Contains(pubkeyHash))
                    {
                        if (cert.HasPrivateKey && !certs.ContainsKey(pubkeyHash))
                        {
                            // Keeps the first certificate when two certificates share a public
                            // key.
                            certs.Add(pubkeyHash, cert);
                        }
                    }
                }
            }
            finally
            {
                if (store != null)
                {
                    store.Close();
                    store = null;
                }
            }

            return certs;
        }
    }
}
