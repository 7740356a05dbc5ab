/*
 * Makes a tab control with no visible tab strip or frame. The constructor shrinks the fixed-size
 * tab headers to one pixel. WndProc enlarges the rectangle sent with TCM_ADJUSTRECT, so the page
 * area spreads over the border and margins.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ALVARIO.Forms.Controls
{
    internal class BorderlessTabControl : TabControl
    {
        private const int BORDER_SIZE = 1;
        
        #region Constructor

        public BorderlessTabControl()
        {
            this.ItemSize = new Size(0, BORDER_SIZE);
            this.SizeMode = TabSizeMode.Fixed;
        }

        #endregion
        
        #region message

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == (int)WindowMessages.TCM_ADJUSTRECT)
            {
                // The rectangle is widened before base.WndProc runs, so the default handling
                // starts from the larger one. With Margin 3 on every side, Left 10 becomes 10 - (3
                // + 1) = 6 and Right 100 becomes 104.
                RECT rc = (RECT)m.GetLParam(typeof(RECT));
                rc.Left = rc.Left - (this.Margin.Left + BORDER_SIZE);
                rc.Right = rc.Right + (this.Margin.Right + BORDER_SIZE);
                rc.Top = rc.Top - (this.Margin.Top + BORDER_SIZE);
                rc.Bottom = rc.Bottom + (this.Margin.Bottom + BORDER_SIZE);
                Marshal.StructureToPtr(rc, m.LParam, true);
            }
            base.WndProc(ref m);
        }

        #endregion

        #region struct

        /// <summary>
        /// Sequential Left, Top, Right, Bottom order matches the native RECT, so GetLParam and
        /// StructureToPtr can read and write it in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        #endregion
    }
}
