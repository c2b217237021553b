/*
 * Contract for fetching fixed-disk details; null signals a failed read.
 */
using HardwareInfo.Models;
using System.Collections.Generic;

namespace HardwareInfo
{
    public interface IHardwareInfoProvider
    {
        List<HDDModel> GetHDDInfo();
    }
}
