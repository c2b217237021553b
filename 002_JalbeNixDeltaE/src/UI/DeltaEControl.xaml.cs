using System;
using System.Windows.Input;
using JalbeNix.DeltaE.Logic;
using ImageUI.WpfControls;

namespace JalbeNix.DeltaE.UI
{
    /// <summary>
    /// Reference image with the deltaE zones on its canvas. While CanCreateZone is set, a click on
    /// the image places one zone centred on the click.
    /// </summary>
    public partial class DeltaEControl : ImageControl
    {
        public event Action ZoneCreated = delegate { };

        public DeltaEControl()
        {
            InitializeComponent();

            image = displayImage;
            grid = gridMain;
            canvas = canvasInner;
            viewbox = viewboxImage;

            translateTransformImage = imageTranslateTransform;
            translateTransformCanvas = canvasTranslateTransform;
            rotateTransformImage = imageRotateTransform;
            rotateTransformCanvas = canvasRotateTransform;
            scaleTransformImage = imageScaleTransform;
            scaleTransformCanvas = canvasScaleTransform;
        }

        public bool CanCreateZone { get; set; }

        protected override void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!CanCreateZone)
            {
                base.image_MouseLeftButtonDown(sender, e);
                return;
            }

            // One zone per add action; the editor unchecks its add button on ZoneCreated.
            ShapeControl.Instance.CreateZoneForUI(this, e.GetPosition(canvas), true);
            CanCreateZone = false;
            ZoneCreated();
            e.Handled = true;
        }
    }
}
