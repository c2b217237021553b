/*
 * Void callback that receives only an int storage index, with no sender.
 */
namespace JalbeNix.RollMap
{
    public delegate void DataStorageSelectionEventHandler(int storageIndex);
}
