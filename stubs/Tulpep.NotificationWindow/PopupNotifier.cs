// Stand-in for Tulpep.NotificationWindow's PopupNotifier (no registry serves the package), with only the members
// ALVARIO Live sets: a borderless popup at the bottom right corner of the screen, with an image, a title and a text,
// that hides after Delay milliseconds and raises Click when clicked.
namespace Tulpep.NotificationWindow
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class PopupNotifier : Component
    {
        private Form window;
        private Timer hideTimer;

        public event EventHandler Click;

        public Color BodyColor { get; set; } = SystemColors.Control;
        public Image Image { get; set; }
        public Padding ImagePadding { get; set; }
        public Size ImageSize { get; set; } = new Size(32, 32);
        public string TitleText { get; set; }
        public Font TitleFont { get; set; } = SystemFonts.CaptionFont;
        public Padding TitlePadding { get; set; }
        public string ContentText { get; set; }
        public Padding ContentPadding { get; set; }
        public int Delay { get; set; } = 3000;
        public int AnimationDuration { get; set; } = 1000;

        /// <summary>Shows the popup (again, if it is shown) for Delay milliseconds.</summary>
        public void Popup()
        {
            Hide();

            window = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.Manual,
                BackColor = BodyColor,
                Size = new Size(350, Math.Max(100, ImageSize.Height + ImagePadding.Vertical)),
            };

            int textLeft = ImagePadding.Horizontal + (Image != null ? ImageSize.Width : 0);
            Control[] controls =
            {
                new PictureBox { Image = Image, SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(ImagePadding.Left, ImagePadding.Top, ImageSize.Width, ImageSize.Height), Visible = Image != null },
                new Label { Text = TitleText, Font = TitleFont, AutoSize = false, Bounds = new Rectangle(textLeft + TitlePadding.Left, TitlePadding.Top, window.Width - textLeft - TitlePadding.Horizontal, TitleFont.Height + 4) },
                new Label { Text = ContentText, Font = SystemFonts.MessageBoxFont, AutoSize = false, Bounds = new Rectangle(textLeft + ContentPadding.Left, TitlePadding.Vertical + TitleFont.Height + 4 + ContentPadding.Top, window.Width - textLeft - ContentPadding.Horizontal, window.Height - TitlePadding.Vertical - TitleFont.Height - 4 - ContentPadding.Vertical) },
            };
            window.Controls.AddRange(controls);
            window.Click += OnClick;
            foreach (Control control in controls)
                control.Click += OnClick;

            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            window.Location = new Point(area.Right - window.Width - 8, area.Bottom - window.Height - 8);
            window.Show();

            hideTimer = new Timer { Interval = Math.Max(1, Delay) };
            hideTimer.Tick += (sender, e) => Hide();
            hideTimer.Start();
        }

        public void Hide()
        {
            hideTimer?.Dispose();
            hideTimer = null;
            window?.Dispose();
            window = null;
        }

        private void OnClick(object sender, EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Hide();
            base.Dispose(disposing);
        }
    }
}
