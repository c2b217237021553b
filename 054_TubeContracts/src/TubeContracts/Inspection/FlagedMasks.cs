/*
 * Maps defect flags of a `[Flags]` enum to `DefectMask` values, with one entry for each single-bit
 * enum value. A table built by reflection lists the public enum fields that are not marked
 * `XmlIgnore` and have exactly one bit set. Writes split a combined flag into these bits. Reads OR
 * together the masks of every bit asked for. A lock guards most access. `GetCompressedMasks` and
 * the matching constructor convert to and from a form where flags that share the same mask are
 * merged into one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Reflection;

namespace TubeContracts.Inspection
{
    public class FlagedMasks<T> : FlagedMasksBase where T:Enum
    {
        /// <summary>
        /// Every key is a single-bit value from `NOT_IGNORED_VALUES`, because both the indexer
        /// setter and `Or` split their input first.
        /// </summary>
        private Dictionary<T, DefectMask> m_Masks;
        private bool m_ReadOnly;

        public bool IsReadOnly
        {
            get { return m_ReadOnly; }
        }


        /// <summary>
        /// For an enum with A=1, B=2 and AB=3, only A and B are kept. Zero-valued fields are
        /// dropped as well, since they have no set bit. Static fields initialize in text order, so
        /// this table exists before `NOT_IGNORED_MASK` is computed.
        /// </summary>
        private static readonly ValueTuple<uint, T>[] NOT_IGNORED_VALUES =
                NotIgnoredValues()
                    .Select(x => (Convert.ToUInt32(x), x))
                    .Where(x => GetNumberOfSetBits(x.Item1) == 1)
                    .ToArray();

        /// <summary>
        /// Includes multi-bit fields as well, so it is the union of all non-ignored values. `Or`
        /// uses it to discard unknown bits.
        /// </summary>
        private static readonly uint NOT_IGNORED_MASK = GetNotIgnoredMask();

        /// <summary>
        /// Shared instance whose `m_ReadOnly` makes the indexer setter and `Or` throw
        /// `InvalidOperationException`.
        /// </summary>
        public static readonly FlagedMasks<T> Empty = new FlagedMasks<T>() { m_ReadOnly = true };

        private object m_Lock = new object();

        public FlagedMasks()
        {
            // Only enums marked `[Flags]` are accepted. This check runs for every instance,
            // including `Empty`.
            if (typeof(T).GetCustomAttributes(typeof(FlagsAttribute), false).Length == 0)
                throw new ArgumentException("Can only be used with Flags");
            // Starts the capacity at the number of enum values, which bounds the number of
            // single-bit keys.
            m_Masks = new Dictionary<T, DefectMask>(Enum.GetValues(typeof(T)).Length);
        }

        public FlagedMasks(Dictionary<DefectMask, T> compressedMask) : this()
        {
            foreach ( var compressedMasks in compressedMask )
            {
                // Each compressed key is split into its bits, and each bit receives that mask.
                this[compressedMasks.Value] = compressedMasks.Key;
            }
        }

        public override Type UnderlyingType
        {
            get { return typeof(T); }
        }

        public DefectMask this[T index]
        {
            get
            {
                lock (m_Lock)
                {
                    DefectMask mask = default(DefectMask);
                    // With the index A|B, where A maps to m1 and B to m2, the result is m1|m2.
                    // Bits without an entry add nothing, so an unknown flag yields the default
                    // mask.
                    foreach (T flag in GetValues(index))
                    {

                        if (m_Masks.TryGetValue(flag, out var specificMask))
                        {
                            mask |= specificMask;
                        }
                    }
                    return mask;
                }
            }
            set
            {
                if (m_ReadOnly) throw new InvalidOperationException("Readonly FlagedMask");
                lock (m_Lock)
                {
                    // Every bit of the index gets the same mask, replacing any earlier mask rather
                    // than merging with it.
                    foreach (T flag in GetValues(index))
                    {
                        m_Masks[flag] = value;
                    }
                }
            }
        }

        public override bool IsEmpty
        {
            get { return m_Masks.Count == 0; }
        }

        public override IEnumerable<DefectMask> AllMasks
        {
            get { return m_Masks.Values; }
        }

        public IEnumerable<(T, DefectMask)> AllTypedMasks
        {
            get
            {
                // Deferred: each key is looked up in the live dictionary only when the sequence is
                // enumerated.
                return m_Masks.Keys.Select(k => (k, m_Masks[k]));
            }
        }

        /// <summary>
        /// Groups flags whose masks compare equal. For example, A→m, B→m and C→n give {m: A|B, n:
        /// C}. The merged key goes through `int` and back to the enum's underlying type.
        /// </summary>
        public Dictionary<DefectMask, T> GetCompressedMasks()
        {
            Dictionary<DefectMask, T> result = new Dictionary<DefectMask, T>();
            lock (m_Lock)
            {
                foreach (KeyValuePair<T, DefectMask> pair in m_Masks)
                {
                    if (result.TryGetValue(pair.Value, out var current))
                    {
                        result[pair.Value] = (T)Convert.ChangeType(Convert.ToInt32(current) | Convert.ToInt32(pair.Key), Enum.GetUnderlyingType(typeof(T)));
                    }
                    else
                    {
                        result[pair.Value] = pair.Key;
                    }
                }
            }
            return result;
        }

        public override LaneType LaneMask
        {
            get
            {
                // Collects the lanes that appear in any flag's mask.
                LaneType result = 0;
                foreach (DefectMask mask in m_Masks.Values)
                {
                    result |= mask.LaneMask;
                }
                return result;
            }
        }

        public bool IsSetLane(T flag, int lane)
        {
            // Casting `ulong.MaxValue` enables every lane, so only the mask's own lanes matter.
            return IsSetLane(flag, lane, (LaneType)ulong.MaxValue);
        }

        public bool IsSetLane(T flag, int lane, LaneType enabledLanesMask)
        {
            lock (m_Lock)
            {
                // This is an exact key lookup, so a combined flag such as A|B finds no entry and
                // returns false. Pass single-bit flags here.
                return (m_Masks.TryGetValue(flag, out var mask) && mask.IsSetLane(lane, enabledLanesMask));
            }
        }

        public bool IsSetImage(T flag, int image)
        {
            return IsSetImage(flag, image, (LaneType)ulong.MaxValue);
        }
        public bool IsSetImage(T flag, int image, LaneType enabledLanesMask)
        {
            return (m_Masks.TryGetValue(flag, out var mask) && mask.IsSetImage(image, enabledLanesMask));
        }

        public bool IsSet(T flag, int lane, int image)
        {
            return IsSet(flag, lane, image, (LaneType)ulong.MaxValue);
        }

        public bool IsSet(T flag, int lane, int image, LaneType enabledLanesMask)
        {
            lock (m_Lock)
            {
                return (m_Masks.TryGetValue(flag, out var mask) && mask.IsSet(lane, image, enabledLanesMask));
            }
        }

        public bool IsSet(T flag)
        {
            return IsSet(flag, (LaneType)ulong.MaxValue);
        }

        public bool IsSet(T flag, LaneType enabledLanesMask)
        {
            lock (m_Lock)
            {
                return (m_Masks.TryGetValue(flag, out var mask) && mask.IsSet(enabledLanesMask));
            }
        }

        public override bool IsSet()
        {
            return IsSet((LaneType)ulong.MaxValue);
        }

        public override bool IsSet(LaneType enabledLanesMask)
        {
            lock (m_Lock)
            {
                foreach (DefectMask mask in m_Masks.Values)
                {
                    if (mask.IsSet(enabledLanesMask)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Merges a lane/image mask into every known bit of `index`. Bits outside
        /// `NOT_IGNORED_MASK` are dropped first.
        /// </summary>
        public void Or(T index,  LaneImageMask mask)
        {
            if (m_ReadOnly) throw new InvalidOperationException("Readonly FlagedMask");

            uint flags = NOT_IGNORED_MASK & (uint) Convert.ToInt32(index);
            lock ( m_Lock )
            {
                for (int i = 0; i < NOT_IGNORED_VALUES.Length; i++)
                {
                    var ( bit, val) = NOT_IGNORED_VALUES[i];
                    if ((bit & flags) != 0)
                    {
                        // An existing bit gets its current mask ORed with the new one through the
                        // indexer. Monitor locks are reentrant, so taking the lock again there
                        // does not block. A new bit gets a fresh `DefectMask`.
                        if (m_Masks.TryGetValue(val, out var currentMask))
                            this[val] = currentMask | mask;
                        else 
                            m_Masks.Add(val, new DefectMask(mask));

                        // Clearing each handled bit lets the loop stop once no requested bits
                        // remain.
                        flags &= ~bit;
                        if (flags == 0) break; // no more bits to evaluate
                    }
                }
            }
        }

        public IEnumerable<T> Flags
        {
            get
            {
                T[] result;
                lock (m_Lock)
                {
                    // Copies the keys while holding the lock, so callers enumerate a snapshot
                    // rather than the live dictionary.
                    result = m_Masks.Keys.ToArray();
                }
                return result;
            }
        }

        public override int Count
        {
            get
            {
                lock (m_Lock)
                {
                    return m_Masks.Count;
                }
            }
        }

        public T GetFlagMask()
        {
            int result = 0;
            lock (m_Lock)
            {
                foreach (T flag in m_Masks.Keys)
                {
                    // ORs all stored flags as `int`, then converts the result back to the enum's
                    // underlying type before casting it to T.
                    result |= Convert.ToInt32(flag);
                }
            }
            return (T) Convert.ChangeType(result, Enum.GetUnderlyingType(typeof(T)));
        }

        public T GetFlagMask(int lane)
        {
            int result = 0;
            lock (m_Lock)
            {

                foreach (KeyValuePair<T, DefectMask> maskPair in m_Masks)
                {
                    // Keeps only the flags whose mask covers this lane.
                    if (maskPair.Value.IsSetLane(lane))
                    {
                        result |= Convert.ToInt32(maskPair.Key);
                    }
                }
            }
            return (T) Convert.ChangeType(result, Enum.GetUnderlyingType(typeof(T)));
        }

        public T GetFlagMask(int lane, int image)
        {
            int result = 0;
            lock (m_Lock)
            {
                foreach (KeyValuePair<T, DefectMask> maskPair in m_Masks)
                {
                    // Keeps only the flags whose mask covers both this lane and this image.
                    if (maskPair.Value.IsSet(lane, image))
                    {
                        result |= Convert.ToInt32(maskPair.Key);
                    }
                }
            }
            return (T) Convert.ChangeType(result, Enum.GetUnderlyingType(typeof(T)));
        }

        public static IEnumerable<T> GetValues(T val)
        {
            // Yields the single-bit values contained in `val`, in field order. A value with no
            // known bit yields nothing.
            uint value = (uint) Convert.ToInt32(val);

            foreach ((uint flag, var v) in NOT_IGNORED_VALUES)
            {
                if ((value & flag) != 0)
                {
                    yield return v;
                }
            }
        }

        private static IEnumerable<T> NotIgnoredValues()
        {
            // Public static fields of an enum type are its members. A member marked `XmlIgnore` is
            // excluded from splitting and from the mask.
            foreach (var fi in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField))
            {
                if (fi.GetCustomAttribute<XmlIgnoreAttribute>() == null) 
                    yield return (T) fi.GetValue(null);
            }
        }

        // Count of 32 bit integer. used to detect flags which represent single bits. only one bit must be set.
        private static uint GetNumberOfSetBits(uint i)
        {
            // Counts bits in pairs, then in nibbles, then sums the bytes through the multiply. For
            // example, 0x0B gives 3.
            i -= ((i >> 1) & 0x55555555);
            i = (i & 0x33333333) + ((i >> 2) & 0x33333333);
            return (((i + (i >> 4)) & 0x0F0F0F0F) * 0x01010101) >> 24;
        }

        // FlagMask containing all relevant flags. used to filter out flags which may occur during runtime
        private static uint GetNotIgnoredMask()
        {
            uint result = 0;
            foreach (var val in NotIgnoredValues())
            {
                result |= (uint) Convert.ToInt32(val);
            }
            return result;
        }
    }
}
