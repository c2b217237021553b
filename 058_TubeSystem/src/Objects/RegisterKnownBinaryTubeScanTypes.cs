/*
 * Builds the binary type table used to read and write tube scan data. The first read of Instance
 * runs GetInstance, which takes the shared BinaryTypeDef and pairs each scan data type with a
 * fixed numeric code. The filled table is then kept in mInstance for later reads.
 */
using TubeContracts.QLink;

namespace TubeSystem.Objects
{
    using TubeStorage.Binary;
    using Workflow.NetCounters;
    using Bookmarks;
    using Orders;

    public class RegisterKnownBinaryTubeScanTypes
    {
        #region Properties

        public static BinaryTypeDef mInstance = null;

        public static BinaryTypeDef Instance
        {
            get
            {
                // The ?? runs registration only on the first read; later reads return the cached
                // table unless mInstance is set back to null.
                mInstance = mInstance ?? GetInstance();
                return mInstance;
            }
        }

        private static BinaryTypeDef GetInstance()
        {
            BinaryTypeDef rv = BinaryTypeDef.Instance;

            // Each type, including the array forms of the lane lists, gets its own code from 1 to
            // 21, and rv is the shared BinaryTypeDef.Instance itself.
            rv.RegisterType(typeof(DefectsData), 1);
            rv.RegisterType(typeof(LaneDisabledStartStop), 2);
            rv.RegisterType(typeof(ListLaneDisabled), 3);
            rv.RegisterType(typeof(ListLaneDisabled[]), 4);
            rv.RegisterType(typeof(WasteStartStop), 5);
            rv.RegisterType(typeof(ListLaneWaste), 6);
            rv.RegisterType(typeof(ListLaneWaste[]), 7);
            rv.RegisterType(typeof(DefectBookmarksData), 8);
            rv.RegisterType(typeof(OffOn), 9);
            rv.RegisterType(typeof(ListOffOn), 10);
            rv.RegisterType(typeof(LaneError), 11);
            rv.RegisterType(typeof(ListLaneError), 12);
            rv.RegisterType(typeof(ListLaneError[]), 13);
            rv.RegisterType(typeof(DefectWorkflowData), 14);
            rv.RegisterType(typeof(ListUserWasteZone), 15);
            rv.RegisterType(typeof(UserWasteZone), 16);
            rv.RegisterType(typeof(LaneNetCountersSupport), 17);
            rv.RegisterType(typeof(WebNetCountersSupport), 18);
            rv.RegisterType(typeof(RollTicket), 19);
            rv.RegisterType(typeof(CustomizableBookmarkList), 20);
            rv.RegisterType(typeof(IRollTicket), 21);
            
            return rv;
        }

        #endregion
    }
}
