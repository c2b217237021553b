/*
 * Hosts the lane selection markup. Its Title comes from a view model data context and otherwise
 * falls back to the class name.
 */
#nullable disable
using System.Windows.Controls;
using TubeContracts.MVVM;
using TubeWpfControls;

namespace JalbeNix.QLink.UI
{
  public partial class QLinkLaneSelectionView : NotifyingUserControl, IViewBase
  {
    public QLinkLaneSelectionView() => this.InitializeComponent();

    public string Title
    {
      get
      {
        return !(this.DataContext is IViewModelBase dataContext) ? nameof (QLinkLaneSelectionView) : dataContext.Title;
      }
    }
  }
}
