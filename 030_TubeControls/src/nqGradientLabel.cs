/*
 * Label that fills its background with a linear gradient laid out over MaxSize rather than its own
 * size, then shifts the drawing up so only the bottom part shows; a shorter label aligned to the
 * bottom of a MaxSize area therefore shows the same slice of the gradient the full one would. The
 * brush is cached in lgb and rebuilt by ForceCreateBrush whenever the size, colors or mode change,
 * each followed by Invalidate.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace TubeControls
{
    public class nqGradientLabel : Label
    {
        #region members

        protected System.Drawing.Size maxSize = Size.Empty;
        protected System.Drawing.Color gradientColorOne = Color.White;
        protected System.Drawing.Color gradientColorTwo = Color.Blue;
        protected System.Drawing.Drawing2D.LinearGradientMode lgm = System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal;
        /// <summary>
        /// Owned by this control; ForceCreateBrush disposes it before replacing it.
        /// </summary>
        private System.Drawing.Drawing2D.LinearGradientBrush lgb = null;
        protected System.Windows.Forms.Border3DStyle b3dstyle = System.Windows.Forms.Border3DStyle.Bump;

        #endregion

        #region Public interface

        [Description("Max size of gradient box.")]
        [Category("Appearance")]
        public Size MaxSize
        {
            get { return maxSize; }
            set
            {
                // Skips the brush rebuild when the size is unchanged.
                if (maxSize != value)
                {
                    maxSize = value;
                    ForceCreateBrush();
                    this.Invalidate();
                }
            }
        }

        [Description("The first gradient color."), Category("Appearance"), DefaultValue(typeof(Color), "White")]
        public Color GradientColorOne
        {
            get { return gradientColorOne; }
            set
            {
                gradientColorOne = value;
                ForceCreateBrush();
                this.Invalidate();
            }
        }

        [Description("The second gradient color."), Category("Appearance"), DefaultValue(typeof(Color), "Blue")]
        public Color GradientColorTwo
        {
            get { return gradientColorTwo; }
            set
            {
                gradientColorTwo = value;
                ForceCreateBrush();
                this.Invalidate();
            }
        }

        [Description("Gradient Mode"), Category("Appearance"), DefaultValue(typeof(System.Drawing.Drawing2D.LinearGradientMode), "ForwardDiagonal")]
        public System.Drawing.Drawing2D.LinearGradientMode GradientMode
        {
            get { return lgm; }
            set
            {
                lgm = value;
                ForceCreateBrush();
                this.Invalidate();
            }

        }

        [Description("BorderStyle"), Category("Appearance"), DefaultValue(typeof(System.Windows.Forms.Border3DStyle), "Bump")]
        public System.Windows.Forms.Border3DStyle BorderStyle
        {
            get { return b3dstyle; }
            set
            {
                b3dstyle = value;
                this.Invalidate();
            }

        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override System.Drawing.Color BackColor
        {
            // Always reports the default color and ignores assignments, since the background is
            // painted with the gradient.
            get { return default(Color); }
            set { }
        }

        #endregion

        private void ForceCreateBrush()
        {
            if (lgb != null)
            {
                lgb.Dispose();
                lgb = null;
            }
            // An empty size leaves lgb null until OnPaintBackground supplies a size.
            if (!maxSize.IsEmpty)
            {
                Rectangle rect = new Rectangle(0, 0, maxSize.Width, maxSize.Height);
                lgb = new System.Drawing.Drawing2D.LinearGradientBrush(rect, gradientColorOne, gradientColorTwo, lgm);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);

            // Without a MaxSize or a brush, the label's own size is adopted, written to the field
            // directly so no extra Invalidate is raised.
            if (maxSize == Size.Empty || lgb == null)
            {
                maxSize = new Size(rect.Width, rect.Height);
                ForceCreateBrush();
            }

            if (lgb != null)
            {
                Rectangle rect2 = new Rectangle(Point.Empty, maxSize);

                // Resetting first keeps the translation from adding to an earlier transform.
                g.ResetTransform();
                // Shifts up by the height difference: a MaxSize height of 100 and a Height of 25
                // translate by -75, so gradient rows 75 to 99 land in the label.
                g.TranslateTransform(0, (float)-(maxSize.Height - this.Height));
                g.FillRectangle(lgb, rect2);
            }
        }
    }

}
