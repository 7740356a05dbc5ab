using ALVARIO.CredentialStorage.Entities.Interfaces;
using System;
using System.Collections.Generic;

namespace ALVARIO.CredentialManager
{
    /// <summary>
    /// Form for credentials/certificate details view and editing. The caller names a new
    /// certificate after its subject, issuer and validity; the user may change the name.
    /// </summary>
    internal class InfoCertificateForm : InfoNameForm
    {
        private readonly IRDXCredentialsCertificate alvarioCredentials;
        private event EventHandler<InfoCertificateEventArgs> savedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoCertificateForm"/> class
        /// </summary>
        /// <param name="create">Set to <c>True<c/> if new certificate is being created</param>
        /// <param name="alvarioCredentials">ALVARIO credentials data (from the card/database)</param>
        /// <param name="existingNames">List of all credentials names, used for uniqueness validation.</param>
        /// <param name="savedHandler">Eventhandler to be called on <c>Save</c> button click</param>
        public InfoCertificateForm(bool create, IRDXCredentialsCertificate alvarioCredentials, IList<string> existingNames, EventHandler<InfoCertificateEventArgs> savedHandler)
            : base(create, existingNames, Resources.Labels.CertificateName, Resources.Errors.CertificateNameRequired, Resources.Errors.CertificateNameAlreadyExists, 0)
        {
            this.alvarioCredentials = alvarioCredentials;
            this.savedHandler = savedHandler;
            ShowName();
        }

        protected override string CredentialsName => alvarioCredentials.Name;

        protected override void Saved(object sender, string name)
        {
            alvarioCredentials.Name = name;
            this.savedHandler?.Invoke(sender, new InfoCertificateEventArgs(alvarioCredentials));
        }
    }
}
