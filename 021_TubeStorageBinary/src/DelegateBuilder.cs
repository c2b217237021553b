using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace TubeStorage.Binary
{
    /// <summary>
    /// Builds open-instance delegates over a method of TTarget: the first delegate parameter is
    /// the instance, the others are the method's arguments. Arguments and result are converted
    /// to the method's and the delegate's types, so a delegate over T can call a method taking a
    /// base type of T.
    /// </summary>
    public static class DelegateBuilder
    {
        public static TDelegate BuildWriterDelegate<TTarget, TDelegate, T>(string methodName, Type[] parameterTypes)
        {
            return Build<TDelegate>(typeof(TTarget).GetMethod(methodName, parameterTypes));
        }

        public static TDelegate BuildReaderDelegate<TTarget, TDelegate, T>(string methodName)
        {
            return Build<TDelegate>(typeof(TTarget).GetMethod(methodName, Type.EmptyTypes));
        }

        /// <summary>
        /// Over the generic method methodName of TTarget, closed over T.
        /// </summary>
        public static TDelegate BuildGenericReaderDelegate<TTarget, TDelegate, T>(string methodName)
        {
            return Build<TDelegate>(typeof(TTarget).GetMethod(methodName).MakeGenericMethod(typeof(T)));
        }

        /// <summary>
        /// As BuildWriterDelegate; the first argument is not used.
        /// </summary>
        public static TDelegate BuildDelegate2<TTarget, TDelegate>(int unused, string methodName, Type[] parameterTypes)
        {
            return Build<TDelegate>(typeof(TTarget).GetMethod(methodName, parameterTypes));
        }

        private static TDelegate Build<TDelegate>(MethodInfo method)
        {
            MethodInfo invoke = typeof(TDelegate).GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            ParameterInfo[] methodParameters = method.GetParameters();
            Expression call = Expression.Call(
                Expression.Convert(parameters[0], method.DeclaringType), method,
                methodParameters.Select((p, i) => (Expression)Expression.Convert(parameters[i + 1], p.ParameterType)));
            if (invoke.ReturnType != typeof(void))
                call = Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda<TDelegate>(call, parameters).Compile();
        }
    }
}
