/*
 * A WPF ScrollBar that holds a reference to the roll-map control state, handed in by its owner
 * through SetParentAsControlState. Its Loaded and Unloaded handlers detach themselves on their
 * first call and do nothing else.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using TubeWpfControls;
namespace JalbeNix.RollMap
{
    [UsableDuringInitialization(true)]
    public class nqWPFScrollBar : ScrollBar
    {
        #region Class Data

        /// <summary>
        /// Null until SetParentAsControlState is called.
        /// </summary>
        private IWpfRollMapControlState ParentAsControlState;
        public nqWPFScrollBar()
        {
            Loaded += nqWPFScrollBar_Loaded;
            Unloaded += nqWPFScrollBar_Unloaded;
        }
        #endregion
        protected internal void SetParentAsControlState(IWpfRollMapControlState aParentAsControlState)
        {
            ParentAsControlState = aParentAsControlState;
        }

        #region Events

        /// <summary>
        /// Detaches itself, so it runs only on the first Loaded.
        /// </summary>
        private void nqWPFScrollBar_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= nqWPFScrollBar_Loaded;
        }

        private void nqWPFScrollBar_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= nqWPFScrollBar_Unloaded;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }


        #endregion
    }
}
