using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace JalbeNix.Serialization.Xml
{
	/// <summary>
	/// Reads documents written by CustomXmlSerializer. A stored type name is looked up in typeMap
	/// (while it is set), then in the AddTypeMapping registrations, then among the loaded
	/// assemblies; an element without a type, or with a type no longer found, is read as the
	/// member's declared type (or its mapping). Members missing in the type are skipped.
	/// </summary>
	public static class CustomXmlDeserializer
	{
		/// <summary>
		/// Stored type name to type, used by settings updates while they run; null otherwise.
		/// </summary>
		public static Dictionary<string, Type> typeMap;

		static readonly Dictionary<string, Type> s_TypeMappings = new Dictionary<string, Type>();
		static readonly Dictionary<string, Type> s_FoundTypes = new Dictionary<string, Type>();
		static readonly object s_Lock = new object();

		private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Values stored as (or declared as) storedType are built as T; used for interfaces.
		/// </summary>
		public static void AddTypeMapping<T>(Type storedType)
		{
			AddTypeMapping<T>(CustomXmlSerializer.GetTypeName(storedType));
		}

		/// <summary>
		/// Values stored under the type name storedTypeName are built as T. The first mapping of a
		/// name stays in force.
		/// </summary>
		public static void AddTypeMapping<T>(string storedTypeName)
		{
			lock (s_Lock)
			{
				if (!s_TypeMappings.ContainsKey(storedTypeName))
				{
					s_TypeMappings.Add(storedTypeName, typeof(T));
				}
			}
		}

		public static T DeserializeTypeFile<T>(string fileName)
		{
			return Deserialize<T>(fileName, null, Path.GetDirectoryName(fileName));
		}

		/// <summary>
		/// fileName is combined with directory; a document whose version is above version throws a
		/// CustomXmlException. Members marked [nqUpdateMode(file)] are read from that file in
		/// directory when it exists.
		/// </summary>
		public static T DeserializeTypeFile<T>(string fileName, int version, string directory)
		{
			return Deserialize<T>(Path.Combine(directory, fileName), version, directory);
		}

		/// <summary>
		/// ObjectVersion.Zero when the document carries no version.
		/// </summary>
		public static ObjectVersion GetObjectVersion(string directory, string fileName)
		{
			string documentVersion, assemblyVersion;
			ReadRootAttributes(Path.Combine(directory, fileName), CustomXmlSerializer.TypeAssemblyVersionAttribute, out documentVersion, out assemblyVersion);
			if (string.IsNullOrEmpty(documentVersion) || string.IsNullOrEmpty(assemblyVersion))
			{
				return ObjectVersion.Zero;
			}
			return new ObjectVersion(int.Parse(documentVersion, CultureInfo.InvariantCulture), new Version(assemblyVersion));
		}

		/// <summary>
		/// The document version with the version of the software that wrote the file.
		/// </summary>
		public static ObjectVersion GetSoftwareVersion(string directory, string fileName)
		{
			string documentVersion, softwareVersion;
			ReadRootAttributes(Path.Combine(directory, fileName), CustomXmlSerializer.SoftwareVersionAttribute, out documentVersion, out softwareVersion);
			if (string.IsNullOrEmpty(softwareVersion))
			{
				throw new CustomXmlException("No software version in " + Path.Combine(directory, fileName));
			}
			return new ObjectVersion(string.IsNullOrEmpty(documentVersion) ? 0 : int.Parse(documentVersion, CultureInfo.InvariantCulture), new Version(softwareVersion));
		}

		static void ReadRootAttributes(string path, string versionAttribute, out string documentVersion, out string version)
		{
			using (XmlReader reader = XmlReader.Create(path))
			{
				reader.MoveToContent();
				documentVersion = reader.GetAttribute(CustomXmlSerializer.DocumentVersionAttribute);
				version = reader.GetAttribute(versionAttribute);
			}
		}

		static T Deserialize<T>(string path, int? version, string directory)
		{
			XmlElement root = LoadDocument(path).DocumentElement;
			if (version.HasValue)
			{
				string documentVersion = root.GetAttribute(CustomXmlSerializer.DocumentVersionAttribute);
				if (documentVersion.Length != 0 && int.Parse(documentVersion, CultureInfo.InvariantCulture) > version.Value)
				{
					throw new CustomXmlException(string.Format("{0} has document version {1}, newer than version {2} read here", path, documentVersion, version.Value));
				}
			}
			return (T)ReadValue(root, typeof(T), null, directory);
		}

		static XmlDocument LoadDocument(string path)
		{
			XmlDocument doc = new XmlDocument();
			// keeps whitespace-only string values
			doc.PreserveWhitespace = true;
			doc.Load(path);
			return doc;
		}

		/// <summary>
		/// existing is the member's current value under nqUpdateMethod.Preserve: an object of the
		/// stored type is filled in place and collections are merged; otherwise a new instance is
		/// built and collections hold only the stored entries.
		/// </summary>
		static object ReadValue(XmlElement element, Type declaredType, object existing, string directory)
		{
			string typeName = element.GetAttribute(CustomXmlSerializer.TypeAttribute);
			if (typeName.Length == 0 && !element.HasChildNodes)
			{
				return null;
			}

			Type type = typeName.Length != 0 ? ResolveType(typeName) : null;
			// Mappings also apply inside generic arguments (List<IX> -> List<X>); a result the member
			// can't hold is read as the declared type.
			if (type != null && declaredType != null && !declaredType.IsAssignableFrom(type))
			{
				type = declaredType;
			}
			if (type == null)
			{
				if (typeName.Length != 0)
				{
					log.Warn("Stored type {0} not found, reading it as {1}", typeName, declaredType);
				}
				type = LookupMapping(CustomXmlSerializer.GetTypeName(declaredType)) ?? declaredType;
			}
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsInterface || type.IsAbstract || type == typeof(object))
			{
				throw new CustomXmlException(string.Format("No type mapping for {0} in element {1}", type.FullName, element.Name));
			}

			if (CustomXmlSerializer.IsSimpleType(type))
			{
				return GetSimpleObjectFromString(type, element.InnerText);
			}

			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				List<XmlElement> items = ChildElements(element).ToList();
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					array.SetValue(ReadValue(items[i], elementType, null, directory), i);
				}
				return array;
			}

			bool merge = existing != null && existing.GetType() == type;
			object obj = merge ? existing : CreateInstance(type);

			ICustomDeserializable customDeserializable = obj as ICustomDeserializable;
			if (customDeserializable != null)
			{
				customDeserializable.IsDeserializing = true;
			}

			IDictionary dictionary = obj as IDictionary;
			IList list = obj as IList;
			if (dictionary != null)
			{
				Type[] arguments = GetGenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
				if (!merge)
				{
					dictionary.Clear();
				}
				foreach (XmlElement item in ChildElements(element).Where(e => e.Name == CustomXmlSerializer.ItemElement))
				{
					XmlElement key = item[CustomXmlSerializer.KeyElement];
					XmlElement value = item[CustomXmlSerializer.ValueElement];
					dictionary[ReadValue(key, arguments[0], null, directory)] = value == null ? null : ReadValue(value, arguments[1], null, directory);
				}
				ReadMembers(element, obj, directory);
			}
			else if (list != null)
			{
				Type elementType = (GetGenericArguments(type, typeof(IList<>)) ?? new[] { typeof(object) })[0];
				if (!merge)
				{
					list.Clear();
				}
				foreach (XmlElement item in ChildElements(element))
				{
					object value = ReadValue(item, elementType, null, directory);
					if (!merge || !list.Contains(value))
					{
						list.Add(value);
					}
				}
			}
			else
			{
				ReadMembers(element, obj, directory);
			}

			if (customDeserializable != null)
			{
				customDeserializable.IsDeserializing = false;
			}
			return obj;
		}

		static void ReadMembers(XmlElement element, object obj, string directory)
		{
			foreach (MemberInfo member in CustomXmlSerializer.GetSerializableMembers(obj.GetType()))
			{
				nqUpdateModeAttribute updateMode = (nqUpdateModeAttribute)Attribute.GetCustomAttribute(member, typeof(nqUpdateModeAttribute), true);
				nqUpdateMethod updateMethod = updateMode != null ? updateMode.UpdateMethod : nqUpdateMethod.None;
				if (updateMethod == nqUpdateMethod.Skip)
				{
					continue;
				}

				Type memberType = CustomXmlSerializer.GetMemberType(member);
				XmlElement child = element[member.Name];
				if (updateMethod == nqUpdateMethod.FromFile && directory != null && File.Exists(Path.Combine(directory, updateMode.FromFile)))
				{
					child = LoadDocument(Path.Combine(directory, updateMode.FromFile)).DocumentElement;
				}
				if (child == null)
				{
					continue;
				}

				object current = updateMethod == nqUpdateMethod.Preserve ? CustomXmlSerializer.GetMemberValue(member, obj) : null;
				object value = ReadValue(child, memberType, current, directory);
				if (current == null || !ReferenceEquals(current, value))
				{
					SetMemberValue(member, obj, value);
				}
			}
		}

		static void SetMemberValue(MemberInfo member, object obj, object value)
		{
			FieldInfo field = member as FieldInfo;
			if (field != null)
			{
				field.SetValue(obj, value);
			}
			else
			{
				((PropertyInfo)member).GetSetMethod(true).Invoke(obj, new[] { value });
			}
		}

		static IEnumerable<XmlElement> ChildElements(XmlElement element)
		{
			return element.ChildNodes.OfType<XmlElement>();
		}

		static Type[] GetGenericArguments(Type type, Type genericInterface)
		{
			Type found = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface);
			return found != null ? found.GetGenericArguments() : null;
		}

		static object CreateInstance(Type type)
		{
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return constructor != null ? constructor.Invoke(null) : FormatterServices.GetUninitializedObject(type);
		}

		static object GetSimpleObjectFromString(Type type, string text)
		{
			try
			{
				if (type.IsEnum)
				{
					return Enum.Parse(type, text);
				}
				if (type == typeof(DateTime))
				{
					return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
				}
				if (Type.GetTypeCode(type) != TypeCode.Object)
				{
					return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
				}
				if (type == typeof(Version))
				{
					return new Version(text);
				}
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
			}
			catch (Exception ex)
			{
				throw new CustomTypeConversionException(string.Format("Cannot read '{0}' as {1}: {2}", text, type.FullName, ex.Message));
			}
		}

		static Type LookupMapping(string storedTypeName)
		{
			Type type;
			Dictionary<string, Type> map = typeMap;
			if (map != null && map.TryGetValue(storedTypeName, out type))
			{
				return type;
			}
			lock (s_Lock)
			{
				return s_TypeMappings.TryGetValue(storedTypeName, out type) ? type : null;
			}
		}

		/// <summary>
		/// null when the name resolves to no loaded type.
		/// </summary>
		static Type ResolveType(string name)
		{
			Type type = LookupMapping(name);
			if (type != null)
			{
				return type;
			}
			if (name.EndsWith("[]", StringComparison.Ordinal))
			{
				type = ResolveType(name.Substring(0, name.Length - 2));
				return type != null ? type.MakeArrayType() : null;
			}
			int open = name.IndexOf('[');
			if (open > 0)
			{
				Type definition = FindType(name.Substring(0, open));
				List<Type> arguments = SplitGenericArguments(name.Substring(open + 1, name.Length - open - 2)).Select(ResolveType).ToList();
				if (definition == null || arguments.Contains(null))
				{
					return null;
				}
				return definition.MakeGenericType(arguments.ToArray());
			}
			return FindType(name);
		}

		/// <summary>
		/// "[A],[B`1[[C]]]" gives "A" and "B`1[[C]]".
		/// </summary>
		static IEnumerable<string> SplitGenericArguments(string arguments)
		{
			int depth = 0, start = 0;
			for (int i = 0; i < arguments.Length; i++)
			{
				if (arguments[i] == '[')
				{
					if (depth++ == 0) start = i + 1;
				}
				else if (arguments[i] == ']')
				{
					if (--depth == 0) yield return arguments.Substring(start, i - start);
				}
			}
		}

		static Type FindType(string fullName)
		{
			lock (s_Lock)
			{
				Type type;
				if (s_FoundTypes.TryGetValue(fullName, out type))
				{
					return type;
				}
				type = Type.GetType(fullName);
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (type != null) break;
					type = assembly.GetType(fullName);
				}
				if (type != null)
				{
					s_FoundTypes.Add(fullName, type);
				}
				return type;
			}
		}
	}
}
