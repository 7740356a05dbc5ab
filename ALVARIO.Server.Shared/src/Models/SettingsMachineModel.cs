/*
 * Machine settings with one flag and an Updated stamp, and no merge logic.
 */
using System;

namespace ALVARIO.Server.Shared.Models
{
    internal class SettingsMachineModel
    {
        public Boolean FutureProperty { get; set; }
        public Int64 Updated { get; set; }
    }
}
