/*
 * A fixed message box showing the application icon, the server title and a please-wait text while
 * communication is in progress.
 */
using ALVARIO.Forms;

namespace ALVARIO.Live
{
    internal class CommunicationForm : ALVARIOMessageBox
    {
        public CommunicationForm() : base(new ALVARIOMessageBoxContent {
            Icon = Resources.Assets.ALVARIO,
            Caption = Resources.Global.AppTitleServer,
            Description = Resources.Labels.PleaseWaitWhileCommunicating
        })
        { }
    }
}
