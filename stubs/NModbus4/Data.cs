// Stand-in for the third-party NModbus4 library, which no registry serves: only what GalveRen calls.
// The data store holds the holding registers in a 1-origin collection: element 0 is a placeholder and
// Modbus address a is element a + 1, as in the library the callers were written against.
using System.Collections.ObjectModel;

namespace Modbus.Data
{
    public class ModbusDataCollection<TData> : Collection<TData>
    {
        internal ModbusDataCollection(int count)
        {
            for (int i = 0; i <= count; i++)
                Add(default(TData));
        }
    }

    public class DataStore
    {
        internal DataStore(int holdingRegistersCount)
        {
            HoldingRegisters = new ModbusDataCollection<ushort>(holdingRegistersCount);
        }

        public ModbusDataCollection<ushort> HoldingRegisters { get; private set; }
    }

    public static class DataStoreFactory
    {
        /// <summary>
        /// A store with every register set to 0; addresses 0..65534 can be read and written.
        /// </summary>
        public static DataStore CreateDefaultDataStore()
        {
            return new DataStore(ushort.MaxValue);
        }
    }
}
