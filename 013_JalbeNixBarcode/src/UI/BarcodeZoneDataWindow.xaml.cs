/*
 * Hides the window when it loses focus, is deactivated or starts closing. It stays visible only if
 * its model, first unwrapped from a DynamicWeakDecorator when needed, implements ICanHide and
 * reports CanHide false, as it does while an edit check is prompting.
 */
using AuxiliaryFunctions;
using JalbeNix.InspectionFeatureLogic.UI;
using System;
using System.ComponentModel;
using System.Windows;


namespace JalbeNix.Barcode.UI
{
    public partial class BarcodeZoneDataWindow
    {
        public BarcodeZoneDataWindow(object context)
        {
            // Assigned before InitializeComponent so bindings resolve against it from the start.
            DataContext = context;
            InitializeComponent();
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus bubbles up from child controls, so only the window's own loss of focus
            // counts.
            if (!ReferenceEquals(e.OriginalSource, sender))
            {
                return;
            }

            TryToHide();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            TryToHide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            TryToHide();
        }

        void TryToHide()
        {
            if (DataContext != null)
            {
                object model = DataContext;
                if (DataContext is DynamicWeakDecorator decorator)
                {
                    model = decorator.GetModel();
                }

                if (model is ICanHide canHide && !canHide.CanHide)
                {
                    return;
                }
            }

            Hide();
        }
    }
}
