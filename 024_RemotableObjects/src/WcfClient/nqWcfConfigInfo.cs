/*
 * Client-side reader that asks a remote config service for a binary stream and unpacks four 32-bit
 * integers from it into out parameters, in the order the service side wrote them.
 */
using System.IO;
using RemotableObjects.WcfService.Interface;

namespace RemotableObjects.WcfClient
{
public  class nqWcfConfigInfo
    {
        private IWcfConfigService         _remoteProvider;

        public nqWcfConfigInfo(IWcfConfigService aRemoteProvider)
        {
            _remoteProvider      =  aRemoteProvider;
        }

        public  void GetStaticSizes(out int aMaxNumberOfReferenceImagesPerRoll, out int aMaxNumberOfImagesPerLane, out int aMaximumNumberOfRepeatsPerRoll, out int aCurrentImagesPerLane)
        {
            // The reader takes the values in sequence, so a stream shorter than 16 bytes makes
            // ReadInt32 throw EndOfStreamException.
            BinaryReader rdr = new BinaryReader(_remoteProvider.GetStaticSizes());
            aMaxNumberOfReferenceImagesPerRoll =  rdr.ReadInt32();
            aMaxNumberOfImagesPerLane          =  rdr.ReadInt32();            
            aMaximumNumberOfRepeatsPerRoll     =  rdr.ReadInt32();
            aCurrentImagesPerLane              =  rdr.ReadInt32();

        }
    }
}
