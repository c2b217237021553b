/*
 * Turns objects that implement the IBinary* contracts into bytes on a BinaryWriter and back from a
 * BinaryReader. A BinaryTypeDef maps each Type to a short id. Every top-level value starts with
 * its Int16 type id, or NullInstance for null, followed by a layout chosen by the kind of object:
 * lists and dictionaries write a collection version, a count and a single header describing their
 * elements, and plain objects write a version and then their own body. Collections call back into
 * this instance to write and read their elements, which keeps the two sides in step. WriteStart
 * and ReadStart handle a 12-byte stream preamble that is checked before any value is read. The
 * per-element writers and readers are delegates built once per collection, so the element loops do
 * not switch on type.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using TubeContracts.IO;
using System.Runtime;
using System.Linq.Expressions;
using System.Collections;

namespace TubeStorage.Binary
{
    /// <summary>
    /// Several members are explicit interface implementations and can only be reached through the
    /// interface, which is why some calls below cast this to IBinaryListTypeIO first. A single
    /// instance carries the type table and the stream version used by all of its read and write
    /// methods.
    /// </summary>
    public sealed class BinaryTypeIO : IBinaryTypeIO, IBinaryListTypeIO, IBinaryDictionaryTypeIO
    {
        /// <summary>
        /// Highest stream version ReadStart accepts. It must stay below the number of entries in
        /// _randomizedStart_v, because the version is used as an index into that array.
        /// </summary>
        private const int maxVersion = 0;


        /// <summary>
        /// Starts at 0 for writing and is overwritten by ReadStart with the version found in the
        /// stream. WriteStart writes whatever value it holds at that moment.
        /// </summary>
        private int _version = 0;

        private delegate T Dlg_In<T>(BinaryReader br);
        private delegate void Dlg_Out<T>(T value);
        /// <summary>
        /// Set as a side effect of GetRandomizedStart while the static initializer of
        /// _randomizedStart_v runs.
        /// </summary>
        private static Guid _randomGUID;
        private static byte[] _randomBYTE;
        private const string _randomString = "{55074890-2833-4321-9423-755341BBC292}";
        /// <summary>
        /// Equal to Int16.MinValue. It is written in place of a type id to mark a null value, so no
        /// registered type may use this id.
        /// </summary>
        private const short NullInstance = -32768;
        /// <summary>
        /// The Type to short id table that every method uses, through the indexer when writing and
        /// through a linear search on the values when reading.
        /// </summary>
        private BinaryTypeDef _typeDef;
        /// <summary>
        /// The expected stream marker for each version, indexed by version. A new version needs a
        /// new entry here as well as a higher maxVersion.
        /// </summary>
        private static ulong[] _randomizedStart_v = new ulong[] { GetRandomizedStart() };


        /// <summary>
        /// Derives the marker deterministically from the constant GUID text, so every process
        /// computes the same value without storing it. The GUID text is a const and is therefore
        /// available even while the static fields are still being initialized.
        /// </summary>
        private static ulong GetRandomizedStart()
        {
            _randomGUID = new Guid(_randomString);
            _randomBYTE = _randomGUID.ToByteArray();
            ulong r0 = BitConverter.ToUInt64(_randomBYTE, 0);
            ulong r1 = BitConverter.ToUInt64(_randomBYTE, 0);

            ulong a = 47583643;
            ulong c = 44371011966863627;
            return ((c * a + r0) * a + r1);
        }

        /// <summary>
        /// The type table must contain the same ids on the writing side and on the reading side,
        /// because only the ids are stored in the stream.
        /// </summary>
        public BinaryTypeIO(BinaryTypeDef aBinaryTypeDef)
        {
            _typeDef = aBinaryTypeDef;
        }

        /// <summary>
        /// Writes the 8-byte UInt64 marker followed by the 4-byte Int32 version, 12 bytes in total.
        /// It must come before the first value that ReadStart's caller expects to read.
        /// </summary>
        public void WriteStart(BinaryWriter writeBinary)
        {
            writeBinary.Write(_randomizedStart_v[_version]);
            writeBinary.Write(_version);
        }

        /// <summary>
        /// Reads the 12-byte preamble in the same order WriteStart writes it. The version is
        /// validated before it is used as an array index, so a version that is too high throws
        /// InvalidDataException rather than an index error.
        /// </summary>
        public void ReadStart(BinaryReader readBinary)
        {
            ulong readStart = readBinary.ReadUInt64();
            _version = readBinary.ReadInt32();
            if (_version > maxVersion)
            {
                throw new InvalidDataException($"Stream version {_version} exceed max possible version {maxVersion}.");
            }
            // A wrong marker means the stream is not in this format, or it is misaligned. Both the
            // expected and the read values are reported as hyphenated hex bytes so they can be
            // compared.
            if (readStart != _randomizedStart_v[_version])
            {
                string readStartString = BitConverter.ToString(BitConverter.GetBytes(readStart).ToArray());
                string expectedStartString = BitConverter.ToString(BitConverter.GetBytes(_randomizedStart_v[_version]).ToArray());
                throw new InvalidDataException($"Stream start bytes must be {expectedStartString} for version {_version} but read {readStartString}.");
            }
        }

        /// <summary>
        /// Writes the id of the static type O, not of the object's runtime type. A derived object
        /// passed as its base type is therefore recorded as the base type, and
        /// BinaryWriteWithKnownType is the variant for choosing the id explicitly.
        /// </summary>
        public void BinaryWrite<O>(BinaryWriter writer, O obj) where O : IBinaryBase
        {
            if (obj == null)
            {
                writer.Write(NullInstance);
                return;
            }
            Type type = typeof(O);
            short typeID = _typeDef[type];
            writer.Write(typeID);

            // The checks run in a fixed order: list, then dictionary, then plain access. An object
            // that implements several of these interfaces is written only by the first match.
            if (obj is IBinaryListAccess lda)
            {
                lda.BinaryWriteHeader(writer);
                lda.BinaryWriteContent(this, writer);
            }
            else
            {
                if (obj is IBinaryDictionaryAccess da)
                {
                    // The layout is the version, read back as Int16, then the Int32 entry count,
                    // then the dictionary's own body. BinaryRead and _readObjectData read these
                    // two fields in the same order.
                    writer.Write(da.Version);
                    var tDictABase = (da as IDictionary);
                    writer.Write(tDictABase.Count);
                    da.BinaryWrite(this, writer);
                }
                else
                {
                    // An IBinaryBase that matches none of the three access interfaces gets only
                    // its type id written.
                    if (obj is IBinaryAccess ba)
                    {
                        writer.Write(ba.Version);
                        ba.BinaryWrite(this, writer);
                    }
                }
            }
        }
        /// <summary>
        /// Identical to BinaryWrite except that the id comes from knownType. The reader then builds
        /// an instance of knownType, so knownType must be registered in the type table.
        /// </summary>
        public void BinaryWriteWithKnownType<O>(BinaryWriter writer, O obj, Type knownType) where O : IBinaryBase
        {
            if (obj == null)
            {
                writer.Write(NullInstance);
                return;
            }
            Type type = knownType;
            short typeID = _typeDef[type];
            writer.Write(typeID);

            if (obj is IBinaryListAccess lda)
            {
                lda.BinaryWriteHeader(writer);
                lda.BinaryWriteContent(this, writer);
            }
            else
            {
                if (obj is IBinaryDictionaryAccess da)
                {
                    writer.Write(da.Version);
                    var tDictABase = (da as IDictionary);
                    writer.Write(tDictABase.Count);
                    da.BinaryWrite(this, writer);
                }
                else
                {
                    if (obj is IBinaryAccess ba)
                    {
                        writer.Write(ba.Version);
                        ba.BinaryWrite(this, writer);
                    }
                }
            }
        }

        /// <summary>
        /// Layout: array type id, an Int64 length for each dimension, and then, if there are any
        /// elements, one element header taken from the first element followed by every element body
        /// without its own id.
        /// </summary>
        public void BinaryWrite<O>(BinaryWriter writer, O[] objArr) where O : IBinaryBase
        {
            if (objArr == null)
            {
                writer.Write(NullInstance);
                return;
            }
            Type type = typeof(O[]);
            short typeID = _typeDef[type];
            writer.Write(typeID);
            // A one-dimensional array has rank 1, so this sum equals the array length. For
            // example, 4 elements give tLength = 4.
            long tLength = 0;
            {
                int dim = objArr.Rank;
                for (int i = 0; i < dim; i++)
                {
                    long dimLenght = objArr.GetLongLength(i);
                    writer.Write(dimLenght);
                    tLength += dimLenght;
                }
            }
            // An empty array stops after its lengths. BinaryRead checks for the same zero product
            // and skips reading an element header.
            if (tLength == 0) return;
            // The first element provides the version and the fixed-size information for all
            // elements. It must not be null, because _WriteInnerTypeInfo reads its Version.
            O first = objArr.First();

            Type tOType = typeof(O);
            short outerTypeID = _typeDef[tOType];
            // Because O is constrained to IBinaryBase, this returns true, so the write action
            // below routes every element through BinaryWriteData.
            bool isInnerKeyObjAccess = this._WriteInnerTypeInfo<O>(first, writer, out bool isInnerKeyObjOfKnownSystemBlittableType);
            var outputValue = this.GetWriteAction<O>(isInnerKeyObjAccess, isInnerKeyObjOfKnownSystemBlittableType, outerTypeID, writer);

            // Each element is written by the same delegate and carries neither a type id nor a
            // version. All elements are therefore read back as the type and version of the header.
            for (long tIdx = 0; tIdx < objArr.Length; tIdx++)
            {
                outputValue(objArr[tIdx]);
            }
            return;
        }

        /// <summary>
        /// Writes the type id of O[,] and the Int64 length of each of the two dimensions, then, if
        /// there are elements, the element type info of the first element and the elements row by row.
        /// </summary>
        public void BinaryWrite<O>(BinaryWriter writer, O[,] objArr) where O : IBinaryBase
        {
            if (objArr == null)
            {
                writer.Write(NullInstance);
                return;
            }
            Type type = typeof(O[,]);
            short typeID = _typeDef[type];
            writer.Write(typeID);
            int dim = objArr.Rank;
            for (int i = 0; i < dim; i++)
            {
                long dimLenght = objArr.GetLongLength(i);
                writer.Write(dimLenght);
            }
            // No elements means there is no [0, 0] element to take the header from, so the output
            // ends after the two lengths.
            if (objArr.LongLength == 0) return;

            Type tOType = typeof(O);
            short outerTypeID = _typeDef[tOType];
            // The return value is not used because O is always an IBinaryBase here, which is why
            // true is passed straight to GetWriteAction.
            this._WriteInnerTypeInfo<O>(objArr[0, 0], writer, out _);
            var objWriteAction = this.GetWriteAction<O>(true, false, outerTypeID, writer);

            for (long tIdx = 0; tIdx < objArr.LongLength; tIdx++)
            {
                // The flat index is split into row and column using the second dimension's length.
                // For a 2x3 array, tIdx 4 gives row 4/3 = 1 and column 4%3 = 1, so elements are
                // written row by row.
                objWriteAction(objArr[tIdx / objArr.GetLongLength(1), tIdx % objArr.GetLongLength(1)]);
            }
            return;
        }

        /// <summary>
        /// Writes only the body of an object, without a type id or version. It is the element
        /// writer for arrays and for IBinaryBase keys and values. GetWriteAction finds it by the
        /// name string "BinaryWriteData", so renaming it or changing its parameters breaks that
        /// lookup at run time, not at compile time.
        /// </summary>
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public void BinaryWriteData(BinaryWriter writer, IBinaryBase obj)
        {
            if (obj == null)
            {
                writer.Write(NullInstance);
                return;
            }
            // Unlike BinaryWrite, this uses the runtime type.
            Type type = obj.GetType();

            short typeID = _typeDef[type];

            // A list is written as its Int32 count followed by its content.
            // _private_ReadObjectData reads the count first in the same way.
            if (obj is IBinaryListAccess lda)
            {
                var lda_l = (lda as IList);
                writer.Write(lda_l.Count);
                lda.BinaryWriteContent(this, writer);
            }
            else
            {
                if (obj is IBinaryDictionaryAccess da)
                {
                    var tDictABase = (da as IDictionary);
                    writer.Write(tDictABase.Count);
                    da.BinaryWrite(this, writer);
                }
                else
                {
                    if (obj is IBinaryAccess ba)
                    {
                        ba.BinaryWrite(this, writer);
                    }
                }
            }
            return;
        }

        /// <summary>
        /// The untyped counterpart of CreateAndReadObjectData3, used when BinaryRead rebuilds array
        /// elements whose type is known only at run time. The version read from the element header
        /// is assigned before the body is read.
        /// </summary>
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public object CreateAndReadObjectData3dyn(BinaryReader br, FastObjectFactory.CreateDynamicObject typeCreator, short version)
        {
            dynamic value = typeCreator();

            ((IBinaryBase)value).Version = version;
            this._private_ReadObjectData_dyn(br, value);
            return value;
        }

        /// <summary>
        /// Creates a T, stamps it with the header version and reads its body. GetReadAction binds
        /// to it through the name string "CreateAndReadObjectData3", so its name and parameter
        /// order must stay as they are.
        /// </summary>
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public T CreateAndReadObjectData3<T>(BinaryReader br, FastObjectFactory.CreateGenericObject<T> typeCreator, short version) where T : IBinaryBase, new()
        {
            T value = typeCreator();
            value.Version = version;
            this._private_ReadObjectData<T>(br, value);
            return value;
        }

        /// <summary>
        /// Writes the list's type id and then its header. The content follows only when Count &gt;
        /// 0, so an empty list ends right after its header.
        /// </summary>
        public void BinaryWriteList<L>(BinaryWriter writer, L obj) where L : IList, IBinaryListAccess
        {
            if (obj != null)
            {
                Type type = typeof(L);
                short typeID = _typeDef[type];
                writer.Write(typeID);
                if (obj != null)
                {
                    var lda = obj;
                    lda.BinaryWriteHeader(writer);
                    if (lda.Count > 0)
                    {
                        lda.BinaryWriteContent(this, writer);
                    }
                }
                else
                {
                    throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
                }
            }
            else
            {
                writer.Write(NullInstance);
            }
        }

        /// <summary>
        /// Layout: list id, version, Int32 count, then, for a non-empty list, the element type id,
        /// the first element's version, a fixed-size flag with an optional Int32 size, and then the
        /// element bodies. _BinaryReadList reads these fields in the same order.
        /// </summary>
        public void _BinaryWriteList<L, T>(BinaryWriter writer, L obj) where L : List<T>, IBinaryListAccess, new()
            where T : IBinaryAccess, new()
        {
            if (obj != null)
            {
                Type type = typeof(L);
                short typeID = _typeDef[type];
                writer.Write(typeID);
                if (obj != null)
                {
                    var lda = obj;
                    // Read back by _BinaryReadList as an Int16.
                    writer.Write(lda.Version);
                    IList l2 = lda;
                    int count = l2.Count;
                    writer.Write(count);
                    if (count > 0)
                    {
                        type = typeof(T);
                        typeID = _typeDef[type];
                        writer.Write(typeID);
                        // The version and size of the first element stand for every element, so
                        // all elements must share that version and layout.
                        var ba = (IBinaryAccess)l2[0];
                        writer.Write(ba.Version); // fixed instance version
                        // When the flag is true, the size follows it. The reader has to consume
                        // that size even if it does not use it, or every later read would be
                        // misaligned.
                        if (ba.IsFixedSize)
                        {
                            writer.Write(true); // this is fixed size
                            writer.Write(ba.StorageSize);
                        }
                        else
                        {
                            writer.Write(false); //this is not fixed size
                        }

                        ((IBinaryListTypeIO)this).TypedBinaryWriteListElements<T>(lda, writer);
                    }
                }
                else
                {
                    throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
                }
            }
            else
            {
                writer.Write(NullInstance);
            }
        }
        /// <summary>
        /// The same layout as _BinaryWriteList, but for primitive elements. No element version is
        /// written, and the simple list readers do not read one either.
        /// </summary>
        public void _BinaryWriteSimpleList<L, T>(BinaryWriter writer, L obj) where L : List<T>, IBinaryListAccess, new()
        {
            if (obj != null)
            {
                Type type = typeof(L);
                short typeID = _typeDef[type];
                writer.Write(typeID);
                if (obj != null)
                {
                    var lda = obj;
                    writer.Write(lda.Version);
                    int count = lda.Count;
                    writer.Write(count);
                    if (count > 0)
                    {
                        type = typeof(T);
                        typeID = _typeDef[type];
                        writer.Write(typeID);


                        // Only types the table marks as blittable get the true flag and a size.
                        // All others get a bare false.
                        if (_typeDef.IsKnownSystemBlittableType(typeID))
                        {
                            writer.Write(true);
                            writer.Write(_typeDef.BlittableSize(typeID));
                        }
                        else
                        {
                            writer.Write(false); //this is not fixed size
                        }

                        // This resolves to the private IList overload, because the generic
                        // interface member is explicitly implemented. Each element goes through a
                        // dynamic writer.Write call, so the BinaryWriter overload is chosen by the
                        // element's runtime type.
                        this.TypedBinaryWriteSimpleListElements(lda, writer);

                    }
                    return;
                }
                else
                {
                    throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
                }
            }
            else
            {
                writer.Write(NullInstance);
            }
        }

        /// <summary>
        /// Same flow as BinaryWriteList, with a new() constraint added so that readers such as
        /// BinaryReadSimpleList can create L.
        /// </summary>
        public void BinaryWriteSimpleList<L>(BinaryWriter writer, L obj) where L : IList, IBinaryListAccess, new()
        {
            if (obj != null)
            {
                Type type = typeof(L);
                short typeID = _typeDef[type];
                writer.Write(typeID);
                if (obj != null)
                {
                    var lda = obj;
                    lda.BinaryWriteHeader(writer);
                    if (lda.Count > 0)
                    {
                        lda.BinaryWriteContent(this, writer);
                    }
                    return;
                }
                else
                {
                    throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
                }
            }
            else
            {
                writer.Write(NullInstance);
            }
        }


        /// <summary>
        /// Reads one value of any registered type and returns it as dynamic. The type comes from
        /// the id in the stream, and then the layout written by BinaryWrite, BinaryWriteList or the
        /// array overloads is followed to fill the object.
        /// </summary>
        public dynamic BinaryRead(BinaryReader reader)
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                return null;
            }
            // Reverse lookup by linear scan over the table. An id that is not registered yields a
            // null Type.
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            object obj;
            // Arrays are handled first, because they are built with Array.CreateInstance rather
            // than with the object factory.
            if (typeof(System.Array).IsAssignableFrom(type))
            {
                // One Int64 length is read per dimension, matching the array writers. The product
                // gives the total number of elements, for example 2 and 3 give 6.
                int rank = type.GetArrayRank();
                long number = 1;
                long[] ArrayLength = new long[rank];
                for (int i = 0; i < rank; i++)
                {
                    ArrayLength[i] = reader.ReadInt64();
                    number *= ArrayLength[i];
                }
                Console.WriteLine($"Type {type} is array with rank  {type.GetArrayRank()}. Dim[0]={ArrayLength[0]}");
                // Zero elements means the writer stopped after the lengths, so no element type
                // info follows.
                if (number == 0)
                {
                    return Array.CreateInstance(type.GetElementType(), ArrayLength);
                }
                short innerValueObjVersion;
                // Reads the single element header that _WriteInnerTypeInfo wrote. Its version is
                // then given to every element.
                short innerValueObjTypeId = this._ReadInnerTypeInfo(reader, out innerValueObjVersion);
                // A single factory for the element type recorded in the header is reused for all
                // elements.
                var typeCreator = FastObjectFactory.CreateObjectFactory(
                    _typeDef.FirstOrDefault(x => x.Value == innerValueObjTypeId).Key);
                var elements = new List<object>();
                // One element body per element of all dimensions, stored row by row.
                for (long tIdx = 0; tIdx < number; tIdx++)
                {
                    dynamic o = CreateAndReadObjectData3dyn(reader, typeCreator, innerValueObjVersion);
                    elements.Add(o);
                }
                // The array is typed by the declared element type, while the elements were created
                // from the header's type. SetValue therefore requires the header's type to be
                // assignable to the element type.
                var objArray = Array.CreateInstance(type.GetElementType(), ArrayLength);
                var index = new long[rank];
                for (int tIdx = 0; tIdx < elements.Count; tIdx++)
                {
                    long rest = tIdx;
                    // Converts the flat index back into one index per dimension, last dimension
                    // first, which mirrors the row-by-row write order. With lengths [2, 3] and
                    // tIdx 5: for d=1, the index is 5%3 = 2 and rest becomes 1; for d=0, the index
                    // is 1%2 = 1. The result is [1, 2].
                    for (int d = rank - 1; d >= 0; d--)
                    {
                        index[d] = rest % ArrayLength[d];
                        rest /= ArrayLength[d];
                    }
                    objArray.SetValue(elements[tIdx], index);
                }
                return objArray;
            }

            // Non-array types are created through the factory for the type found in the stream,
            // and only then are their bytes read.
            obj = (FastObjectFactory.CreateObjectFactory(type))();
            if (typeof(IBinaryListAccess).IsAssignableFrom(type))
            {
                IBinaryListAccess lda = (IBinaryListAccess)obj;
                // For lists the header is read as the Int16 version, then the Int32 count, and for
                // a non-empty list the element type id, the element version and the fixed-size
                // information.
                short aCollectionVersion = reader.ReadInt16();
                lda.Version = aCollectionVersion;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();
                    short aObjectVersion = reader.ReadInt16();
                    var objType = _typeDef.FirstOrDefault(x => x.Value == aObjectTypeId).Key;

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        // Read only to move past the size field, so that the reader ends up at the
                        // first element body.
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    // The list reads its own elements and receives the element id and version from
                    // the header.
                    lda.BinaryReadElements(this, reader, lda.Version, aObjectVersion, aObjectTypeId, aObjectCount);
                }
            }
            else if (typeof(IBinaryDictionaryAccess).IsAssignableFrom(type))
            {
                // The dictionary order is version, then count, matching BinaryWrite. The key and
                // value headers follow only when the count is positive, because
                // TypedBinaryWriteDictionaryContent takes them from the first entry.
                short aCollectionVersion = reader.ReadInt16();
                int aObjectCount = reader.ReadInt32();
                IBinaryDictionaryAccess dictA = (IBinaryDictionaryAccess)obj;
                dictA.Version = aCollectionVersion;
                if (aObjectCount > 0)
                {

                    Type keyType = typeof(bool);
                    short innerKeyObjTypeId = reader.ReadInt16();
                    short innerKeyObjVersion = 0;
                    {
                        keyType = _typeDef.FirstOrDefault(x => x.Value == innerKeyObjTypeId).Key;
                        bool innerKeyObjIsBinaryBase = typeof(IBinaryBase).IsAssignableFrom(keyType);
                        // A version follows the key id only for IBinaryBase key types, which
                        // matches _WriteInnerTypeInfo. For an int key, the layout is id, true,
                        // size.
                        if (innerKeyObjIsBinaryBase)
                        {
                            innerKeyObjVersion = reader.ReadInt16();
                        }
                        bool hasFixedSizeData = reader.ReadBoolean();
                        if (hasFixedSizeData)
                        {
                            int fixedSizeInstanceSize = reader.ReadInt32();
                        }
                    }

                    Type valueType = typeof(bool);
                    short innerValueObjTypeId = reader.ReadInt16();
                    {

                        valueType = _typeDef.FirstOrDefault(x => x.Value == innerValueObjTypeId).Key;
                        bool innerValueObjIsBinaryBase = typeof(IBinaryBase).IsAssignableFrom(valueType);
                        if (innerValueObjIsBinaryBase)
                        {
                            short innerValueObjVersion = reader.ReadInt16();
                        }
                        bool hasFixedSizeData = reader.ReadBoolean();
                        if (hasFixedSizeData)
                        {
                            int fixedSizeInstanceSize = reader.ReadInt32();
                        }
                    }

                    // Of the two headers, only the key's version and type id are passed on. The
                    // value header has already been read by this point, so the dictionary body
                    // starts right here.
                    dictA.BinaryRead(this, reader, dictA.Version, innerKeyObjVersion, innerKeyObjTypeId,
                        aObjectCount);
                }
            }
            else if (obj is IBinaryAccess)
            {
                // Plain objects store their version first. That version is also passed to
                // BinaryRead so the object can choose how to parse its body.
                IBinaryAccess ba = (IBinaryAccess)obj;
                short aCollectionVersion = reader.ReadInt16();
                ba.Version = aCollectionVersion;
                ba.BinaryRead(this, reader, aCollectionVersion);
            }
            return obj;
        }

        /// <summary>
        /// The read side of _WriteInnerTypeInfo: an id, a version only if the id maps to an
        /// IBinaryBase type, then the fixed-size flag and an optional size. For other types,
        /// innerKeyObjVersion comes back as 0.
        /// </summary>
        private short _ReadInnerTypeInfo(BinaryReader reader, out short innerKeyObjVersion)
        {
            short innerKeyObjTypeId = reader.ReadInt16();

            Type keyType = _typeDef.FirstOrDefault(x => x.Value == innerKeyObjTypeId).Key;
            bool innerKeyObjIsBinaryBase = typeof(IBinaryBase).IsAssignableFrom(keyType);
            innerKeyObjVersion = 0;
            if (innerKeyObjIsBinaryBase)
            {
                innerKeyObjVersion = reader.ReadInt16();

            }
            bool hasFixedSizeData = reader.ReadBoolean();
            if (hasFixedSizeData)
            {
                int fixedSizeInstanceSize = reader.ReadInt32();
            }
            return innerKeyObjTypeId;
        }


        /// <summary>
        /// The object is created from T's factory, not from the type in the stream. The stream type
        /// is used only to choose how the body is read.
        /// </summary>
        public void Read<T>(BinaryReader reader, out T obj) where T : new()
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                obj = default(T);
                return;
            }
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            // The factory is built on each call.
            obj = (FastObjectFactory.CreateObjectFactory<T>())();
            this._readObjectData<T>(reader, obj, type);
        }

        /// <summary>
        /// Fills an object supplied by the caller instead of creating one. The type id in the
        /// stream must still be read first, so that the reader stays aligned.
        /// </summary>
        public void ReadObject<T>(BinaryReader reader, T obj)
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                obj = default(T);
                return;
            }
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            this._readObjectData<T>(reader, obj, type);
        }


        /// <summary>
        /// Reads the data that follows a type id into obj. Each branch reads the collection version
        /// itself, and an object that is not a list, a dictionary or an IBinaryAccess throws.
        /// </summary>
        private void _readObjectData<T>(BinaryReader reader, T obj, Type type)
        {
            if (obj is IBinaryListAccess)
            {
                IBinaryListAccess lda = (IBinaryListAccess)obj;
                short aCollectionVersion = reader.ReadInt16();
                lda.Version = aCollectionVersion;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();
                    short aObjectVersion = reader.ReadInt16();
                    var objType = _typeDef.FirstOrDefault(x => x.Value == aObjectTypeId).Key;

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    lda.BinaryReadElements(this, reader, lda.Version, aObjectVersion, aObjectTypeId, aObjectCount);
                    return;
                }
            }
            else if (typeof(IBinaryDictionaryAccess).IsAssignableFrom(type))
            {
                short aCollectionVersion = reader.ReadInt16();
                int aObjectCount = reader.ReadInt32();
                IBinaryDictionaryAccess dictA = (IBinaryDictionaryAccess)obj;
                dictA.Version = aCollectionVersion;
                if (aObjectCount > 0)
                {
                    short innerKeyObjVersion;
                    // The key header and the value header are read in the order
                    // TypedBinaryWriteDictionaryContent writes them.
                    short innerKeyObjTypeId = this._ReadInnerTypeInfo(reader, out innerKeyObjVersion);
                    short innerValueObjVersion;
                    short innerValueObjTypeId = this._ReadInnerTypeInfo(reader, out innerValueObjVersion);


                    dictA.BinaryRead(this, reader, dictA.Version, innerKeyObjVersion, innerKeyObjTypeId,
                        aObjectCount);
                    return;
                }
            }
            else if (obj is IBinaryAccess)
            {
                IBinaryAccess ba = (IBinaryAccess)obj;
                short aCollectionVersion = reader.ReadInt16();
                ba.Version = aCollectionVersion;
                ba.BinaryRead(this, reader, aCollectionVersion);
                return;
            }
            else
            {
                throw new Exception($"Unknown type {obj.GetType()}");
            }
        }

        /// <summary>
        /// The interface entry point. It forwards to the body reader that expects no version.
        /// </summary>
        void IBinaryTypeIO.ReadObjectData<T>(BinaryReader reader, T obj)
        {
            this._private_ReadObjectData<T>(reader, obj);
        }

        /// <summary>
        /// Reads an object body in the form BinaryWriteData writes it: lists begin with their count
        /// and carry no version, and plain objects have no leading version, so 0 is passed to
        /// BinaryRead.
        /// </summary>
        public void _private_ReadObjectData<T>(BinaryReader reader, T obj)
            where T : IBinaryBase
        {
            if (obj is IBinaryListAccess)
            {
                IBinaryListAccess lda = (IBinaryListAccess)obj;

                // There is no collection version here. The element header follows the count only
                // when count > 0.
                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();
                    short aObjectVersion = reader.ReadInt16();
                    var objType = _typeDef.FirstOrDefault(x => x.Value == aObjectTypeId).Key;

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    lda.BinaryReadElements(this, reader, lda.Version, aObjectVersion, aObjectTypeId, aObjectCount);
                }
            }
            if (obj is IBinaryAccess)
            {
                IBinaryAccess ba = (IBinaryAccess)obj;
                short aCollectionVersion = 0;
                ba.BinaryRead(this, reader, aCollectionVersion);
            }

        }


        /// <summary>
        /// Same reading steps as _private_ReadObjectData for objects typed only as object.
        /// CreateAndReadObjectData3dyn uses it for array elements.
        /// </summary>
        public void _private_ReadObjectData_dyn(BinaryReader reader, object obj)
        {
            if (obj is IBinaryListAccess)
            {
                IBinaryListAccess lda = (IBinaryListAccess)obj;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();
                    short aObjectVersion = reader.ReadInt16();
                    var objType = _typeDef.FirstOrDefault(x => x.Value == aObjectTypeId).Key;

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    lda.BinaryReadElements(this, reader, lda.Version, aObjectVersion, aObjectTypeId, aObjectCount);
                }
            }
            if (obj is IBinaryAccess)
            {
                IBinaryAccess ba = (IBinaryAccess)obj;
                short aCollectionVersion = 0;
                ba.BinaryRead(this, reader, aCollectionVersion);
            }

        }

        /// <summary>
        /// Reads a list written by BinaryWriteList and returns default(L) for the null marker.
        /// </summary>
        L IBinaryListTypeIO.BinaryReadList<L>(BinaryReader reader)
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                return default(L);
            }
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            // An exact type match is required: a stream holding a subclass or a base class of L
            // throws rather than being converted.
            if (!type.Equals(typeof(L)))
            {
                throw new Exception($"Type {type.Name} is not equals to required type {typeof(L).Name}");
            }

            // Activator needs a public parameterless constructor. The instance is filled in place,
            // and the version is set before the elements are read.
            L obj = Activator.CreateInstance<L>();
            if (obj != null)
            {
                L lda = obj;
                short aCollectionVersion = reader.ReadInt16();
                lda.Version = aCollectionVersion;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();
                    short aObjectVersion = reader.ReadInt16();
                    var objType = _typeDef.FirstOrDefault(x => x.Value == aObjectTypeId).Key;

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    lda.BinaryReadElements(this, reader, lda.Version, aObjectVersion, aObjectTypeId, aObjectCount);
                }
            }
            else
            {
                throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
            }

            return obj;
        }
        /// <summary>
        /// Reads the layout written by _BinaryWriteList, including the fixed-size size field, which
        /// is only skipped. The elements are then read by the list itself.
        /// </summary>
        public L _BinaryReadList<L, T>(BinaryReader reader) where L : List<T>, IBinaryListAccess, new()
            where T : IBinaryAccess, new()
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                return default(L);
            }
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            if (!type.Equals(typeof(L)))
            {
                throw new Exception($"Type {type.Name} is not equals to required type {typeof(L).Name}");
            }

            L obj = Activator.CreateInstance<L>();
            if (obj != null)
            {
                L lda = obj;
                short aCollectionVersion = reader.ReadInt16();
                lda.Version = aCollectionVersion;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();
                    short aObjectVersion = reader.ReadInt16();
                    var objType = _typeDef.FirstOrDefault(x => x.Value == aObjectTypeId).Key;

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    lda.BinaryReadElements(this, reader, lda.Version, aObjectVersion, aObjectTypeId, aObjectCount);
                }
            }
            else
            {
                throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
            }
            return obj;
        }

        /// <summary>
        /// Reads the layout of _BinaryWriteSimpleList. The element reader is chosen from T's id in
        /// the type table rather than from the id in the stream.
        /// </summary>
        L IBinaryListTypeIO._BinaryReadSimpleList<L, T>(BinaryReader reader)
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                return default(L);
            }
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            if (!type.Equals(typeof(L)))
            {
                throw new Exception($"Type {type.Name} is not equals to required type {typeof(L).Name}");
            }

            L obj = Activator.CreateInstance<L>();
            if (obj != null)
            {
                L lda = obj;
                IBinaryBase iba = (IBinaryBase)obj;
                short aCollectionVersion = reader.ReadInt16();
                iba.Version = aCollectionVersion;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    // There is no element version here, because simple lists do not write one.
                    short aObjectTypeId = reader.ReadInt16();

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    ((IBinaryListTypeIO)this).TypedBinaryReadSimpleListElements<T>(lda, reader, aCollectionVersion, aObjectTypeId, aObjectCount);
                }
            }
            else
            {
                throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
            }
            return obj;
        }
        /// <summary>
        /// Like _BinaryReadSimpleList, but without T. The private IList reader switches on the
        /// element type id taken from the stream instead.
        /// </summary>
        L IBinaryListTypeIO.BinaryReadSimpleList<L>(BinaryReader reader)
        {
            short typeID = reader.ReadInt16();
            if (typeID == NullInstance)
            {
                return default(L);
            }
            Type type = _typeDef.FirstOrDefault(x => x.Value == typeID).Key;
            if (!type.Equals(typeof(L)))
            {
                throw new Exception($"Type {type.Name} is not equals to required type {typeof(L).Name}");
            }

            L obj = Activator.CreateInstance<L>();
            if (obj != null)
            {
                L lda = obj;
                IBinaryBase iba = (IBinaryBase)obj;
                short aCollectionVersion = reader.ReadInt16();
                iba.Version = aCollectionVersion;

                int aObjectCount = reader.ReadInt32();
                if (aObjectCount > 0)
                {
                    short aObjectTypeId = reader.ReadInt16();

                    bool hasFixedSizeData = reader.ReadBoolean();
                    if (hasFixedSizeData)
                    {
                        int fixedSizeInstanceSize = reader.ReadInt32();
                    }

                    this.TypedBinaryReadSimpleListElements(lda, reader, aCollectionVersion, aObjectTypeId, aObjectCount);
                }
            }
            else
            {
                throw new Exception($"The type {typeof(L).Name} is not descendent of {typeof(IBinaryListAccess).Name}.");
            }
            return obj;
        }

        /// <summary>
        /// Clears the list first, so any existing content is replaced. Then aObjectCount instances
        /// of aObjectType are created and each reads its body with the shared element version.
        /// </summary>
        private int BinaryReadListData(IList list, BinaryReader reader, int aCollectionVersion, short aObjectVersion,
            Type aObjectType, int aObjectCount)
        {
            list.Clear();
            int readBytes = 0;
            for (int i = 0; i < aObjectCount; i++)
            {
                IBinaryAccess o = (IBinaryAccess)Activator.CreateInstance(aObjectType);
                readBytes += o.BinaryRead(this, reader, aObjectVersion);
                list.Add(o);
            }
            return readBytes;
        }

        /// <summary>
        /// Clears and refills the list with aObjectCount new T instances. Each one parses its body
        /// with the version from the list header.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryReadListElements<T>(List<T> list, BinaryReader reader, int aCollectionVersion, short aObjectVersion, int aObjectCount)
        {
            list.Clear();
            int readBytes = 0;
            for (int i = 0; i < aObjectCount; i++)
            {
                T o = Activator.CreateInstance<T>();
                readBytes += o.BinaryRead(this, reader, aObjectVersion);
                list.Add(o);
            }
            return readBytes;
        }
        /// <summary>
        /// Same as TypedBinaryReadListElements, but reads from a raw Stream through a new
        /// BinaryReader created here.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryListElementsFromStream<T>(List<T> list, Stream input, int aCollectionVersion, short aObjectVersion, int aObjectCount)
        {
            BinaryReader reader = new BinaryReader(input);
            list.Clear();
            int readBytes = 0;
            for (int i = 0; i < aObjectCount; i++)
            {
                T o = Activator.CreateInstance<T>();
                readBytes += o.BinaryRead(this, reader, aObjectVersion);
                list.Add(o);
            }
            return readBytes;
        }
        /// <summary>
        /// Dispatches on T's id in the type table. Only the Bool and Int32 ids have readers, and
        /// any other id throws NotImplementedException after the list has already been cleared.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryReadSimpleListElements<T>(List<T> list, BinaryReader reader, short aCollectionVersion, short aElementTypeId, int aElementCount)
        {
            list.Clear();
            int resultBytes = 0;

            short typeID = _typeDef[typeof(T)];
            switch (typeID)
            {
                case 128: //BinaryTypeDef._intBool:
                    resultBytes = this._private_TypedBinaryReadSimpleListElements_Bool((IList<bool>)list, reader,
                        aCollectionVersion, aElementCount);
                    break;
                case 136: //BinaryTypeDef._intInt32:
                    resultBytes = this._private_TypedBinaryReadSimpleListElements_Int32((IList<int>)list, reader,
                        aCollectionVersion, aElementCount);
                    break;

                case 129: //BinaryTypeDef._intSByte:
                case 130: //BinaryTypeDef._intByte:
                case 131: //BinaryTypeDef._intInt16:
                case 132: //BinaryTypeDef._intUInt16:
                case 133: //BinaryTypeDef._intUInt32:
                case 134: //BinaryTypeDef._intInt64:
                case 135: //BinaryTypeDef._intUInt64:
                case 142: //BinaryTypeDef._intDateTime:
                case 143: //BinaryTypeDef._intString:
                default:
                    throw new NotImplementedException($"Currently not implemented for element type ID {typeID}.");
            }
            return resultBytes;
        }

        /// <summary>
        /// One BinaryReader.ReadBoolean, a single byte, per element. Elements are appended, so the
        /// caller clears the list first.
        /// </summary>
        private int _private_TypedBinaryReadSimpleListElements_Bool(IList<bool> list, BinaryReader reader,
            int aCollectionVersion, int aElementCount)
        {
            int readBytes = 0;
            for (int i = 0; i < aElementCount; i++)
            {
                var v = reader.ReadBoolean();
                list.Add(v);
            }
            return readBytes;
        }
        private int _private_TypedBinaryReadSimpleListElements_Int32(IList<int> list, BinaryReader reader,
            int aCollectionVersion, int aElementCount)
        {
            int readBytes = 0;
            for (int i = 0; i < aElementCount; i++)
            {
                var v = reader.ReadInt32();
                list.Add(v);
            }
            return readBytes;
        }

        /// <summary>
        /// Adds each key read with default(V) as its value. A duplicate key in the stream makes
        /// IDictionary.Add throw.
        /// </summary>
        private int _private_TypedBinaryReadDictionaryKeys_Bool<V>(IDictionary<bool, V> list, BinaryReader reader,
            int aCollectionVersion, int aElementCount)
        {
            int readBytes = 0;
            for (int i = 0; i < aElementCount; i++)
            {
                var v = reader.ReadBoolean();
                list.Add(v, default(V));
            }
            return readBytes;
        }
        private int _private_TypedBinaryReadDictionaryKeys_Int32<V>(IDictionary<int, V> list, BinaryReader reader,
            int aCollectionVersion, int aElementCount)
        {
            int readBytes = 0;
            for (int i = 0; i < aElementCount; i++)
            {
                var v = reader.ReadInt32();
                list.Add(v, default(V));
            }
            return readBytes;
        }

        /// <summary>
        /// The non-generic version of the simple list reader. Its switch uses the id from the
        /// stream, and the cast to List&lt;bool&gt; or List&lt;int&gt; requires the list's actual
        /// element type to match that id.
        /// </summary>
        private int TypedBinaryReadSimpleListElements(IList list, BinaryReader reader, short aCollectionVersion, short aElementTypeId,
            int aElementCount)
        {
            list.Clear();
            int readBytes = 0;

            switch (aElementTypeId)
            {
                case 128: //BinaryTypeDef._intBool:
                    List<bool> rBool = (List<bool>)list;
                    this._private_TypedBinaryReadSimpleListElements_Bool(rBool, reader,
                        aCollectionVersion, aElementCount);
                    break;
                case 136: //BinaryTypeDef._intInt32:
                    List<int> rInt32 = (List<int>)list;
                    this._private_TypedBinaryReadSimpleListElements_Int32(rInt32, reader,
                        aCollectionVersion, aElementCount);
                    break;

                case 129: //BinaryTypeDef._intSByte:
                case 130: //BinaryTypeDef._intByte:
                case 131: //BinaryTypeDef._intInt16:
                case 132: //BinaryTypeDef._intUInt16:
                case 133: //BinaryTypeDef._intUInt32:
                case 134: //BinaryTypeDef._intInt64:
                case 135: //BinaryTypeDef._intUInt64:
                case 142: //BinaryTypeDef._intDateTime:
                case 143: //BinaryTypeDef._intString:
                default:
                    throw new NotImplementedException($"Currently not implemented for element type ID {aElementTypeId}.");
            }
            return readBytes;
        }
        /// <summary>
        /// Writes each element's body in order. Every element must implement IBinaryAccess,
        /// otherwise the cast throws.
        /// </summary>
        private int BinaryWriteListData(IList list, BinaryWriter writer)
        {
            int writeBytes = 0;
            for (int i = 0; i < list.Count; i++)
            {
                IBinaryAccess o = (IBinaryAccess)list[i];
                writeBytes += o.BinaryWrite(this, writer);
            }
            return writeBytes;
        }

        /// <summary>
        /// Writes only the element bodies. The element header must already have been written, as
        /// _BinaryWriteList does.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryWriteListElements<T>(IList<T> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            for (int i = 0; i < list.Count; i++)
            {
                IBinaryAccess o = (IBinaryAccess)list[i];
                writeBytes += o.BinaryWrite(this, writer);
            }
            return writeBytes;
        }

        /// <summary>
        /// An empty list writes nothing at all, not even the element type id. The caller's header
        /// must therefore carry the count so that the reader knows not to expect a header.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryWriteListContent<T>(IList<T> list, BinaryWriter writer)
        {
            Type type = typeof(T);
            if (list.Count == 0) return 0;
            short typeID = _typeDef[type];
            writer.Write(typeID);

            // The first element's version and size describe all the elements that follow.
            IBinaryAccess val = (IBinaryAccess)list[0];
            writer.Write(val.Version); // first item instance version
            if (val.IsFixedSize)
            {
                writer.Write(true); // this is fixed size instances
                writer.Write(val.StorageSize);
            }
            else
            {
                writer.Write(false); //this is not fixed size instances
            }

            int writeBytes = 0;
            for (int i = 0, n = list.Count; i < n; i++)
            {
                IBinaryAccess o = (IBinaryAccess)list[i];
                writeBytes += o.BinaryWrite(this, writer);
            }
            return writeBytes;
        }

        /// <summary>
        /// Writes the header and then elements from index skipFirst to the end. For 5 elements and
        /// skipFirst 2, elements 2, 3 and 4 are written. When nothing is left, for example 3
        /// elements with skipFirst 3, nothing is written and 0 is returned.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryWriteListContentPart<T>(IList<T> list, BinaryWriter writer, int skipFirst)
        {
            Type type = typeof(T);
            if (list.Count - skipFirst <= 0) return 0;
            short typeID = _typeDef[type];
            writer.Write(typeID);

            // The header always comes from list[0], even when that element is among the ones
            // skipped.
            IBinaryAccess val = (IBinaryAccess)list[0];
            writer.Write(val.Version); // first item instance version
            if (val.IsFixedSize)
            {
                writer.Write(true); // this is fixed size instances
                writer.Write(val.StorageSize);
            }
            else
            {
                writer.Write(false); //this is not fixed size instances
            }

            int writeBytes = 0;
            for (int i = skipFirst, n = list.Count; i < n; i++)
            {
                IBinaryAccess o = (IBinaryAccess)list[i];
                writeBytes += o.BinaryWrite(this, writer);
            }
            return writeBytes;
        }
        /// <summary>
        /// Writes the list's id, a partial header and partial content into a new MemoryStream. The
        /// stream's position is left after the last byte, so a reader has to seek back to 0 first.
        /// </summary>
        Stream IBinaryListTypeIO.TypedBinaryListContentToStream<L, T>(L list, int skipFirst)
        {
            var tMemStr = new MemoryStream();
            var tWriter = new BinaryWriter(tMemStr);
            {
                // The id comes from the list's FullType property rather than from typeof(L).
                System.Type tType = list.FullType;
                short tTypeID = _typeDef[tType];
                tWriter.Write(tTypeID);

                list.BinaryWriteHeaderPart(tWriter, skipFirst);
                list.BinaryWriteContentPart(this, tWriter, skipFirst);
            }
            return tMemStr;
        }

        /// <summary>
        /// Writes the element type id and the blittable flag with its size, then the values. Only
        /// the Bool and Int32 ids are written here; any other id throws after the header has
        /// already been written.
        /// </summary>
        int IBinaryListTypeIO.TypedBinaryWriteSimpleListElements<T>(IList<T> list, BinaryWriter writer)
        {
            Type type = typeof(T);
            short typeID = _typeDef[type];
            writer.Write(typeID);

            if (_typeDef.IsKnownSystemBlittableType(typeID))
            {
                writer.Write(true); // this is fixed size instances
                writer.Write(_typeDef.BlittableSize(typeID));
            }
            else
            {
                writer.Write(false); //this is not fixed size instances
            }

            int writeBytes = 0;
            switch (typeID)
            {
                case 128: //BinaryTypeDef._intBool:
                    var l128 = (List<bool>)list;
                    writeBytes = this._private_TypedBinaryWriteSimpleListElements_bool(l128, writer);
                    break;
                case 129: //BinaryTypeDef._intSByte:
                case 130: //BinaryTypeDef._intByte:
                case 131: //BinaryTypeDef._intInt16:
                case 132: //BinaryTypeDef._intUInt16:
                case 133: //BinaryTypeDef._intUInt32:
                case 134: //BinaryTypeDef._intInt64:
                case 135: //BinaryTypeDef._intUInt64:
                case 142: //BinaryTypeDef._intDateTime:
                case 143: //BinaryTypeDef._intString:
                default:
                    throw new NotImplementedException($"Currently not implemented for element type ID {typeID}.");
                // Placing this case after default is legal in C#, because the switch matches by
                // value, so an Int32 id still reaches this branch.
                case 136: //BinaryTypeDef._intInt32:
                    var l136 = (List<int>)list;
                    writeBytes = this._private_TypedBinaryWriteSimpleListElements_Int32(l136, writer);
                    break;

            }
            return writeBytes;
        }


        /// <summary>
        /// Four bytes per value through BinaryWriter.Write(int), with no count or separators. The
        /// count has to be stored by the caller.
        /// </summary>
        private int _private_TypedBinaryWriteSimpleListElements_Int32(IList<int> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                for (int i = 0, n = list.Count; i < n; i++)
                {
                    var v = list[i];
                    writer.Write(v);
                }
                return writeBytes;
            }
        }

        private int _private_TypedBinaryWriteSimpleListElements_Int16(IList<short> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                for (int i = 0, n = list.Count; i < n; i++)
                {
                    var v = list[i];
                    writer.Write(v);
                }
                return writeBytes;
            }
        }
        private int _private_TypedBinaryWriteSimpleListElements_bool(IList<bool> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                for (int i = 0, n = list.Count; i < n; i++)
                {
                    var v = list[i];
                    writer.Write(v);
                }
                return writeBytes;
            }
        }
        /// <summary>
        /// Writes only the keys, in the dictionary's enumeration order. The values have to be
        /// written separately, in the same order.
        /// </summary>
        private int _private_TypedBinaryWriteDictionaryKeys_Int32<V>(IDictionary<int, V> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                foreach (var k in list)
                {
                    int v = k.Key;
                    writer.Write(v);
                }
                return writeBytes;
            }
        }
        private int _private_TypedBinaryWriteDictionaryKeys_Int16<V>(IDictionary<short, V> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                foreach (var k in list)
                {
                    short v = k.Key;
                    writer.Write(v);
                }
                return writeBytes;
            }
        }

        private int _private_TypedBinaryWriteDictionaryKeys_bool<V>(IDictionary<bool, V> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                foreach (var k in list)
                {
                    bool v = k.Key;
                    writer.Write(v);
                }
                return writeBytes;
            }
        }
        /// <summary>
        /// Writes only the values, in enumeration order. This order must match the order in which
        /// keys are written for the two to be paired up again.
        /// </summary>
        private int _private_TypedBinaryWriteDictionaryValues_Int32<K>(IDictionary<K, int> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                foreach (var k in list)
                {
                    int v = k.Value;
                    writer.Write(v);
                }
                return writeBytes;
            }
        }
        private int _private_TypedBinaryWriteDictionaryValues_Int16<K>(IDictionary<K, short> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                foreach (var k in list)
                {
                    short v = k.Value;
                    writer.Write(v);
                }
                return writeBytes;
            }
        }

        private int _private_TypedBinaryWriteDictionaryValues_bool<K>(IDictionary<K, bool> list, BinaryWriter writer)
        {
            int writeBytes = 0;
            {
                foreach (var k in list)
                {
                    bool v = k.Value;
                    writer.Write(v);
                }
                return writeBytes;
            }
        }

        /// <summary>
        /// Each element is passed to writer.Write through dynamic, so the overload is chosen by its
        /// runtime type. For example, an int writes 4 bytes and a bool writes 1 byte. An element
        /// type without a matching Write overload fails at run time.
        /// </summary>
        private int TypedBinaryWriteSimpleListElements(IList list, BinaryWriter writer)
        {
            int writeBytes = 0;
            for (int i = 0; i < list.Count; i++)
            {
                dynamic v = list[i];
                writer.Write(v);
            }
            return writeBytes;
        }

        /// <summary>
        /// Reads aElementCount key and value pairs. The key and value readers are built once from
        /// the type table before the loop starts.
        /// </summary>
        int IBinaryDictionaryTypeIO.TypedBinaryReadDictionaryElements<K, V>(Dictionary<K, V> list, BinaryReader reader, int aCollectionVersion, short aElementVersion, int aElementCount)
        {
            list.Clear();
            short keyTypeID = _typeDef[typeof(K)];
            bool isKeyOfKnownSystemBlittableType = _typeDef.IsKnownSystemBlittableType(keyTypeID);
            // Types that are not blittable are read as IBinaryBase bodies through
            // CreateAndReadObjectData3. Blittable types are read with the raw BinaryReader call.
            Func<K> keyReader = this.GetReadAction<K>(!isKeyOfKnownSystemBlittableType, isKeyOfKnownSystemBlittableType, keyTypeID, reader);
            short valueTypeID = _typeDef[typeof(V)];
            bool isValueOfKnownSystemBlittableType = _typeDef.IsKnownSystemBlittableType(valueTypeID);
            Func<V> valueReader = this.GetReadAction<V>(!isValueOfKnownSystemBlittableType, isValueOfKnownSystemBlittableType, valueTypeID, reader);
            // The key is read before the value for each pair, matching the key-then-value loop in
            // TypedBinaryWriteDictionaryContent.
            for (int i = 0; i < aElementCount; i++)
            {
                K key = keyReader();
                V value = valueReader();
                // Dictionary.Add throws ArgumentException if a key read from the stream is already
                // present.
                list.Add(key, value);
            }
            return 0;
        }

        public void F<Z>()
        {

            Dlg_Out<IBinaryAccess> o1 = Out_Int32;
            IDictionary<int, IBinaryAccess> dict = null;
            {


                BinaryWriter writer = new BinaryWriter((Stream)null);
                {
                    Dlg_Out<IBinaryAccess> valueWriter = (IBinaryAccess v) => v.BinaryWrite(this, writer);
                    OutputFuncIntT<IBinaryAccess>(dict, o1, writer);
                }
                {
                    OutputFuncKV<int, IBinaryAccess>(dict, (int k) => writer.Write(k), (IBinaryAccess v) => v.BinaryWrite(this, writer));
                }
            }
        }

        private void Out_Int32(int value)
        {

        }
        private void Out_Int32(IBinaryAccess value)
        {

        }
        /// <summary>
        /// Writes each int key directly and then passes the value to outputValue, entry by entry,
        /// so keys and values alternate in the output.
        /// </summary>
        private void OutputFuncIntT<T>(IDictionary<int, T> dict, Dlg_Out<T> outputValue, BinaryWriter writer)
        {
            foreach (KeyValuePair<int, T> p in dict)
            {
                writer.Write(p.Key);
                outputValue(p.Value);
            }
        }
        /// <summary>
        /// Same alternating key and value output as OutputFuncIntT, with both key and value written
        /// through delegates.
        /// </summary>
        private void OutputFuncKV<K, V>(IDictionary<K, V> dict, Dlg_Out<K> outputKey, Dlg_Out<V> outputValue)
        {
            Dlg_Out<K> outputKey2 = outputKey;
            foreach (KeyValuePair<K, V> p in dict)
            {
                outputKey2(p.Key);
                outputValue(p.Value);
            }
        }

        private void xxx<V>(IDictionary<int, V> list, BinaryReader reader) where V : IBinaryAccess
        {
            foreach (KeyValuePair<int, V> p in list)
            {
                p.Value.BinaryRead(this, reader, 0);
            }
        }

        /// <summary>
        /// Writes the type id of the inner objects followed by their version and size information.
        /// </summary>
        /// <returns>True, if the inner object type is a descendant of IBinaryBase</returns>
        private bool _WriteInnerTypeInfo<T>(
            T firstObj, BinaryWriter writer, out bool isInnerKeyObjOfKnownSystemBlittableType)
        {
            Type type = typeof(T);
            short typeID = _typeDef[type];
            // True when T is an IBinaryBase. In that case a version follows the id, and firstObj
            // must not be null, because its Version and size are read.
            bool isInnerKeyObjOfUnknownType = typeof(IBinaryBase).IsAssignableFrom(typeof(T));
            isInnerKeyObjOfKnownSystemBlittableType = false;
            writer.Write(typeID);

            if (isInnerKeyObjOfUnknownType)
            {
                var iba = (IBinaryBase)firstObj;
                writer.Write(iba.Version);

                if (iba.IsFixedSize)
                {
                    writer.Write(true);
                    writer.Write(iba.StorageSize);
                    return isInnerKeyObjOfUnknownType;
                }
                writer.Write(false);
                return isInnerKeyObjOfUnknownType;
            }

            // Non-IBinaryBase types get the fixed-size flag only if the table marks them as
            // blittable. Only then is the out flag set, and GetWriteAction and GetReadAction
            // depend on it.
            if (_typeDef.IsKnownSystemBlittableType(typeID))
            {
                writer.Write(true);
                writer.Write(_typeDef.BlittableSize(typeID));
                isInnerKeyObjOfKnownSystemBlittableType = true;
                return isInnerKeyObjOfUnknownType;
            }
            else
            {
                writer.Write(false);
                return isInnerKeyObjOfUnknownType;
            }
        }

        /// <summary>
        /// Writes the key header and the value header, both taken from the first entry, and then
        /// every key and value pair. An empty dictionary makes First() throw
        /// InvalidOperationException, so callers have to handle a zero count before calling.
        /// </summary>
        int IBinaryDictionaryTypeIO.TypedBinaryWriteDictionaryContent<K, V>(Dictionary<K, V> list, BinaryWriter writer)
        {
            var tFirstKV = list.First();

            Type tKType = typeof(K);
            short tKTypeID = _typeDef[tKType];
            bool tIsKInnerObjGenericBinaryAccess = this._WriteInnerTypeInfo<K>(tFirstKV.Key, writer, out bool tIsKInnerObjOfKnownSystemBlittableType);

            Type tVType = typeof(V);
            short tVTypeID = _typeDef[tVType];

            bool tIsVInnerObjGenericBinaryAccess = this._WriteInnerTypeInfo<V>(tFirstKV.Value, writer, out bool tIsVInnerObjOfKnownSystemBlittableType);

            int writeBytes = 0;
            int valueSize = 0;
            var keyWriteAction = this.GetWriteAction<K>(tIsKInnerObjGenericBinaryAccess, tIsKInnerObjOfKnownSystemBlittableType, tKTypeID, writer);
            var valueWriteAction = this.GetWriteAction<V>(tIsVInnerObjGenericBinaryAccess, tIsVInnerObjOfKnownSystemBlittableType, tVTypeID, writer);
            // All keys and values are written by delegates chosen from the headers, without a
            // per-entry id. Every entry must therefore share the first entry's types and versions.
            foreach (KeyValuePair<K, V> p in list)
            {
                keyWriteAction(p.Key);
                valueWriteAction(p.Value);
            }
            return writeBytes + valueSize;
        }

        /// <summary>
        /// Returns a writer bound to the given writer. IBinaryBase types go to BinaryWriteData.
        /// Blittable types with the Bool or Int32 id go to the matching BinaryWriter.Write
        /// overload. When both flags are false, the result is null.
        /// </summary>
        private Action<T> GetWriteAction<T>(bool isInnerKeyObjAccess, bool isInnerKeyObjOfKnownSystemBlittableType,
            short innerKeyObjTypeId, BinaryWriter writer)
        {
            Action<T> tKWrite = null;
            if (isInnerKeyObjAccess)
            {
                // BinaryWriteData is looked up by name with the parameter types BinaryWriter and
                // T. The closure then supplies this instance and the writer.
                var valueWriteAction
                    = DelegateBuilder.BuildWriterDelegate<IBinaryTypeIO, Action<IBinaryTypeIO, BinaryWriter, T>, T>(
                        "BinaryWriteData", new Type[] { typeof(BinaryWriter), typeof(T) });
                tKWrite = (T v) => valueWriteAction(this, writer, v);
            }
            else
            {
                if (isInnerKeyObjOfKnownSystemBlittableType)
                {
                    // For blittable types, only the Bool and Int32 ids have writers. The other ids
                    // listed here throw NotImplementedException when the action is built, before
                    // any element is written.
                    switch (innerKeyObjTypeId)
                    {
                        case 128: //BinaryTypeDef._intBool:
                            var keyAction = DelegateBuilder.BuildWriterDelegate<BinaryWriter, Action<BinaryWriter, T>, T>(
                                "Write", new Type[] { typeof(T) });
                            tKWrite = (T k) => keyAction(writer, k);
                            break;
                        case 129: //BinaryTypeDef._intSByte:
                        case 130: //BinaryTypeDef._intByte:
                        case 131: //BinaryTypeDef._intInt16:
                        case 132: //BinaryTypeDef._intUInt16:
                        case 133: //BinaryTypeDef._intUInt32:
                        case 134: //BinaryTypeDef._intInt64:
                        case 135: //BinaryTypeDef._intUInt64:
                        case 142: //BinaryTypeDef._intDateTime:
                        case 143: //BinaryTypeDef._intString:
                        default:
                            throw new NotImplementedException(
                                $"Currently not implemented for element type ID {innerKeyObjTypeId}.");
                        case 136: //BinaryTypeDef._intInt32:
                            var keyActionInt = DelegateBuilder.BuildWriterDelegate<BinaryWriter, Action<BinaryWriter, T>, T>(
                                "Write", new Type[] { typeof(T) });
                            tKWrite = (T k) => keyActionInt(writer, k);
                            break;
                    }
                }
            }

            return tKWrite;
        }

        /// <summary>
        /// Returns a reader bound to the given BinaryReader, built the same way as GetWriteAction:
        /// an object path through CreateAndReadObjectData3, and a raw path through ReadBoolean or
        /// ReadInt32.
        /// </summary>
        private Func<T> GetReadAction<T>(bool isInnerKeyObjAccess, bool isInnerKeyObjOfKnownSystemBlittableType,
            short innerKeyObjTypeId, BinaryReader reader)
        {
            // Captured by the closure below, so every object read through this reader gets version
            // 0.
            short valueVersion = 0;

            Func<T> keyReader = null;
            if (isInnerKeyObjAccess)
            {
                Func<BinaryTypeIO, BinaryReader, FastObjectFactory.CreateGenericObject<T>, short, T> valueReader
                    = DelegateBuilder.BuildGenericReaderDelegate<
                        BinaryTypeIO,
                        Func<BinaryTypeIO, BinaryReader, FastObjectFactory.CreateGenericObject<T>, short, T>,
                        T>("CreateAndReadObjectData3");
                // The factory is created once and reused for every element the delegate reads.
                var creator = FastObjectFactory.CreateObjectFactory<T>();

                keyReader = () => valueReader(this, reader, creator, valueVersion);
            }
            else
            {
                if (isInnerKeyObjOfKnownSystemBlittableType)
                {
                    switch (innerKeyObjTypeId)
                    {
                        case 128: //BinaryTypeDef._intBool:
                            var getKey = DelegateBuilder.BuildReaderDelegate<BinaryReader, Func<BinaryReader, T>, T>(
                                "ReadBoolean");
                            keyReader = () => getKey(reader);
                            break;
                        case 129: //BinaryTypeDef._intSByte:
                        case 130: //BinaryTypeDef._intByte:
                        case 131: //BinaryTypeDef._intInt16:
                        case 132: //BinaryTypeDef._intUInt16:
                        case 133: //BinaryTypeDef._intUInt32:
                        case 134: //BinaryTypeDef._intInt64:
                        case 135: //BinaryTypeDef._intUInt64:
                        case 142: //BinaryTypeDef._intDateTime:
                        case 143: //BinaryTypeDef._intString:
                        default:
                            throw new NotImplementedException(
                                $"Currently not implemented for element type ID {innerKeyObjTypeId}.");
                        case 136: //BinaryTypeDef._intInt32:
                            var keyActionInt = DelegateBuilder.BuildReaderDelegate<BinaryReader, Func<BinaryReader, T>, T>(
                                "ReadInt32");
                            keyReader = () => keyActionInt(reader);
                            break;
                    }
                }
            }

            return keyReader;
        }
        /// <summary>
        /// Writes each item's body in enumeration order, with no count or header.
        /// </summary>
        private int _private_TypedBinaryWriteEnumerable<T>(IEnumerable<T> enumerable, BinaryWriter writer) where T : IBinaryAccess
        {
            int writeBytes = 0;
            foreach (var eable in enumerable)
            {
                var val = (IBinaryAccess)eable;
                writeBytes += val.BinaryWrite(this, writer);
            }
            return writeBytes;
        }

        private int _private_TypedBinaryReadDictionaryData<K, V>(IDictionary<K, V> list,
            BinaryReader reader, int count, short valueVersion)
        {
            int labadaUpdate = 0;

            Func<BinaryReader, K> keyReader = DelegateBuilder.BuildDelegate2<BinaryReader, Func<BinaryReader, K>>(2, "Read", new[] { typeof(K) });
            _private_TypedBinaryReadDictionaryData<K, V>(list, reader, 5, (BinaryReader k) => { return keyReader(reader); }, null);

            Func<BinaryReader, short, V> valueReader = DelegateBuilder.BuildDelegate2<BinaryReader, Func<BinaryReader, short, V>>(2, "Read", new[] { typeof(K) });
            _private_TypedBinaryReadDictionaryData<K, V>(list, reader, 5, (BinaryReader k) => { return keyReader(reader); }, (BinaryReader v) => { return valueReader(reader, 0); });

            var valueReader2
                = DelegateBuilder.BuildGenericReaderDelegate<
                    BinaryTypeIO,
                    Func<BinaryTypeIO, BinaryReader, FastObjectFactory.CreateGenericObject<V>, short, V>,
                    V>("CreateAndReadObjectData3");
            var creator = FastObjectFactory.CreateObjectFactory<V>();
            Func<K> kReader = () => { return keyReader(reader); };
            Func<V> vReader = () => { return valueReader2(this, reader, creator, valueVersion); };
            _private_TypedBinaryReadDictionaryData<K, V>(list, reader, 5, (BinaryReader k) => { return kReader(); }, (BinaryReader v) => { return vReader(); });

            for (int i = 0; i < count; i++)
            {
            }
            return labadaUpdate;
        }
        private int _private_TypedBinaryReadDictionaryData<K, V>(IDictionary<K, V> list,
            BinaryReader reader, int count, Func<BinaryReader, K> keyAction, Func<BinaryReader, V> valueAction)
        {
            int labadaUpdate = 0;
            for (int i = 0; i < count; i++)
            {
                keyAction(reader);
            }
            return labadaUpdate;
        }
        private int _private_TypedBinaryReadDictionaryData<K, V>(IDictionary<K, V> list,
            BinaryReader reader, int count, Action readKeyValue)
        {
            int labadaUpdate = 0;
            for (int i = 0; i < count; i++)
            {
                readKeyValue();
            }
            return labadaUpdate;
        }
        private int _private_TypedBinaryReadDictionaryData2<K, V>(IDictionary<K, V> list,
            BinaryReader reader, int count, Func<K> keyAction
            )
        {
            int labadaUpdate = 0;
            for (int i = 0; i < count; i++)
            {
                keyAction();
            }
            return labadaUpdate;
        }

        /// <summary>
        /// A thin wrapper around BinaryReader.ReadInt16, which reads 2 bytes in little-endian
        /// order.
        /// </summary>
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public short ReadInt16Data(BinaryReader br)
        {
            return br.ReadInt16();
        }
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public int ReadInt32Data(BinaryReader br)
        {
            return br.ReadInt32();
        }
        [TargetedPatchingOptOut("Performance critical to inline across NGen image boundaries")]
        public Int64 ReadInt64ata(BinaryReader br)
        {
            return br.ReadInt64();
        }
    }
}
