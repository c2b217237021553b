/*
 * Describes a roll ticket source by name, kind and path; UNCPath is the only member with a setter.
 */
namespace TubeContracts.Configuration
{
    using TubeContracts.Enums;


    public interface IRollTicketSourceInfo
    {
        bool IsLocalPress { get; }
        bool IsPress { get; }
        string Name { get; }
        SourceKind SourceKind { get; }
        string UNCIPPath { get; }
        string UNCPath { get; set; }

        string ToString();
    }
}
