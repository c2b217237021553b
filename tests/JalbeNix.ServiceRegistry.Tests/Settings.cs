/*
 * Defines test settings classes for the settings service tests. StoreIn chooses the store (job,
 * system, roll or order) that each class is saved and loaded with. Types are the keys under which
 * the settings service looks the object up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using JalbeNix.Serialization.Xml;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace JalbeNix.ServiceRegistry.Tests
{
    [StoreIn(StoreIn.Job)]
    public class JobSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// These defaults show up in the settings CSV overview's DefaultValue column, for example "
        /// 1" for Speed.
        /// </summary>
        private int m_Speed = 1;
        private string m_Name = "default";

        public IEnumerable<SettingsType> Types { get; } = new[] { SettingsType.Barcode };

        /// <summary>
        /// The description becomes the Description column in the CSV overview.
        /// </summary>
        [Description("Machine speed")]
        public int Speed { get => m_Speed; set => SetProperty(ref m_Speed, value); }

        public string Name { get => m_Name; set => SetProperty(ref m_Name, value); }

        /// <summary>
        /// XmlIgnore keeps Runtime out of AssignAs copies, and the CSV overview lists it as
        /// ReadOnly.
        /// </summary>
        [XmlIgnore]
        public int Runtime { get; set; }
    }

    [StoreIn(StoreIn.System)]
    public class SystemSettings : NotifyPropertyChanged, ISettings
    {
        private string m_Path = "c:\\";
        private string m_UserColor = "white";

        public IEnumerable<SettingsType> Types { get; } = new[] { SettingsType.Hardware };

        public string Path { get => m_Path; set => SetProperty(ref m_Path, value); }

        /// <summary>
        /// Although the class is stored with the system, this property is loaded and saved with the
        /// job.
        /// </summary>
        [StoreAsUser]
        public string UserColor { get => m_UserColor; set => SetProperty(ref m_UserColor, value); }
    }

    /// <summary>
    /// Copies itself, as the product's settings with own AssignAs do.
    /// </summary>
    [StoreIn(StoreIn.Roll)]
    public class RollSettings : NotifyPropertyChanged, ISettings, IAssignableSetting
    {
        public IEnumerable<SettingsType> Types { get; } = new[] { SettingsType.Roll };

        public int Length { get; set; }

        /// <summary>
        /// Copies Length whatever the destination store is; a source that is not a RollSettings
        /// makes the cast throw.
        /// </summary>
        public void AssignAs(object src, StoreIn destinationType) => Length = ((RollSettings)src).Length;
    }

    [StoreIn(StoreIn.Order)]
    public class OrderSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// Has no properties of its own; it is used to check that an order save holds only this
        /// object.
        /// </summary>
        public IEnumerable<SettingsType> Types { get; } = new[] { SettingsType.RollManagement };
    }

    /// <summary>
    /// Shares the Barcode type with JobSettings; a new Types array on each call, as most of the
    /// product's settings have.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class SharedSettings : NotifyPropertyChanged, ISettings
    {
        /// <summary>
        /// Shares Barcode with JobSettings, so the remove test can check that taking this object
        /// out leaves JobSettings under Barcode.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Barcode, SettingsType.Zone };
    }
}
