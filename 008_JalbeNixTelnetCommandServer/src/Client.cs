/*
 * Holds the state of one telnet connection: its socket and receive buffer, its login status, the
 * line being edited with a cursor inside it, and a command history. BeginReceive and EndReceive
 * wrap the socket's asynchronous receive around one shared 1024-byte buffer. The editing methods
 * keep receivedData and cursorPosition in step, so text can be inserted or removed in the middle
 * of the line. Replies go back through the owning Server, and the CommandClient created in the
 * constructor gives commands access to this object.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace JalbeNix.TelnetCommandServer
{
    internal class Client
    {
        static Logger log = LogManager.GetCurrentClassLogger();
        private uint id;
        private IPEndPoint remoteAddr;
        private DateTime connectedAt;
        private EClientStatus status;
        private String receivedData;
        private Socket socket;
        /// <summary>
        /// Shared buffer reused by every receive; EndReceive copies out only the bytes received,
        /// because the next receive overwrites it.
        /// </summary>
        private byte[] data = new byte[1024];
        private Server owner;
        private CommandClient cmdClient;
        private string prompt;
        /// <summary>
        /// Index into receivedData where typed text is inserted; the editing methods keep it
        /// between 0 and receivedData.Length.
        /// </summary>
        private int cursorPosition;
        public VT100Stack Stack { get; private set; } = new VT100Stack();

        /// <summary>
        /// -1 means not browsing history, so the next lookup in either direction starts at the
        /// newest entry.
        /// </summary>
        int historyPosition = -1;
        List<string> history = new List<string>();

        /// <summary>
        /// Removing before adding keeps one copy of each line and moves a repeated line to the
        /// newest slot, e.g. [a,b] plus a gives [b,a]; blank lines are skipped, but browsing still
        /// resets.
        /// </summary>
        public void AddHistory(string s)
        {
            if (!string.IsNullOrWhiteSpace(s))
            {
                history.Remove(s);
                history.Add(s);
            }
            this.historyPosition = -1;
        }

        /// <summary>
        /// Walks toward older entries and stops at the oldest: with [a,b,c] after a reset,
        /// successive calls return c, b, a, a.
        /// </summary>
        public string GetPreviousHistoryEntry()
        {
            if (history.Count == 0)
            {
                return string.Empty;
            }

            if (historyPosition < 0)
            {
                historyPosition = history.Count - 1;
            }
            else if (historyPosition > 0)
            {
                historyPosition -= 1;
            }
            return history[historyPosition];

        }

        /// <summary>
        /// Walks toward newer entries and stops at the newest; after previous calls have reached a
        /// in [a,b,c], successive calls return b, c, c.
        /// </summary>
        public string GetNextHistoryEntry()
        {
            if (history.Count == 0)
            {
                return string.Empty;
            }

            if (historyPosition < 0)
            {
                historyPosition = history.Count - 1;
            }
            else if (historyPosition < history.Count - 1)
            {
                historyPosition += 1;
            }
            return history[historyPosition];
        }

        public Client(Server owner, UInt32 clientId, IPEndPoint remoteAddress, Socket aSocket, string prompt)
        {
            this.id = clientId;
            this.remoteAddr = remoteAddress;
            this.connectedAt = DateTime.Now;
            this.status = EClientStatus.Guest;
            this.receivedData = string.Empty;
            this.socket = aSocket;
            this.owner = owner;
            this.cmdClient = new CommandClient(this);
            this.prompt = prompt;
        }

        public bool Connected
        {
            get { return this.socket.Connected; }
        }

        public Socket Socket
        {
            get { return this.socket; }
        }

        public CommandClient CommandClient
        {
            get { return this.cmdClient; }
        }

        public string Prompt
        {
            get { return this.prompt; }
        }

        public UInt32 getClientID()
        {
            return this.id;
        }

        public IPEndPoint getRemoteAddress()
        {
            return this.remoteAddr;
        }

        public DateTime getConnectionTime()
        {
            return this.connectedAt;
        }

        public EClientStatus getCurrentStatus()
        {
            return this.status;
        }

        public String getReceivedData()
        {
            return this.receivedData;
        }

        public void setStatus(EClientStatus newStatus)
        {
            this.status = newStatus;
        }

        public void setReceivedData(String newReceivedData)
        {
            this.receivedData = newReceivedData;
            this.cursorPosition = newReceivedData.Length;
        }

        public void appendReceivedData(String dataToAppend)
        {
            // Inserts at the cursor rather than at the end: with "abc", cursor 1 and "X", the line
            // becomes "aXbc" and the cursor moves to 2.
            this.receivedData = this.receivedData.Substring(0, cursorPosition) + dataToAppend + this.receivedData.Substring(cursorPosition, this.receivedData.Length - cursorPosition);
            this.cursorPosition = this.cursorPosition + dataToAppend.Length;
        }

        public bool Backspace()
        {
            // Removes the character left of the cursor: "abc" with cursor 2 becomes "ac" with
            // cursor 1; at cursor 0 nothing changes and false is returned.
            if (cursorPosition > 0)
            {
                this.receivedData = this.receivedData.Substring(0, cursorPosition - 1) + this.receivedData.Substring(cursorPosition, this.receivedData.Length - cursorPosition);
                cursorPosition -= 1;
                return true;
            }
            return false;
        }

        public bool Move(int count)
        {
            // Accepts the move only if the new position stays within 0 to Length, so the cursor
            // may sit just after the last character but never beyond it.
            if ((cursorPosition + count >= 0) && (cursorPosition + count <= receivedData.Length))
            {
                this.cursorPosition += count;
                return true;
            }
            return false;
        }

        public bool Delete()
        {
            // Removes the character under the cursor, so the cursor index stays where it is; at
            // the end of the line there is nothing to delete.
            if (cursorPosition < receivedData.Length)
            {
                this.receivedData = this.receivedData.Substring(0, cursorPosition) + this.receivedData.Substring(cursorPosition + 1, this.receivedData.Length - cursorPosition - 1);
                return true;
            }
            return false;
        }

        public void resetReceivedData()
        {
            this.receivedData = string.Empty;
            this.cursorPosition = 0;
        }

        public override String ToString()
        {
            String address = String.Format("{0}:{1}", this.remoteAddr.Address.ToString(), this.remoteAddr.Port);
            return String.Format("Client #{0} (From: {1}, Status: {2}, Connection time: {3})",
                                 this.id, address, this.status, this.connectedAt);
        }

        internal void BeginReceive(Action<IAsyncResult> receiveData)
        {
            socket.BeginReceive(this.data, 0, this.data.Length, SocketFlags.None,
                new AsyncCallback(receiveData.Invoke), this.socket);
        }

        internal byte[] EndReceive(IAsyncResult result)
        {
            // A length of 0 yields an empty array, which for a socket means the peer has closed
            // its side.
            int dataLength = this.socket.EndReceive(result);
            byte[] buffer = new byte[dataLength];
            Array.Copy(this.data, 0, buffer, 0, dataLength);
            return buffer;
        }

        internal void SendMessage(string commandResult)
        {
            // Send failures are logged at Info level and swallowed, so a command's reply never
            // throws back into the caller.
            try
            {
                this.owner.sendMessageToClient(this, commandResult);
            }
            catch (Exception e)
            {
                log.Info(e, "couldn't send message to {0}", this);
            }
        }
    }

}
