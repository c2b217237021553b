/*
 * User control that paints its background in BackColor with Opacity as the alpha value and draws a
 * red crosshair through its center. Changing Opacity invalidates the parent area under the
 * control, so what lies behind is redrawn before this control paints over it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace TubeControls
{
    public partial class nqCrossBox : UserControl
    {
        internal static readonly int GWL_EXSTYLE = -20;
        internal static readonly int WS_EX_COMPOSITED = 0x02000000; 
        
        [DllImport("user32")] internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public nqCrossBox()
            : base()
        {
            InitializeComponent(); 
            
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // Adds an extended window style bit to whatever the base class requests.
                cp.ExStyle |= 0x20;
                return cp;
            }
        }
        int opacity;

        /// <summary>
        /// Used as the alpha channel of BackColor, so it must stay within 0 to 255 for
        /// Color.FromArgb to accept it.
        /// </summary>
        public int Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                InvalidateEx();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Color col = Color.FromArgb(Opacity, this.BackColor);

            e.Graphics.FillRectangle(new SolidBrush(col), e.ClipRectangle);
        }

        /// <summary>
        /// Invalidates the parent over this control's bounds, children included, rather than the
        /// control alone, so the parent's pixels are repainted underneath.
        /// </summary>
        protected void InvalidateEx()
        {
            if (Parent == null) return;
            Rectangle Rect = new Rectangle(Location, Size);
            Parent.Invalidate(Rect, true);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // Lines run through Width/2 and Height/2 in floating point, so odd sizes center on
            // half pixels.
            pe.Graphics.DrawLine(Pens.Red, Width / 2f, 0, Width / 2f, Height);
            pe.Graphics.DrawLine(Pens.Red, 0, Height / 2f, Width, Height / 2f);
        }
    }
}
