/*
 * Names the login states a telnet client can be in.
 */
using NLog;

namespace JalbeNix.TelnetCommandServer
{
    internal enum EClientStatus
    {
        Guest,
        Authenticating,
        LoggedIn,
    }
}
