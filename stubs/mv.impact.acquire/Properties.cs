// Stand-in for the mvIMPACT Acquire SDK: components, properties and methods. There is no device
// behind them: a property keeps what was last written and reads it back, a method call succeeds.
using System;
using System.Collections.Generic;

namespace mv.impact.acquire
{
    /// <summary>
    /// Typed reads check the stored object's type, so a value written through another type, such as
    /// writeS on a PropertyI, reads back as zero or default; minValue and maxValue are zero and
    /// findComponent gives handle 0, none of which the SDK does.
    /// </summary>
    public class Component
    {
        public Component() { }
        public Component(int hObj) { this.hObj = hObj; }
        public int hObj { get; }
    }

    public class Property : Component
    {
        protected object value;
        public Property() { }
        public Property(int hObj) : base(hObj) { }
        public string readS() => Convert.ToString(value);
        public void writeS(string text) { value = text; }
    }

    public class PropertyI : Property
    {
        public PropertyI() { }
        public PropertyI(int hObj) : base(hObj) { }
        public int read() => value is int v ? v : 0;
        public void write(int v) { value = v; }
        public static implicit operator int(PropertyI p) => p.read();
    }

    public class PropertyI64 : Property
    {
        public long minValue => 0;
        public long maxValue => 0;
        public long read() => value is long v ? v : 0;
        public void write(long v) { value = v; }
        public static implicit operator long(PropertyI64 p) => p.read();
    }

    public class PropertyF : Property
    {
        public double minValue => 0;
        public double maxValue => 0;
        public double read() => value is double v ? v : 0;
        public void write(double v) { value = v; }
        public void write(List<double> values) { value = values; }
        public static implicit operator double(PropertyF p) => p.read();
    }

    public class PropertyS : Property
    {
        public PropertyS() { }
        public PropertyS(int hObj) : base(hObj) { }
        public void write(string text) { value = text; }
        public byte[] readBinary() => value as byte[] ?? Array.Empty<byte>();
        public void writeBinary(byte[] data) { value = data; }
    }

    public class PropertyPtr : Property
    {
        public IntPtr read() => value is IntPtr v ? v : IntPtr.Zero;
    }

    public class EnumPropertyI<T> : Property where T : struct
    {
        public T read() => value is T v ? v : default;
        public void write(T v) { value = v; }
    }

    public class Method : Component
    {
        public int call() => (int)TDMR_ERROR.DMR_NO_ERROR;
    }

    public class ComponentLocator
    {
        public ComponentLocator(int hList) { }
        public int findComponent(string name) => 0;
    }

    /// <summary>Calls execute when a registered component changes; nothing changes here.</summary>
    public class ComponentCallback
    {
        private readonly List<Component> registered = new List<Component>();
        public ComponentCallback(object pUserData) { }
        public bool registerComponent(Component c) { registered.Add(c); return true; }
        public virtual void execute(Component c, object pUserData) { }
    }

    public class ImpactAcquireException : Exception
    {
        public ImpactAcquireException(string errorString, int errorCode) : base(errorString)
        {
            this.errorString = errorString;
            this.errorCode = errorCode;
        }
        public string errorString { get; }
        public int errorCode { get; }
        public static string getErrorCodeAsString(TDMR_ERROR errorCode) => errorCode.ToString();
    }

    public class EInvalidListID : ImpactAcquireException
    {
        public EInvalidListID(string errorString, int errorCode) : base(errorString, errorCode) { }
    }
}
