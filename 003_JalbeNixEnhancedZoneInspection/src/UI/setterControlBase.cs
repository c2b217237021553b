/*
 * Base class for the setter controls. It adds the IsChained, Minimum and Maximum dependency
 * properties and passes their changes to parts found by name in the derived control's XAML.
 * IsChained sets IsChecked on a toggle button named toggleButtonChain. Minimum and Maximum go
 * through the direct children of a grid named gridControls, find a numericTextBox in each
 * control's template and copy the limit onto it. A derived control without these names sees no
 * effect, and a change made before the parts exist is not applied again later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TubeWpfControls;

namespace JalbeNix.EnhancedZoneInspection.UI
{
    public class SetterControlBase : UserControl
    {
        #region Common
        public bool IsChained
        {
            get
            {
                return (bool)GetValue(IsChainedProperty);
            }
            set
            {
                SetValue(IsChainedProperty, value);
            }
        }
        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
            }
        }

        #region Event Handlers

        /// <summary>
        /// PropertyMetadata needs static callbacks; these pass each change on to the instance
        /// method of the control that changed.
        /// </summary>
        private static void OnIsChainedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SetterControlBase).OnIsChainedPropertyChanged(e);
        }        
        private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SetterControlBase).OnMinimumPropertyChanged(e);
        }
        private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SetterControlBase).OnMaximumPropertyChanged(e);
        }

        private void OnIsChainedPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ToggleButton tb = FindName("toggleButtonChain") as ToggleButton;

            // Setting IsChecked in code raises the button's Checked or Unchecked event, just as a
            // click would.
            if (tb != null)
                tb.IsChecked = System.Convert.ToBoolean(e.NewValue);
        }
        private void OnMinimumPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            Grid root = FindName("gridControls") as Grid;
            if (root != null)
            {
                // Only direct children of the grid are searched, and only those whose template
                // contains a part named numericTextBox. For example, when the settings window sets
                // Minimum to 10 on the grid size control, each such text box gets a Minimum of 10.
                foreach (var child in root.Children)
                {
                    Control c = child as Control;
                    if (c != null && c.Template != null)
                    {
                        // Template.FindName needs the control that the template is applied to; the
                        // Maximum handler passes the same child, cast to FrameworkElement.
                        NumericTextBox txtBox = c.Template.FindName("numericTextBox", c) as NumericTextBox;
                        if (txtBox != null)
                        {
                            txtBox.Minimum = System.Convert.ToDouble(e.NewValue);
                        }
                    }
                }
            }

        }
        private void OnMaximumPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            Grid root = FindName("gridControls") as Grid;
            if (root != null)
            {
                foreach (var child in root.Children)
                {
                    Control c = child as Control;
                    if (c != null && c.Template != null)
                    {
                        NumericTextBox txtBox = c.Template.FindName("numericTextBox", child as FrameworkElement) as NumericTextBox;
                        if (txtBox != null)
                        {
                            txtBox.Maximum = System.Convert.ToDouble(e.NewValue);
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Fields
        #region PrivateFields
        /// <summary>
        /// ThisType must stay above the registrations below, because static initializers run in
        /// textual order.
        /// </summary>
        private static readonly System.Type ThisType = typeof(SetterControlBase);
        #endregion
        #region PublicFields
        public static readonly DependencyProperty IsChainedProperty = DependencyProperty.Register(
            "IsChained",
            typeof(bool),
            ThisType,
            new PropertyMetadata(false, OnIsChainedPropertyChanged));
        /// <summary>
        /// The extreme double defaults mean there is no limit until a window assigns one. Callbacks
        /// run only on a change, so a control left at these defaults never touches its text boxes.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum",
            typeof(double),
            ThisType,
            new PropertyMetadata(double.MinValue, OnMinimumPropertyChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum",
            typeof(double),
            ThisType,
            new PropertyMetadata(double.MaxValue, OnMaximumPropertyChanged));
        #endregion
        #endregion
    }
}
