using System.Drawing;
using System.Windows.Forms;

namespace TubeControls
{
    /// <summary>
    /// Key of nqTextKeyboard: a 50 x 50 button whose Text is the character it types.
    /// </summary>
    public class nqKeyButton : Button
    {
        public nqKeyButton()
        {
            Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Point, 0);
        }

        protected override Size DefaultSize
        {
            get { return new Size(50, 50); }
        }
    }

    /// <summary>
    /// Smaller key (41 x 41, the size of the nqNumKeyboard digit keys), used for the up/down arrows.
    /// </summary>
    public class nqKeyButtonSmall : nqKeyButton
    {
        protected override Size DefaultSize
        {
            get { return new Size(41, 41); }
        }
    }
}
