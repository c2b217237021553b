/*
 * The minimal client view that commands need: a connection check and sending a value.
 */
namespace JalbeNix.TelnetCommandServer
{
    public interface ICommandClient
    {
        bool IsConnected { get; }
        void Send(object value);
    }
}
