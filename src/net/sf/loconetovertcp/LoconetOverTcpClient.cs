using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace net.sf.loconetovertcp {
    /// <summary>
    /// Client of the LoconetOverTcp protocol: ASCII lines over one TCP connection. It sends
    /// "SEND &lt;hex bytes&gt;" and passes the server's VERSION, RECEIVE and SENT lines on through
    /// MessageReceived, raised on the owner's UI thread.
    /// </summary>
    public class LoconetOverTcpClient {
        private readonly TcpClient tcpClient;
        private readonly Control owner;
        private Stream stream;
        private volatile bool closed = false;
        private volatile String serverVersion = "unknown";

        /// <summary>
        /// tcpClient is connected later, before start() is called.
        /// </summary>
        public LoconetOverTcpClient(TcpClient tcpClient, Control owner) {
            this.tcpClient = tcpClient;
            this.owner = owner;
            this.Filter = MessageType.VERSION | MessageType.RECEIVE | MessageType.SENT;
        }

        /// <summary>
        /// Only lines whose type is in Filter raise MessageReceived.
        /// </summary>
        public MessageType Filter { get; set; }

        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// The text of the server's last VERSION line, whatever the filter.
        /// </summary>
        public String ServerVersion {
            get { return serverVersion; }
        }

        /// <summary>
        /// Starts reading the server's lines on a background thread.
        /// </summary>
        public void start() {
            stream = tcpClient.GetStream();
            Thread reader = new Thread(readLines);
            reader.IsBackground = true;
            reader.Name = "LoconetOverTcpClient";
            reader.Start();
        } // start

        /// <summary>
        /// Writes the message as a SEND line.
        /// </summary>
        public void send(byte[] message) {
            StringBuilder line = new StringBuilder("SEND");
            foreach (byte b in message) {
                line.Append(' ').Append(b.ToString("X2"));
            }
            line.Append("\r\n");
            byte[] data = Encoding.ASCII.GetBytes(line.ToString());
            tcpClient.GetStream().Write(data, 0, data.Length);
        } // send

        /// <summary>
        /// Stops the reading and closes the stream.
        /// </summary>
        public void close() {
            closed = true;
            if (stream != null) stream.Close();
        } // close

        private void readLines() {
            try {
                // ReadLine ends a line at CR, LF or CR LF, so any combination gives lines and
                // empty lines, which are dropped.
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                String line;
                while (!closed && (line = reader.ReadLine()) != null) {
                    if (line.Length > 0) handleLine(line);
                }
            } catch (IOException) {
                // the stream was closed or the connection is lost
            } catch (ObjectDisposedException) {
            }
        } // readLines

        private void handleLine(String line) {
            int space = line.IndexOf(' ');
            String token = space < 0 ? line : line.Substring(0, space);
            String parameter = space < 0 ? "" : line.Substring(space + 1);
            MessageType type;
            switch (token) {
            case "VERSION":
                type = MessageType.VERSION;
                serverVersion = parameter;
                break;
            case "RECEIVE":
                type = MessageType.RECEIVE;
                break;
            case "SENT":
                type = MessageType.SENT;
                break;
            default:
                return;
            } // switch token
            MessageReceivedEventHandler handler = MessageReceived;
            if (closed || handler == null || (Filter & type) == 0) return;
            try {
                owner.BeginInvoke(handler, this, new MessageReceivedEventArgs(type, parameter));
            } catch (InvalidOperationException) {
                // the owner's window is gone
            }
        } // handleLine
    } // class LoconetOverTcpClient
} // namespace
