/*
 * Reflection helpers for settings whose properties are split by attribute between system and user
 * storage. IsSplitable and AssignUser share one scan, which yields the public instance properties
 * marked StoreAsUser.
 */
using System.Linq;
using JalbeNix.Serialization.Xml;
using TubeContracts.Configuration;
using TubeContracts.IO;
namespace JalbeNix.ServiceRegistry
{
  using System;
  using  System.Collections.Generic;
  using System.Reflection;

  public static class SplittableSettingsExtensions
  {
      /// <summary>
      /// True only when the type itself is marked StoreIn.System and has at least one StoreAsUser
      /// property; an unmarked type is never splitable.
      /// </summary>
      public static bool IsSplitable(this ISettings settings)
      {
          var type = settings.GetType();
          // With inherit set to false, an attribute on a base class is not seen, so each settings
          // class must carry its own.
          var tagObj = type.GetCustomAttributes(typeof(StoreInAttribute), false);

          // Only the first StoreIn attribute is checked; any value other than System makes the
          // type not splittable.
          if (tagObj.Length != 0 && tagObj[0] is StoreInAttribute tag && tag.StoreIn == StoreIn.System)
              return GetStoreAsUserProps(type).Any();

          return false;
      }

      public static void  AssignUser<T>(this T me, T other) where T : ISettings
      {
          // Properties come from the runtime type of me, so other must be non-null and of that
          // type or derived from it, or GetValue throws.
          var userProps = GetStoreAsUserProps(me.GetType());

          foreach (var userProp in userProps)
          {
              // Skips read-only and write-only properties instead of letting the call throw.
              if (!userProp.CanWrite || !userProp.CanRead)
                  continue;

              var otherValue = userProp.GetValue(other);
              // Values are assigned as they are, so reference-type properties end up shared by
              // both objects.
              userProp.SetValue(me,otherValue);
          }

      }

      private static IEnumerable<PropertyInfo>  GetStoreAsUserProps(Type type)
      {
          var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

          foreach (var propertyInfo in props)
          {
              if (propertyInfo.GetCustomAttributes(typeof(StoreAsUserAttribute), false).Length == 0)
                  continue;

              yield return propertyInfo;
          }
      }
      private static IEnumerable<PropertyInfo> GetStoreAsSystemProps(Type type)
      {
          var props = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

          foreach (var propertyInfo in props)
          {
              if (propertyInfo.GetCustomAttributes(typeof(StoreAsUserAttribute), false).Length != 0)
                  continue;

              yield return propertyInfo;
          }
      }
  }
}
