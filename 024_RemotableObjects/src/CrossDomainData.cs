/*
 * Plain data holder pairing an integer input list with an aggregate value.
 */
using System.Collections.Generic;

namespace RemotableObjects
{
public  class CrossDomainData
    {
        public List<int> Input;
        public int Aggregate;
    }
}
