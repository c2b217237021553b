using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace JalbeNix.AuxiliaryInspection.Tests
{
    /// <summary>
    /// Settings object that casts to any interface and answers property reads from the members of
    /// an anonymous object (an indexer from its "Item" dictionary); unset members read as default.
    /// </summary>
    internal sealed class Fake : RealProxy, IRemotingTypeInfo
    {
        private readonly object m_Values;

        private Fake(Type type, object values) : base(type)
        {
            m_Values = values;
        }

        public static T Of<T>(object values)
        {
            return (T)new Fake(typeof(T), values).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return true;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var returnType = ((MethodInfo)call.MethodBase).ReturnType;
            var value = m_Values.GetType().GetProperty(call.MethodName.Substring(4))?.GetValue(m_Values);
            if (call.ArgCount == 1 && value is IDictionary map)
                value = map[call.GetArg(0)];
            if (value == null && returnType.IsValueType && returnType != typeof(void))
                value = Activator.CreateInstance(returnType);
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
