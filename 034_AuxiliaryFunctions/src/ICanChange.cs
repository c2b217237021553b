/*
 * Adds to property-change notification a per-property check whose name defaults to the calling
 * member.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AuxiliaryFunctions
{
    public interface ICanChange : INotifyPropertyChanged
    {
        bool CanChangeMember([CallerMemberName] string propertyName = "");
    }
}
