/*
 * Paints a progress bar with a brush chosen by the caller. With UserPaint set, OnPaint draws the
 * themed empty bar when visual styles are supported, then fills a bar inset by 2 pixels whose
 * width follows Value/Maximum. Without a brush, the base painting is used.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ALVARIO.Forms.Controls
{
    internal class ProgressBarWithBrush : ProgressBar
    {
        public ProgressBarWithBrush()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        public Brush ProgressBarBrush { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (ProgressBarBrush != null)
            {
                Rectangle rec = e.ClipRectangle;

                // With a clip width of 200, Value 50 and Maximum 100, the fill is 200 * 0.5 - 4 =
                // 96 pixels wide, starting at x = 2.
                rec.Width = (int) (e.ClipRectangle.Width * ((double) base.Value / base.Maximum)) - 4;
                if (ProgressBarRenderer.IsSupported) ProgressBarRenderer.DrawHorizontalBar(e.Graphics, e.ClipRectangle);
                rec.Height = rec.Height - 4;
                e.Graphics.FillRectangle(ProgressBarBrush, 2, 2, rec.Width, rec.Height);
            }
            else
                base.OnPaint(e);
        }
    }
}
