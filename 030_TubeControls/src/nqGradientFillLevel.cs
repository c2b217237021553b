/*
 * Bordered label acting as a fill gauge: it hosts one nqGradientLabel whose height is FillLevel
 * times the inner height, placed against the bottom. The child's MaxSize is set to the full inner
 * area, so the gradient keeps its full-height scale and a lower fill only uncovers less of its
 * bottom part. Color, mode and border properties forward to the child, and SetChildBounds reruns
 * whenever the fill level or the size changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace TubeControls
{
    public class nqGradientFillLevel : Label
    {
        private nqGradientLabel gradientLabel;
        [Description("Fill level of gradient box.")]
        [Category("Appearance")]
        private double fillLevel = 1.0;

        public double FillLevel
        {
            get { return fillLevel; }
            set
            {
                if (fillLevel != value)
                {
                    fillLevel = value;
                    SetChildBounds();
                }
            }
        }

        [Description("Max size of gradient box.")]
        [Category("Appearance")]
        public Size MaxSize
        {
            get { return gradientLabel.MaxSize; }
        }

        [Description("The first gradient color."), Category("Appearance"), DefaultValue(typeof(Color), "White")]
        public Color GradientColorOne
        {
            get { return gradientLabel.GradientColorOne; }
            set { gradientLabel.GradientColorOne = value; }
        }

        [Description("The second gradient color."), Category("Appearance"), DefaultValue(typeof(Color), "Blue")]
        public Color GradientColorTwo
        {
            get { return gradientLabel.GradientColorTwo; }
            set { gradientLabel.GradientColorTwo = value; }
        }

        [Description("Gradient Mode"), Category("Appearance"), DefaultValue(typeof(System.Drawing.Drawing2D.LinearGradientMode), "ForwardDiagonal")]
        public System.Drawing.Drawing2D.LinearGradientMode GradientMode
        {
            get { return gradientLabel.GradientMode; }
            set { gradientLabel.GradientMode = value; }

        }

        [Description("BorderStyle"), Category("Appearance"), DefaultValue(typeof(System.Windows.Forms.Border3DStyle), "Bump")]
        public System.Windows.Forms.Border3DStyle BorderStyle
        {
            get { return gradientLabel.BorderStyle; }
            set { gradientLabel.BorderStyle = value; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override System.Drawing.Color BackColor
        {
            // Always reports the default color and ignores assignments.
            get { return default(Color); }
            set { }
        }

        public nqGradientFillLevel()
        {
            gradientLabel = new nqGradientLabel();
            gradientLabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(gradientLabel);
            base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;

        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            SetChildBounds();
        }

        private void SetChildBounds()
        {
            // Two pixels are taken off for the FixedSingle border set in the constructor.
            int height = this.Height - 2;
            int width = this.Width - 2;
            gradientLabel.MaxSize = new Size(width, height);
            int bottom = this.Bottom;

            // Example: Height 102 and FillLevel 0.25 give an inner height of 100, a 25-pixel child
            // and a 75-pixel gap above it.
            int maxGradientHeight = (int)((double)height * Math.Min(1.0, fillLevel));
            int gap = height - maxGradientHeight;

            gradientLabel.SetBounds(0, gap, width, maxGradientHeight);
            
        }
    }
}
