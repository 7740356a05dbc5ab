/*
 * Collects identifier records from one of four sources (a CSV file, an LDAP directory, a fixed set
 * of SQL Server or Oracle tables, or a configured SQL query) into a caller-supplied list of
 * ExternalIdentifierModel, then writes that list into the local credential storage. Each source
 * reader appends to the same list and to a shared report list of user-facing lines, and catches
 * most read failures as report lines instead of throwing. ImportExternalIdentifiers then runs
 * Import on that list: Import checks each credential against the Remote and then the Pending
 * storage, skips it or deletes the stored copy, saves it, and can finally delete stored
 * user-entered entries that are absent from the list. The intended order is one or more reader
 * calls that fill the list, then one ImportExternalIdentifiers call with it; IDs in messages are
 * masked.
 */
using Oracle.ManagedDataAccess.Client;
using ALVARIO.CredentialStorage;
using ALVARIO.CredentialStorage.Entities.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;
using ALVARIO.Server.Shared.Results;
using ALVARIO.Server.Utils.Extensions;
using ALVARIO.Server.Utils.Interfaces;
using ALVARIO.Server.Utils.Models;
using ALVARIO.Utils.Cryptography;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ALVARIO.Server.Utils
{
    /// <summary>
    /// Holds no state between calls: each Import call creates its own StorageLocal, and the readers
    /// work only on the lists passed in, so calls do not affect each other except through those
    /// lists and the storage itself.
    /// </summary>
    internal static class ImportProvider
    {
        /// <summary>
        /// Prefixed replacement characters for masked credential ID
        /// </summary>
        const char HIDDEN_CHAR = 'x';

        /// <summary>
        /// Provide mask credential ID for exception display
        /// </summary>
        /// <param name="id">Full credential ID</param>
        /// <returns>Masked credential ID</returns>
        static string MaskCredentialId(string id)
        {
            // Keeps the first quarter of the ID, rounded down, and replaces the rest with
            // HIDDEN_CHAR while keeping the length. For example, a 10-character ID gives
            // visibleLength 2, so "0A1B2C3D4E" becomes "0Axxxxxxxx". IDs shorter than 4 characters
            // are masked completely, and an empty ID stays empty. A null ID throws on the Length
            // access.
            int length = id.Length;
            // For a non-negative length, Math.Floor of length / 4.0 gives the same value as
            // integer division by 4.
            int visibleLength = (int)Math.Floor(length / 4.0);

            // PadRight pads back to the original length, so the masked text still shows how long
            // the ID is.
            return id.Substring(0, visibleLength).PadRight(length, HIDDEN_CHAR);
        }

        /// <summary>
        /// Import external identifiers as credentials.
        /// </summary>
        /// <param name="externalIdentifiers">External identifiers list</param>
        /// <param name="overrideExisting">Override existing, if true, overrideActive must be set to true</param>
        /// <param name="overrideActive">Override active identifier in card, overrideExisting must be set to true</param>
        /// <param name="removeNotPresented">Remove all identifier, wich are not presented in import list</param>
        /// <returns>Import summarization class</returns>
        public static async Task<ImportResultModel> Import(List<ExternalIdentifierModel> externalIdentifiers, bool overrideExisting, bool overrideActive, bool removeNotPresented)
        {
            // Errors holds every per-credential message, success reports included, in processing
            // order; Imported, Skipped and Removed are the counters used for the summary lines in
            // ImportExternalIdentifiers.
            ImportResultModel result = new ImportResultModel();

            // Initializes the library
            StorageLocal storage = new StorageLocal();

            // Convert external identificators to credentials,
            // we must generate temporary ID for external identificators.
            IList<IRDXCredentialsBase> credentials = externalIdentifiers.ToCredentials();

            // Counts only the credentials that reach the save step without a name. It is
            // incremented before use, so the first such credential gets 1 and the third gets 3,
            // however many named or skipped credentials come between them.
            int cardNumber = 0;

            // We iterate the credentials list
            foreach (IRDXCredentialsBase credential in credentials)
            {
                // Part 1: Remote identifier

                // We needs to know, if the identifier is in remote storage
                var resultRemote = await storage.GetByIdAsync(credential.Id, EntityTypes.Remote);

                // Should we consider, that the identifier is present
                if (resultRemote.Success)
                {
                    // Check, if identifier was loaded
                    if (resultRemote.AlvarioCredentials != null)
                    {
                        // If overwrite existing
                        if (overrideExisting && overrideActive)
                        {
                            // Assigned identifiers are equal?
                            if (IsIdentifiersEqual(resultRemote.AlvarioCredentials, credential))
                            {
                                // Is external identifier without password -> no change can ben done
                                if (String.IsNullOrEmpty(credential.Password) || resultRemote.AlvarioCredentials.Password == credential.Password)
                                {
                                    // Reached when an active Remote entry with this ID exists,
                                    // both override flags are set, Domain, User and Name match,
                                    // and the incoming password is empty or equal to the stored
                                    // one. Saving again would change nothing, so the credential is
                                    // skipped and storage stays as it is. If the fields match but
                                    // the password differs, the code instead falls through to
                                    // delete and save again.
                                    result.Errors.Add(string.Format(Resources.Import.GeneralExceptionIdentifierEqual, MaskCredentialId(credential.Id)));
                                    // Each skip path increments Skipped exactly once and then
                                    // continues, so Skipped + Imported equals the number of
                                    // converted credentials once the loop ends.
                                    result.Skipped++;
                                    continue;
                                }
                            }

                            // Delete the remote identifier from storage
                            if (!storage.DeleteCredentialBySubKey(EntityTypes.Remote, resultRemote.SubKey))
                            {
                                // The stored Remote copy must be removed before the new value is
                                // saved. If the removal fails, the credential is skipped and
                                // nothing is saved for it.
                                result.Errors.Add(string.Format(Resources.Import.GeneralExceptionRemovingFailed, MaskCredentialId(credential.Id)));
                                result.Skipped++;
                                continue;
                            }
                        }
                        else
                        {
                            // An active Remote entry is replaced only when overrideExisting and
                            // overrideActive are both true. For example, overrideExisting = true
                            // with overrideActive = false still lands here and skips the
                            // credential.
                            result.Errors.Add(string.Format(Resources.Import.GeneralExceptionIdentifierActiveExists, MaskCredentialId(credential.Id)));
                            result.Skipped++;
                            continue;
                        }
                    }
                }
                else
                {
                    // Only a failed lookup (Success false) lands here, with the storage's error
                    // text in parentheses. A successful lookup with null AlvarioCredentials means
                    // no Remote entry exists, and processing goes on to the Pending check.
                    result.Errors.Add(string.Format(Resources.Import.GeneralExceptionRetrievingFailed, MaskCredentialId(credential.Id)) + " (" + resultRemote.Error + ")");
                    result.Skipped++;
                    continue;
                }

                // -------------------------------------------------------------------------------

                // Part 2: Imported identifier

                // We needs to know, if the identifier is in imported (pending) storage
                var resultPending = await storage.GetByIdAsync(credential.Id, EntityTypes.Pending);

                // Should we consider, that the identifier is present
                if (resultPending.Success)
                {
                    // Check, if identifier was loaded
                    if (resultPending.AlvarioCredentials != null)
                    {
                        // If overwrite existing
                        if (overrideExisting)
                        {
                            // Assigned identifiers are equal and without password -> no change can ben done
                            if (IsIdentifiersEqual(resultPending.AlvarioCredentials, credential) && String.IsNullOrEmpty(credential.Password))
                            {
                                // For a Pending entry only overrideExisting is needed. Skipping
                                // happens only when Domain, User and Name match and the incoming
                                // credential has no password. With a password, the pending entry
                                // is deleted and the credential is saved below as Remote.
                                result.Errors.Add(string.Format(Resources.Import.GeneralExceptionIdentifierEqual, MaskCredentialId(credential.Id)));
                                result.Skipped++;
                                continue;
                            }

                            // Delete the imported identifier from storage
                            if (!storage.DeleteCredentialBySubKey(EntityTypes.Remote, resultPending.SubKey))
                            {
                                // The found pending entry is deleted by its SubKey before saving.
                                // If that fails, the credential is skipped with nothing saved, as
                                // in the Remote case.
                                result.Errors.Add(string.Format(Resources.Import.GeneralExceptionRemovingFailed, MaskCredentialId(credential.Id)));
                                result.Skipped++;
                                continue;
                            }
                        }
                        else
                        {
                            // A Pending entry with this ID exists and overrideExisting is false,
                            // so the existing entry is kept.
                            result.Errors.Add(string.Format(Resources.Import.GeneralExceptionIdentifierAlreadyExists, MaskCredentialId(credential.Id)));
                            result.Skipped++;
                            continue;
                        }
                    }
                }
                else
                {
                    // A failed Pending lookup skips the credential in the same way as a failed
                    // Remote lookup. A null result falls through to saving.
                    result.Errors.Add(string.Format(Resources.Import.GeneralExceptionRetrievingFailed, MaskCredentialId(credential.Id)) + " (" + resultPending.Error + ")");
                    result.Skipped++;
                    continue;
                }

                // -------------------------------------------------------------------------------

                // Part 3: Save external identifier

                // Check, if new external credential has setted name
                if (string.IsNullOrEmpty(credential.Name))
                {
                    // Only empty or null names get a default. IsIdentifiersEqual ran before this
                    // point, so an unnamed incoming credential does not match a stored entry that
                    // was given a default name earlier. The name is set on the shared credential
                    // object itself.
                    credential.Name = string.Format(Resources.Import.DefaultCardName, ++cardNumber);
                }

                // As the external identifier has no encryption key,
                // we will assign the default one and store the identifier as pending
                if (string.IsNullOrEmpty(credential.Password))
                {
                    // We must assign the encryption key
                    credential.Password = "<ENCRYPTION_KEY>";

                    // Mark the imported identifier as user entered
                    credential.OriginType = OriginTypes.UserEntered;

                    // Save the credentials with pending type
                    var resultSavePending = await storage.SaveAsync(credential, EntityTypes.Pending);

                    // Credentials without a password of their own get a fixed key string as
                    // Password and OriginType UserEntered, and are saved as Pending. The Remote
                    // branch below does not change OriginType.
                    if (resultSavePending.Success)
                    {
                        // Success messages also go into Errors, because that list is the full
                        // per-item log. Imported counts Pending and Remote saves together.
                        result.Errors.Add(string.Format(Resources.Import.GeneralReportImportedAsPending, MaskCredentialId(credential.Id)));
                        result.Imported++;
                    }
                    else
                    {
                        // A failed save counts as Skipped, and the storage error text is appended
                        // in parentheses.
                        result.Errors.Add(string.Format(Resources.Import.GeneralExceptionSavingFailed, MaskCredentialId(credential.Id)) + " (" + resultSavePending.Error + ")");
                        result.Skipped++;
                    }
                }
                else
                {
                    // Save the credentials with remote type
                    var resultSaveRemote = await storage.SaveAsync(credential, EntityTypes.Remote);

                    // A credential that brings its own password is saved straight into Remote
                    // storage.
                    if (resultSaveRemote.Success)
                    {
                        // Same log and counter rules as the Pending branch.
                        result.Errors.Add(string.Format(Resources.Import.GeneralReportImportedAsRemote, MaskCredentialId(credential.Id)));
                        result.Imported++;
                    }
                    else
                    {
                        // A failed Remote save is counted and reported like a failed Pending save.
                        result.Errors.Add(string.Format(Resources.Import.GeneralExceptionSavingFailed, MaskCredentialId(credential.Id)) + " (" + resultSaveRemote.Error + ")");
                        result.Skipped++;
                    }
                }
            }

            // Should we remove not presented identifiers
            if (removeNotPresented)
            {
                // Load all stored credentials
                var allCredentials = storage.GetCredentialsByType(new EntityTypes[] { EntityTypes.Remote, EntityTypes.Pending }, OriginTypes.UserEntered);

                // Not null?
                if (allCredentials != null)
                {
                    // Runs after every credential has been processed. GetCredentialsByType is
                    // asked for Remote and Pending entries with OriginType UserEntered. The stored
                    // records are matched by IdHash, because that is the ID value they expose
                    // here.
                    List<string> presentedIdHashes = new List<string>();
                    // ComputeHash must give the same form as the stored IdHash. Otherwise no
                    // stored entry would match, and every loaded entry would count as not
                    // presented and be deleted.
                    HashProvider hasher = new HashProvider();

                    // Store hashes of presented identifiers to prevent remove them
                    foreach (IRDXCredentialsBase credential in credentials)
                    {
                        // Hashes every converted credential, including ones skipped or failed in
                        // this run. So an item that failed to import is still present and is not
                        // removed.
                        var idHash = hasher.ComputeHash(credential.Id);
                        presentedIdHashes.Add(idHash);
                    }

                    // Remove all not imported identifiers
                    foreach (IRDXCredentialsSimple credential in allCredentials.Where(x => !presentedIdHashes.Contains(x.IdHash)))
                    {
                        // All external identificators could be only in remote section
                        if (storage.DeleteCredentialBySubKey(EntityTypes.Remote, credential.SubKey))
                        {
                            // The report names the removed entry by its stored Name, because only
                            // IdHash is available here, not the ID that MaskCredentialId needs.
                            result.Errors.Add(string.Format(Resources.Import.GeneralReportRemovedIndentifier, credential.Name));
                            result.Removed++;
                        }
                        else
                        {
                            // A failed removal is reported by Name but not counted in Removed or
                            // Skipped.
                            result.Errors.Add(string.Format(Resources.Import.GeneralExceptionRemovingFailed, credential.Name));
                        }
                    }
                }
            }

            // The caller gets the counters and the ordered message list; the storage instance is
            // not kept after return.
            return result;
        }

        /// <summary>
        /// Import selected external identifiers.
        /// Display report with imported IDs or error of importing.
        /// </summary>
        /// <param name="report">Display report list for user</param>
        /// <param name="externalIdentifiers">External identifiers list</param>
        /// <param name="overrideExisting">Override existing, if true, overrideActive must be set to true</param>
        /// <param name="overrideActive">Override active identifier in card, overrideExisting must be set to true</param>
        /// <param name="removeNotPresented">Remove all identifier, wich are not presented in import list</param>
        public static void ImportExternalIdentifiers(List<string> report, List<ExternalIdentifierModel> externalIdentifiers, bool overrideExisting, bool overrideActive, bool removeNotPresented)
        {
            // An empty list skips Import entirely, so removeNotPresented never removes anything
            // when the source produced nothing. Otherwise Import runs on a thread-pool task and
            // .Result blocks this thread until it finishes; an exception from Import surfaces here
            // wrapped in an AggregateException.
            if (externalIdentifiers.Count > 0)
            {
                // Execute the import routine
                ImportResultModel result = Task.Run(async () => await Import(externalIdentifiers, overrideExisting, overrideActive, removeNotPresented)).Result;

                // Per-credential messages come first, followed by the summary lines in the order
                // removed, skipped, imported. Zero counters add no line.
                report.AddRange(result.Errors);

                // Add remved count
                if (result.Removed > 0)
                {
                    // The removed count is listed only when at least one stored entry was deleted.
                    report.Add(string.Format(Resources.Import.GeneralReportRemovedCount, result.Removed));
                }

                // Add skipped count
                if (result.Skipped > 0)
                {
                    // The skipped count covers every credential that hit any skip or save-failure
                    // path in Import.
                    report.Add(string.Format(Resources.Import.GeneralReportSkippedCount, result.Skipped));
                }

                // Add imported count
                if (result.Imported > 0)
                {
                    // The imported count covers saves into Pending and Remote storage together.
                    report.Add(string.Format(Resources.Import.GeneralReportImportedCount, result.Imported));
                }
                else
                {
                    // No credential was saved, so the no-import message is added even when
                    // removals or skips happened.
                    report.Add(Resources.Import.GeneralReportNoIdentifierImported);
                }
            }
            else
            {
                // Same message as above, for an empty input list.
                report.Add(Resources.Import.GeneralReportNoIdentifierImported);
            }
        }

        /// <summary>
        /// Check, if identifiers are equal
        /// </summary>
        /// <param name="identifier">First loaded identifier</param>
        /// <param name="externalIdentifier">Second identifier</param>
        /// <returns>True or False</returns>
        static bool IsIdentifiersEqual(IRDXCredentialsBase identifier, IRDXCredentialsBase externalIdentifier)
        {
            // Compares Domain, User and Name with case-sensitive ordinal ==; two nulls are equal,
            // but null and empty differ. ID is not compared because the callers found the stored
            // entry by ID, and Password is handled separately by the callers.
            if (identifier.Domain != externalIdentifier.Domain)
            {
                // A different domain means the stored entry differs from the incoming one.
                return false;
            }

            // User is compared only after Domain has matched.
            if (identifier.User != externalIdentifier.User)
            {
                // A different user means the entries differ.
                return false;
            }

            // Name takes part in the comparison, so renaming a card in the source counts as a
            // change that can cause a replace.
            if (identifier.Name != externalIdentifier.Name)
            {
                // A different name means the entries differ.
                return false;
            }

            // Reached only when all three fields match exactly.
            return true;
        }

        /// <summary>
        /// Get external identifiers from CSV file.
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="report">Actions report with errors list</param>
        /// <param name="externalIdentifiers">Identifiers list returned by reference</param>
        /// <param name="funcConvertId">Function to convert Card ID into hexadecimal form</param>
        public static void CsvToExternalIdentifiers(ImportConfigCsvModel config, List<string> report, ref List<ExternalIdentifierModel> externalIdentifiers, Func<string, string> funcConvertId)
        {
            // Each non-blank line is read as "domain;user;id[;name[;password]]", split on ';' with
            // no quoting, and fields after the fifth are ignored. Valid rows are appended to
            // externalIdentifiers, which may already hold entries from earlier calls.
            var filePath = config.FilePath;

            // The title and file path go first, so later row errors in the report follow them.
            report.Add(Resources.Import.CsvReportTitle);
            // The path comes from the configuration, unchanged.
            report.Add(string.Format(Resources.Import.CsvReportFilePath, filePath));

            // Holds the whole file text once it has been read.
            string content;
            // Row counter for error messages; it is reset again just before the loop.
            int codesCount = 0;

            // Only the file read is guarded here; later failures, such as one thrown by
            // funcConvertId, are not caught in this method.
            try
            {
                // Reads the whole file with File.ReadAllText, which uses UTF-8 unless a byte order
                // mark says otherwise.
                content = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                // Any read error, such as a missing file or denied access, adds one report line.
                report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                // Returning here leaves externalIdentifiers unchanged.
                return;
            }

            // Splits on '\n' and removes '\r' per line below, so both LF and CRLF files parse the
            // same.
            string[] lines = content.Split('\n');

            codesCount = 0;
            // Lines are processed in file order, so the first of two duplicate IDs is the one
            // kept.
            foreach (string line in lines)
            {
                // Blank and whitespace-only lines are neither counted nor reported.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Counted before any validation, so rejected rows still take a row number.
                    codesCount++;

                    // A field cannot contain ';', since no quoting is supported.
                    string[] values = line.Replace("\r", "").Split(';');

                    // Domain, user and id are required positions; a shorter line is reported as a
                    // parse error below.
                    if (values.Length >= 3)
                    {
                        // Surrounding whitespace is trimmed from every field before validation.
                        string domain = values[0].Trim();
                        // Trimmed like the domain.
                        string user = values[1].Trim();
                        // The ID is uppercased before validation, so IDs that differ only in case
                        // become the same ID.
                        string id = values[2].Trim().ToUpper();
                        // Name is optional and empty when the column is missing.
                        string name = values.Length > 3 ? values[3].Trim() : string.Empty;
                        // Password is optional; an empty password later makes Import store the
                        // credential as Pending.
                        string password = values.Length > 4 ? values[4].Trim() : string.Empty;

                        // The checks run in order and stop at the first failure, so a bad row gets
                        // exactly one message. Domain, user and id must be non-empty, contain no
                        // space character and be at most 255 characters. Name may contain spaces
                        // but is limited to 255. Password may be empty but must have no space and
                        // at most 255 characters. Only ' ' is rejected; tabs inside a field pass.
                        var commonErrors = new Func<bool>(() =>
                        {
                            // Validate the parsed fields
                            if (string.IsNullOrEmpty(domain) || domain.Contains(' ') || domain.Length > 255)
                            {
                                // The message carries the row number codesCount as captured by the
                                // lambda.
                                report.Add(string.Format(Resources.Import.CsvReportErrorDomain, codesCount));
                                // true tells the caller to drop the row.
                                return true;
                            }

                            if (string.IsNullOrEmpty(user) || user.Contains(' ') || user.Length > 255)
                            {
                                // Same rules as for the domain.
                                report.Add(string.Format(Resources.Import.CsvReportErrorUser, codesCount));
                                // The row is dropped.
                                return true;
                            }

                            // These checks apply to the raw, uppercased ID; the converted ID is
                            // checked separately below.
                            if (string.IsNullOrEmpty(id) || id.Contains(' ') || id.Length > 255)
                            {
                                // The raw ID failed.
                                report.Add(string.Format(Resources.Import.CsvReportErrorId, codesCount));
                                // The row is dropped.
                                return true;
                            }

                            // Name may be empty, so only its length is checked.
                            if (name.Length > 255)
                            {
                                // Name longer than 255 characters.
                                report.Add(string.Format(Resources.Import.CsvReportErrorName, codesCount));
                                // The row is dropped.
                                return true;
                            }

                            // An empty password passes here.
                            if (password.Contains(' ') || password.Length > 255)
                            {
                                // Password contains a space or is longer than 255 characters.
                                report.Add(string.Format(Resources.Import.CsvReportErrorPassword, codesCount));
                                // The row is dropped.
                                return true;
                            }

                            // Every field passed.
                            return false;
                        });

                        // The lambda is created and called once per row.
                        if (commonErrors())
                        {
                            // The report line was already added inside the lambda.
                            continue;
                        }

                        // funcConvertId turns the uppercased ID into the stored form.
                        var idConverted = funcConvertId.Invoke(id.ToUpper());

                        // Check, if converted id does not already added
                        if (externalIdentifiers.Where(x => x.ID == idConverted).Any())
                        {
                            // The duplicate check compares converted IDs against the whole list,
                            // including entries added by earlier reader calls. For example, rows
                            // with IDs "ab" and "AB" both become "AB" before conversion, so the
                            // second is reported as a duplicate.
                            report.Add(string.Format(Resources.Import.CsvReportErrorDuplicitId, codesCount));
                            // The earlier entry is kept and this row is dropped.
                            continue;
                        }

                        // Validate the conversion function, if is possible to convert,
                        // but the result does not resolution restrictions,
                        // report the error and skip the record
                        if (string.IsNullOrEmpty(idConverted) || idConverted.Contains(' ') || idConverted.Length > 255)
                        {
                            // The converted value must also be non-empty, contain no space and be
                            // at most 255 characters. This runs after the duplicate check.
                            report.Add(string.Format(Resources.Import.CsvReportErrorConversion, codesCount));
                            // A row whose converted ID breaks these rules is dropped.
                            continue;
                        }

                        // Add external identificator to import list
                        ExternalIdentifierModel identifier = new ExternalIdentifierModel
                        {
                            Domain = domain,
                            User = user,
                            ID = idConverted,
                            Name = name,
                            Password = password
                        };

                        // Only rows that passed every check reach the list, in file order.
                        externalIdentifiers.Add(identifier);
                    }
                    else
                    {
                        // Fewer than three ';'-separated fields.
                        report.Add(string.Format(Resources.Import.CsvReportErrorParsing, codesCount));
                    }
                }
            }

            // Write a warning when no identifiers are detected
            if (codesCount == 0)
            {
                // Added only when the file had no non-blank lines. A file whose rows were all
                // rejected does not get this message.
                report.Add(Resources.Import.GeneralReportNoIdentifierImported);
            }
        }

        /// <summary>
        /// Get external identifiers from Active Directory.
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="report">Actions report with errors list</param>
        /// <param name="externalIdentifiers">Identifiers list returned by reference</param>
        /// <param name="funcConvertId">Function to convert Card ID into hexadecimal form</param>
        public static void AdToExternalIdentifiers(ImportConfigAdModel config, List<string> report, ref List<ExternalIdentifierModel> externalIdentifiers, Func<string, string> funcConvertId)
        {
            // The prop* values are LDAP attribute names and the regex* values are optional
            // patterns, one pair per output field.
            var path = config.Path;
            var filter = config.Filter;
            var propDomain = config.PropDomain;
            var propUsername = config.PropUsername;
            var propId = config.PropId;
            var propName = config.PropName;
            var propPassword = config.PropPassword;
            var regexDomain = config.RegexDomain;
            var regexUsername = config.RegexUsername;
            var regexId = config.RegexId;
            var regexName = config.RegexName;
            var regexPassword = config.RegexPassword;

            // The report header lists the LDAP path and filter before any search result.
            report.Add(Resources.Import.AdReportTitle);
            // The path is reported as configured.
            report.Add(string.Format(Resources.Import.AdReportServer, path));
            // An empty filter is reported too, even though it is not applied below.
            report.Add(string.Format(Resources.Import.AdReportFilter, filter));
                        
            // Binding, searching and reading are all inside this try. The first exception adds one
            // report line and stops, and identifiers added before it stay in the list.
            try
            {
                // Create new LDAP path
                DirectoryEntry de = new DirectoryEntry(path);

                // Should we use integrated (Windows) security or custom user credentials
                if (!config.IntegratedSecurity)
                {
                    // Explicit credentials are set only without integrated security; otherwise
                    // DirectoryEntry binds as the current process identity.
                    de.Username = config.Username;
                    // Paired with Username above.
                    de.Password = config.Password;
                }

                // Create directory searcher
                DirectorySearcher ds = new DirectorySearcher(de);

                // Set the searching filter, if specified
                if (!string.IsNullOrEmpty(filter))
                {
                    // Without a configured filter, DirectorySearcher keeps its default filter
                    // "(objectClass=*)".
                    ds.Filter = filter;
                }

                // Only the named attributes are requested, which keeps the result set small.
                ds.PropertiesToLoad.Add(propDomain);
                // The username attribute is always requested.
                ds.PropertiesToLoad.Add(propUsername);
                // The ID attribute is always requested.
                ds.PropertiesToLoad.Add(propId);

                // The name attribute is optional; when not configured, every identifier gets an
                // empty Name.
                if (!string.IsNullOrEmpty(propName))
                {
                    // Requested only because it was configured.
                    ds.PropertiesToLoad.Add(propName);
                }

                // When no password attribute is configured, every identifier gets an empty
                // Password and becomes Pending in Import.
                if (!string.IsNullOrEmpty(propPassword))
                {
                    // Requested only because it was configured.
                    ds.PropertiesToLoad.Add(propPassword);
                }

                // Load cearch results
                SearchResultCollection searchResults = ds.FindAll();

                // Zero results add the no-import message.
                if (searchResults.Count > 0)
                {
                    // Results are processed in the order returned by the directory.
                    foreach (SearchResult searchResult in searchResults)
                    {
                        // An entry lacking a value for the domain, user or ID attribute is skipped
                        // without a report line.
                        if (searchResult.Properties[propDomain]?.Count > 0 &&
                             searchResult.Properties[propUsername]?.Count > 0 &&
                             searchResult.Properties[propId]?.Count > 0)
                        {
                            // A configured name attribute must also have a value, or the entry is
                            // skipped silently.
                            if (string.IsNullOrEmpty(propName) ||
                                searchResult.Properties[propName]?.Count > 0)
                            {
                                // The same applies to a configured password attribute.
                                if (string.IsNullOrEmpty(propPassword) ||
                                    searchResult.Properties[propPassword]?.Count > 0)
                                {
                                    // Only the first value of a multi-valued attribute is used,
                                    // converted with ToString.
                                    string domainOrig = searchResult.Properties[propDomain][0].ToString();
                                    // First value, as for the domain.
                                    string usernameOrig = searchResult.Properties[propUsername][0].ToString();
                                    // First value, as for the domain.
                                    string idOrig = searchResult.Properties[propId][0].ToString();
                                    // Empty when no name attribute is configured.
                                    string nameOrig = !string.IsNullOrEmpty(propName) ? searchResult.Properties[propName][0].ToString() : string.Empty;
                                    // Empty when no password attribute is configured.
                                    string passwordOrig = !string.IsNullOrEmpty(propPassword) ? searchResult.Properties[propPassword][0].ToString() : string.Empty;

                                    // Each optional pattern replaces the value with the whole
                                    // matched text, Groups[0], so capture groups in the pattern
                                    // are ignored. A pattern that finds nothing yields an empty
                                    // string.
                                    if (!string.IsNullOrEmpty(regexDomain))
                                    {
                                        // Regex.Match without options, so matching is
                                        // case-sensitive.
                                        Match m = Regex.Match(domainOrig, regexDomain);

                                        // Groups[0] always exists.
                                        if (m.Groups.Count > 0)
                                        {
                                            // Whole-match text.
                                            domainOrig = m.Groups[0].Value;
                                        }
                                    }

                                    // Same handling for the username.
                                    if (!string.IsNullOrEmpty(regexUsername))
                                    {
                                        // Case-sensitive, as for the domain.
                                        Match m = Regex.Match(usernameOrig, regexUsername);

                                        // Groups[0] always exists.
                                        if (m.Groups.Count > 0)
                                        {
                                            // Whole-match text.
                                            usernameOrig = m.Groups[0].Value;
                                        }
                                    }

                                    // For example, pattern \d+ applied to "CARD-0042" leaves
                                    // "0042" as the ID.
                                    if (!string.IsNullOrEmpty(regexId))
                                    {
                                        // Case-sensitive match.
                                        Match m = Regex.Match(idOrig, regexId);

                                        // Groups[0] always exists.
                                        if (m.Groups.Count > 0)
                                        {
                                            // Whole-match text.
                                            idOrig = m.Groups[0].Value;
                                        }
                                    }

                                    // Applied even when nameOrig is empty.
                                    if (!string.IsNullOrEmpty(regexName))
                                    {
                                        // Case-sensitive match.
                                        Match m = Regex.Match(nameOrig, regexName);

                                        // Groups[0] always exists.
                                        if (m.Groups.Count > 0)
                                        {
                                            // Whole-match text.
                                            nameOrig = m.Groups[0].Value;
                                        }
                                    }

                                    // Same handling for the password.
                                    if (!string.IsNullOrEmpty(regexPassword))
                                    {
                                        // Case-sensitive match.
                                        Match m = Regex.Match(passwordOrig, regexPassword);

                                        // Groups[0] always exists.
                                        if (m.Groups.Count > 0)
                                        {
                                            // Whole-match text.
                                            passwordOrig = m.Groups[0].Value;
                                        }
                                    }

                                    // The ID is uppercased, then converted. Unlike the CSV reader,
                                    // this path applies no length, space or duplicate checks
                                    // before adding.
                                    string id = funcConvertId.Invoke(idOrig.ToUpper());

                                    // Built from the values after the optional patterns.
                                    ExternalIdentifierModel identifier = new ExternalIdentifierModel
                                    {
                                        Domain = domainOrig,
                                        User = usernameOrig,
                                        ID = id,
                                        Name = nameOrig,
                                        Password = passwordOrig
                                    };

                                    // Appended to the shared list.
                                    externalIdentifiers.Add(identifier);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reported only when the search returned nothing at all. Results that were all
                    // skipped produce no message.
                    report.Add(Resources.Import.GeneralReportNoIdentifierImported);
                }
            }
            catch (Exception ex)
            {
                // The exception message covers bind, search and attribute access failures.
                report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
            }
        }

        /// <summary>
        /// Get external identifiers from database.
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="report">Actions report with errors list</param>
        /// <param name="externalIdentifiers">Identifiers list returned by reference</param>
        /// <param name="funcConvertId">Function to convert Card ID into hexadecimal form</param>
        public static void AdsToExternalIdentifiers(ImportConfigAdsModel config, List<string> report, ref List<ExternalIdentifierModel> externalIdentifiers, Func<string, string> funcConvertId)
        {
            // Reads four fixed tables and derives identifiers from current card assignments in
            // LoadAdsExternalIndentifiers.
            report.Add(Resources.Import.AdsReportTitle);
            // Any provider value other than MsSql is labelled Oracle here; an unknown value is
            // still reported as invalid further down.
            report.Add(string.Format(Resources.Import.DatabaseReportType, config.Provider == (int)Providers.MsSql ? Resources.Import.DatabaseProviderMsSql : Resources.Import.DatabaseProviderOracle));

            // The server is reported as configured.
            report.Add(string.Format(Resources.Import.DatabaseReportServerName, config.Server));
            // The database or service name is reported as configured.
            report.Add(string.Format(Resources.Import.DatabaseReportServiceName, config.Database));

            // Built from the server, database and credential settings of the same config.
            string connString = BuildConnectionString(config);

            // A null connection string is reported instead of connecting.
            if (connString != null)
            {
                // We expect, that MsSql database will be always ADS type
                if (config.Provider == (int)Providers.MsSql)
                {
                    // Opening the connection or a failing query adds one report line.
                    try
                    {
                        // The connection stays open for all four reads and is disposed when the
                        // loader returns or throws.
                        using (SqlConnection connection = new SqlConnection(connString))
                        {
                            // Opened before the commands are executed.
                            connection.Open();

                            // Only rows where Sablona is NULL are read. The aliases match the
                            // column names the loader reads, so the SQL Server and Oracle
                            // statements share one loader.
                            SqlCommand cmdKarta = new SqlCommand("SELECT [Kod] AS Kod, [Kod2] AS Kod2, [OznaceniMedia] AS OznaceniMedia FROM [dbo].[Karta] WHERE [Sablona] IS NULL", connection);
                            // Every row is read; filtering by date happens in the loader.
                            SqlCommand cmdPrirazeniKarty = new SqlCommand("SELECT [RC] AS RC, [osobniCislo] AS OsobniCislo, [datumNastupu] AS DatumNastupu, [kodKarty] AS KodKarty, [datumPrideleni] AS DatumPrideleni, [datumVraceni] AS DatumVraceni FROM [dbo].[PrirazeniKarty]", connection);
                            // Every row is read; filtering by validity dates happens in the
                            // loader.
                            SqlCommand cmdRozdeleniOsob = new SqlCommand("SELECT [KodTypuRozdeleni] AS KodTypuRozdeleni, [Rozdeleni] AS Rozdeleni, [RC] AS RC, [OsobniCislo] AS OsobniCislo, [DatumNastupu] AS DatumNastupu, [PlatnostOd] AS PlatnostOd, [PlatnostDo] AS PlatnostDo FROM [dbo].[RozdeleniOsob]", connection);
                            // The WHERE on PracovniPomer.OsobniCislo turns the outer join into
                            // rows only for Osoba records that have a PracovniPomer, one row per
                            // such record.
                            SqlCommand cmdOsoba = new SqlCommand("SELECT [Osoba].[RC] AS RC, [PracovniPomer].[OsobniCislo] AS OsobniCislo, [PracovniPomer].[DatumNastupu] AS DatumNastupu, [PracovniPomer].[DatumUkonceni] AS DatumUkonceni, [Osoba].[IntrawebLogin] AS IntrawebLogin, [Osoba].[IntrawebPassword] AS IntrawebPassword, [Osoba].[UzivatelAD] AS UzivatelAD FROM [dbo].[Osoba] LEFT OUTER JOIN [dbo].[PracovniPomer] ON ([PracovniPomer].[RC] = [Osoba].[RC]) WHERE [PracovniPomer].[OsobniCislo] IS NOT NULL", connection);

                            // The loader runs the four commands one after another on this
                            // connection.
                            LoadAdsExternalIndentifiers(config, ref externalIdentifiers, ref report, funcConvertId, cmdKarta, cmdPrirazeniKarty, cmdRozdeleniOsob, cmdOsoba);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error message goes to the report.
                        report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                    }
                }
                else if (config.Provider == (int)Providers.Oracle)
                {
                    // Same flow as for SQL Server, with the Oracle managed driver.
                    try
                    {
                        // Disposed when the loader returns or throws.
                        using (OracleConnection connection = new OracleConnection(connString))
                        {
                            // Opened before the commands run.
                            connection.Open();

                            // Unquoted upper-case names; the aliases give the same column names as
                            // the SQL Server statements.
                            OracleCommand cmdKarta = new OracleCommand("SELECT KOD AS Kod, KOD2 AS Kod2, OZNACENIMEDIA AS OznaceniMedia FROM KARTA WHERE SABLONA IS NULL", connection);
                            // Same columns and aliases as the SQL Server statement.
                            OracleCommand cmdPrirazeniKarty = new OracleCommand("SELECT RC AS RC, OSOBNICISLO AS OsobniCislo, DATUMNASTUPU AS DatumNastupu, KODKARTY AS KodKarty, DATUMPRIDELENI AS DatumPrideleni, DATUMVRACENI AS DatumVraceni FROM PRIRAZENIKARTY", connection);
                            // Same columns and aliases as the SQL Server statement.
                            OracleCommand cmdRozdeleniOsob = new OracleCommand("SELECT KODTYPUROZDELENI AS KodTypuRozdeleni, ROZDELENI AS Rozdeleni, RC AS RC, OSOBNICISLO AS OsobniCislo, DATUMNASTUPU AS DatumNastupu, PLATNOSTOD AS PlatnostOd, PLATNOSTDO AS PlatnostDo FROM ROZDELENIOSOB", connection);
                            // Same join and filter as the SQL Server statement.
                            OracleCommand cmdOsoba = new OracleCommand("SELECT OSOBA.RC AS RC, PRACOVNIPOMER.OSOBNICISLO AS OsobniCislo, PRACOVNIPOMER.DATUMNASTUPU AS DatumNastupu, PRACOVNIPOMER.DATUMUKONCENI AS DatumUkonceni, OSOBA.INTRAWEBLOGIN AS IntrawebLogin, OSOBA.INTRAWEBPASSWORD AS IntrawebPassword, OSOBA.UZIVATELAD AS UzivatelAD FROM OSOBA LEFT OUTER JOIN PRACOVNIPOMER ON (PRACOVNIPOMER.RC = OSOBA.RC) WHERE PRACOVNIPOMER.OSOBNICISLO IS NOT NULL", connection);

                            // Same loader as for SQL Server.
                            LoadAdsExternalIndentifiers(config, ref externalIdentifiers, ref report, funcConvertId, cmdKarta, cmdPrirazeniKarty, cmdRozdeleniOsob, cmdOsoba);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error message goes to the report.
                        report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                    }
                }
                else
                {
                    // Neither MsSql nor Oracle.
                    report.Add(Resources.Import.DatabaseReportExceptionInvalidProvider);
                }
            }
            else
            {
                // BuildConnectionString returned null.
                report.Add(Resources.Import.DatabaseReportExceptionConnString);
            }
        }

        /// <summary>
        /// Load external identifiers from ADS database and store the result in referenced param
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="externalIdentifiers">Identifiers list returned by reference</param>
        /// <param name="report">Actions report with errors list returned by reference</param>
        /// <param name="funcConvertId">Function to convert Card ID into hexadecimal form</param>
        /// <param name="cmdKarta">SELECT command for Karta table</param>
        /// <param name="cmdPrirazeniKarty">SELECT command for PrirazeniKarty table</param>
        /// <param name="cmdRozdeleniOsob">SELECT command for RozdeleniOsob table</param>
        /// <param name="cmdOsoba">SELECT command for Osoba table</param>
        private static void LoadAdsExternalIndentifiers(ImportConfigAdsModel config, ref List<ExternalIdentifierModel> externalIdentifiers, ref List<string> report, Func<string, string> funcConvertId, DbCommand cmdKarta, DbCommand cmdPrirazeniKarty, DbCommand cmdRozdeleniOsob, DbCommand cmdOsoba)
        {
            // One reader variable is reused for all four queries. Each reader is closed in its
            // finally before the next ExecuteReader, because one connection generally allows only
            // one open reader at a time.
            DbDataReader reader;

            // Dictionary of available Cards (cards with no template)
            Dictionary<string, Models.ImportAdsModels.Karta> karty = new Dictionary<string, Models.ImportAdsModels.Karta>();
            // Cards are keyed by Kod. Add throws on a repeated Kod, and the catch below then ends
            // this read with one report line while the method continues with the cards collected
            // so far.
            reader = cmdKarta.ExecuteReader();
            {
                // A failure while reading cards does not stop the later queries.
                try
                {
                    // One Karta entry per row.
                    while (reader.Read())
                    {
                        // Kod must be a non-null string, or the cast throws into the catch.
                        string kod = (string)reader["Kod"];
                        // Kod2 and OznaceniMedia may be NULL and become null.
                        string kod2 = reader["Kod2"] is DBNull ? null : (string)reader["Kod2"];
                        // Nullable, like Kod2.
                        string oznaceniMedia = reader["OznaceniMedia"] is DBNull ? null : (string)reader["OznaceniMedia"];

                        // Duplicate Kod throws here.
                        karty.Add(kod, new Models.ImportAdsModels.Karta()
                        {
                            Kod = kod,
                            Kod2 = kod2,
                            OznaceniMedia = oznaceniMedia
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Ends the card read only.
                    report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                }
                finally
                {
                    // Closing here frees the connection for the next ExecuteReader.
                    reader.Close();
                }
            }

            // Dictionary of valid assigned Cards to Person
            Dictionary<string, Models.ImportAdsModels.Osoba> prirazeneKarty = new Dictionary<string, Models.ImportAdsModels.Osoba>();
            // Keyed by card code, so each card maps to one person record. A second currently valid
            // assignment of the same card throws on Add and ends this read.
            reader = cmdPrirazeniKarty.ExecuteReader();
            {
                // A failure here still lets the later queries run.
                try
                {
                    // One assignment row per iteration.
                    while (reader.Read())
                    {
                        // RC, OsobniCislo and DatumNastupu together identify the employment the
                        // card belongs to.
                        string rc = (string)reader["RC"];
                        // Must be a non-null string.
                        string osobniCislo = (string)reader["OsobniCislo"];
                        // Must be a non-null date.
                        DateTime datumNastupu = (DateTime)reader["DatumNastupu"];
                        // The key into karty.
                        string kodKarty = (string)reader["KodKarty"];
                        // Must be non-null.
                        DateTime datumPrideleni = (DateTime)reader["DatumPrideleni"];
                        // A NULL DatumVraceni means the card has not been returned.
                        DateTime? datumVraceni = reader["DatumVraceni"] is DBNull ? null : (DateTime?)reader["DatumVraceni"];

                        // Adds record, when the assignment is valid
                        if (datumPrideleni <= DateTime.Today && (!datumVraceni.HasValue || datumVraceni.Value >= DateTime.Today))
                        {
                            // Both bounds are inclusive against DateTime.Today, local midnight. A
                            // card returned today still counts. A card assigned today at 10:00 is
                            // later than Today and only counts from tomorrow.
                            prirazeneKarty.Add(kodKarty, new Models.ImportAdsModels.Osoba()
                            {
                                RC = rc,
                                OsobniCislo = osobniCislo,
                                DatumNastupu = datumNastupu
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Ends the assignment read only.
                    report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                }
                finally
                {
                    // Frees the connection for the next query.
                    reader.Close();
                }
            }

            // List of divisioning users
            List<Models.ImportAdsModels.RozdeleniOsob> rozdeleniOsob = new List<Models.ImportAdsModels.RozdeleniOsob>();
            // Holds every currently valid division row for later filtering by person.
            reader = cmdRozdeleniOsob.ExecuteReader();
            {
                // A failure here still lets the person query run.
                try
                {
                    // One division row per iteration.
                    while (reader.Read())
                    {
                        // The cast to short only works if the column arrives as a 16-bit integer;
                        // any other type throws InvalidCastException into the catch.
                        short kodTypuRozdeleni = (short)reader["KodTypuRozdeleni"];
                        // Must be a non-null string.
                        string rozdeleni = (string)reader["Rozdeleni"];
                        // Part of the person key.
                        string rc = (string)reader["RC"];
                        // Part of the person key.
                        string osobniCislo = (string)reader["OsobniCislo"];
                        // Part of the person key.
                        DateTime datumNastupu = (DateTime)reader["DatumNastupu"];
                        // Start of validity.
                        DateTime platnostOd = (DateTime)reader["PlatnostOd"];
                        // A NULL PlatnostDo means the row has no end date.
                        DateTime? platnostDo = reader["PlatnostDo"] is DBNull ? null : (DateTime?)reader["PlatnostDo"];

                        // Adds record, when the assignment is valid
                        if (platnostOd <= DateTime.Today && (!platnostDo.HasValue || platnostDo.Value >= DateTime.Today))
                        {
                            // Kept only when valid today, with the same inclusive rule as the card
                            // assignments.
                            rozdeleniOsob.Add(new Models.ImportAdsModels.RozdeleniOsob()
                            {
                                RC = rc,
                                OsobniCislo = osobniCislo,
                                DatumNastupu = datumNastupu,
                                KodTypuRozdeleni = kodTypuRozdeleni,
                                Rozdeleni = rozdeleni
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Ends the division read only.
                    report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                }
                finally
                {
                    // Frees the connection for the person query.
                    reader.Close();
                }
            }

            // Split selected division types
            List<short> filterTypyRozdeleni = new List<short>();
            // Entries may be separated by ',' or ';'. Entries that do not parse as a short are
            // dropped, so "1; 3,x" gives [1, 3]. An empty setting gives no types and turns this
            // filter off.
            foreach (string item in config.DivisionTypes.Split(new char[] { ',', ';' }))
            {
                // Receives the parsed value.
                short divisionType;
                // Trimmed before parsing.
                if (short.TryParse(item.Trim(), out divisionType))
                {
                    // Only successfully parsed values are kept.
                    filterTypyRozdeleni.Add(divisionType);
                }
            }

            // Count of selected division types
            int countFilterTypyRozdeleni = filterTypyRozdeleni.Count;

            // Split selected divisions
            List<string> filterRozdeleni = new List<string>();
            // Same separators. Blank entries are dropped, and the remaining texts are later
            // compared with Rozdeleni exactly and case-sensitively.
            foreach (string item in config.Divisions.Split(new char[] { ',', ';' }))
            {
                // Trimmed before use.
                string text = item.Trim();
                // Blank entries are skipped.
                if (!string.IsNullOrEmpty(text))
                {
                    // Kept as trimmed text.
                    filterRozdeleni.Add(text);
                }
            }

            // Count of selected divisions
            int countFilterRozdeleni = filterRozdeleni.Count;

            // List of valid persons
            reader = cmdOsoba.ExecuteReader();
            {
                // One person row per iteration.
                try
                {
                    // Identifiers are produced here.
                    while (reader.Read())
                    {
                        // Must be a non-null string.
                        string rc = (string)reader["RC"];
                        // Must be a non-null string.
                        string osobniCislo = (string)reader["OsobniCislo"];
                        // Must be non-null.
                        DateTime datumNastupu = (DateTime)reader["DatumNastupu"];
                        // A NULL DatumUkonceni means the employment has no end date.
                        DateTime? datumUkonceni = reader["DatumUkonceni"] is DBNull ? null : (DateTime?)reader["DatumUkonceni"];
                        // Stays empty for a LoginUsername value that matches neither case. Then
                        // every person fails the username check below and no identifiers come out.
                        string intrawebUsername = string.Empty;

                        // Chooses which column supplies the login name.
                        switch (config.LoginUsername)
                        {
                            // Login name from IntrawebLogin.
                            case (int)ImportConfigAdsModel.LoginUsernameTypes.IntrawebLogin:
                                // NULL becomes null.
                                intrawebUsername = reader["IntrawebLogin"] is DBNull ? null : (string)reader["IntrawebLogin"];                                
                                break;
                            // Login name from UzivatelAD.
                            case (int)ImportConfigAdsModel.LoginUsernameTypes.AdUsername:
                                // NULL becomes null.
                                intrawebUsername = reader["UzivatelAD"] is DBNull ? null : (string)reader["UzivatelAD"];
                                // End of the chosen case.
                                break;
                        }                        

                        // Always read, but used only when UseIntrawebPassword is set.
                        string intrawebPassword = reader["IntrawebPassword"] is DBNull ? null : (string)reader["IntrawebPassword"];

                        // Stays empty unless the login name carries a domain prefix.
                        string domain = string.Empty;
                        
                        if (!string.IsNullOrEmpty(intrawebUsername) && intrawebUsername.IndexOf('\\') > 0)
                        {
                            string[] parts = intrawebUsername.Split('\\');
                            // Text before the first backslash.
                            domain = parts[0];
                            // Text between the first and second backslash.
                            intrawebUsername = parts[1];
                        }

                        // Should we filter by division types
                        if (countFilterTypyRozdeleni > 0 && !rozdeleniOsob.Where(x => x.RC == rc && x.OsobniCislo == osobniCislo && x.DatumNastupu == datumNastupu && filterTypyRozdeleni.Contains(x.KodTypuRozdeleni)).Any())
                        {
                            // A person passes when at least one currently valid division row for
                            // the same RC, OsobniCislo and DatumNastupu has a listed type. The
                            // type filter and the division filter below may be met by different
                            // rows.
                            continue;
                        }

                        // Should we filter by divisions
                        if (countFilterRozdeleni > 0 && !rozdeleniOsob.Where(x => x.RC == rc && x.OsobniCislo == osobniCislo && x.DatumNastupu == datumNastupu && filterRozdeleni.Contains(x.Rozdeleni)).Any())
                        {
                            // Same matching rule, with the Rozdeleni text compared against the
                            // configured divisions.
                            continue;
                        }

                        // Validate the record
                        if (!string.IsNullOrWhiteSpace(intrawebUsername) && datumNastupu <= DateTime.Today && (!datumUkonceni.HasValue || datumUkonceni.Value >= DateTime.Today))
                        {
                            // Gets the assigned cards
                            List<string> prirazeneKartyKody = prirazeneKarty.Where(x => x.Value.RC == rc && x.Value.OsobniCislo == osobniCislo && x.Value.DatumNastupu == datumNastupu).Select(x => x.Key).ToList();

                            // Gets the cards indentificators
                            List<Models.ImportAdsModels.Karta> identifikatory = karty.Where(x => prirazeneKartyKody.Contains(x.Key)).Select(x => x.Value).ToList();

                            // A person yields identifiers only with a non-blank username,
                            // DatumNastupu ≤ today and DatumUkonceni null or ≥ today. The cards
                            // come from currently valid assignments to that exact RC, OsobniCislo
                            // and DatumNastupu, and must exist in karty; each such card adds one
                            // identifier.
                            foreach (Models.ImportAdsModels.Karta card in identifikatory)
                            {
                                // If domain was not specified in database query, use the specified domain from the configuration
                                string domainFinal = !string.IsNullOrEmpty(domain) ? domain : config.Domain;
                                // A domain prefix from the login name wins; otherwise
                                // config.Domain is used.
                                string usernameFinal = intrawebUsername;
                                string idOrig = card.Kod;
                                // A NULL OznaceniMedia gives an empty Name, which Import then
                                // replaces with a default card name.
                                string nameFinal = card.OznaceniMedia ?? string.Empty;
                                // With UseIntrawebPassword off, or a NULL password, Password is
                                // empty and Import stores the credential as Pending.
                                string passwordFinal = config.UseIntrawebPassword ? intrawebPassword ?? string.Empty : string.Empty;
                                // Kod is uppercased and converted; no length or duplicate checks
                                // are applied here.
                                string idFinal = funcConvertId.Invoke(idOrig.ToUpper());

                                // One identifier per assigned card.
                                ExternalIdentifierModel identifier = new ExternalIdentifierModel
                                {
                                    Domain = domainFinal,
                                    User = usernameFinal,
                                    ID = idFinal,
                                    Name = nameFinal,
                                    Password = passwordFinal
                                };

                                // Appended to the shared list.
                                externalIdentifiers.Add(identifier);

                                // Add the Code2, when the is different than Code
                                if (config.UseCode2 && !string.IsNullOrWhiteSpace(card.Kod2) && card.Kod.ToUpper() != card.Kod2.ToUpper())
                                {
                                    // A second identifier is added when UseCode2 is set, Kod2 is
                                    // not blank and differs from Kod ignoring case. For example,
                                    // OznaceniMedia "Card A" gives the name "Card A #2"; a null
                                    // OznaceniMedia gives " #2", since null plus text is that
                                    // text.
                                    string id2Orig = card.Kod2;
                                    // The " #2" suffix marks the second code.
                                    string name2Final = card.OznaceniMedia + " #2";
                                    // Uppercased and converted like Kod.
                                    string id2Final = funcConvertId.Invoke(id2Orig.ToUpper());

                                    // Same domain, user and password as the first identifier.
                                    ExternalIdentifierModel identifier2 = new ExternalIdentifierModel
                                    {
                                        Domain = domainFinal,
                                        User = usernameFinal,
                                        ID = id2Final,
                                        Name = name2Final,
                                        Password = passwordFinal
                                    };

                                    // Appended right after the first identifier of the same card.
                                    externalIdentifiers.Add(identifier2);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Ends reading the remaining persons. Identifiers added before the failure
                    // stay in the list.
                    report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                }
                finally
                {
                    // The connection is disposed by the caller's using block after this.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Get external identifiers from database.
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="report">Actions report with errors list</param>
        /// <param name="externalIdentifiers">Identifiers list returned by reference</param>
        /// <param name="funcConvertId">Function to convert Card ID into hexadecimal form</param>
        public static void DbToExternalIdentifiers(ImportConfigDbModel config, List<string> report, ref List<ExternalIdentifierModel> externalIdentifiers, Func<string, string> funcConvertId)
        {
            // Runs the configured query and maps its columns by position in
            // LoadDbExternalIndentifiers.
            report.Add(Resources.Import.DbReportTitle);
            // As in AdsToExternalIdentifiers, any non-MsSql value is labelled Oracle here.
            report.Add(string.Format(Resources.Import.DatabaseReportType, config.Provider == (int)Providers.MsSql ? Resources.Import.DatabaseProviderMsSql : Resources.Import.DatabaseProviderOracle));

            // Server as configured.
            report.Add(string.Format(Resources.Import.DatabaseReportServerName, config.Server));
            // Database or service name as configured.
            report.Add(string.Format(Resources.Import.DatabaseReportServiceName, config.Database));

            // Same builder as the fixed-table import.
            string connString = BuildConnectionString(config);

            // A null string is reported instead of connecting.
            if (connString != null)
            {
                // SQL Server branch.
                if (config.Provider == (int)Providers.MsSql)
                {
                    // Opening or running the query adds one report line on failure.
                    try
                    {
                        // Disposed when the loader returns or throws.
                        using (SqlConnection connection = new SqlConnection(connString))
                        {
                            // Opened before the query runs.
                            connection.Open();

                            // config.SqlQuery is executed as given, with no parameters.
                            SqlCommand cmd = new SqlCommand(config.SqlQuery, connection);

                            // The loader reads the result rows.
                            LoadDbExternalIndentifiers(config, ref externalIdentifiers, ref report, funcConvertId, cmd);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error message goes to the report.
                        report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                    }
                }
                else if (config.Provider == (int)Providers.Oracle)
                {
                    // Oracle branch, same flow.
                    try
                    {
                        // Disposed when the loader returns or throws.
                        using (OracleConnection connection = new OracleConnection(connString))
                        {
                            // Opened before the query runs.
                            connection.Open();

                            // Executed as given.
                            OracleCommand cmd = new OracleCommand(config.SqlQuery, connection);

                            // Same loader as for SQL Server.
                            LoadDbExternalIndentifiers(config, ref externalIdentifiers, ref report, funcConvertId, cmd);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error message goes to the report.
                        report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                    }
                }
                else
                {
                    // Unknown provider value.
                    report.Add(Resources.Import.DatabaseReportExceptionInvalidProvider);
                }
            }
            else
            {
                // BuildConnectionString returned null.
                report.Add(Resources.Import.DatabaseReportExceptionConnString);
            }
        }

        /// <summary>
        /// Load external identifiers from database and store the result in referenced param
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="externalIdentifiers">Identifiers list returned by reference</param>
        /// <param name="report">Actions report with errors list returned by reference</param>
        /// <param name="funcConvertId">Function to convert Card ID into hexadecimal form</param>
        /// <param name="cmd">SELECT command</param>
        private static void LoadDbExternalIndentifiers(ImportConfigDbModel config, ref List<ExternalIdentifierModel> externalIdentifiers, ref List<string> report, Func<string, string> funcConvertId, DbCommand cmd)
        {
            // ExecuteReader runs before the try, so a failing query propagates to the caller's
            // catch and gets its report line there.
            DbDataReader reader = cmd.ExecuteReader();
            {
                // Failures while reading rows are reported here instead.
                try
                {
                    // Dictionary of external passwords
                    Dictionary<string, string> externalPasswords = LoadExternalPasswords(config, ref report);

                    // The password dictionary has already been loaded once before reading rows.
                    // codesCount is the 1-based row number used in messages.
                    int codesCount = 0;

                    // Rows are read in query order.
                    while (reader.Read())
                    {
                        // Counted before validation, so rejected rows keep their number.
                        codesCount++;

                        // Three items are mandatory
                        if (reader.FieldCount >= 3)
                        {
                            // Columns are mapped by position: 0 domain, 1 user, 2 id, 3 name, 4
                            // password; column names are ignored. Convert.ToString turns DBNull
                            // into an empty string.
                            string domain = Convert.ToString(reader[0]) ?? string.Empty;
                            // Position 1 is the user.
                            string user = Convert.ToString(reader[1]) ?? string.Empty;
                            // Position 2 is the ID.
                            string id = Convert.ToString(reader[2]) ?? string.Empty;
                            // Empty unless a fourth column exists.
                            string name = string.Empty;
                            // Empty unless a fifth column exists or an external password matches.
                            string password = string.Empty;

                            // A fourth column, when present, is the name.
                            if (reader.FieldCount > 3)
                            {
                                // Empty for NULL.
                                name = Convert.ToString(reader[3]) ?? string.Empty;
                            }

                            // A fifth column, when present, is the password.
                            if (reader.FieldCount > 4)
                            {
                                // May be replaced by an external password below.
                                password = Convert.ToString(reader[4]) ?? string.Empty;
                            }

                            // Only blank values are rejected; unlike the CSV reader there are no
                            // space or length rules here.
                            if (string.IsNullOrWhiteSpace(domain))
                            {
                                // The message carries the row number.
                                report.Add(string.Format(Resources.Import.DbReportErrorDomain, codesCount));
                                // The row is dropped.
                                continue;
                            }

                            // Same rule for the user.
                            if (string.IsNullOrWhiteSpace(user))
                            {
                                // The message carries the row number.
                                report.Add(string.Format(Resources.Import.DbReportErrorUsername, codesCount));
                                // The row is dropped.
                                continue;
                            }

                            // Same rule for the ID.
                            if (string.IsNullOrWhiteSpace(id))
                            {
                                // The message carries the row number.
                                report.Add(string.Format(Resources.Import.DbReportErrorCode, codesCount));
                                // The row is dropped.
                                continue;
                            }

                            string domainUser = domain + "\\" + user;

                            // The dictionary ignores case, so a row with "corp" and "User01"
                            // matches a CSV entry "CORP;user01;...". A match overrides the
                            // password column.
                            if (externalPasswords.TryGetValue(domainUser, out string externalPassword))
                            {
                                // The external password wins.
                                password = externalPassword;
                            }

                            // The ID is not trimmed before uppercasing and conversion.
                            string idConverted = funcConvertId.Invoke(id.ToUpper());

                            // Built from the row values and any external password.
                            ExternalIdentifierModel identifier = new ExternalIdentifierModel
                            {
                                Domain = domain,
                                User = user,
                                ID = idConverted,
                                Name = name,
                                Password = password
                            };

                            // No duplicate check is made here.
                            externalIdentifiers.Add(identifier);
                        }
                        else
                        {
                            // FieldCount is the same for every row, so too few columns is a query
                            // shape problem. One message is added and reading stops at the first
                            // row.
                            report.Add(Resources.Import.DbReportErrorFields);
                            // Stops reading.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Identifiers added before the failure stay in the list.
                    report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                }
                finally
                {
                    // The caller's using block disposes the connection afterwards.
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Load external passwords bound to user (domain / user) for each external identifier.
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="report">Actions report with errors list returned by reference</param>
        private static Dictionary<string, string> LoadExternalPasswords(ImportConfigDbModel config, ref List<string> report)
        {
            // Dictionary of external passwords
            Dictionary<string, string> externalPasswords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Only the CsvFile source type loads anything; any other value returns an empty
            // dictionary, leaving the query's password column in effect.
            if (config.PasswordSource == (int)ImportConfigDbModel.PasswordSourceTypes.CsvFile)
            {
                // Import passwords from file
                externalPasswords = LoadExternalPasswordsCsv(config, ref report);
            }

            // Keys are compared ignoring case.
            return externalPasswords;
        }

        /// <summary>
        /// Load external passwords bound to user (domain / user) for each external identifier from CSV file.
        /// </summary>
        /// <param name="config">Configuration class</param>
        /// <param name="report">Actions report with errors list returned by reference</param>
        private static Dictionary<string, string> LoadExternalPasswordsCsv(ImportConfigDbModel config, ref List<string> report)
        {
            // Dictionary of external passwords
            Dictionary<string, string> externalPasswords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Each non-blank line is read as "domain;user;password", and fields after the third
            // are ignored.
            var filePath = config.PasswordSourceCsvFile;

            // Whole file text.
            string content;
            // Row number for messages.
            int codesCount;

            // Only the file read is guarded here.
            try
            {
                // Read in one call.
                content = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                // A read failure adds one report line.
                report.Add(string.Format(Resources.Import.GeneralReportException, ex.Message));
                // Returns the empty dictionary, so the import goes on with passwords from the
                // query.
                return externalPasswords;
            }

            // LF and CRLF are both handled, as in CsvToExternalIdentifiers.
            string[] lines = content.Split('\n');

            // Counts non-blank lines only.
            codesCount = 0;
            // Lines are processed in file order.
            foreach (string line in lines)
            {
                // Blank lines are neither counted nor reported.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Counted before validation.
                    codesCount++;

                    // A password cannot contain ';'.
                    string[] values = line.Replace("\r", "").Split(';');

                    // Fewer than three fields is a parse error.
                    if (values.Length >= 3)
                    {
                        // Trimmed.
                        string domain = values[0].Trim();
                        // Trimmed.
                        string user = values[1].Trim();
                        // Trimmed, so leading and trailing spaces of a password are lost; inner
                        // spaces are kept.
                        string password = values[2].Trim();

                        // Validate the parsed fields
                        if (String.IsNullOrEmpty(domain))
                        {
                            // Row number in the message.
                            report.Add(string.Format(Resources.Import.CsvReportErrorDomain, codesCount));
                            // The row is dropped.
                            continue;
                        }
                        else if (String.IsNullOrEmpty(user))
                        {
                            // Row number in the message.
                            report.Add(string.Format(Resources.Import.CsvReportErrorUser, codesCount));
                            // The row is dropped.
                            continue;
                        }
                        else if (String.IsNullOrEmpty(password))
                        {
                            // An empty password is rejected here, unlike in the identifier CSV.
                            report.Add(string.Format(Resources.Import.CsvReportErrorPassword, codesCount));
                            // The row is dropped.
                            continue;
                        }

                        string domainUser = domain + "\\" + user;

                        // Check, if passwords already added
                        if (externalPasswords.ContainsKey(domainUser))
                        {
                            // The first entry wins, and case is ignored: after "CORP;user01;a",
                            // the line "corp;USER01;b" is reported as a duplicate.
                            report.Add(string.Format(Resources.Import.CsvReportErrorDuplicitUser, codesCount));
                            // The later line is dropped.
                            continue;
                        }

                        // Add password to list
                        externalPasswords.Add(domainUser, password);
                    }
                    else
                    {
                        // Line with fewer than three fields.
                        report.Add(string.Format(Resources.Import.CsvReportErrorParsing, codesCount));
                    }
                }
            }

            return externalPasswords;
        }

        /// <summary>
        /// Build connection string for Ms SQL server or Oracle database
        /// </summary>
        /// <param name="config">Configuration class with input informations</param>
        /// <returns>String with connection string or NULL when fails</returns>
        static string BuildConnectionString(IConfigDatabase config)
        {
            // Stays null only until the credential part below is appended. For a provider other
            // than MsSql or Oracle the result holds just that credential part; the callers report
            // an invalid provider through their own provider check.
            string connString = null;

            // Chooses the connection string form by provider.
            switch (config.Provider)
            {
                // SQL Server form.
                case (int)Providers.MsSql:
                    {
                        // Server and Database are inserted as given, so a ';' inside either would
                        // start a new key in the string.
                        connString = "Data Source=" + config.Server +
                        ";Initial Catalog=" + config.Database +
                        ";";
                    }
                    // End of the SQL Server case.
                    break;

                // Oracle form.
                case (int)Providers.Oracle:
                    {
                        // Server is read as "host[:port]", and any parts after the second are
                        // ignored.
                        string[] serverParts = config.Server.Split(new char[] { ':' });
                        // The text before the first ':' is the host.
                        string host = serverParts[0];
                        // The port defaults to 1521 when missing or empty: "dbhost" and "dbhost:"
                        // give 1521, "dbhost:1522" gives 1522.
                        string port = serverParts.Length >= 2 && !string.IsNullOrEmpty(serverParts[1]) ? serverParts[1] : "1521";

                        // A full connect descriptor inline, with config.Database used as
                        // SERVICE_NAME, so no tnsnames entry is needed.
                        connString = "Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=" + host + ")(PORT=" + port + ")))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME=" + config.Database + ")));";
                    }
                    // End of the Oracle case.
                    break;
            }

            // Appended after the provider part, which ends with ';'.
            if (config.IntegratedSecurity)
            {
                // No user or password is added with integrated security.
                connString += "Integrated Security=True;";
            }
            else
            {
                // Username and Password are inserted as given, with the same ';' caveat as the
                // server values.
                connString += "User Id=" + config.Username +
                    ";Password=" + config.Password +
                    ";";
            }

            // Returns the assembled connection string.
            return connString;
        }
    }
}
