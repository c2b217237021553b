/*
 * Holds the roll identification a user entered, either a barcode or an order, article and roll
 * number. Two inputs are compared according to the QLink roll info input mode, read from the
 * settings registry when the instance is created.
 */
using System;
using System.Xml.Serialization;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.QLink;

namespace TubeSystem.Workflow
{
  public class RollInfoInput :  IRollInfoInput, IEquatable<IRollInfoInput>
  {
    public string OrderID { get; private set; } = string.Empty;
    public string ArticleID { get; private set; } = string.Empty;
    public string RollNumber { get; private set; } = string.Empty;
    public string Barcode { get; private set; } = string.Empty;

    [XmlIgnore]
    public bool AllowChanges { get; private set; } = true;
    /// <summary>
    /// Read once per instance. It is null when the QLink entry is missing or of another type; then
    /// no two inputs are equal and hashing falls back to object identity.
    /// </summary>
    private IQLinkSettings? m_QLinkSettings = ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;

    public static RollInfoInput CreateEmpty()
    {
      return new RollInfoInput(true, string.Empty);
    }

    /// <summary>
    /// Used by XmlSerializer. AllowChanges is ignored by XML serialization, so deserialized
    /// instances keep true.
    /// </summary>
    [Obsolete("only for deserialization")]
    public RollInfoInput()
    { }

    public RollInfoInput(bool allowChanges, string barcode)
    {
      AllowChanges = allowChanges;
      Barcode = barcode;
    }

    public RollInfoInput(bool allowChanges, string orderID, string articleID, string rollNumber)
    {
      AllowChanges = allowChanges;
      OrderID = orderID;
      ArticleID = articleID;
      RollNumber = rollNumber;
    }

    public RollInfoInput(string orderID, string articleID, string rollID, string barcode)
      : this(true, orderID, articleID, rollID)
    {
      Barcode = barcode;
    }

    #region IEquatable<IRollInfoInput> Members

    public bool Equals(IRollInfoInput? other)
    {
      // Barcode mode compares only Barcode, and Text mode compares OrderID, ArticleID and
      // RollNumber. None, missing settings and any other mode give false.
      if (other == null || m_QLinkSettings?.RollInfoInputMode == QLinkExpressionInputMode.None)
        return false;

      if (m_QLinkSettings?.RollInfoInputMode == QLinkExpressionInputMode.Barcode)
        return Barcode == other.Barcode;

      if (m_QLinkSettings?.RollInfoInputMode == QLinkExpressionInputMode.Text)
        return OrderID == other.OrderID &&
          ArticleID == other.ArticleID &&
          RollNumber == other.RollNumber;

      return false;
    }

    public override bool Equals(object? obj)
    {
      var rollInfo = obj as IRollInfoInput;
      if (rollInfo != null)
        return Equals(rollInfo);

      // Objects that are not IRollInfoInput fall back to reference equality.
      return base.Equals(obj);
    }

    #endregion

    public override int GetHashCode()
    {
      int hash = 13;

      if (m_QLinkSettings?.RollInfoInputMode == QLinkExpressionInputMode.Barcode)
        return (hash * 7) + Barcode.GetHashCode();

      // Hashing only RollNumber in Text mode agrees with Equals, because equal inputs share
      // RollNumber. The result is 13 * 7 = 91 plus that hash.
      if (m_QLinkSettings?.RollInfoInputMode == QLinkExpressionInputMode.Text)
        return (hash * 7) + RollNumber.GetHashCode();

      return base.GetHashCode();
    }
  }
}
