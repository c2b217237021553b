using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace JalbeNix.Serialization.Xml
{
	/// <summary>
	/// Writes an object graph as an XML document. The root element carries the document version,
	/// the version of the object's assembly and the software version; every value element carries
	/// the stored type name ("Ns.Type", "Ns.List`1[[Ns.Item]]", "Ns.Type[]"), so that
	/// CustomXmlDeserializer can map renamed types. Simple values are the element text, list
	/// and array entries are "Item" elements, dictionary entries "Item" elements with "Key" and
	/// "Value" (then the dictionary's own members), other objects one element per member. Null
	/// members are not written.
	/// </summary>
	public static class CustomXmlSerializer
	{
		internal const string TypeAttribute = "type";
		internal const string DocumentVersionAttribute = "DocumentVersion";
		internal const string TypeAssemblyVersionAttribute = "TypeAssemblyVersion";
		internal const string SoftwareVersionAttribute = "SoftwareVersion";
		internal const string ItemElement = "Item";
		internal const string KeyElement = "Key";
		internal const string ValueElement = "Value";

		/// <summary>
		/// memberOptions filters the members of the root object only: MemberStoreAsUser keeps the
		/// [StoreAsUser] members, MemberStoreAsSystem all the others, DontCare all of them.
		/// </summary>
		public static XmlDocument Serialize(object obj, int version, string rootName, MemberSerializationOptions memberOptions)
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			XmlElement root = doc.CreateElement(rootName);
			doc.AppendChild(root);
			root.SetAttribute(DocumentVersionAttribute, version.ToString(CultureInfo.InvariantCulture));
			root.SetAttribute(TypeAssemblyVersionAttribute, obj.GetType().Assembly.GetName().Version.ToString());
			root.SetAttribute(SoftwareVersionAttribute, (Assembly.GetEntryAssembly() ?? obj.GetType().Assembly).GetName().Version.ToString());
			WriteValue(root, obj, memberOptions);
			return doc;
		}

		/// <summary>
		/// Overwrites the file through CustomXmlFile.CreatePlainFile with the given options.
		/// </summary>
		public static void WriteToFile(this XmlDocument doc, string path, FileOptions options)
		{
			using (FileStream fs = CustomXmlFile.CreatePlainFile(path, options))
			using (XmlWriter writer = XmlWriter.Create(fs, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
			{
				doc.Save(writer);
			}
		}

		public static void SerializeToFile(object obj, string path, int version, string rootName, FileOptions options, MemberSerializationOptions memberOptions = MemberSerializationOptions.DontCare)
		{
			WriteToFile(Serialize(obj, version, rootName, memberOptions), path, options);
		}

		/// <summary>
		/// The text a simple value (primitive, string, enum, DateTime, Version or a type whose
		/// TypeConverter converts to and from string) is stored as; null for any other type or a
		/// null value.
		/// </summary>
		public static string GetSimpleObjectAsString(Type type, object value)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null || !IsSimpleType(type))
			{
				return null;
			}
			if (type.IsEnum)
			{
				return value.ToString();
			}
			if (value is DateTime)
			{
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			if (value is double)
			{
				return ((double)value).ToString("R", CultureInfo.InvariantCulture);
			}
			if (value is float)
			{
				return ((float)value).ToString("R", CultureInfo.InvariantCulture);
			}
			if (Type.GetTypeCode(type) != TypeCode.Object)
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			if (value is Version)
			{
				return value.ToString();
			}
			return TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
		}

		internal static bool IsSimpleType(Type type)
		{
			if (type.IsEnum || Type.GetTypeCode(type) != TypeCode.Object || type == typeof(Version))
			{
				return true;
			}
			if (typeof(IEnumerable).IsAssignableFrom(type))
			{
				return false;
			}
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			return converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string));
		}

		/// <summary>
		/// Full name without assembly parts: generic arguments in double brackets, arrays with [].
		/// </summary>
		internal static string GetTypeName(Type type)
		{
			if (type.IsArray)
			{
				return GetTypeName(type.GetElementType()) + "[]";
			}
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				return type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", type.GetGenericArguments().Select(a => "[" + GetTypeName(a) + "]")) + "]";
			}
			return type.FullName;
		}

		/// <summary>
		/// Fields and properties stored for a type, base class members first: public fields that
		/// are not read-only, and public properties with a public or internal setter, unless marked
		/// [XmlIgnore]; [XmlSerializeNonPublic] adds non-public fields and properties with any
		/// setter.
		/// </summary>
		internal static List<MemberInfo> GetSerializableMembers(Type type)
		{
			List<List<MemberInfo>> levels = new List<List<MemberInfo>>();
			HashSet<string> names = new HashSet<string>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				List<MemberInfo> level = new List<MemberInfo>();
				foreach (MemberInfo member in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((member is FieldInfo || member is PropertyInfo) && IsSerializable(member) && names.Add(member.Name))
					{
						level.Add(member);
					}
				}
				levels.Insert(0, level);
			}
			return levels.SelectMany(l => l).ToList();
		}

		static bool IsSerializable(MemberInfo member)
		{
			if (member.IsDefined(typeof(XmlIgnoreAttribute), true))
			{
				return false;
			}
			bool nonPublic = member.IsDefined(typeof(XmlSerializeNonPublicAttribute), true);
			FieldInfo field = member as FieldInfo;
			if (field != null)
			{
				return !field.IsInitOnly && !field.IsLiteral && (field.IsPublic || nonPublic) && !typeof(Delegate).IsAssignableFrom(field.FieldType);
			}
			PropertyInfo property = (PropertyInfo)member;
			MethodInfo getter = property.GetGetMethod(true);
			MethodInfo setter = property.GetSetMethod(true);
			if (getter == null || setter == null || property.GetIndexParameters().Length != 0)
			{
				return false;
			}
			return nonPublic || (getter.IsPublic && (setter.IsPublic || setter.IsAssembly || setter.IsFamilyOrAssembly));
		}

		internal static Type GetMemberType(MemberInfo member)
		{
			FieldInfo field = member as FieldInfo;
			return field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
		}

		internal static object GetMemberValue(MemberInfo member, object obj)
		{
			FieldInfo field = member as FieldInfo;
			return field != null ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);
		}

		static void WriteValue(XmlElement element, object value, MemberSerializationOptions memberOptions)
		{
			Type type = value.GetType();
			element.SetAttribute(TypeAttribute, GetTypeName(type));

			string simple = GetSimpleObjectAsString(type, value);
			if (simple != null)
			{
				element.InnerText = simple;
				return;
			}

			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				foreach (DictionaryEntry entry in dictionary)
				{
					XmlElement item = AppendElement(element, ItemElement);
					WriteValue(AppendElement(item, KeyElement), entry.Key, MemberSerializationOptions.DontCare);
					if (entry.Value != null)
					{
						WriteValue(AppendElement(item, ValueElement), entry.Value, MemberSerializationOptions.DontCare);
					}
				}
			}

			IList list = value as IList;
			if (list != null)
			{
				foreach (object o in list)
				{
					// A null entry is an Item element without a type.
					XmlElement item = AppendElement(element, ItemElement);
					if (o != null)
					{
						WriteValue(item, o, MemberSerializationOptions.DontCare);
					}
				}
				return;
			}

			foreach (MemberInfo member in GetSerializableMembers(type))
			{
				if (memberOptions != MemberSerializationOptions.DontCare
					&& member.IsDefined(typeof(StoreAsUserAttribute), true) != (memberOptions == MemberSerializationOptions.MemberStoreAsUser))
				{
					continue;
				}
				object memberValue = GetMemberValue(member, value);
				if (memberValue != null)
				{
					WriteValue(AppendElement(element, member.Name), memberValue, MemberSerializationOptions.DontCare);
				}
			}
		}

		static XmlElement AppendElement(XmlElement parent, string name)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(element);
			return element;
		}
	}
}
