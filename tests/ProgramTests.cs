/*
 * Drives the program's real windows the way a user would. Gui.Run takes a form and a series of
 * steps. A step returns false while what it waits for (an open dialog, a client connection or a
 * label text) is not there yet, and returns true once it has acted. Tests that connect use a
 * TestServer on the loopback address. Connecting saves the server to Settings.Default, so the
 * fields and Dispose restore the saved host and port after each test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using de.gardeto.win;
using net.sf.loconetovertcp.lnmsgtest;
using Xunit;

namespace net.sf.loconetovertcp.tests {
    /// <summary>
    /// The program's jobs, through its windows as a user works them.
    /// </summary>
    public class ProgramTests : IDisposable {
        /// <summary>
        /// Read when xUnit builds the class, which it does once per test, so Dispose restores the
        /// values from before that test.
        /// </summary>
        private readonly string savedHost = Settings.Default.LbServer_Hostname;
        private readonly int savedPort = Settings.Default.LbServer_Port;

        public void Dispose() {
            Settings.Default.LbServer_Hostname = savedHost;
            Settings.Default.LbServer_Port = savedPort;
            Settings.Default.Save();
        }

        /// <summary>
        /// Enters the server into the Connection Settings dialog and chooses OK.
        /// </summary>
        private static Func<bool> connectTo(int port) {
            // The returned step returns false and does nothing until the Connection Settings
            // dialog is open.
            return () => {
                ConnectionSettingsForm dlg = Gui.OpenForm<ConnectionSettingsForm>();
                if (dlg == null) return false;
                Gui.Find<TextBox>(dlg, "textBoxHost").Text = "127.0.0.1";
                Gui.Find<TextBox>(dlg, "textBoxPort").Text = port.ToString();
                Gui.Find<Button>(dlg, "buttonOk").PerformClick();
                return true;
            };
        }

        [Fact]
        public void StartAsksForTheServerAndAFailedConnectOffersRetryOrCancel() {
            // Binding to port 0 lets the system pick a free port. Stopping the listener leaves
            // that port closed, so the first connect fails and brings up the error box.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Gui.Run(new LocoNetMessageTesterForm(),
                () => {
                    ConnectionSettingsForm dlg = Gui.OpenForm<ConnectionSettingsForm>();
                    if (dlg == null) return false;
                    Assert.Equal("LocoNet Message Tester - Connection Settings", dlg.Text);
                    // The dialog opens with the saved host and port.
                    Assert.Equal(Settings.Default.LbServer_Hostname, Gui.Find<TextBox>(dlg, "textBoxHost").Text);
                    Assert.Equal(Settings.Default.LbServer_Port.ToString(), Gui.Find<TextBox>(dlg, "textBoxPort").Text);
                    return connectTo(closedPort)();
                },
                () => {
                    Form box = Gui.OpenForm<Form>("LocoNet Message Tester - Error");
                    if (box == null) return false;
                    // Setting DialogResult closes the modal box with Retry, just as choosing that
                    // button would.
                    box.DialogResult = DialogResult.Retry;
                    return true;
                },
                () => {
                    ConnectionSettingsForm dlg = Gui.OpenForm<ConnectionSettingsForm>();
                    if (dlg == null) return false;
                    // Retry reopens the dialog with the port just entered, not the saved one.
                    Assert.Equal(closedPort.ToString(), Gui.Find<TextBox>(dlg, "textBoxPort").Text);
                    // Cancel ends the program
                    Gui.Find<Button>(dlg, "buttonCancel").PerformClick();
                    return true;
                });
            // The failed connect left the saved port untouched.
            Assert.Equal(savedPort, Settings.Default.LbServer_Port);
        }

        [Theory]
        [InlineData("", "1234")]
        [InlineData("localhost", "65536")]
        public void SettingsDialogTakesOnlyValidInput(string host, string port) {
            using (ConnectionSettingsForm dlg = new ConnectionSettingsForm(null)) {
                dlg.Hostname = "old";
                dlg.Port = 1;
                dlg.Show();
                Gui.Find<TextBox>(dlg, "textBoxHost").Text = host;
                Gui.Find<TextBox>(dlg, "textBoxPort").Text = port;
                Gui.Find<Button>(dlg, "buttonOk").PerformClick();
                // Each case has one bad field: an empty host, or a port above 65535. OK then
                // neither closes the dialog nor changes Hostname or Port.
                Assert.Equal(DialogResult.None, dlg.DialogResult);
                Assert.Equal("old", dlg.Hostname);
                Assert.Equal(1, dlg.Port);

                // An IPv6 literal and the highest port number are both accepted.
                Gui.Find<TextBox>(dlg, "textBoxHost").Text = "::1";
                Gui.Find<TextBox>(dlg, "textBoxPort").Text = "65535";
                Gui.Find<Button>(dlg, "buttonOk").PerformClick();
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal("::1", dlg.Hostname);
                Assert.Equal(65535, dlg.Port);
            }
        }

        [Fact]
        public void ConnectingShowsTheServerVersionSavesTheSettingsAndClosingEndsTheConnection() {
            using (TestServer server = new TestServer()) {
                LocoNetMessageTesterForm form = new LocoNetMessageTesterForm();
                Label label = Gui.Find<Label>(form, "errorMessageLabel");
                Gui.Run(form,
                    connectTo(server.Port),
                    () => {
                        // Accept returns false until the form's client has connected; after that
                        // the server sends its VERSION line.
                        if (!server.Accept()) return false;
                        server.Write("VERSION stub 1.0");
                        return true;
                    },
                    () => {
                        // Waits until the version text reaches the label, which is shown on light
                        // blue.
                        if (label.Text != "stub 1.0") return false;
                        Assert.Equal(Color.LightBlue, label.BackColor);
                        form.Close();
                        return true;
                    });
                // Once the form has closed, ReadLine on the server side is expected to give null.
                Assert.Null(server.ReadLine());
                // Reload reads the settings back from storage, so these checks see what was saved
                // rather than what is only held in memory.
                Settings.Default.Reload();
                Assert.Equal("127.0.0.1", Settings.Default.LbServer_Hostname);
                Assert.Equal(server.Port, Settings.Default.LbServer_Port);
            }
        }

        [Fact]
        public void SendWritesTheMessageAndShowsTheServersAnswer() {
            using (TestServer server = new TestServer()) {
                LocoNetMessageTesterForm form = new LocoNetMessageTesterForm();
                TextBox message = Gui.Find<TextBox>(form, "messageTextBox");
                Button send = Gui.Find<Button>(form, "sendButton");
                Label label = Gui.Find<Label>(form, "errorMessageLabel");
                Gui.Run(form,
                    connectTo(server.Port),
                    server.Accept,
                    () => {
                        message.Text = "A0 2F 00";
                        send.PerformClick();
                        // The form sends the typed bytes on one SEND line, with the computed
                        // checksum appended.
                        Assert.Equal("SEND A0 2F 00 70", server.ReadLine());
                        server.Write("SENT OK");
                        return true;
                    },
                    () => {
                        // The answer SENT OK shows OK on light green.
                        if (label.Text != "OK") return false;
                        Assert.Equal(Color.LightGreen, label.BackColor);
                        // a broken message, sent on purpose
                        Gui.Find<CheckBox>(form, "validateCheckBox").Checked = false;
                        message.Text = "20 2F";
                        send.PerformClick();
                        // With validation off, 20 2F goes through, with its checksum F0 appended
                        // as before.
                        Assert.Equal("SEND 20 2F F0", server.ReadLine());
                        server.Write("SENT ERROR opcode without bit 7");
                        return true;
                    },
                    () => {
                        // A SENT answer other than OK is shown as it is, on light pink.
                        if (label.Text != "ERROR opcode without bit 7") return false;
                        Assert.Equal(Color.LightPink, label.BackColor);
                        form.Close();
                        return true;
                    });
            }
        }

        [Fact]
        public void EditingTheMessageShowsItsChecksumAndFaultAndEnablesSend() {
            // The form is built but never run, so each check reads the controls straight after a
            // Text or Checked change.
            using (LocoNetMessageTesterForm form = new LocoNetMessageTesterForm()) {
                TextBox message = Gui.Find<TextBox>(form, "messageTextBox");
                TextBox checkSum = Gui.Find<TextBox>(form, "checkSumTextBox");
                Label label = Gui.Find<Label>(form, "errorMessageLabel");
                Button send = Gui.Find<Button>(form, "sendButton");
                // An empty message leaves Send disabled.
                Assert.False(send.Enabled);

                message.Text = "A0 2F 00";
                Assert.Equal("70", checkSum.Text);
                Assert.Equal("", label.Text);
                Assert.True(send.Enabled);

                // AF has bit 7 set in a data byte, so the fault text names it and Send turns off.
                message.Text = "A0 AF 00";
                Assert.Contains("AF", label.Text);
                Assert.False(send.Enabled);

                // typed with its checksum: sendable once Add Checksum is off
                message.Text = "A0 2F 00 70";
                Gui.Find<CheckBox>(form, "addChecksumCheckBox").Checked = false;
                Assert.Equal("", label.Text);
                Assert.True(send.Enabled);
            }
        }

        [Fact]
        public void AboutBoxShowsServerVersionAndConnection() {
            using (Form owner = new Form())
            using (AboutBoxForm about = new AboutBoxForm(owner)) {
                owner.Text = "Owner";
                about.ServerVersion = "stub 3.0";
                about.ConnectionString = "localhost:1234";
                about.Connected = true;
                about.Show();
                // Joins the Text of the box's direct child controls, one per line, and then looks
                // for each expected value in that text.
                string shown = String.Join("\n", about.Controls.Cast<Control>().Select(c => c.Text));
                Assert.Contains("LocoNetMessageTester", shown);
                Assert.Contains("stub 3.0", shown);
                Assert.Contains("localhost:1234", shown);
                Assert.Contains("Connected", shown);
            }
        }

        [Fact]
        public void HelpOpensTheHelpPageAtTheTopicOrSaysWhyNot() {
            string opened = Path.Combine(Path.GetTempPath(), "LocoNetMessageTester-browser.txt");
            string browser = Path.Combine(Path.GetTempPath(), "LocoNetMessageTester-browser.sh");
            File.Delete(opened);
            // The script writes its first argument, the URI handed to the browser, into the opened
            // file.
            File.WriteAllText(browser, "echo \"$1\" > '" + opened + "'\n");
            // xdg-open hands the URI to the command in BROWSER
            Environment.SetEnvironmentVariable("BROWSER", "sh " + browser);
            using (LocoNetMessageTesterForm main = new LocoNetMessageTesterForm()) {
                ConnectionSettingsForm dlg = new ConnectionSettingsForm(main);
                Gui.Run(dlg,
                    () => {
                        // BeginInvoke queues the click on the dialog's thread, so this step
                        // returns first.
                        dlg.BeginInvoke((Action)Gui.Find<Button>(dlg, "buttonHelp").PerformClick);
                        return true;
                    },
                    () => {
                        // Waits until the script has written a full line ending in echo's newline,
                        // then asks for a help page that does not exist.
                        if (!File.Exists(opened) || !File.ReadAllText(opened).EndsWith("\n")) return false;
                        dlg.BeginInvoke((Action)(() => FormHelp.openHtmlInBrowser(dlg, "missing.html", "x")));
                        return true;
                    },
                    () => {
                        // A missing page brings up the Help - Error box instead of opening a
                        // browser.
                        Form box = Gui.OpenForm<Form>("Help - Error");
                        if (box == null) return false;
                        box.Close();
                        return true;
                    },
                    () => {
                        dlg.Close();
                        return true;
                    });
            }
            // The help file sits in an hlp folder beside the program's assembly.
            string helpFile = Path.Combine(Path.GetDirectoryName(typeof(LocoNetMessageTesterForm).Assembly.Location), "hlp", "index.html");
            // The expected URI is the help file's file URI with the dialog's topic as its
            // fragment. Trim drops the newline that echo added.
            Assert.Equal(new Uri(helpFile).AbsoluteUri + "#connectionSettingsForm", File.ReadAllText(opened).Trim());
            Assert.Contains("id=\"connectionSettingsForm\"", File.ReadAllText(helpFile));
        }
    } // class ProgramTests
} // namespace
