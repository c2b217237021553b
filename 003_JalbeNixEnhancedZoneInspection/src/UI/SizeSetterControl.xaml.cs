/*
 * Edits a Size taken from the control's DataContext and can chain its two dimensions together. The
 * control subscribes to the current Size's PropertyChanged event. While the chain toggle is off,
 * it only remembers whether Width or Height changed last; while the toggle is on, it copies each
 * edited dimension onto the other. Checking the toggle copies the last edited dimension across at
 * once. Two dependency properties set the caption label and choose between X/Y and width/height
 * captions for the two fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TubeContracts.DataClasses;
using TubeContracts.Pattern;
using Size = TubeContracts.DataClasses.Size;

namespace JalbeNix.EnhancedZoneInspection.UI
{
    public partial class SizeSetterControl : SetterControlBase
    {
        private static readonly Type ThisType = typeof(SizeSetterControl);

        public static readonly System.Windows.DependencyProperty SizeParameterNameProperty =
            DependencyProperty.Register(nameof(SizeParameterName), typeof(string), ThisType,
                new PropertyMetadata(string.Empty, OnSetSizeParameterNameChanged));

        private Size m_size;
        /// <summary>
        /// True when Width was the last dimension edited while unchained. It starts true, so
        /// checking the chain before any edit copies Width onto Height.
        /// </summary>
        private bool m_ChangedWidth = true;
        /// <summary>
        /// Re-entrancy guard: setting the other dimension inside OnSizePropertyChanged raises
        /// PropertyChanged again, and this flag makes that nested call return instead of copying
        /// back.
        /// </summary>
        private bool m_suppressPropertyChanged = false;

        public SizeSetterControl()
        {
            InitializeComponent();

            // The Size is picked up from DataContext rather than from a dependency property, so
            // the control only works where its data context is a Size.
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as Size;
            // A data context that is not a Size is ignored, and any previous subscription stays in
            // place.
            if (newValue == null)
            {
                return;
            }

            if (m_size != null)
            {
                // Unsubscribing from the old Size stops its changes from driving this control.
                m_size.PropertyChanged -= OnSizePropertyChanged;
            }

            m_size = newValue;
            m_size.PropertyChanged += OnSizePropertyChanged;
        }

        private void OnSizePropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // While unchained, only record which dimension moved: a Width edit sets m_ChangedWidth
            // to true and a Height edit sets it to false. That choice is used when the chain is
            // next checked.
            if (!toggleButtonChain.IsChecked.Value)
            {
                m_ChangedWidth = e.PropertyName == "Width";
                return;
            }

            if (m_suppressPropertyChanged)
            {
                return;
            }

            m_suppressPropertyChanged = true;
            if (e.PropertyName == "Width")
            {
                m_size.Height = m_size.Width;
            }
            else
            {
                m_size.Width = m_size.Height;
            }

            // The guard is cleared after the copy, so the next edit is mirrored again.
            m_suppressPropertyChanged = false;
        }


        public string SizeParameterName
        {
            get { return (string) GetValue(SizeParameterNameProperty); }
            set { SetValue(SizeParameterNameProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty DisplayModeProperty =
            DependencyProperty.Register(nameof(DisplayMode), typeof(string), ThisType,
                new PropertyMetadata(string.Empty, OnSetDisplayModeChanged));

        public string DisplayMode
        {
            get { return (string) GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        private static void OnSetSizeParameterNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SizeSetterControl).OnSetSizeParameterNameChanged(e);
        }

        private static void OnSetDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SizeSetterControl).OnSetDisplayModeChanged(e);
        }

        private void OnSetSizeParameterNameChanged(DependencyPropertyChangedEventArgs e)
        {
            labelName.Content = e.NewValue.ToString();
        }

        private void OnSetDisplayModeChanged(DependencyPropertyChangedEventArgs e)
        {
            // A resource manager over the Translations resources is built on each change, and
            // GetString looks captions up in the current UI culture.
            var resourceManager = new System.Resources.ResourceManager("JalbeNix.EnhancedZoneInspection.Resources.Translations", 
                                                                typeof(Resources.Translations).Assembly);
            var newValue = e.NewValue as string;
            // Only the exact value "Radius" selects the X and Y captions; any other value set here
            // selects the width and height captions.
            if (newValue != null && newValue == "Radius")
            {
                labelWidth.Tag = resourceManager.GetString("X");
                labelHeight.Tag = resourceManager.GetString("Y");
            }
            else
            {
                labelWidth.Tag = resourceManager.GetString("WIDTH");
                labelHeight.Tag = resourceManager.GetString("HEIGHT");
            }
        }

        /// <summary>
        /// Runs when the chain is switched on. With m_ChangedWidth true, a Size of 40 by 25 becomes
        /// 40 by 40; otherwise it becomes 25 by 25. Without a Size, nothing is aligned.
        /// </summary>
        private void toggleButtonChain_Checked(object sender, RoutedEventArgs e)
        {
            if (m_size != null)
            {
                if (m_ChangedWidth)
                {
                    m_size.Height = m_size.Width;
                }
                else
                {
                    m_size.Width = m_size.Height;
                }
            }
        }
    }
}
