/*
 * Runs LoconetOverTcpClient against a loopback TestServer inside a shown form. Gui.Pump drives the
 * form's message loop so that the events posted by BeginInvoke get handled on the test thread.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace net.sf.loconetovertcp.tests {
    public class ClientTests {
        [Fact]
        public void VersionIsRaisedOnTheOwnersThreadAndFilteredLinesAreNot() {
            using (TestServer server = new TestServer())
            using (TcpClient tcpClient = new TcpClient())
            using (Form owner = new Form()) {
                owner.Show();
                tcpClient.Connect(IPAddress.Loopback, server.Port);
                Gui.Pump(server.Accept);
                LoconetOverTcpClient client = new LoconetOverTcpClient(tcpClient, owner);
                client.Filter = MessageType.VERSION | MessageType.SENT;
                List<MessageReceivedEventArgs> received = new List<MessageReceivedEventArgs>();
                List<int> threads = new List<int>();
                client.MessageReceived += (s, e) => {
                    received.Add(e);
                    threads.Add(Thread.CurrentThread.ManagedThreadId);
                };
                Assert.Equal("unknown", client.ServerVersion);
                client.start();
                // The server's text splits into the lines RECEIVE, an empty one, HELLO and
                // VERSION. The empty line and the unknown token are dropped and RECEIVE is
                // filtered out, so only VERSION arrives.
                server.Write("RECEIVE 81 7E\r\n\nHELLO\rVERSION stub 2.0");
                Gui.Pump(() => received.Count > 0);
                Assert.Single(received);
                Assert.Equal(MessageType.VERSION, received[0].Type);
                Assert.Equal("stub 2.0", received[0].MessageString);
                Assert.Equal("stub 2.0", client.ServerVersion);
                // Equal thread ids show that the handler ran on the owner's thread, not the reader
                // thread.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, threads[0]);

                // close ends the reading and the connection
                client.close();
                // The server reads the end of the stream, not a line, because the client sent
                // nothing before closing.
                Assert.Null(server.ReadLine());
            }
        }
    } // class ClientTests
} // namespace
