using TubeContracts.Pattern;

namespace JalbeNix.DeltaE.UI
{
    /// <summary>
    /// Shared instance behind the editor's buttons; holds the all-zones-selected flag that the
    /// select-all toggle shows.
    /// </summary>
    public class ViewModel : NotifyPropertyChanged
    {
        private static ViewModel instance;
        private bool m_HasAllZonesSelected;

        public static ViewModel Instance => instance ?? (instance = new ViewModel());

        public bool HasAllZonesSelected
        {
            get => m_HasAllZonesSelected;
            set => SetProperty(ref m_HasAllZonesSelected, value);
        }
    }
}
