/*
 * Defect-file subclass that fills its local index buffer from a remote file service. The first
 * refresh asks for all index data and later ones only for entries added since. Each batch is
 * copied into indexFile.IndexData right after the entries already held. knownIndexData counts
 * those entries.
 */
using System.IO;
using RemotableObjects.WcfService.Interface;
using TubeRecorder.DefectFile;

namespace RemotableObjects.WcfClient
{
public  class nqWcfDefectFile : nqDefectFile
{
    private IWcfFileService _remoteProvider;

    public nqWcfDefectFile(IWcfFileService aRemoteProvider,string aFilePath, string aFileName, uint aMaxNumberOfEntries) : base(aFilePath, aFileName, aMaxNumberOfEntries)
    {
        _remoteProvider =  aRemoteProvider;
    }

    /// <summary>
    /// Number of index entries already copied; zero makes the next refresh fetch everything.
    /// </summary>
    protected int knownIndexData = 0;
    
    protected override void UpdateIndexFile()
    {
        var stream = knownIndexData > 0 ? (_remoteProvider.GetNewIndexData()) : (_remoteProvider.GetAllIndexData());

        using (var reader  =  new BinaryReader(stream))
        {
        // The stream opens with an Int32 entry count; only when it is positive are an entry size
        // and the entry bytes read.
        int newNumber = reader.ReadInt32();
        if ( newNumber> 0)
        {
            uint sizeOfEntry= reader.ReadUInt32();
            // With 10 known entries of 16 bytes and 5 new ones, offset is 160 and length 80, so
            // buffer bytes 160 to 239 are filled; long arithmetic keeps the products from
            // overflowing before the bounds check.
            long offset = (long)knownIndexData * sizeOfEntry;
            long length = (long)sizeOfEntry * newNumber;
            long capacity = indexFile.IndexData.Length;
            if (sizeOfEntry == 0 || offset > capacity || length > capacity - offset)
                throw new InvalidDataException("Index data does not fit into the index buffer.");
            int sizeToCopy = (int)length;
            using (var ms = new MemoryStream(indexFile.IndexData, (int)offset, sizeToCopy))
                reader.BaseStream.CopyTo(ms, (int)ms.Length);

            knownIndexData += newNumber;
            indexFile.TotalNumberOfEntries = knownIndexData;

        }        
        }
    }
}
}
