/*
 * Holds global settings flags and a login command, stamped with an Updated number, and merges in
 * another copy only when that copy is newer.
 */
using System;

namespace ALVARIO.Server.Shared.Models
{
    internal class SettingsGlobalModel
    {
        public Boolean AutoSignout { get; set; }
        public Boolean FullSignout { get; set; }
        public Boolean PinUse { get; set; }
        public String OnLoginCmd { get; set; }
        public Int64 Updated { get; set; }

        /// <summary>
        /// Returns true only when values were copied. For example, this.Updated 5 and model.Updated
        /// 7 copies every field and sets Updated to 7. Equal stamps, an older model or a null model
        /// leave everything unchanged.
        /// </summary>
        public Boolean Merge(SettingsGlobalModel model)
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
                OnLoginCmd = model.OnLoginCmd;
                Updated = model.Updated;
                return true;
            }

            return false;
        }
    }
}
