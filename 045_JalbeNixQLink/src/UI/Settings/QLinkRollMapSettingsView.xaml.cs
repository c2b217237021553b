using System;
using System.Windows;
using System.Windows.Controls;

using JalbeNix.ServiceRegistry;
using JalbeNix.UI.Settings.Colors;
using TubeContracts.Configuration;
using TubeContracts.MVVM;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for QLinkRollMapSettingsView.xaml
    /// </summary>
    public partial class QLinkRollMapSettingsView : UserControl, IViewBase
    {
        /// <summary>
        /// The QLinkRollMapSettingsView constructor
        /// </summary>
        public QLinkRollMapSettingsView()
        {
            InitializeComponent();

            // The combo boxes list the enum names as strings, so anything bound to them receives
            // the name rather than the enum value.
            RollMapDirection.ItemsSource = new String[] {
                JalbeNix.RollMap.RollDirection.LeftRight.ToString(),
                JalbeNix.RollMap.RollDirection.RightLeft.ToString()
            };
            LaneArrangement.ItemsSource = new String[]  {
                JalbeNix.RollMap.LaneArrangement.UpDown.ToString(),
                JalbeNix.RollMap.LaneArrangement.DownUp.ToString()
            };
        }

        /// <summary>
        /// Title for the view
        /// </summary>
        public string Title
        {
            get
            {
                // give the view model a chance to provide the title.
                var self = this.DataContext as IViewModelBase;
                // With no view model set as the DataContext, a fixed title is used instead.
                if (self == null)
                {
                    return "QLink RollMap Settings";
                }

                return self.Title;
            }
        }
    }
}
