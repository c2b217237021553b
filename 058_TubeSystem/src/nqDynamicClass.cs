/*
 * Emits types at runtime and compiles property-copy delegates. nqClassExtender creates a public
 * subclass of a given base type in a fresh dynamic assembly. TypeBuilderHelper gives that subclass
 * constructors that forward to the base ones, and AddProperty adds properties backed by private
 * fields through emitted IL. Separately, dotted member paths, optionally with type-cast prefixes,
 * become expression trees bound to concrete instances. A set of target = source assignments is
 * then compiled into one Action. Properties must be added to the returned builder before the type
 * is created from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Linq;
using System.Threading;
using System.Reflection.Emit;

namespace TubeSystem
{
    public static class nqClassExtender
    {
        /// <summary>
        /// Each call defines a new run-only dynamic assembly and module named fluentAssemblyName,
        /// then a public type deriving from baseType. The returned builder is not yet created, so
        /// members such as AddProperty's can still be added.
        /// </summary>
        public static TypeBuilder CreateTypeBilder(string typeName, Type baseType, string fluentAssemblyName)
        {
            AppDomain assemblyDomain = Thread.GetDomain();
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = fluentAssemblyName;
            ModuleBuilder moduleBuilder = assemblyDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run).DefineDynamicModule(assemblyName.Name);
            TypeBuilder myTypeBuilder = moduleBuilder.DefineType(typeName, TypeAttributes.Public);
            myTypeBuilder.SetParent(baseType);
            myTypeBuilder.CreatePassThroughConstructors(baseType);
            return myTypeBuilder;
        }

        public static void AddProperty(TypeBuilder myTypeBuilder, string propertyName, Type propertyType)
        {
            // The backing field name is an underscore plus the lowercased property name, so two
            // property names differing only in case would produce the same field name.
            FieldBuilder fieldBuilder = myTypeBuilder.DefineField("_" + propertyName.ToLower(), propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = myTypeBuilder.DefineProperty(
                    propertyName, PropertyAttributes.HasDefault, propertyType, null);

            // In the access bits, Family (4) OR FamANDAssem (2) gives 6, the value of Public, so
            // both accessors are public; SpecialName marks them as property accessors.
            MethodAttributes getSetAttr = MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.HideBySig |
                                  MethodAttributes.SpecialName;


            MethodBuilder getPropMthdBldr = myTypeBuilder.DefineMethod("get_" + propertyName, getSetAttr, propertyType, Type.EmptyTypes);
            ILGenerator getter = getPropMthdBldr.GetILGenerator();
            // Getter IL pushes this, loads the backing field and returns it.
            getter.Emit(OpCodes.Ldarg_0);
            getter.Emit(OpCodes.Ldfld, fieldBuilder);
            getter.Emit(OpCodes.Ret);

            MethodBuilder setMethodBuilder = myTypeBuilder.DefineMethod("set_" + propertyName, getSetAttr, null, new Type[] { propertyType });

            ILGenerator setter = setMethodBuilder.GetILGenerator();
            // Setter IL pushes this and the value argument, then stores the value into the backing
            // field.
            setter.Emit(OpCodes.Ldarg_0);
            setter.Emit(OpCodes.Ldarg_1);
            setter.Emit(OpCodes.Stfld, fieldBuilder);
            setter.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setMethodBuilder);
        }

        /// <summary>
        /// Builds a member-access chain on a constant holding the given instance, so the expression
        /// always refers to that object. Path segments split on '.', and each may carry a
        /// "(TypeKey)" prefix. For example, "Properties.(Mode)Value" yields
        /// instance.Properties.Value followed by a TypeAs to typeMap["Mode"].
        /// </summary>
        public static Expression CreatePropertyOrFieldExpression(dynamic newInstance, string propertyName, Dictionary<string,Type> typeMap = null)
        {
            var exp = Expression.Constant(newInstance);
            var propOrField = (Expression)exp;
            foreach (var propName in propertyName.Split('.'))
            {
                var prop = propName;
                string castType = null;
                var castParts = propName.Split('(');
                // A segment is treated as a cast only when it splits into exactly two parts on '('
                // and again on ')'; otherwise the whole segment is used as the member name.
                if (castParts.Length == 2)
                {
                    var nameParts = castParts[1].Split(')');
                    if (nameParts.Length == 2)
                    {
                        castType = nameParts[0];
                        prop = nameParts[1];
                    }
                }
                propOrField = Expression.PropertyOrField(propOrField, prop);
                // Cast prefixes are ignored when no typeMap is passed; with a map, a missing key
                // throws KeyNotFoundException.
                if (castType != null && typeMap != null)
                {
                    // Needed for protobuf generated enums
                    Type t = typeMap[castType];
                    propOrField = Expression.TypeAs(propOrField, t); // call TypeAs before. Using Expression.Cast does not work
                }
            }
            return propOrField;
        }

        /// <summary>Creates an action which copies all values from a source object to a target object.</summary>
        /// <param name="sourceObject">Source object</param>
        /// <param name="targetObject">Target object</param>
        /// <param name="sourceToTarget">Source=>Target object enumerator.</param>
        public static Action PropertyCopier(dynamic sourceObject, dynamic targetObject, Dictionary<string,string> sourceToTarget, Dictionary<string, Type> optionalTypeMap)
        {
            // Like: new MyObject { Name1 = myStringValue, Name2 = myIntValue,.... };
            // e.g.: PropertyCopier(mp1.Properties,mp2.Properties,new Dictionary<string,string>{{"Properties.Name",mp2.Properties.Name}, {"Intensity","Properties.Intensity"}}

            var memberBindings = new Collection<Expression>();

            // The dictionary key is the source path and the value is the target path. Each pair
            // becomes one assignment, and the assignments run in enumeration order inside one
            // block. Both instances are captured as constants, so every invocation copies between
            // these same two objects, reading current values at call time.
            foreach (var binding in sourceToTarget)
            {
                //dynamic binding implicit binding.TargetMember = sourceObject.binding.SourceMember

                Expression targetPropertyPath = CreatePropertyOrFieldExpression(targetObject, binding.Value, optionalTypeMap);
                Expression sourcePropertyPath = CreatePropertyOrFieldExpression(sourceObject, binding.Key, optionalTypeMap);

                // Expression.Assign needs a writable target and a source type assignable to it;
                // otherwise building the expression throws.
                Expression assign = Expression.Assign(targetPropertyPath, sourcePropertyPath);
              
                memberBindings.Add(assign);
            }

            // Returns { return targetObject.TargetMember = sourceObject.SourceMember; }
            return Expression.Lambda<Action>(Expression.Block(memberBindings)).Compile();
        }

    }

    public static class TypeBuilderHelper
    {
        /// <summary>
        /// Adapted from http://stackoverflow.com/questions/6827002/dynamic-inheritance-in-c-sharp
        /// </summary>
        /// <param name="builder">TypeBuilder to create the constructors for</param>
        /// <param name="baseType">Use these constructors as templates</param>
        public static void CreatePassThroughConstructors(this TypeBuilder builder, Type baseType)
        {
            // GetConstructors returns only public instance constructors, and each one without a
            // params array gets a matching public constructor on the new type.
            foreach (var constructor in baseType.GetConstructors())
            {
                var baseParams = constructor.GetParameters();
                // Don't attempt to generate constructors from argument lists with a params array
                // e.g. public YourConstructor(int id, params Foo[] foos)
                // Types resolved at runtime look weird when reflected on using GetParameters 
                if (baseParams.Length <= 0 || !baseParams.Last().IsDefined(typeof(ParamArrayAttribute), false))
                {
                    var paramTypes = baseParams.Select(p => p.ParameterType).ToArray();
                    var reqCustomModifiers = baseParams.Select(
                        p => p.GetRequiredCustomModifiers()
                    ).ToArray();
                    var optCustomModifiers = baseParams.Select(
                        p => p.GetOptionalCustomModifiers()
                    ).ToArray();

                    // Required and optional custom modifiers are copied so that the new signature
                    // matches the base one exactly.
                    var ctorBuilder = builder.DefineConstructor(
                        MethodAttributes.Public, constructor.CallingConvention, paramTypes, reqCustomModifiers, optCustomModifiers);

                    for (int i = 0; i < baseParams.Length; i++)
                    {
                        var baseParam = baseParams[i];
                        // Parameter positions start at 1 because position 0 denotes the return
                        // value.
                        var paramBuilder = ctorBuilder.DefineParameter(
                            i + 1, baseParam.Attributes, baseParam.Name);

                        // A default value is copied only when the base parameter declares one.
                        if ((baseParam.Attributes & ParameterAttributes.HasDefault) != 0)
                            paramBuilder.SetConstant(baseParam.RawDefaultValue);

                        foreach (var attributeBuilder in BuildCustomAttributes(
                            baseParam.GetCustomAttributesData()))
                        {
                            paramBuilder.SetCustomAttribute(attributeBuilder);
                        }

                    }

                    foreach (var attributeBuilder in BuildCustomAttributes(
                        constructor.GetCustomAttributesData()))
                    {
                        ctorBuilder.SetCustomAttribute(attributeBuilder);
                    }

                    var generator = ctorBuilder.GetILGenerator();
                    generator.Emit(OpCodes.Nop);

                    // Load `this` and call base constructor with arguments
                    generator.Emit(OpCodes.Ldarg_0);
                    // Arguments 1 to n are loaded in order after this (argument 0), then the base
                    // constructor is called with them, so the new constructor only forwards its
                    // arguments.
                    for (int i = 1; i <= baseParams.Length; i++)
                        generator.Emit(OpCodes.Ldarg, (short)i);

                    generator.Emit(OpCodes.Call, constructor);
                    generator.Emit(OpCodes.Ret);
                }
            }
        }

        /// <summary>
        /// Rebuilds each attribute's metadata as a CustomAttributeBuilder. Named arguments are
        /// split into property arrays and field arrays. Each member array is filtered the same way
        /// as its value array, so names and values stay aligned by index.
        /// </summary>
        private static CustomAttributeBuilder[] BuildCustomAttributes(
            IEnumerable<CustomAttributeData> customAttributes)
        {
            return customAttributes.Select(attribute => new CustomAttributeBuilder(
                    attribute.Constructor,
                    attribute.ConstructorArguments.Select(a => a.Value).ToArray(),
                    attribute.NamedArguments.Select(a => a.MemberInfo).OfType<PropertyInfo>()
                        .ToArray(),
                    attribute.NamedArguments.Where(a => a.MemberInfo is PropertyInfo)
                        .Select(a => a.TypedValue.Value).ToArray(),
                    attribute.NamedArguments.Select(a => a.MemberInfo).OfType<FieldInfo>()
                        .ToArray(),
                    attribute.NamedArguments.Where(a => a.MemberInfo is FieldInfo)
                        .Select(a => a.TypedValue.Value).ToArray()))
                .ToArray();
        }
    }
}
