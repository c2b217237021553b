/*
 * Keeps several named sets of image orientation flags and exposes the flags of one chosen set as
 * if they were its own. Every flag read or write on WebViewingSettings goes to the set whose Name
 * equals SelectedSettingsKey. If no set has that name, the first access creates one and appends
 * it, so even reading a flag can grow Settings. Changing the key raises one notification with an
 * empty property name, so listeners re-read every forwarded flag from the newly chosen set. Clone
 * builds new set objects, filled by reflection from the originals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AuxiliaryFunctions;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// One named set of web viewing flags (how the live image of the web is turned and mirrored).
    /// </summary>
    public class WebViewingUserSetting : NotifyPropertyChanged, IWebViewingUserSettings
    {
        /// <summary>
        /// Starts as an empty string, so a set made with new never has a null Name.
        /// </summary>
        private string m_Name = string.Empty;
        private bool m_InvertEncoderDirection;
        private bool m_MirrorLeftRight;
        private bool m_MirrorUpDown;
        private bool m_RotateLiveImage;
        private bool m_TraversingCameraMirrorLeftRight;
        private bool m_TraversingCameraMirrorUpDown;
        private bool m_TraversingCameraOppositeXOrientations;
        private bool m_TraversingCameraOppositeYOrientations;

        public string Name { get { return m_Name; } set { SetProperty(ref m_Name, value); } }
        public bool InvertEncoderDirection { get { return m_InvertEncoderDirection; } set { SetProperty(ref m_InvertEncoderDirection, value); } }
        public bool MirrorLeftRight { get { return m_MirrorLeftRight; } set { SetProperty(ref m_MirrorLeftRight, value); } }
        public bool MirrorUpDown { get { return m_MirrorUpDown; } set { SetProperty(ref m_MirrorUpDown, value); } }
        public bool RotateLiveImage { get { return m_RotateLiveImage; } set { SetProperty(ref m_RotateLiveImage, value); } }
        public bool TraversingCameraMirrorLeftRight { get { return m_TraversingCameraMirrorLeftRight; } set { SetProperty(ref m_TraversingCameraMirrorLeftRight, value); } }
        public bool TraversingCameraMirrorUpDown { get { return m_TraversingCameraMirrorUpDown; } set { SetProperty(ref m_TraversingCameraMirrorUpDown, value); } }
        public bool TraversingCameraOppositeXOrientations { get { return m_TraversingCameraOppositeXOrientations; } set { SetProperty(ref m_TraversingCameraOppositeXOrientations, value); } }
        public bool TraversingCameraOppositeYOrientations { get { return m_TraversingCameraOppositeYOrientations; } set { SetProperty(ref m_TraversingCameraOppositeYOrientations, value); } }
    }

    /// <summary>
    /// The named web viewing sets of the system; the flags of this object are those of the set
    /// named by <see cref="SelectedSettingsKey"/> (a set of that name is made when missing).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class WebViewingSettings : NotifyPropertyChanged, ISettings, IWebViewingSettings, ICloneable
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.WebViewing };

        /// <summary>
        /// With no stored sets, the first flag access creates a set named Default.
        /// </summary>
        private string m_SelectedSettingsKey = "Default";
        public string SelectedSettingsKey
        {
            get { return m_SelectedSettingsKey; }
            // The onChanged callback refreshes listeners of the forwarded flags, because their
            // values now come from a different set.
            set { SetProperty(ref m_SelectedSettingsKey, value, onChanged: NotifyAllFlags); }
        }

        private bool m_AllowAlt1WebViewing;
        public bool AllowAlt1WebViewing { get { return m_AllowAlt1WebViewing; } set { SetProperty(ref m_AllowAlt1WebViewing, value); } }

        /// <summary>
        /// The list can be set, so the whole collection can be replaced, as Clone does. Nothing
        /// stops two sets sharing a Name, and lookups take the first match.
        /// </summary>
        public List<WebViewingUserSetting> Settings { get; set; } = new List<WebViewingUserSetting>();

        public IEnumerable<IWebViewingUserSettings> AllSettings => Settings;

        /// <summary>
        /// Returns null when no set has that name. Unlike Selected, it never adds one.
        /// </summary>
        public IWebViewingUserSettings GetSettings(string name)
        {
            return Settings.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// Matches by exact, case-sensitive string equality. Example: with the key Night and only a
        /// Default set, the getter appends a Night set with every flag false and returns it, and
        /// later reads find that set.
        /// </summary>
        private WebViewingUserSetting Selected
        {
            get
            {
                var selected = Settings.FirstOrDefault(s => s.Name == SelectedSettingsKey);
                if (selected == null)
                {
                    selected = new WebViewingUserSetting { Name = SelectedSettingsKey };
                    // The new set stays in Settings, so flags written to it are kept, stored and
                    // cloned along with the others.
                    Settings.Add(selected);
                }
                return selected;
            }
        }

        /// <summary>
        /// The setter writes through to the chosen set and then raises this object's own
        /// notification under the same name, so listeners bound to WebViewingSettings see the
        /// change.
        /// </summary>
        public bool InvertEncoderDirection { get { return Selected.InvertEncoderDirection; } set { Selected.InvertEncoderDirection = value; NotifyPropertyChange(nameof(InvertEncoderDirection)); } }
        public bool MirrorLeftRight { get { return Selected.MirrorLeftRight; } set { Selected.MirrorLeftRight = value; NotifyPropertyChange(nameof(MirrorLeftRight)); } }
        public bool MirrorUpDown { get { return Selected.MirrorUpDown; } set { Selected.MirrorUpDown = value; NotifyPropertyChange(nameof(MirrorUpDown)); } }
        public bool RotateLiveImage { get { return Selected.RotateLiveImage; } set { Selected.RotateLiveImage = value; NotifyPropertyChange(nameof(RotateLiveImage)); } }
        public bool TraversingCameraMirrorLeftRight { get { return Selected.TraversingCameraMirrorLeftRight; } set { Selected.TraversingCameraMirrorLeftRight = value; NotifyPropertyChange(nameof(TraversingCameraMirrorLeftRight)); } }
        public bool TraversingCameraMirrorUpDown { get { return Selected.TraversingCameraMirrorUpDown; } set { Selected.TraversingCameraMirrorUpDown = value; NotifyPropertyChange(nameof(TraversingCameraMirrorUpDown)); } }
        public bool TraversingCameraOppositeXOrientations { get { return Selected.TraversingCameraOppositeXOrientations; } set { Selected.TraversingCameraOppositeXOrientations = value; NotifyPropertyChange(nameof(TraversingCameraOppositeXOrientations)); } }
        public bool TraversingCameraOppositeYOrientations { get { return Selected.TraversingCameraOppositeYOrientations; } set { Selected.TraversingCameraOppositeYOrientations = value; NotifyPropertyChange(nameof(TraversingCameraOppositeYOrientations)); } }

        private void NotifyAllFlags()
        {
            // An empty name means all properties in INotifyPropertyChanged, so this one call
            // covers all eight forwarded flags.
            NotifyPropertyChange(string.Empty);
        }

        public object Clone()
        {
            // The private fields are set directly, so the clone runs no setter and no
            // NotifyAllFlags while it is being built.
            var clone = new WebViewingSettings { m_SelectedSettingsKey = m_SelectedSettingsKey, m_AllowAlt1WebViewing = m_AllowAlt1WebViewing };
            // Every set is copied into a new WebViewingUserSetting, so flag writes on the clone
            // reach only the clone's own objects.
            clone.Settings = Settings.Select(s => { var c = new WebViewingUserSetting(); Reflection.AssignFromOther(s, c); return c; }).ToList();
            return clone;
        }
    }
}
