/*
 * Lets a WPF view bind to an IColoredDistanceConfig by wrapping it. Reads go straight to the
 * wrapped config. The DistanceMM and Color setters write through and raise a change notification
 * only when the value actually differs. Function, RequiredParameters and ToText simply delegate.
 * AvailableColors supplies a fixed four-color palette for a color picker.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using TubeContracts.Configuration;
using TubeContracts.Pattern;
using Xceed.Wpf.Toolkit;

namespace JalbeNix.DigitalIO.UI.ViewModels
{
    internal class ColoredDistanceFunctionConfigViewModel : NotifyPropertyChanged, IColoredDistanceConfig
    {
        private IColoredDistanceConfig m_Config;
        public ColoredDistanceFunctionConfigViewModel(IColoredDistanceConfig config)
        {
            m_Config = config;
        }
        #region IDistanceConfig
        public double DistanceMM
        {
            get { return m_Config.DistanceMM; }
            set
            {
                // Equal values skip both the write and the notification, so re-assigning the
                // current distance, e.g. 250 over 250, leaves bindings undisturbed.
                if (value != m_Config.DistanceMM)
                {
                    m_Config.DistanceMM = value;
                    NotifyPropertyChange(nameof(DistanceMM));
                }
            }
        }

        #endregion
        #region IFunctionConfig
        public Functions Function { get { return m_Config.Function; } }
        public int RequiredParameters { get { return m_Config.RequiredParameters; } }

        #endregion
       
        #region IColoredDistanceConfig
        public Color Color
        {
            get { return m_Config.Color; }
            set
            {
                if (value != m_Config.Color)
                {
                    m_Config.Color = value;
                    NotifyPropertyChange(nameof(Color));
                }
            }
        }
        public string ToText()
        {
            return m_Config.ToText();
        }
        #endregion
        public ObservableCollection<ColorItem> AvailableColors
        {
            get
            {
                // Every read builds a new collection, so two reads never return the same instance.
                return new ObservableCollection<ColorItem>
                {
                    new ColorItem(Colors.Red, "Red"),
                    new ColorItem(Colors.Green, "Green"),
                    new ColorItem(Colors.Blue, "Blue"),
                    new ColorItem(Colors.Black, "Black"),
                };
            }
        }
    }
}
