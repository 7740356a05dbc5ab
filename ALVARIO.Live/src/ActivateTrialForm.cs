namespace ALVARIO.Live
{
    /// <summary>
    /// Represents the form for activating the trial license: the tools form (made from this one) with the trial code.
    /// </summary>
    internal class ActivateTrialForm : ActivateToolsForm
    {
        protected override string LicenseCode => License.Configuration.TRIAL_LICENSE_CODE;
    }
}
