/*
 * Holds the serializable slitter net counter configuration: a count mode with relative and
 * absolute good and waste limits, plus flags choosing which values show in the order, roll and
 * lane sections. Every setter writes its field and raises PropertyChanged under the property name
 * only when the value differs, which lets owners relay changes. AssignFrom copies another instance
 * member by member through those setters, so copying equal settings raises nothing.
 */
using System;
using TubeContracts.Configuration;
using TubeContracts.Configuration.QLink;
using TubeContracts.Pattern;

namespace JalbeNix.QLink.Settings
{
  /// <summary>
  /// Serialized (XML) SlitterColumns.
  /// </summary>
  [Serializable]
  public class SlitterColumns : NotifyPropertyChanged, ISlitterNetCounterSettings
  {
    /// <summary>
    /// Defaults are Relative mode, relative limits 5 and 50, and absolute limits 0 and 50. Both
    /// limit pairs are kept whatever the mode, so switching CountMode loses neither pair.
    /// </summary>
    NetCounterMode m_CountMode = NetCounterMode.Relative;
    double m_GoodLimitRelative = 5d;
    double m_WasteLimitRelative = 50d;
    double m_GoodLimitAbsolute;
    double m_WasteLimitAbsolute = 50d;

    public NetCounterMode CountMode
    {
      get { return this.m_CountMode; }
      set
      {
        if(value != this.m_CountMode)
        {
          this.m_CountMode = value;

          this.NotifyPropertyChange();
        }
      }
    }
    public double GoodLimitRelative
    {
      get { return this.m_GoodLimitRelative; }
      set
      {
        // Doubles are compared with !=, so assigning NaN over NaN still counts as a change and
        // notifies every time.
        if(value != this.m_GoodLimitRelative)
        {
          this.m_GoodLimitRelative = value;

          this.NotifyPropertyChange();
        }
      }
    }

