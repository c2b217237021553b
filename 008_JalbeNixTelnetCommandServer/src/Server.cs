/*
 * Runs a TCP command server on IPv4 that speaks a subset of telnet and VT100, turning each
 * client's byte stream into text lines and raising them as MessageReceived events. Each accepted
 * socket is paired with a Client in a dictionary, and each received byte passes through that
 * client's VT100Stack. The stack drops telnet negotiation bytes and turns the rest into editing
 * commands (characters, newline, arrows, backspace, delete). In interactive mode the server echoes
 * and redraws the line with cursor escapes and keeps history; otherwise it only collects
 * characters until a newline. start() must be called once before any client can connect, and
 * stop() ends the accept loop.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace JalbeNix.TelnetCommandServer
{
    /// <summary>
    /// Listener and per-client line editor; accept, receive and send all complete on asynchronous
    /// callbacks, so the client dictionary is locked wherever it is read or changed.
    /// </summary>
    internal class Server
    {
        /// <summary>
        /// Shared by every Server instance; only the accept loop writes to it.
        /// </summary>
        static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Public for callers that build multi-line messages.
        /// </summary>
        public const string END_LINE = "\r\n";
        public delegate void ConnectionBlockedEventHandler(IPEndPoint endPoint);
        public delegate void ConnectionEventHandler(Client c);
        public delegate void MessageReceivedEventHandler(Client c, String message);

        public event ConnectionEventHandler ClientConnected;
        public event ConnectionEventHandler ClientDisconnected;
        public event ConnectionBlockedEventHandler ConnectionBlocked;
        public event MessageReceivedEventHandler MessageReceived;

        private int port;
        private Socket serverSocket;
        private IPAddress ip;
        /// <summary>
        /// Checked only after a connection has been accepted, so while it is false clients still
        /// connect briefly before being closed.
        /// </summary>
        private Boolean acceptIncomingConnections;
        /// <summary>
        /// Maps each client socket to its Client; the dictionary itself is the lock object used by
        /// every method that touches it.
        /// </summary>
        private Dictionary<Socket, Client> clients;
        /// <summary>
        /// Pre-incremented for each connection, so the first client gets ID 1.
        /// </summary>
        private UInt32 lastClientId;

        public Server(IPAddress ip, int port, bool interactive)
        {
            this.ip = ip;
            this.port = port;
            m_Interactive = interactive;
            this.clients = new Dictionary<Socket, Client>();
            this.acceptIncomingConnections = true;
            // InterNetwork makes this an IPv4 socket, so binding in start() needs an IPv4 address.
            this.serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public void start()
        {
            this.serverSocket.Bind(new IPEndPoint(this.ip, this.port));
            this.serverSocket.Listen(0);
            // Starts the accept loop; handleIncomingConnection queues the next accept each time it
            // runs.
            this.serverSocket.BeginAccept(new AsyncCallback(handleIncomingConnection), this.serverSocket);
        }

        public void stop()
        {
            // Only the listening socket is closed here; connected clients keep their sockets and
            // the pending accept callback ends on ObjectDisposedException.
            this.serverSocket.Close();
        }

        public Boolean incomingConnectionsAllowed()
        {
            return this.acceptIncomingConnections;
        }

        public void denyIncomingConnections()
        {
            this.acceptIncomingConnections = false;
        }

        public void allowIncomingConnections()
        {
            this.acceptIncomingConnections = true;
        }

        public void clearClientScreen(Client c)
        {
            // The escape string is passed through as ordinary message text and sent with no
            // prompt.
            this.sendMessageToClient(c, "\u001b[1J\u001b[H");
        }

        public void sendMessageToClient(Client c, String message)
        {
            Socket socket = this.getSocketByClient(c);
            // Looks the socket up by client ID, so a Client copy with the same ID reaches the same
            // socket.
            this.sendMessageToSocket(socket, message);
        }

        private void sendMessageToSocket(Socket s, String message)
        {
            // ASCII encoding turns any character outside 0–127 into a question mark.
            Byte[] data = Encoding.ASCII.GetBytes(message);
            sendBytesToSocket(s, data);
        }

        private void sendBytesToSocket(Socket s, Byte[] data)
        {
            // The send completes in sendData, which discards any error, so callers never learn
            // whether the bytes went out.
            s.BeginSend(data, 0, data.Length, SocketFlags.None, new AsyncCallback(sendData), s);
        }

        public void sendMessageToAll(String message)
        {
            // Holds the dictionary lock for the whole loop so no client is added or removed while
            // the messages are queued.
            lock (this.clients)
            {
                foreach (Socket s in this.clients.Keys)
                {
                    try
                    {
                        this.sendMessageToSocket(s, message);
                    }
                    catch
                    {
                        this.clients.Remove(s);
                    }
                }
            }
        }

        private Client getClientBySocket(Socket clientSocket)
        {
            Client client;
            lock (this.clients)
            {
                // Returns null when the socket is not registered, for example after it has already
                // been removed.
                this.clients.TryGetValue(clientSocket, out client);
            }
            return client;
        }

        private Socket getSocketByClient(Client client)
        {
            lock (this.clients)
            {
                // Compares IDs rather than references; when no entry matches, FirstOrDefault gives
                // a default pair and the returned Key is null.
                return this.clients.FirstOrDefault(x => x.Value.getClientID() == client.getClientID()).Key;
            }
        }

        
        public void disconnectClient(Client client)
        {
            // The socket is closed and unregistered before ClientDisconnected is raised, so
            // handlers cannot send to this client any more.
            closeSocket(getSocketByClient(client));
            ClientDisconnected(client);
        }

        private void closeSocket(Socket clientSocket)
        {
            // Closing first makes any pending receive on this socket complete with an error in
            // receiveData.
            clientSocket.Close();
            lock (this.clients)
            {
                this.clients.Remove(clientSocket);
            }
        }

        private void handleIncomingConnection(IAsyncResult result)
        {
            try
            {
                // The listening socket comes back through the async state passed to BeginAccept.
                Socket serverSocket = (Socket)result.AsyncState;
                if (this.acceptIncomingConnections)
                {
                    Socket clientSocket = serverSocket.EndAccept(result);
                    // Read and incremented without the dictionary lock; only the accept callback
                    // runs this code.
                    UInt32 newClientId = ++this.lastClientId;
                    // Interactive clients get the prompt "> " and others get ">"; ClearLine writes
                    // this prompt when it redraws a line.
                    Client aClient = new Client(this, newClientId, (IPEndPoint)clientSocket.RemoteEndPoint, clientSocket, m_Interactive ? "> " : ">");
                    lock (this.clients)
                    {
                        this.clients.Add(clientSocket, aClient);
                    }
                    if (m_Interactive)
                    {
                        // Fixed negotiation bytes for interactive mode, sent before any prompt.
                        this.sendBytesToSocket(clientSocket, new byte[] { 255, 253, 1, 255, 253, 33, 255, 251, 1, 255, 251, 3 });
                    }
                    else
                    {
                        // Non-interactive mode sends a different fixed negotiation sequence.
                        this.sendBytesToSocket(clientSocket, new byte[] { 255, 254, 1, 255, 253, 33, 255, 252, 1, 255, 251, 3 });
                    }
                    // Receiving starts before the buffer is reset and before ClientConnected is
                    // raised, so bytes can arrive while the handlers run.
                    aClient.BeginReceive(receiveData);
                    aClient.resetReceivedData();
                    this.ClientConnected(aClient);
                }
                else
                {
                    Socket clientSocket = serverSocket.EndAccept(result);
                    // The connection is accepted only so the handler can see the remote endpoint;
                    // it is closed right after.
                    this.ConnectionBlocked((IPEndPoint)clientSocket.RemoteEndPoint);
                    clientSocket.Close();
                }
                //continue listening for clients
                serverSocket.BeginAccept(new AsyncCallback(handleIncomingConnection), serverSocket);
            }
            catch (ObjectDisposedException)
            {
                // stop() closed the listening socket, which ends the loop.
            }
            catch (Exception ex)
            {
                // Any other failure is logged and the loop is queued again, so one bad connection
                // does not stop the server.
                logger.Error(ex, "Handling an incoming connection failed");
                //continue listening for clients
                ((Socket)result.AsyncState).BeginAccept(new AsyncCallback(handleIncomingConnection), result.AsyncState);
            }
        }

        private void sendData(IAsyncResult result)
        {
            try
            {
                Socket clientSocket = (Socket)result.AsyncState;
                // EndSend is needed to finish the async send; its errors, such as a socket that
                // closed meanwhile, are ignored.
                clientSocket.EndSend(result);
            }
            catch
            {
            }
        }

        private void receiveData(IAsyncResult result)
        {
            // When the async state is not a Socket the callback does nothing and no new receive is
            // queued.
            Socket clientSocket = result.AsyncState as Socket;
            if (clientSocket == null)
            {
                return;
            }
            try
            {
                Client aClient = this.getClientBySocket(clientSocket);
                // The returned array holds only the bytes read; zero bytes means the remote side
                // closed the connection.
                Byte[] buffer = aClient.EndReceive(result);

                //disconnect if the client sends an empty message
                if (buffer.Length == 0)
                {
                    // Any text typed without a final newline is still delivered as a message
                    // before the disconnect.
                    this.CommandReceived(aClient, aClient.getReceivedData());
                    this.closeSocket(clientSocket);
                    this.ClientDisconnected(aClient);
                }
                else
                {
                    foreach (var b in buffer)
                    {
                        // Bytes go through one at a time because the VT100Stack keeps parser state
                        // between calls, even across separate receives.
                        ReceivedChar(aClient, b);
                    }
                    // Receiving is queued again only after the whole buffer is handled, so bytes
                    // from one client are processed in order.
                    aClient.BeginReceive(receiveData);
                }
            }
            catch
            {
                //client disconnected (= crashed?)
                lock (this.clients)
                {
                    // The client is only removed from the dictionary here; no disconnect event is
                    // raised on this path.
                    this.clients.Remove(clientSocket);
                }
            }
        }

        private void ReceivedChar(Client client, byte b)
        {
            string line;
            // The stack eats telnet and escape bytes, so line holds text only when cmd is String.
            VT100Command cmd = client.Stack.GetInput(b, out line);
            if (!m_Interactive)
            {
                // Non-interactive clients get no echo and no editing; arrow keys, backspace and
                // delete are ignored.
                if (cmd == VT100Command.String)
                {
                    client.appendReceivedData(line);
                }
                else if (cmd == VT100Command.NewLine)
                {
                    this.CommandReceived(client, client.getReceivedData());
                }
            }
            else
            {
                // While a client is authenticating, each typed character is echoed as "*", and
                // editing keys and history are ignored.
                if (client.getCurrentStatus() == EClientStatus.Authenticating)
                {
                    if (cmd == VT100Command.String)
                    {
                        client.appendReceivedData(line);
                        sendMessageToSocket(client.Socket, "*");
                    }
                    else if (cmd == VT100Command.NewLine)
                    {
                        this.CommandReceived(client, client.getReceivedData());
                    }
                    return;
                }
                switch (cmd)
                {
                    case VT100Command.String:
                        client.appendReceivedData(line);
                        // The redraw leaves the cursor after the text, so it is saved first and
                        // restored afterwards, then moved one column right past the new character.
                        SaveCursor(client);
                        ClearLine(client, client.getReceivedData());
                        RestoreCursor(client);
                        MoveCursor(client, 1);
                        break;
                    case VT100Command.NewLine:
                        this.CommandReceived(client, client.getReceivedData());
                        break;
                    case VT100Command.Backspace:
                        // Backspace returns false when there is nothing to delete, and in that
                        // case nothing is sent.
                        if (client.Backspace())
                        {
                            SaveCursor(client);
                            ClearLine(client, client.getReceivedData());
                            RestoreCursor(client);
                            MoveCursor(client, -1);
                        }
                        break;
                    case VT100Command.Delete:
                        if (client.Delete())
                        {
                            SaveCursor(client);
                            ClearLine(client, client.getReceivedData());
                            // Delete removes the character under the cursor, so after the redraw
                            // the cursor stays where it was.
                            RestoreCursor(client);
                        }
                        break;
                    case VT100Command.Up:
                        // The history entry replaces the whole buffer and is redrawn in full.
                        line = client.GetPreviousHistoryEntry();
                        ClearLine(client, line);
                        client.setReceivedData(line);
                        break;
                    case VT100Command.Down:
                        line = client.GetNextHistoryEntry();
                        ClearLine(client, line);
                        client.setReceivedData(line);
                        break;
                    case VT100Command.Right:
                        // The cursor moves on screen only when Client.Move accepts the step.
                        if (client.Move(1))
                        {
                            MoveCursor(client, 1);
                        }
                        break;
                    case VT100Command.Left:
                        if (client.Move(-1))
                        {
                            MoveCursor(client, -1);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void ClearLine(Client client, string command)
        {
            // Sends a fixed control sequence, then the prompt and the text, so the line shows only
            // the current buffer.
            this.sendBytesToSocket(client.Socket, new byte[] { 0x1b, 0x5b, 0x32, 0x4b, 0x0d });
            this.sendMessageToSocket(client.Socket, client.Prompt);
            this.sendMessageToSocket(client.Socket, command);
        }

        private void MoveCursor(Client client, int count)
        {
            // Builds ESC [ n C for a move right or ESC [ n D for a move left. For example, -1
            // gives the bytes 0x1b 0x5b 0x31 0x44, and 12 gives 0x1b 0x5b 0x31 0x32 0x43.
            byte lastChar = (byte)(count < 0 ? 0x44 : 0x43);
            byte[] countChars = Encoding.ASCII.GetBytes(Math.Abs(count).ToString());
            // Three bytes more than the digits: two for the prefix and one for the final letter.
            byte[] buffer = new byte[countChars.Length + 3];
            for (int i = 0; i < countChars.Length; i++)
            {
                buffer[i + 2] = countChars[i];
            }
            buffer[0] = 0x1b; // escape
            buffer[1] = 0x5b; // [
            buffer[buffer.Length-1] = lastChar;
            this.sendBytesToSocket(client.Socket, buffer);
        }

        private void SaveCursor(Client client)
        {
            // Pairs with RestoreCursor; ReceivedChar always calls the two together around
            // ClearLine.
            this.sendBytesToSocket(client.Socket, new byte[] { 0x1b, 0x37 });
        }

        private void RestoreCursor(Client client)
        {
            this.sendBytesToSocket(client.Socket, new byte[] { 0x1b, 0x38 });
        }

        private void CommandReceived(Client client, string receivedData)
        {
            // Handlers see the line before it goes into history and before the buffer is emptied;
            // the history keeps the trimmed text.
            this.MessageReceived(client, receivedData);
            client.AddHistory(receivedData.Trim());
            client.resetReceivedData();
        }

        /// <summary>
        /// Chosen in the constructor; it sets the prompt, the negotiation bytes and whether
        /// ReceivedChar echoes and edits.
        /// </summary>
        private bool m_Interactive;
    }

    /// <summary>
    /// Per-client byte parser made of two stacked state machines: IsVT100Input removes telnet
    /// sequences, and GetInput turns the remaining bytes into VT100Command values. Both keep their
    /// state between calls.
    /// </summary>
    public class VT100Stack
    {
        /// <summary>
        /// Records how far GetInput is through an escape sequence or a CR-LF pair.
        /// </summary>
        enum VT100State
        {
            WaitForChar,
            Escape1,
            Escape2,
            CR,
            Delete,
        }

        /// <summary>
        /// Records how far IsVT100Input is through a telnet sequence that starts with 0xFF.
        /// </summary>
        enum TelnetState
        {
            WaitForChar,
            TelnetEscape,
            TelnetCommand,
        }

        private TelnetState m_TelnetState;
        private VT100State m_State;
        /// see the xterm control sequences documentation.
        public VT100Command GetInput(byte b, out string result)
        {
            // Returns Nothing for bytes that only move the state forward. A byte that ends a
            // sequence in an unexpected way is handled again from WaitForChar, so a lone ESC
            // followed by a letter still yields that letter as String.
            result = string.Empty;
            if (IsVT100Input(b))
            {
                switch (m_State)
                {
                    case VT100State.WaitForChar:
                        switch (b)
                        {
                            case 0x7F:
                            case 0x08:
                                return VT100Command.Backspace;
                            case 0x1B:
                                // 0x1B is escape; a following 0x5B moves on to Escape2.
                                m_State = VT100State.Escape1;
                                return VT100Command.Nothing;
                            case 0x0D:
                                // A CR is held until the next byte, so CR followed by LF gives a
                                // single NewLine. A CR followed by anything else produces nothing
                                // for the CR, and the next byte is handled on its own.
                                m_State = VT100State.CR;
                                return VT100Command.Nothing;
                            case 0x0A:
                                return VT100Command.NewLine;
                            default:
                                // Bytes below 0xF0 become a one-character string.
                                if (b < 0xF0)
                                {
                                    result = Encoding.ASCII.GetString(new byte[] { b });
                                    return VT100Command.String;
                                }
                                return VT100Command.Nothing;
                        }
                    case VT100State.Escape1:
                        if (b == 0x5B)
                        {
                            m_State = VT100State.Escape2;
                        }
                        else
                        {
                            m_State = VT100State.WaitForChar;
                            return GetInput(b, out result);
                        }
                        // The 0x5B byte itself produces Nothing.
                        break;
                    case VT100State.Escape2:
                        m_State = VT100State.WaitForChar;
                        switch (b)
                        {
                            case 0x41:
                                return VT100Command.Up;
                            case 0x42:
                                return VT100Command.Down;
                            case 0x43:
                                return VT100Command.Right;
                            case 0x44:
                                return VT100Command.Left;
                            case 0x33:
                                // 0x33 must be followed by 0x7E to count as Delete; until then
                                // Nothing is returned.
                                m_State = VT100State.Delete;
                                break;
                            default:
                                m_State = VT100State.WaitForChar;
                                return GetInput(b, out result);
                        }
                        break;
                    case VT100State.CR:
                        m_State = VT100State.WaitForChar;
                        if (b == 0x0A)
                        {
                            return VT100Command.NewLine;
                        }
                        return GetInput(b, out result);
                    case VT100State.Delete:
                        m_State = VT100State.WaitForChar;
                        if (b == 0x7E)
                        {
                            return VT100Command.Delete;
                        }
                        return GetInput(b, out result);
                }
            }
            return VT100Command.Nothing;
        }

        private bool IsVT100Input(byte b)
        {
            switch (m_TelnetState)
            {
                case TelnetState.WaitForChar:
                    if (b == 0xFF)
                    {
                        m_TelnetState = TelnetState.TelnetEscape;
                        return false;
                    }
                    else
                    {
                        if (b >= 240)
                        {
                            return false;
                        }
                        return true;
                    }
                case TelnetState.TelnetEscape:
                    switch (b)
                    {
                        // A command byte from 251 to 254 also takes one option byte, so 0xFF, 251,
                        // 1 is dropped as a whole three-byte sequence.
                        case 251:
                        case 252:
                        case 253:
                        case 254:
                            m_TelnetState = TelnetState.TelnetCommand;
                            return false;
                    }
                    // Any other byte after 0xFF ends the escape and is checked again from
                    // WaitForChar, so 0xFF 0xFF is dropped completely.
                    m_TelnetState = TelnetState.WaitForChar;
                    return IsVT100Input(b);
                case TelnetState.TelnetCommand:
                    // Drops the option byte, whatever its value, and goes back to normal input.
                    m_TelnetState = TelnetState.WaitForChar;
                    return false;
            }
            return false;
        }
    }
}
