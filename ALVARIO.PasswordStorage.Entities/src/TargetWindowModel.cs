/*
 * Holds a window's title, process name and an extra info string. The parameterless constructor
 * leaves all three null.
 */
namespace ALVARIO.PasswordStorage.Entities
{
    internal class TargetWindowModel
    {
        public TargetWindowModel()
        {
        }

        public TargetWindowModel(string title, string processName, string additionalInfo)
        {
            this.Title = title;
            this.ProcessName = processName;
            this.AdditionalInfo = additionalInfo;
        }

        public string Title { get; set; }
        public string ProcessName { get; set; }
        public string AdditionalInfo { get; set; }
    }
}
