using System;

namespace net.sf.loconetovertcp {
    /// <summary>
    /// A line from the server: its type and its parameter without the token.
    /// </summary>
    public class MessageReceivedEventArgs : EventArgs {
        private readonly MessageType type;
        private readonly String messageString;

        public MessageReceivedEventArgs(MessageType type, String messageString) {
            this.type = type;
            this.messageString = messageString;
        }

        public MessageType Type { get { return type; } }
        public String MessageString { get { return messageString; } }
    } // class MessageReceivedEventArgs

    public delegate void MessageReceivedEventHandler(Object source, MessageReceivedEventArgs e);
} // namespace
