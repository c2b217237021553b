/*
 * Roll info selection flags; Any is the three ID bits, 0x07, and excludes every bit from 0x08
 * upward.
 */
using System;

namespace TubeContracts.Enums.QLink
{
    [Flags]
    public enum QLinkRollInfoSelectionFlags
    {
        None = 0,

        RollID = 0x01,

        OrderID = 0x02,

        ArticleID = 0x04,

        Any = RollID | OrderID | ArticleID,
        AddRoll = 0x08,
        GoodSample = 0x10,
        SwitchOrder = 0x20,
    }
}
