/*
 * A Canvas that publishes its rendered width minus 80 as the read-only SmallWidth, refreshed on
 * each render size change; before the first layout it is NaN.
 */
namespace TubeWpfControls
{
    using System.ComponentModel;
    using System.Windows;

    public class nqBottomCanvas : System.Windows.Controls.Canvas
    {
        internal static readonly DependencyPropertyKey SmallWidthPropertyKey
            = DependencyProperty.RegisterReadOnly(
            "SmallWidth", typeof(double), typeof(nqBottomCanvas),
            new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty SmallWidthProperty
            = SmallWidthPropertyKey.DependencyProperty;

        [Bindable(true, BindingDirection.TwoWay)]
        public double SmallWidth
        {
            get { return (double)GetValue(SmallWidthProperty); }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // E.g. a width of 500 gives 420; widths under 80 give negative values.
            SetValue(SmallWidthPropertyKey, sizeInfo.NewSize.Width - 80);
        }
    }
}
