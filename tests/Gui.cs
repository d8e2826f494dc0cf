using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// the windows share one display and the user's settings
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace net.sf.loconetovertcp.tests {
    /// <summary>
    /// Drives windows the way a user would.
    /// </summary>
    internal static class Gui {
        /// <summary>
        /// Runs form in a message loop, as Program.Main does, and plays the steps from a timer:
        /// each step is tried on each tick until it returns true. The form must close after the
        /// last step; steps that don't finish within 30 seconds fail the test.
        /// </summary>
        public static void Run(Form form, params Func<bool>[] steps) {
            int next = 0;
            bool busy = false;
            Exception failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(30);
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer()) {
                timer.Interval = 50;
                timer.Tick += (s, e) => {
                    if (busy) return;
                    busy = true;
                    try {
                        if (failure != null) {
                            // closes the window opened last, one on each tick, so that each modal loop ends
                            Form last = Application.OpenForms.Cast<Form>().LastOrDefault();
                            if (last != null) last.Close();
                            else Application.ExitThread();
                        } else if (next < steps.Length && steps[next]()) {
                            next++;
                        } else if (DateTime.Now > deadline) {
                            throw new TimeoutException("step " + next + " did not finish");
                        }
                    } catch (Exception ex) {
                        if (failure == null) failure = ex;
                    }
                    busy = false;
                };
                timer.Start();
                Application.Run(form);
            }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            Assert.Equal(steps.Length, next);
        } // Run

        /// <summary>
        /// Handles the window's messages until condition holds, for 10 seconds at the most.
        /// </summary>
        public static void Pump(Func<bool> condition) {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!condition()) {
                Assert.True(DateTime.Now < deadline, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The visible window of that type and title, or null.
        /// </summary>
        public static T OpenForm<T>(string text = null) where T : Form {
            return Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (text == null || f.Text == text));
        }
    } // class Gui

    /// <summary>
    /// The server side of one LoconetOverTcp connection, on 127.0.0.1.
    /// </summary>
    internal sealed class TestServer : IDisposable {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient connection;
        private StreamReader reader;

        public TestServer() {
            listener.Start();
        }

        public int Port {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Accepts the client once it has connected; false until then.
        /// </summary>
        public bool Accept() {
            if (!listener.Pending()) return false;
            connection = listener.AcceptTcpClient();
            connection.ReceiveTimeout = 10000;
            reader = new StreamReader(connection.GetStream(), Encoding.ASCII);
            return true;
        }

        public void Write(string line) {
            byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
            connection.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>
        /// The next line from the client, null when it has closed the connection.
        /// </summary>
        public string ReadLine() {
            return reader.ReadLine();
        }

        public void Dispose() {
            if (connection != null) connection.Close();
            listener.Stop();
        }
    } // class TestServer
} // namespace
