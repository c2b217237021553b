/*
 * Adapter that gives commands the ICommandClient view of a Client: its connection state and a Send
 * that converts any value with ToString.
 */
namespace JalbeNix.TelnetCommandServer
{
    internal class CommandClient : ICommandClient
    {
        private Client m_Client;

        internal CommandClient(Client c)
        {
            m_Client = c;
        }

        public bool IsConnected
        {
            get { return m_Client.Connected; }

        }

        public void Send(object value)
        {
            m_Client.SendMessage(value.ToString());
        }
    }
}
