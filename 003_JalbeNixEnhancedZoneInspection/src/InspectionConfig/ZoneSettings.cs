/*
 * Holds a job's no-inspection, matrix and secondary zones as three lists. Clone builds new lists
 * that hold the same elements, so adding to or clearing the clone's lists leaves the original's
 * untouched.
 */
using System;
using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.InspectionConfig
{
    /// <summary>
    /// The inspection zones of a job.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class ZoneSettings : NotifyPropertyChanged, ISettings, ICloneable
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Zone };

        public List<nqShape> NoInspectionZones { get; set; } = new List<nqShape>();

        public List<nqShape> MatrixZones { get; set; } = new List<nqShape>();

        public List<nqShape> SecondaryZones { get; set; } = new List<nqShape>();

        /// <summary>
        /// Unlike ClearMatrixAndSecondaryZones, this method also removes the no-inspection zones.
        /// </summary>
        public void ClearZones()
        {
            NoInspectionZones.Clear();
            ClearMatrixAndSecondaryZones();
        }

        public void ClearMatrixAndSecondaryZones()
        {
            MatrixZones.Clear();
            SecondaryZones.Clear();
        }

        public object Clone()
        {
            return new ZoneSettings { NoInspectionZones = new List<nqShape>(NoInspectionZones), MatrixZones = new List<nqShape>(MatrixZones), SecondaryZones = new List<nqShape>(SecondaryZones) };
        }
    }
}
