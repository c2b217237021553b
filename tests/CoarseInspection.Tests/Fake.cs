using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace CoarseInspection.Tests
{
    /// <summary>
    /// Object that casts to any interface and answers property reads from the members of an
    /// anonymous object (an indexer from its "Item" dictionary); unset members read as default.
    /// Every call is written to Calls as "Name(arg, ...)".
    /// </summary>
    internal sealed class Fake : RealProxy, IRemotingTypeInfo
    {
        private readonly object m_Values;
        private readonly List<string> m_Calls;

        private Fake(Type type, object values, List<string> calls) : base(type)
        {
            m_Values = values;
            m_Calls = calls;
        }

        public static T Of<T>(object values, List<string> calls = null)
        {
            return (T)new Fake(typeof(T), values, calls).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return true;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            m_Calls?.Add(call.MethodName + "(" + string.Join(", ", call.Args) + ")");
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            var name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            var value = m_Values.GetType().GetProperty(name)?.GetValue(m_Values);
            if (call.ArgCount == 1 && value is IDictionary map)
                value = map[call.GetArg(0)];
            if (value == null && returnType.IsValueType && returnType != typeof(void))
                value = Activator.CreateInstance(returnType);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
