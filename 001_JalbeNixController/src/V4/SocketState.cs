/*
 * Connection states named like TCP's states, from CLOSED to LAST_ACK.
 */
namespace JalbeNix.Controller.V4
{
    public enum SocketState
    {
        CLOSED, SYN_SENT, SYN_RCVD, ESTABLISHED,
        FIN_WAIT_1, FIN_WAIT_2, CLOSE_WAIT,
        LAST_ACK
    }
}
