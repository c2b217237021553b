/*
 * Edits one InspectionTolerance as red, green and blue fields, or as a single gray field when
 * ShowGrayScale is set. The control follows whichever tolerance arrives as its DataContext and
 * listens for its property changes. While the chain toggle is off, it records which channel
 * changed last; while the toggle is on, it copies a changed channel into the other two. Checking
 * the chain toggle copies the last-changed channel into Gray. The settings window sets
 * ShowGrayScale from the service's camera flag.
 */
using JalbeNix.EnhancedZoneInspection.Resources;
using System.ComponentModel;
using System.Windows;
using TubeContracts.DataClasses;

namespace JalbeNix.EnhancedZoneInspection.UI
{
    public partial class InspectionToleranceSetterControl : SetterControlBase
    {
        #region Constructors and Destructors
        public InspectionToleranceSetterControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }
        #endregion

        #region Event Handlers
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Contexts that are not an InspectionTolerance are ignored, and the subscription to
            // the previous tolerance stays in place.
            var tolerance = e.NewValue as InspectionTolerance;
            if (tolerance == null)
            {
                return;
            }
            if (m_tolerance != null)
            {
                // New tolerance assigned - remove old handler.
                m_tolerance.PropertyChanged -= OnTolerancePropertyChanged;
            }

            m_tolerance = tolerance;
            m_tolerance.PropertyChanged += OnTolerancePropertyChanged;
        }

        private void OnTolerancePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsChecked.Value throws if the chain toggle is ever in the indeterminate null state.
            if (toggleButtonChain.IsChecked.Value == false)
            {
                m_LastChange = e.PropertyName;
            }
            else
            {
                // Assigning the other channels raises PropertyChanged, which calls this handler
                // again. The flag makes those nested calls return, so the copying does not
                // recurse.
                if (m_suppressPropertyChanged)
                {
                    return;
                }
                m_suppressPropertyChanged = true;
                // Example: with the chain on, setting Red to 30 sets Green and Blue to 30. Every
                // other property name, including Blue and Gray, falls through to the last branch
                // and copies Blue.
                if (e.PropertyName == "Red")
                {
                    m_tolerance.Green = m_tolerance.Red;
                    m_tolerance.Blue = m_tolerance.Red;
                }
                else if (e.PropertyName == "Green")
                {
                    m_tolerance.Red = m_tolerance.Green;
                    m_tolerance.Blue = m_tolerance.Green;
                }
                else
                {
                    m_tolerance.Red = m_tolerance.Blue;
                    m_tolerance.Green = m_tolerance.Blue;
                }
                m_suppressPropertyChanged = false;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Shown as the content of labelName whenever it changes. The empty default given at
        /// registration does not run the callback.
        /// </summary>
        public string InspectionToleranceParameterName
        {
            get
            {
                return GetValue(InspectionToleranceParameterNameProperty) as string;
            }
            set
            {
                SetValue(InspectionToleranceParameterNameProperty, value);
            }
        }
        public bool ShowGrayScale
        {
            get
            {
                return (bool)GetValue(ShowGrayScaleProperty);
            }
            set
            {
                SetValue(ShowGrayScaleProperty, value);
            }
        }
        #endregion

        #region Private Methods

        private static void OnSetInspectionToleranceParameterNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InspectionToleranceSetterControl).OnSetInspectionToleranceParameterNameChanged(e);
        }
        private void OnSetInspectionToleranceParameterNameChanged(DependencyPropertyChangedEventArgs e)
        {
            labelName.Content = e.NewValue.ToString();
        }

        private static void OnSetShowGrayScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as InspectionToleranceSetterControl).OnSetShowGrayScaleChanged(e);
        }
        private void OnSetShowGrayScaleChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The red field also serves as the gray field, so only its Tag changes.
                labelRed.Tag = Translations.GRAY;
                labelGreen.Visibility = Visibility.Collapsed;
                labelBlue.Visibility = Visibility.Collapsed;
                toggleButtonChain.Visibility = Visibility.Collapsed;
            }
            else
            {
                labelRed.Tag = Translations.RED;
                labelGreen.Visibility = Visibility.Visible;
                labelBlue.Visibility = Visibility.Visible;
                // The chain button appears only when IsChained is true.
                toggleButtonChain.Visibility = IsChained ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// m_LastChange starts empty and is updated only while the chain is off. If no change has
        /// been recorded, the default branch copies Red into Gray.
        /// </summary>
        private void toggleButtonChain_Checked(object sender, RoutedEventArgs e)
        {
            if (m_tolerance != null)
            {
                switch (m_LastChange)
                {
                    case "Green":
                        m_tolerance.Gray = m_tolerance.Green;
                        break;
                    case "Blue":
                        m_tolerance.Gray = m_tolerance.Blue;
                        break;
                    default:
                        m_tolerance.Gray = m_tolerance.Red;
                        break;
                }
            }
        }
        #endregion

        #region Fields
        #region PrivateFields
        private InspectionTolerance m_tolerance;
        private bool m_suppressPropertyChanged;
        private string m_LastChange = string.Empty;

        /// <summary>
        /// Declared before the dependency property fields because static initializers run in
        /// textual order; if it came after them, it would still be null when Register runs.
        /// </summary>
        private static readonly System.Type ThisType = typeof(InspectionToleranceSetterControl);
        #endregion
        #region PublicFields
        public static readonly DependencyProperty InspectionToleranceParameterNameProperty = DependencyProperty.Register(
            "InspectionToleranceParameterName",
            typeof (string),
            ThisType, 
            new PropertyMetadata("", OnSetInspectionToleranceParameterNameChanged));
        public static readonly DependencyProperty ShowGrayScaleProperty = DependencyProperty.Register(
            "ShowGrayScale",
            typeof(bool),
            ThisType,
            new PropertyMetadata(false, OnSetShowGrayScaleChanged));

        #endregion
        #endregion
    }
}
