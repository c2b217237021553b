/*
 * Code-behind for the defect category filter view; its Title comes from the bound view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TubeContracts.MVVM;
using TubeWpfControls;

namespace JalbeNix.RollMap.UI.Settings.Filter
{
    /// <summary>
    /// Interaction logic for DefectCategoryFilterView.xaml
    /// </summary>
    public partial class DefectCategoryFilterView : NotifyingUserControl, IViewBase
    {
        public DefectCategoryFilterView()
        {
            InitializeComponent();
        }
        public string Title
        {
            get
            {
                IViewModelBase viewModel = DataContext as IViewModelBase;

                // Gives an empty title whenever the DataContext is not an IViewModelBase, for
                // example before a view model is assigned.
                return viewModel == null
                       ? String.Empty
                       : viewModel.Title;
            }
        }
    }
}