    public double WasteLimitRelative
    {
      get { return this.m_WasteLimitRelative; }
      set
      {
        if (value != this.m_WasteLimitRelative)
        {
          this.m_WasteLimitRelative = value;

          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// The only limit without an initializer, so it starts at 0.
    /// </summary>
    public double GoodLimitAbsolute
    {
      get { return this.m_GoodLimitAbsolute; }
      set
      {
        if (value != this.m_GoodLimitAbsolute)
        {
          this.m_GoodLimitAbsolute = value;

          this.NotifyPropertyChange();
        }
      }
    }


    public double WasteLimitAbsolute
    {
      get { return this.m_WasteLimitAbsolute; }
      set
      {
        if (value != this.m_WasteLimitAbsolute)
        {
          this.m_WasteLimitAbsolute = value;

          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Backing fields name the section last, while most public names put it first; for example,
    /// m_ShowRepeatsOrder backs ShowOrderRepeats. Match them by the getter, not by the name.
    /// Defaults show net OK, doctor, waste and total length for orders, total length for rolls, and
    /// net length and defect rate for lanes; all other flags start hidden.
    /// </summary>
    bool m_ShowRepeatsOrder;
    bool m_ShowLabelsOrder;
    bool m_ShowLengthNetOrder;
    bool m_ShowLengthNetOKOrder = true;
    bool m_ShowLengthDoctorOrder = true;
    bool m_ShowLengthWasteOrder = true;
    bool m_ShowLengthTotalOrder = true;
    bool m_ShowDefectRateOrder;
    bool m_ShowRepeatsRoll;
    bool m_ShowLabelsRoll;
    bool m_ShowLengthNetRoll;
    bool m_ShowLengthTotalRoll = true;
    bool m_ShowDefectsRoll;
    bool m_ShowDefectRateRoll;
    bool m_ShowLabelsLanes;
    bool m_ShowLengthTotalLanes;
    bool m_ShowLengthNetLanes = true;
    bool m_ShowDefectsLanes;
    bool m_ShowDefectRateLanes = true;

    public bool ShowOrderRepeats
    {
      get { return this.m_ShowRepeatsOrder; }
      set
      {
        if (value != this.m_ShowRepeatsOrder)
        {
          this.m_ShowRepeatsOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowOrderLabels
    {
      get { return this.m_ShowLabelsOrder; }
      set
      {
        if (value != this.m_ShowLabelsOrder)
        {
          this.m_ShowLabelsOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Unlike its neighbours, this and the next two properties also keep the section at the end of
    /// the public name.
    /// </summary>
    public bool ShowLengthNetOKOrder
    {
      get { return this.m_ShowLengthNetOKOrder; }
      set
      {
        if (value != this.m_ShowLengthNetOKOrder)
        {
          this.m_ShowLengthNetOKOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowLengthDoctorOrder
    {
      get { return this.m_ShowLengthDoctorOrder; }
      set
      {
        if (value != this.m_ShowLengthDoctorOrder)
        {
          this.m_ShowLengthDoctorOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowLengthWasteOrder
    {
      get { return this.m_ShowLengthWasteOrder; }
      set
      {
        if (value != this.m_ShowLengthWasteOrder)
        {
          this.m_ShowLengthWasteOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Backed by m_ShowLengthNetOrder, which defaults to false, while the net OK flag defaults to
    /// true.
    /// </summary>
    public bool ShowOrderLengthNet
    {
      get { return this.m_ShowLengthNetOrder; }
      set
      {
        if (value != this.m_ShowLengthNetOrder)
        {
          this.m_ShowLengthNetOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowOrderLengthTotal
    {
      get { return this.m_ShowLengthTotalOrder; }
      set
      {
        if (value != this.m_ShowLengthTotalOrder)
        {
          this.m_ShowLengthTotalOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowOrderDefectRate
    {
      get { return this.m_ShowDefectRateOrder; }
      set
      {
        if (value != this.m_ShowDefectRateOrder)
        {
          this.m_ShowDefectRateOrder = value;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Roll section flags start here; only the total length shows by default.
    /// </summary>
    public bool ShowRollRepeats
    {
      get { return this.m_ShowRepeatsRoll; }
      set
      {
        if (value != this.m_ShowRepeatsRoll)
        {
          this.m_ShowRepeatsRoll = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowRollLabels
    {
      get { return this.m_ShowLabelsRoll; }
      set
      {
        if (value != this.m_ShowLabelsRoll)
        {
          this.m_ShowLabelsRoll = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowRollLengthTotal
    {
      get { return this.m_ShowLengthTotalRoll; }
      set
      {
        if (value != this.m_ShowLengthTotalRoll)
        {
          this.m_ShowLengthTotalRoll = value;
          this.NotifyPropertyChange();
        }
      }
    }
    public bool ShowRollLengthNet
    {
      get { return this.m_ShowLengthNetRoll; }
      set
      {
        if (value != this.m_ShowLengthNetRoll)
        {
          this.m_ShowLengthNetRoll = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowRollDefects
    {
      get { return this.m_ShowDefectsRoll; }
      set
      {
        if (value != this.m_ShowDefectsRoll)
        {
          this.m_ShowDefectsRoll = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowRollDefectRate
    {
      get { return this.m_ShowDefectRateRoll; }
      set
      {
        if (value != this.m_ShowDefectRateRoll)
        {
          this.m_ShowDefectRateRoll = value;
          this.NotifyPropertyChange();
        }
      }
    }

    /// <summary>
    /// Lane section flags start here; there is no lane repeats flag, and lanes start with net
    /// length and defect rate shown.
    /// </summary>
    public bool ShowLanesLengthTotal
    {
      get { return this.m_ShowLengthTotalLanes; }
      set
      {
        if (value != this.m_ShowLengthTotalLanes)
        {
          this.m_ShowLengthTotalLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowLanesLabels
    {
      get { return this.m_ShowLabelsLanes; }
      set
      {
        if (value != this.m_ShowLabelsLanes)
        {
          this.m_ShowLabelsLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowLanesLengthNet
    {
      get { return this.m_ShowLengthNetLanes; }
      set
      {
        if (value != this.m_ShowLengthNetLanes)
        {
          this.m_ShowLengthNetLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowLanesDefects
    {
      get { return this.m_ShowDefectsLanes; }
      set
      {
        if (value != this.m_ShowDefectsLanes)
        {
          this.m_ShowDefectsLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }

    public bool ShowLanesDefectRate
    {
      get { return this.m_ShowDefectRateLanes; }
      set
      {
        if (value != this.m_ShowDefectRateLanes)
        {
          this.m_ShowDefectRateLanes = value;
          this.NotifyPropertyChange();
        }
      }
    }

    #region ISlitterNetCounterSettings ...
    /// <summary>
    /// Copies all 24 properties through their setters, so each differing value raises its own
    /// notification in the order listed. Listeners may therefore see mixed states, for example a
    /// new CountMode with the old limits until the following lines run. The argument must be
    /// non-null; QLinkNetCounterSettings filters out null before calling.
    /// </summary>
    public void AssignFrom(ISlitterNetCounterSettings other)
    {
      this.CountMode = other.CountMode;
      this.GoodLimitAbsolute = other.GoodLimitAbsolute;
      this.GoodLimitRelative = other.GoodLimitRelative;
      this.WasteLimitAbsolute = other.WasteLimitAbsolute;
      this.WasteLimitRelative = other.WasteLimitRelative;
      this.ShowOrderDefectRate = other.ShowOrderDefectRate;
      this.ShowOrderLabels = other.ShowOrderLabels;
      this.ShowLengthDoctorOrder = other.ShowLengthDoctorOrder;
      this.ShowLengthNetOKOrder = other.ShowLengthNetOKOrder;
      this.ShowOrderLengthNet = other.ShowOrderLengthNet;
      this.ShowOrderLengthTotal = other.ShowOrderLengthTotal;
      this.ShowLengthWasteOrder = other.ShowLengthWasteOrder;
      this.ShowOrderRepeats = other.ShowOrderRepeats;

      // Roll and lane flags follow the order flags; the assignment order affects only the sequence
      // of notifications.
      this.ShowRollDefectRate = other.ShowRollDefectRate;
      this.ShowRollDefects = other.ShowRollDefects;
      this.ShowRollLabels = other.ShowRollLabels;
      this.ShowRollLengthNet = other.ShowRollLengthNet;
      this.ShowRollLengthTotal = other.ShowRollLengthTotal;
      this.ShowRollRepeats = other.ShowRollRepeats;

      this.ShowLanesDefectRate = other.ShowLanesDefectRate;
      this.ShowLanesDefects = other.ShowLanesDefects;
      this.ShowLanesLabels = other.ShowLanesLabels;
      this.ShowLanesLengthNet = other.ShowLanesLengthNet;
      this.ShowLanesLengthTotal = other.ShowLanesLengthTotal;
    }
    #endregion
  }
}
