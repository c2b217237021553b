/*
 * Provides two implementations of IWasteInfo. WasteInfo stores one result's masks, repeat
 * settings, defect rectangles and bounding box directly. WasteInfos combines several IWasteInfo
 * results, each added with a vertical offset, into one coordinate space. The combined object takes
 * its scalar values from the first entry added. It shifts every entry's defect rectangles and
 * bounding box down by that entry's offset.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TubeContracts;
using TubeContracts.Inspection;
using System;
using System.Drawing;

namespace TubeContracts.Inspection
{
    #region implemantation for public

    public class WasteInfo : IWasteInfo
    {
        private TypedInspectionRect[] m_DefectAreas;

        public UInt32 WasteMask
        {
            get;
            set;
        }

        public IRepeatConfig RepeatConfig
        {
            get;
            set;
        }

        public UInt32 DisabledLanesMask
        {
            get;
            set;
         }

        public IEnumerable<TypedInspectionRect> DefectAreas
        {
            get
            {
                return m_DefectAreas;
            }
            set
            {
                // Copies the sequence into an array, so later changes to the source sequence do
                // not reach this object; a null value throws from ToArray.
                m_DefectAreas = value.ToArray();
            }
        }

        public Rectangle? BoundingBox
        {
            get;
            set;
        }

        public int RepeatIndex { get; set; } // Only informational use
    }
    public class WasteInfos : IWasteInfo
    {
        public void Add(IWasteInfo item, long offsetY)
        {
            // The offset is narrowed to int for Rectangle.Offset; entries keep insertion order,
            // and the first one supplies WasteMask, RepeatIndex, DisabledLanesMask and
            // RepeatConfig.
            this.m_Infos.Add((item, (int)offsetY));
        }

        public UInt32 WasteMask
        {
            get
            {
                if (this.m_Infos.Count == 0)
                    return 0;
                else
                    return this.m_Infos[0].Item1.WasteMask;
            }
        }

        public int RepeatIndex
        {
            get
            {
                // -1 marks an empty collection, unlike the zero returned by the mask properties
                // and the null returned by RepeatConfig.
                if (this.m_Infos.Count == 0)
                    return -1;
                else
                    return this.m_Infos[0].Item1.RepeatIndex;
            }
        }

        public UInt32 DisabledLanesMask
        {
            get
            {
                if (this.m_Infos.Count == 0)
                    return 0;
                else
                    return this.m_Infos[0].Item1.DisabledLanesMask;
            }
        }

        public IRepeatConfig RepeatConfig
        {
            get
            {
                if(this.m_Infos.Count == 0)
                    return null;
                else
                    return this.m_Infos[0].Item1.RepeatConfig;
            }
        }

        public IEnumerable<TypedInspectionRect> DefectAreas
        {
            // This is a lazy iterator evaluated again on each enumeration, so it reflects entries
            // added after the property was read.
            get
            {
                foreach(var info in this.m_Infos)
                    foreach (var item in info.Item1.DefectAreas)
                    {
                        var i = item;
                        i.Rect.Offset(0,info.Item2);
                        yield return i;
                    }
            }
        }

        public Rectangle? BoundingBox
        {
            get
            {
                // Stays null when no entry has a box; for example, boxes (0,0,10,10) at offsets 0
                // and 20 union to (0,0,10,30).
                Rectangle? result = null;
                foreach(var info in this.m_Infos)
                {
                    var box1 = info.Item1.BoundingBox;
                    if(box1.HasValue)
                    {
                        var box = box1.Value;
                        box.Offset(0,info.Item2);
                        if (result.HasValue)
                            result = Rectangle.Union(result.Value, box);
                        else
                            result = box;
                    }
                } 
                return result;
            }
        }

        public List<(IWasteInfo,int)> m_Infos = new List<(IWasteInfo,int)>();
    }

    #endregion
}
