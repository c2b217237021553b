/*
 * Code-behind for the digital I/O settings view, which only loads its XAML component and takes its
 * title from the Descriptions resources.
 */
using System.Windows;
using System.Windows.Controls;
using TubeContracts.MVVM;
using TubeWpfControls;

namespace JalbeNix.DigitalIO.UI.Views
{
    /// <summary>
    /// Interaction logic for DigitalIOSettingsView.xaml
    /// </summary>
    public partial class DigitalIOSettingsView
        : NotifyingUserControl, TubeContracts.MVVM.IViewBase
    {
        public DigitalIOSettingsView()
        {
            InitializeComponent();
        }

        public string Title => JalbeNix.DigitalIO.Resources.Descriptions.SettingsTitle;
    }
}
