/*
 * Compiles a `new T()` expression into a delegate once per type and hands back that cached
 * delegate on later calls. The Type overload boxes the new object. The generic overload keeps its
 * delegate in a static field of a nested generic class, so it needs no lookup.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace TubeStorage.Binary
{
    /// <summary>
    /// Creators that call a type's parameterless constructor through a compiled expression,
    /// built once per type.
    /// </summary>
    public static class FastObjectFactory
    {
        public delegate object CreateDynamicObject();
        public delegate T CreateGenericObject<T>();

        private static readonly ConcurrentDictionary<Type, CreateDynamicObject> s_Creators = new ConcurrentDictionary<Type, CreateDynamicObject>();

        public static CreateDynamicObject CreateObjectFactory(Type type)
        {
            // GetOrAdd may compile the expression on two threads at once for the same type, but
            // only one delegate is stored and handed out. A type without a parameterless
            // constructor makes Expression.New throw ArgumentException.
            return s_Creators.GetOrAdd(type, t =>
                Expression.Lambda<CreateDynamicObject>(Expression.Convert(Expression.New(t), typeof(object))).Compile());
        }

        public static CreateGenericObject<T> CreateObjectFactory<T>()
        {
            return GenericCreator<T>.Create;
        }

        private static class GenericCreator<T>
        {
            /// <summary>
            /// This is built in the static initializer the first time GenericCreator&lt;T&gt; is
            /// used. If T has no parameterless constructor, that initializer fails, and each later
            /// call throws TypeInitializationException.
            /// </summary>
            internal static readonly CreateGenericObject<T> Create =
                Expression.Lambda<CreateGenericObject<T>>(Expression.New(typeof(T))).Compile();
        }
    }
}
