using ALVARIO.Forms;

namespace ALVARIO.Server
{
    /// <summary>
    /// Shown while the licence server is asked (the same few lines as ALVARIO.Live's, with this program's resources).
    /// </summary>
    internal class CommunicationForm : ALVARIOMessageBox
    {
        public CommunicationForm() : base(new ALVARIOMessageBoxContent {
            Icon = Resources.Assets.ALVARIO,
            Caption = Resources.Global.AppTitle,
            Description = Resources.Labels.PleaseWaitWhileCommunicating
        })
        { }
    }
}
