/*
 * Creates a user control whose XAML is loaded only outside the Visual Studio designer.
 */
using System.Windows;

using TubeWpfControls;
using TubeWpfControls.Extensions;

namespace JalbeNix.QLink.UI.NetCounter
{
    public partial class SlitterOrderNetCountersControl : NotifyingUserControl
    {
        public SlitterOrderNetCountersControl()
        {
            if (this.InVisualStudio())
            {
                return;
            }

            InitializeComponent();
        }
    }
}
