/*
 * Per-user settings, including a PIN hash and a login command, with a Merge that replaces every
 * field from another copy whose Updated stamp is strictly higher.
 */
using System;

namespace ALVARIO.Server.Shared.Models
{
    internal class SettingsUserModel
    {
        public Boolean AutoSignout { get; set; }
        public Boolean FullSignout { get; set; }
        public Boolean PinUse { get; set; }
        public String PinHash { get; set; }
        public String OnLoginCmd { get; set; }
        public Int64 Updated { get; set; }

        /// <summary>
        /// Returns false for a null model or one that is not newer. Unlike the global settings
        /// merge, it also copies PinHash, so a newer model with a null PinHash clears the stored
        /// one.
        /// </summary>
        public Boolean Merge(SettingsUserModel model)
        {
            if (model == null)
            {
                return false;
            }

            if (model.Updated > Updated)
            {
                // merge from the last updated
                AutoSignout = model.AutoSignout;
                FullSignout = model.FullSignout;
                PinUse = model.PinUse;
                PinHash = model.PinHash;
                OnLoginCmd = model.OnLoginCmd;
                Updated = model.Updated;
                return true;
            }

            return false;
        }
    }
}
