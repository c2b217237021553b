/*
 * Filter entry for one defect category, with a display colour and an enable switch; it is
 * cloneable, loggable and human-readable, and it raises property changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using TubeContracts.Enums.Inspection;
using TubeContracts.Infrastructure;

namespace TubeContracts.Inspection
{
    public interface IDefectCategoryFilterItem : INotifyPropertyChanged, ILogable, IHumanReadable, ICloneable
    {
        DefectCategory DefectCategory { get; }
        Color Color { get; set; }
        bool Enabled { get; set; }
    }
}
