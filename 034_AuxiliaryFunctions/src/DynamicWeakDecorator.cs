/*
 * Exposes a model's public properties as dynamic members through reflection while holding the
 * model only through a weak reference and a WeakEventManager subscription, so the decorator does
 * not keep the model alive. The model's PropertyChanged notifications are re-raised with the
 * decorator as sender. Reads return the property value directly; writes go through CanChangeMember
 * and ConvertValue to match the property type. Once the model has been collected, every dynamic
 * get and set returns false, and GetModel returns null.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace AuxiliaryFunctions
{
  public class DynamicWeakDecorator : DynamicObject, INotifyPropertyChanged
  {

    /// <summary>
    /// The empty default handler lets PropertyChanged be raised without a null check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
    private WeakReference<ICanChange> m_Model;

    public DynamicWeakDecorator(ICanChange model)
    {
      m_Model = new WeakReference<ICanChange>(model);
      WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(model, nameof(model.PropertyChanged), OnModelChanged);
    }

    public void SetModel(ICanChange model)
    {
      // The old model is unsubscribed only if it is still alive; a collected model has nothing
      // left to remove.
      if (m_Model.TryGetTarget(out ICanChange target))
      {
        WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(target, nameof(model.PropertyChanged), OnModelChanged);
      }
      m_Model = new WeakReference<ICanChange>(model);
      WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(model, nameof(model.PropertyChanged), OnModelChanged);
    }

    public INotifyPropertyChanged GetModel()
    {
      if (m_Model.TryGetTarget(out var target))
      {
        return target;
      }
      return null;
    }

    #region property changed event 
    #region actual event raise

    protected virtual void OnModelChanged(object sender, PropertyChangedEventArgs e)
    {
      // The model's event args are passed on unchanged, so subscribers see the model's property
      // names.
      PropertyChanged(this, e);
    }
    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
    {
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
    #endregion

    #region dynamic handling 

    public override bool TryGetMember(GetMemberBinder binder, out object result)
    {
      if (m_Model.TryGetTarget(out var model))
      {
        // Looks up the property by exact name; properties marked Obsolete or without a getter are
        // treated as missing.
        PropertyInfo propInfo = model.GetType().GetProperty(binder.Name);
        if (propInfo != null && propInfo.GetCustomAttributes(typeof(ObsoleteAttribute), false).Length == 0 && propInfo.CanRead)
        {
          result = propInfo.GetValue(model);
          return true;
        }
      }
      result = null;
      return false;
    }

    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
      if (m_Model.TryGetTarget(out var model))
      {
        PropertyInfo propInfo = model.GetType().GetProperty(binder.Name);
        if (propInfo != null && propInfo.GetCustomAttributes(typeof(ObsoleteAttribute), false).Length == 0 && propInfo.CanWrite)
        {
          object val;
          // When the model refuses the change, the current value is written back, so the setter
          // still runs but the value stays the same; a property that cannot be read makes the set
          // fail instead.
          if (model.CanChangeMember(binder.Name))
          {
            val = ConvertValue(propInfo.PropertyType, value);
          }
          else if (propInfo.CanRead)
          {
            val = propInfo.GetValue(model);
          }
          else
          {
            // Returning false reports the member as not settable to the dynamic call site.
            return false;
          }
          propInfo.SetValue(model, val);
          return true;
        }
      }
      return false;
    }

    private object ConvertValue(Type objType, object value)
    {
      // Names and numeric text go through Enum.Parse. On failure, the value is converted to Int64;
      // a null value fails at ToString and then converts to 0, giving the enum member with value
      // 0.
      if (objType.IsEnum)
      {
        try
        {
          return Enum.Parse(objType, value.ToString());
        }
        catch
        {
          var val = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
          return Enum.ToObject(objType, val);
        }
      }
      switch (Type.GetTypeCode(objType))
      {
      case TypeCode.Boolean:
        return System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
      case TypeCode.Byte:
        return System.Convert.ToByte(value, CultureInfo.InvariantCulture);
      case TypeCode.Char:
        return System.Convert.ToChar(value, CultureInfo.InvariantCulture);
      // Any input becomes DBNull.Value.
      case TypeCode.DBNull:
        return DBNull.Value;
      case TypeCode.DateTime:
        // Accepts DateTime values, or text times with or without milliseconds; any other format
        // throws from the second parse.
        if (value is DateTime dateTime)
        {
          return dateTime;
        }
        try
        {
          return DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
        catch
        {
          return DateTime.ParseExact(value.ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
      case TypeCode.Decimal:
        return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
      case TypeCode.Double:
        return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
      case TypeCode.Int16:
        return System.Convert.ToInt16(value, CultureInfo.InvariantCulture);
      case TypeCode.Int32:
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
      case TypeCode.Int64:
        return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
      case TypeCode.SByte:
        return System.Convert.ToSByte(value, CultureInfo.InvariantCulture);
      case TypeCode.Single:
        return System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
      case TypeCode.UInt16:
        return System.Convert.ToUInt16(value, CultureInfo.InvariantCulture);
      case TypeCode.UInt32:
        return System.Convert.ToUInt32(value, CultureInfo.InvariantCulture);
      case TypeCode.UInt64:
        return System.Convert.ToUInt64(value, CultureInfo.InvariantCulture);
      // Types without a case, such as arbitrary objects, are passed to SetValue unconverted.
      default:
        return value;
      }
    }
    #endregion
  }
}
