using System;
using System.Collections;
using System.Collections.Generic;

namespace TubeStorage.Binary
{
    /// <summary>
    /// The table of Int16 type ids written in front of every stored value. The system types have
    /// fixed ids from 128 on; an application registers its own types (see
    /// RegisterKnownBinaryTubeScanTypes). An id must never change once data was stored with it.
    /// </summary>
    public class BinaryTypeDef : IEnumerable<KeyValuePair<Type, short>>
    {
        internal const short _intBool = 128;
        internal const short _intSByte = 129;
        internal const short _intByte = 130;
        internal const short _intInt16 = 131;
        internal const short _intUInt16 = 132;
        internal const short _intUInt32 = 133;
        internal const short _intInt64 = 134;
        internal const short _intUInt64 = 135;
        internal const short _intInt32 = 136;
        internal const short _intDateTime = 142;
        internal const short _intString = 143;

        private static readonly Dictionary<short, int> s_BlittableSizes = new Dictionary<short, int>
        {
            { _intBool, sizeof(bool) }, { _intSByte, sizeof(sbyte) }, { _intByte, sizeof(byte) },
            { _intInt16, sizeof(short) }, { _intUInt16, sizeof(ushort) }, { _intUInt32, sizeof(uint) },
            { _intInt64, sizeof(long) }, { _intUInt64, sizeof(ulong) }, { _intInt32, sizeof(int) }
        };

        private static readonly Lazy<BinaryTypeDef> s_Instance = new Lazy<BinaryTypeDef>(() => new BinaryTypeDef());

        private readonly Dictionary<Type, short> m_Ids = new Dictionary<Type, short>();

        public static BinaryTypeDef Instance
        {
            get { return s_Instance.Value; }
        }

        private BinaryTypeDef()
        {
            RegisterType(typeof(bool), _intBool);
            RegisterType(typeof(sbyte), _intSByte);
            RegisterType(typeof(byte), _intByte);
            RegisterType(typeof(short), _intInt16);
            RegisterType(typeof(ushort), _intUInt16);
            RegisterType(typeof(uint), _intUInt32);
            RegisterType(typeof(long), _intInt64);
            RegisterType(typeof(ulong), _intUInt64);
            RegisterType(typeof(int), _intInt32);
            RegisterType(typeof(DateTime), _intDateTime);
            RegisterType(typeof(string), _intString);
        }

        /// <summary>
        /// The id of type; a type that was never registered throws KeyNotFoundException.
        /// </summary>
        public short this[Type type]
        {
            get { return m_Ids[type]; }
        }

        public void RegisterType(Type type, short id)
        {
            m_Ids[type] = id;
        }

        public bool IsKnownSystemBlittableType(short id)
        {
            return s_BlittableSizes.ContainsKey(id);
        }

        /// <summary>
        /// Size in bytes of a known blittable system type.
        /// </summary>
        public int BlittableSize(short id)
        {
            return s_BlittableSizes[id];
        }

        public IEnumerator<KeyValuePair<Type, short>> GetEnumerator()
        {
            return m_Ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
