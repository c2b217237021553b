/*
 * Delegate type for a handler given net-counter data as a stream.
 */
namespace RemotableObjects.WcfService.Implementation
{
    using System.IO;

    public delegate void UpdateNetCountersDlg(Stream data);
}
