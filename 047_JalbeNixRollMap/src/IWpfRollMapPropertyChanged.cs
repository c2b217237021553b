/*
 * Single-event contract with an Action<bool> payload, inherited by the configuration interface.
 */
using System;

namespace JalbeNix.RollMap
{
    public interface IWpfRollMapPropertyChanged
    {
        event Action<bool> RollMapPropertyChanged;
    }
}
