/*
 * Edits one zone's number-recognition data and adds alphabet choice, change notification and a
 * guard against hiding. The alphabet list holds seven built-in alphabets followed by the custom
 * alphabets from settings. Choosing an alphabet copies its characters into FontCharacters, which
 * pushes them to ZoneObject, and editing FontCharacters while a custom alphabet is selected writes
 * the new characters back into it. UpdateAlphabet works the other way round and picks the alphabet
 * that matches the current characters. CanUseCustomSetup is stored in the shared settings, and
 * changes there are passed on as notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using AuxiliaryFunctions;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.Logic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeResources;
using TubeWpfControls.Commands;

namespace JalbeNix.NumberRecognition.UI
{
    internal class NumberRecognitionZoneDataViewModel : NumberRecognitionZoneData, ICanChange, INotifyPropertyChanged, ICanHide
    {
        /// <summary>
        /// The seven built-in alphabets, with the numbers-only one first; it is also the starting
        /// value of m_CurrentAlphabet.
        /// </summary>
        private static readonly Alphabet[] DefaultAlphabets =
           {
            AlphabetFactory.ASCIINumbersAlphabet,
            AlphabetFactory.ASCIINumbersAndLowerLettersAlphabet,
            AlphabetFactory.ASCIINumbersAndUpperLettersAlphabet,
            AlphabetFactory.ASCIINumbersAndLettersAlpabet,
            AlphabetFactory.ASCIILowerLettersAlpabet,
            AlphabetFactory.ASCIILowerAndUpperLettersAlpabet,
            AlphabetFactory.ASCIIUpperLettersAlpabet,
            };

        private Alphabet m_CurrentAlphabet = AlphabetFactory.ASCIINumbersAlphabet;
        private double m_StringAspectRatio;
        private double m_StringScaling;
        private double m_QualityScore;
        private bool m_CurrentlyInputActive; // prevent hide window if input is active
        private readonly NumberRecognitionSystemSettings m_settings = ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;

        public NumberRecognitionZoneDataViewModel()
        {
            m_settings.PropertyChanged += OnSettingsPropertyChanged;
            // Concat is deferred, so enumerating AvailableAlphabets reads CustomAlphabets as it
            // stands at that moment.
            AvailableAlphabets = DefaultAlphabets.Concat(m_settings.CustomAlphabets);

            PreventHide = new ActionCommand(p => m_CurrentlyInputActive = true);
            ReleaseHide = new ActionCommand(p => m_CurrentlyInputActive = false);
        }

        /// <summary>
        /// Gets the release hide.
        /// </summary>
        public ActionCommand ReleaseHide { get; }

        /// <summary>
        /// Gets the prevent hide.
        /// </summary>
        public ActionCommand PreventHide { get; }

        /// <summary>
        /// Gets or sets the zone object.
        /// </summary>
        public ZoneObject ZoneObject { get; set; }

        [XmlIgnore]
        public Alphabet CurrentAlphabet
        {
            get => m_CurrentAlphabet;
            set
            {
                // Setting null or the current alphabet does nothing, so CurrentAlphabet is never
                // null.
                if (value != null && value != m_CurrentAlphabet)
                {
                    m_CurrentAlphabet = value;
                    NotifyPropertyChanged(nameof(CurrentAlphabet));
                    // Goes through the FontCharacters override, which also updates ZoneObject.
                    FontCharacters = m_CurrentAlphabet.Characters;
                    NotifyPropertyChanged(nameof(CustomAlphabetSelected));
                }
            }
        }

        public override string FontCharacters
        {
            get => base.FontCharacters;

            set
            {
                // The strings are compared by value, so assigning the same characters again causes
                // no update.
                if (value != base.FontCharacters) // no change triggering event triggering ...
                {
                    base.FontCharacters = value;
                    // Only a custom alphabet takes the edited characters. A built-in alphabet
                    // keeps its own, so after an edit the selected alphabet can stop matching
                    // FontCharacters until UpdateAlphabet runs.
                    if (m_CurrentAlphabet.IsCustom)
                    {
                        m_CurrentAlphabet.Characters = value;
                    }
                    ZoneObject?.ApplyChangedFontCharacters();
                }
            }
        }

        public bool CanHide => !m_CurrentlyInputActive;

        public int NumberOfCharacters
        {
            // Reads 0 while there is no ZoneObject, and the setter then ignores the value.
            get => null == ZoneObject ? 0 : ZoneObject.NumberOfCharacters;
            set
            {
                if (null != ZoneObject)
                {
                    ZoneObject.NumberOfCharacters = value;
                }
            }
        }

        public double StringAspectRatio
        {
            get => m_StringAspectRatio;
            set
            {
                if (m_StringAspectRatio != value)
                {
                    m_StringAspectRatio = value;
                    NotifyPropertyChanged(nameof(StringAspectRatio));
                }
            }
        }

        internal void UpdateAlphabet()
        {
            var oldFontCharacteristics = FontCharacters;
            // Matches on exact equality of Characters, and the first match wins, so built-in
            // alphabets are checked before custom ones.
            var name = AvailableAlphabets.FirstOrDefault(p => p.Characters == FontCharacters);
            if (name == null)
            {
                var ownedAlphabetNameName = m_settings.CustomAlphabets.FirstOrDefault(p => p.Name == "Custom" || p.Name == UserMessages.CUSTOM);
                if (ownedAlphabetNameName == null)
                {
                    // The new custom alphabet is added only to this view model's list, not to the
                    // settings.
                    var custom = new CustomAlphabet(UserMessages.CUSTOM, oldFontCharacteristics);
                    AvailableAlphabets = AvailableAlphabets.Concat(new List<Alphabet> { custom });
                    NotifyPropertyChanged(nameof(AvailableAlphabets));
                    name = custom;
                }
                else
                {
                    name = ownedAlphabetNameName;
                }
            }
            CurrentAlphabet = name;
            // Restores the characters that were read before the alphabet switch, because setting
            // CurrentAlphabet replaces FontCharacters with the alphabet's characters.
            FontCharacters = oldFontCharacteristics;
        }

        public double StringScaling
        {
            get => m_StringScaling;
            set
            {
                if (m_StringScaling != value)
                {
                    m_StringScaling = value;
                    NotifyPropertyChanged(nameof(StringScaling));
                }
            }
        }

        public double QualityScore
        {
            get => m_QualityScore;
            set
            {
                if (m_QualityScore != value)
                {
                    m_QualityScore = value;
                    NotifyPropertyChanged(nameof(QualityScore));
                }
            }
        }

        public bool CanUseCustomSetup
        {
            get => m_settings.CanUseCustomSetup;
            set
            {
                // The value is stored in the shared settings, so every view model that reads these
                // settings sees it.
                if (m_settings.CanUseCustomSetup != value)
                {
                    m_settings.CanUseCustomSetup = value;
                    NotifyPropertyChanged(nameof(CanUseCustomSetup));
                }
            }
        }

        /// <summary>
        /// Cannot be null, because CurrentAlphabet starts with a value and its setter rejects null.
        /// </summary>
        public bool CustomAlphabetSelected => CurrentAlphabet.IsCustom;

        public IEnumerable<Alphabet> AvailableAlphabets { get; private set; }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CanUseCustomSetup is the only settings change passed on; all other property names
            // are ignored.
            if (e.PropertyName == nameof(NumberRecognitionSystemSettings.CanUseCustomSetup))
            {
                NotifyPropertyChanged(nameof(CanUseCustomSetup));
            }
        }
    }
}
