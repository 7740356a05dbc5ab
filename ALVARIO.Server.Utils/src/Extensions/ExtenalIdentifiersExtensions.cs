/*
 * Turns a list of external identifier models into credential objects. It builds one
 * ALVARIOCredentialsCard per entry and returns the cards in input order.
 */
using ALVARIO.CredentialStorage.Entities;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Utils.Models;
using System.Collections.Generic;

namespace ALVARIO.Server.Utils.Extensions
{
    /// <summary>
    /// External identifiers extender
    /// </summary>
    internal static class ExtenalIdentifiersExtensions
    {
        /// <summary>
        /// Join external identifiers with credentials
        /// </summary>
        public static IList<IRDXCredentialsBase> ToCredentials(this  List<ExternalIdentifierModel> externalIdentifiers)
        {
            var credentials = new List<IRDXCredentialsBase>();

            // Nothing is filtered or merged, so duplicate entries become duplicate cards. An empty
            // list gives an empty result, and a null list throws when enumerated.
            foreach (var externalIdentifier in externalIdentifiers)
            {
                // The name, ID, domain, user and password are passed through exactly as they are.
                var card = new ALVARIOCredentialsCard(externalIdentifier.Name, externalIdentifier.ID,
                    externalIdentifier.Domain, externalIdentifier.User, externalIdentifier.Password);

                credentials.Add(card);
            }

            return credentials;
        }
    }
}
