/*
 * Turns sequences of values into one semicolon-separated string and parses such strings back into
 * typed values, always using the invariant culture. ToStringList formats each element through the
 * private ToString, and FromStringList splits the text and hands each piece to FromString. Both
 * sides share DATE_FORMAT, so a DateTime written with milliseconds parses back to the same value.
 * FromStringList is a lazy iterator, so parsing happens, and any parse exception is thrown, only
 * while the caller enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace AuxiliaryFunctions
{
  public static class ConvertibleStringArrayHelper
  {
    /// <summary>
    /// Written by ToString and required exactly by FromString, so both directions of a DateTime
    /// round trip must agree on this pattern.
    /// </summary>
    private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

    public static string ToStringList<T>(IEnumerable<T> objects)
    {
      return string.Join(";", objects.Select(o => ToString(o)));
    }

    /// <summary>
    /// A count of 0 yields one value per split piece; a larger count pads with default(T) and a
    /// smaller one truncates. For example, "1;2" with count 4 as int yields 1, 2, 0, 0, and a
    /// negative count yields nothing.
    /// </summary>
    public static IEnumerable<T> FromStringList<T>(string stringList, int count = 0) where T : IConvertible
    {
      // A null input gives no pieces, but an empty string splits into one empty piece, which
      // yields string.Empty for string and default for other types.
      var values = stringList?.Split(';') ?? Array.Empty<string>();

      if (count == 0)
      {
        count = values.Length;
      }

      for (int i = 0; i < count; i++)
      {
        if (i < values.Length)
        {
          yield return FromString<T>(values[i]);
        }
        else
        {
          yield return default(T);
        }
      }
    }

    private static string ToString(object obj)
    {
      if (obj is DateTime)
      {
        DateTime dt = (DateTime)obj;
        return dt.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
      }
      else if (obj is IConvertible)
      {
        return ((IConvertible)obj).ToString(CultureInfo.InvariantCulture);
      }
      return obj.ToString();
    }

    private static T FromString<T>(string value) where T : IConvertible
    {
      Type type = typeof(T);

      // Empty or whitespace pieces become string.Empty for strings, not null and not the original
      // whitespace, and default(T) for every other type.
      if (string.IsNullOrWhiteSpace(value))
      {
        return Type.GetTypeCode(type) == TypeCode.String
          ? (T)(object)string.Empty
          : default;
      }

      // Enum.Parse accepts member names and numeric text; if it throws, the text is read as a
      // 64-bit number, and text that is neither throws from that conversion.
      if (type.IsEnum)
      {
        try
        {
          return (T)Enum.Parse(type, value);
        }
        catch
        {
          long val = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
          return (T)Enum.ToObject(type, val);
        }
      }

      switch (Type.GetTypeCode(type))
      {
      case TypeCode.Boolean:
        return (T)(object)System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
      case TypeCode.Byte:
        return (T)(object)System.Convert.ToByte(value, CultureInfo.InvariantCulture);
      case TypeCode.Char:
        return (T)(object)System.Convert.ToChar(value, CultureInfo.InvariantCulture);
      case TypeCode.DateTime:
        return (T)(object)DateTime.ParseExact(value, DATE_FORMAT, CultureInfo.InvariantCulture);
      case TypeCode.Decimal:
        return (T)(object)System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
      case TypeCode.Double:
        return (T)(object)System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
      case TypeCode.Int16:
        return (T)(object)System.Convert.ToInt16(value, CultureInfo.InvariantCulture);
      case TypeCode.Int32:
        return (T)(object)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
      case TypeCode.Int64:
        return (T)(object)System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
      case TypeCode.SByte:
        return (T)(object)System.Convert.ToSByte(value, CultureInfo.InvariantCulture);
      case TypeCode.Single:
        return (T)(object)System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
      case TypeCode.String:
        return (T)(object)value;
      case TypeCode.UInt16:
        return (T)(object)System.Convert.ToUInt16(value, CultureInfo.InvariantCulture);
      case TypeCode.UInt32:
        return (T)(object)System.Convert.ToUInt32(value, CultureInfo.InvariantCulture);
      case TypeCode.UInt64:
        return (T)(object)System.Convert.ToUInt64(value, CultureInfo.InvariantCulture);
      // Type codes without a case, such as Object or DBNull, yield default(T) instead of throwing.
      default:
        return default;
      }
    }
  }
}
