using System;
using System.Windows;
using System.Windows.Controls;
using TubeContracts.MVVM;
using TubeSystem.Workflow;
using TubeWpfControls.Extensions;
using TubeWpfControls;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for RollTicketSourcesView.xaml
    /// </summary>
    public partial class RollTicketSourcesView : NotifyingUserControl, IDisposable, IHideChildWindows
    {
        private RollTicketSourcesViewModel m_VM;

        #region Constructors

        /// <summary>
        /// ctor
        /// </summary>
        public RollTicketSourcesView()
        {
            // In the Visual Studio designer no view model is created, so m_VM stays null there.
            InitializeComponent();

            // create the VM - the view model will focus the datagrid in the view
            if (!this.InVisualStudio())
            {
                m_VM = new RollTicketSourcesViewModel();
                this.DataContext = m_VM;
            }

            // in case the user embeds this as control with a new ViewModel as DataContext
            // then dispose the first one
            this.DataContextChanged += this.OnDataContextChanged;
        }

        /// <summary>
        /// Handles a change of the data context
        /// </summary>
        /// <param name="sender">The DataContext</param>
        /// <param name="e">The event args</param>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // check the new value
            var newVM = this.DataContext as RollTicketSourcesViewModel;
            // Only a RollTicketSourcesViewModel replaces the held view model; any other
            // DataContext leaves m_VM as it is.
            if (newVM != null)
            {
                // if this is a new one - first dispose the previous one
                this.Dispose();
                // The previous view model has already been disposed, so the new one takes over
                // ownership.
                m_VM = newVM;
            }
        }
        #endregion

        /// <summary>
        /// Disposes the view model
        /// </summary>
        public void Dispose()
        {
            // dispose the viewmodel if it instantiated one
            m_VM?.Dispose();
        }

        /// <summary>
        /// All three buttons share this handler and hand focus back to the grid after a click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DataGridSources.Focus();
        }

        #region Implementation of IHideChildWindows

        /// <summary>
        /// Hides the child windows of the view model
        /// </summary>
        public void HideChildWindows()
        {
            // hide the childwindow of the viewmodel
            m_VM.HideChildWindows();
        }

        #endregion
    }
}
