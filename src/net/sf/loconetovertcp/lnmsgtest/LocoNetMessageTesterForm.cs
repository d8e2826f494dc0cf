/*
 * Main window of a tool that sends user-typed LocoNet messages over a LoconetOverTcp connection.
 * The constructor builds a TcpClient, wraps it in a LoconetOverTcpClient whose Filter is VERSION |
 * SENT, and builds a LocoNetMessageTesterModel on that client. Control edits are pushed into the
 * model. The model's PropertyChange events push the checksum, send enablement and errors back,
 * with equality checks so updates do not bounce between the two. When the form is first shown, the
 * connection dialog repeats until a connect succeeds or the user cancels, which closes the form.
 * Server replies recolour the status label, and Help and About are reachable by key and by added
 * system menu entries.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using de.gardeto.csbeans;
using de.gardeto.win;

namespace net.sf.loconetovertcp.lnmsgtest {
    /// <summary>
    /// Implements IHelpForm through the public doHelp overloads, which ConnectionSettingsForm calls
    /// when it forwards its help requests.
    /// </summary>
    public class LocoNetMessageTesterForm : Form, IHelpForm {
        public static readonly String SVN_ID = "$Id: LocoNetMessageTesterForm.cs 1100 2020-08-07 10:24:36Z gardeto $";

        /// <summary>
        /// Command IDs appended to the system menu in OnHandleCreated and matched against WParam of
        /// WM_SYSCOMMAND in WndProc.
        /// </summary>
        const int SYSMENU_HELP_ID = 1;
        const int SYSMENU_ABOUT_ID = 2;

        private LocoNetMessageTesterModel model = null;

        private TcpClient tcpClient;
        private LoconetOverTcpClient lnClient;

        /// <summary>
        /// Construction order matters. lnClient needs tcpClient, and the model needs lnClient. The
        /// controls are filled from the model before any handler is attached, so these initial
        /// assignments do not feed back into the model.
        /// </summary>
        public LocoNetMessageTesterForm() {
            InitializeComponent();
            this.tcpClient = new TcpClient();
            this.lnClient = new LoconetOverTcpClient(tcpClient, this);
            // Only VERSION and SENT are listed in the Filter; lnClient_MessageReceived also
            // handles only those two types.
            this.lnClient.Filter = MessageType.VERSION | MessageType.SENT;

            this.model = new LocoNetMessageTesterModel(lnClient);

            // initialize GUI from model
            this.messageTextBox.Text = this.model.Message;
            this.addChecksumCheckBox.Checked = this.model.AddChecksum;
            this.validateCheckBox.Checked = this.model.Validate;
            this.checkSumTextBox.Text = model.CheckSum;
            this.checkSumTextBox.Visible = this.model.AddChecksum;
            this.sendButton.Enabled = this.model.CanSend;
            this.errorMessageLabel.Text = "";
            // Resets any colour so the label starts neutral.
            this.errorMessageLabel.BackColor = SystemColors.Control;

            // register for GUI events
            this.messageTextBox.TextChanged += messageTextBox_TextChanged;
            this.validateCheckBox.CheckedChanged += validateCheckBox_CheckedChanged;
            this.addChecksumCheckBox.CheckedChanged += addChecksumCheckBox_CheckedChanged;
            this.sendButton.Click += sendButton_Click;

            // register for model events
            this.model.PropertyChange += model_PropertyChange;
            // Replies from the server reach the form here; see lnClient_MessageReceived.
            this.lnClient.MessageReceived += lnClient_MessageReceived;
        }

        /// <summary>
        /// Clean up all used resources.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed;
        /// otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // Both clients are nulled after closing, so this is a no-op for them when
            // this_FormClosing has already released them.
            if (disposing) {
                if (components != null) { components.Dispose(); }
                if (lnClient != null) {
                    lnClient.close();
                    lnClient = null;
                }
                if (tcpClient != null) {
                    tcpClient.Close();
                    tcpClient = null;
                }
            }
            base.Dispose(disposing);
        }

        private SystemMenu sysMenu;
        /// <summary>
        /// Runs each time a window handle is created, so the items are added to each new handle's
        /// system menu. Without a system menu nothing is added, and WndProc then ignores system
        /// commands.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            sysMenu = new SystemMenu(this);
            if (sysMenu.HaveSystemMenu) {
                sysMenu.AppendSeparator();
                sysMenu.AppendString(SYSMENU_HELP_ID, "&Help…\tF1");
                sysMenu.AppendString(SYSMENU_ABOUT_ID, "&About…\tF2");
            }
        } // OnHandleCreated

        /// <summary>
        /// Holds "host:port" after a successful connect and "" otherwise; it is only shown in the
        /// About box.
        /// </summary>
        private String connectionString = "";
        /// <summary>
        /// Shows the connection dialog, starting from the saved server settings, until a connect
        /// succeeds. Cancelling the dialog, or choosing Cancel in an error box, returns false.
        /// Retry shows the same dialog again with the last values entered. Settings are saved only
        /// after success; for example host "localhost" with port 1234 gives connectionString
        /// "localhost:1234".
        /// </summary>
        private bool getConnection() {
            ConnectionSettingsForm dlg = new ConnectionSettingsForm(this);
            dlg.Port = Settings.Default.LbServer_Port;
            dlg.Hostname = Settings.Default.LbServer_Hostname;
            bool haveConnection;
            do {
                haveConnection = false;
                connectionString = "";
                DialogResult dres = dlg.ShowDialog();
                if (dres != DialogResult.OK) return false;
                try {
                    // The HourGlass object is disposed when the block ends, including when Connect
                    // throws.
                    using (new HourGlass()) {
                        // TcpClient.Connect throws ArgumentOutOfRangeException for a port outside
                        // 0..65535 and SocketException when the host cannot be resolved or
                        // reached.
                        tcpClient.Connect(dlg.Hostname, dlg.Port);
                        haveConnection = true;
                    } // using HourGlass
                } catch (System.ArgumentOutOfRangeException) {
                    if (DialogResult.Retry != MessageBox.Show(this, "Invalid Port: " + dlg.Port,
                            this.Text + " - Error",
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1))
                        return false;
                } catch (SocketException se) {
                    if (DialogResult.Retry != MessageBox.Show(this, "Socket Exception: " + se.Message,
                            this.Text + " - Error",
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Error,
                            MessageBoxDefaultButton.Button1))
                        return false;
                }
            } while (!haveConnection);
            Settings.Default.LbServer_Port = dlg.Port;
            Settings.Default.LbServer_Hostname = dlg.Hostname;
            Settings.Default.Save();
            connectionString = dlg.Hostname + ":" + dlg.Port;
            // Enables keep-alive on the connected socket before the LocoNet client starts using
            // it.
            tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 10000);
            // Started only after Connect has succeeded.
            this.lnClient.start();
            return true;
        } // getConnection

        public void doHelp(IWin32Window owner) {
            doHelp(owner, "");
        }

        public void doHelp(IWin32Window owner, string topic) {
            // The help file is hlp/index.html under the directory of the executing assembly.
            string installDir = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location));
            string helpfile = Path.Combine(installDir, Path.Combine("hlp", "index.html"));
            FormHelp.openHtmlInBrowser(owner, helpfile, topic);
        }

        /// <summary>
        /// UserControl-like implementation of doHelp.
        /// This method is invoked by control-F1 when the keyboard
        /// focus is on a child control of this window, by the HelpRequest
        /// event handler this_HelpRequested and by the system menu.
        /// </summary>
        /// <param name="topicControl">the topic control</param>
        /// <returns>true if the topic control has been handled otherwise false</returns>
        private bool doHelp(Control topicControl) {
            // Always returns true, so a help key in ProcessCmdKey and a HelpRequested event are
            // both treated as handled.
            string topic = topicControl == null ? "" : topicControl.Name;
            doHelp(this, topic);
            return true;
        } // doHelp

        private void doAboutBoxForm() {
            AboutBoxForm dlg = new AboutBoxForm(this);
            // After closing, lnClient is null and the version reads "unknown". Connected is read
            // live from the socket each time the box opens.
            dlg.ServerVersion = lnClient == null ? "unknown" : lnClient.ServerVersion;
            String cs = "unknown";
            bool con = false;
            if (tcpClient != null && tcpClient.Client != null) {
                cs = connectionString;
                con = tcpClient.Client.Connected;
            }
            dlg.ConnectionString = cs;
            dlg.Connected = con;
            dlg.ShowDialog();
        } // doAboutBoxForm

        private void model_PropertyChange(object source, PropertyChangeEventArgs e) {
            // Cases match the model's property names as strings; a name not listed here is
            // ignored.
            switch (e.PropertyName) {
            case "message":
                // Typing sets model.Message, which raises "message" again. Rewriting only on a
                // real difference keeps the caret, and selects all only when the model changed the
                // text.
                if (this.messageTextBox.Text != model.Message) {
                    this.messageTextBox.Text = model.Message;
                    this.messageTextBox.SelectAll();
                }
                break;
            case "checkSum":
                checkSumTextBox.Text = model.CheckSum;
                break;
            case "canSend":
                sendButton.Enabled = model.CanSend;
                break;
            case "validate":
                // The equality checks stop CheckedChanged from echoing the same value back into
                // the model.
                if (validateCheckBox.Checked != model.Validate) {
                    validateCheckBox.Checked = model.Validate;
                }
                break;
            case "addChecksum":
                if (addChecksumCheckBox.Checked != model.AddChecksum) {
                    addChecksumCheckBox.Checked = model.AddChecksum;
                }
                checkSumTextBox.Visible = model.AddChecksum;
                break;
            case "errorMessage":
                errorMessageLabel.Text = model.ErrorMessage;
                // A model error resets the colour left over from an earlier green, pink or blue
                // server reply.
                errorMessageLabel.BackColor = SystemColors.Control;
                break;
            } // switch property name
        } // model_PropertyChange

        private void lnClient_MessageReceived(Object source, MessageReceivedEventArgs e) {
            // A SENT reply starting with "OK" turns the label green and any other SENT reply pink;
            // VERSION turns it blue. Other types leave the label unchanged.
            switch (e.Type) {
            case MessageType.SENT:
                errorMessageLabel.Text = e.MessageString;
                if (e.MessageString.StartsWith("OK")) {
                    errorMessageLabel.BackColor = Color.LightGreen;
                } else {
                    errorMessageLabel.BackColor = Color.LightPink;
                }
                break;
            case MessageType.VERSION:
                errorMessageLabel.Text = e.MessageString;
                errorMessageLabel.BackColor = Color.LightBlue;
                break;
            } // switch type
        } // lnClient_MessageReceived

        private void messageTextBox_TextChanged(object sender, EventArgs e) {
            model.Message = messageTextBox.Text;
        }

        private void validateCheckBox_CheckedChanged(object sender, EventArgs e) {
            model.Validate = validateCheckBox.Checked;
        }

        private void addChecksumCheckBox_CheckedChanged(object sender, EventArgs e) {
            model.AddChecksum = addChecksumCheckBox.Checked;
        }

        private void sendButton_Click(object sender, EventArgs e) {
            // Checks CanSend again rather than relying only on the button's Enabled state.
            if (model.CanSend) {
                using (new HourGlass()) {
                    errorMessageLabel.Text = "Sending ...";
                    errorMessageLabel.BackColor = Color.WhiteSmoke;
                    // Repaints at once so "Sending ..." is visible before model.send runs on this
                    // thread. A SENT reply later replaces the text through
                    // lnClient_MessageReceived.
                    errorMessageLabel.Refresh();
                    model.send();
                } // using HourGlass
            }
        } // sendButton_Click

        /// <summary>
        /// Initialize GUI when control is displayed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event arguments</param>
        private void this_Shown(object sender, EventArgs e) {
            // The connection is requested only once the window is showing. Cancelling closes the
            // main form and so ends Application.Run.
            bool haveConnection = getConnection();
            if (!haveConnection) {
                this.Close();
            }
        } // this_Shown

        private void this_FormClosing(object sender, FormClosingEventArgs e) {
            // Releases the clients when the form closes; Dispose repeats this harmlessly because
            // of the null checks.
            if (lnClient != null) {
                lnClient.close();
                lnClient = null;
            }
            if (tcpClient != null) {
                tcpClient.Close();
                tcpClient = null;
            }
        } // this_FormClosing

        protected override void WndProc(ref Message m) {
            bool handled = false;
            // Only the two added command IDs are handled. Every other message, including the
            // standard system commands, goes to the base WndProc.
            if (sysMenu != null && sysMenu.HaveSystemMenu && m.Msg == SystemMenu.WM_SYSCOMMAND) {
                switch (m.WParam.ToInt32()) {
                case SYSMENU_HELP_ID:
                    doHelp(this.ActiveControl);
                    handled = true;
                    break;
                case SYSMENU_ABOUT_ID:
                    doAboutBoxForm();
                    handled = true;
                    break;
                } // switch
            }
            if (!handled) {
                base.WndProc(ref m);
            }
        } // WndProc

        private bool helpRequestedByF1Key = false;
        /// <summary>
        /// As in ConnectionSettingsForm, the flag marks help triggered by a key so
        /// this_HelpRequested can drop the duplicate event. F2 opens the About box and is consumed.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            if (FormHelp.isHelpRequestKey(keyData)) {
                helpRequestedByF1Key = true;
                return doHelp(this.ActiveControl);
            }
            helpRequestedByF1Key = false;
            if (keyData == Keys.F2) {
                doAboutBoxForm();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        } // ProcessCmdKey

        private void this_HelpRequested(object sender, HelpEventArgs hlpevent) {
            if (helpRequestedByF1Key) {
                helpRequestedByF1Key = false;
                hlpevent.Handled = true;
                return;
            }
            // For help not triggered by a key, the topic is the control under the current cursor
            // position.
            Point hcp = System.Windows.Forms.Control.MousePosition;
            Control ctrl = FormHelp.getControlAtPoint(this, hcp);
            hlpevent.Handled = doHelp(ctrl);
        } // this_HelpRequested

        /// <summary>
        /// Designer layout. Only Shown, FormClosing and HelpRequested are wired here; the control
        /// events are attached in the constructor after the controls are filled from the model.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocoNetMessageTesterForm));
            this.messageTextBox = new System.Windows.Forms.TextBox();
            this.checkSumTextBox = new System.Windows.Forms.TextBox();
            this.validateCheckBox = new System.Windows.Forms.CheckBox();
            this.addChecksumCheckBox = new System.Windows.Forms.CheckBox();
            this.sendButton = new System.Windows.Forms.Button();
            this.errorMessageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // messageTextBox
            // 
            this.messageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.messageTextBox.Location = new System.Drawing.Point(12, 13);
            this.messageTextBox.MaxLength = 400;
            this.messageTextBox.Name = "messageTextBox";
            this.messageTextBox.Size = new System.Drawing.Size(242, 20);
            this.messageTextBox.TabIndex = 0;
            // 
            // checkSumTextBox
            // 
            this.checkSumTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkSumTextBox.Location = new System.Drawing.Point(260, 13);
            this.checkSumTextBox.Name = "checkSumTextBox";
            this.checkSumTextBox.ReadOnly = true;
            this.checkSumTextBox.Size = new System.Drawing.Size(20, 20);
            this.checkSumTextBox.TabIndex = 1;
            this.checkSumTextBox.Text = "00";
            // 
            // validateCheckBox
            // 
            this.validateCheckBox.AutoSize = true;
            this.validateCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.validateCheckBox.Location = new System.Drawing.Point(12, 63);
            this.validateCheckBox.Name = "validateCheckBox";
            this.validateCheckBox.Size = new System.Drawing.Size(64, 17);
            this.validateCheckBox.TabIndex = 3;
            this.validateCheckBox.Text = "Validate";
            this.validateCheckBox.UseVisualStyleBackColor = true;
            // 
            // addChecksumCheckBox
            // 
            this.addChecksumCheckBox.AutoSize = true;
            this.addChecksumCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.addChecksumCheckBox.Location = new System.Drawing.Point(81, 63);
            this.addChecksumCheckBox.Name = "addChecksumCheckBox";
            this.addChecksumCheckBox.Size = new System.Drawing.Size(98, 17);
            this.addChecksumCheckBox.TabIndex = 4;
            this.addChecksumCheckBox.Text = "Add Checksum";
            this.addChecksumCheckBox.UseVisualStyleBackColor = true;
            // 
            // sendButton
            // 
            this.sendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.sendButton.Location = new System.Drawing.Point(183, 59);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(97, 23);
            this.sendButton.TabIndex = 5;
            this.sendButton.Text = "Send";
            this.sendButton.UseVisualStyleBackColor = true;
            // 
            // errorMessageLabel
            // 
            this.errorMessageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.errorMessageLabel.AutoEllipsis = true;
            this.errorMessageLabel.Location = new System.Drawing.Point(12, 41);
            this.errorMessageLabel.Name = "errorMessageLabel";
            this.errorMessageLabel.Size = new System.Drawing.Size(268, 13);
            this.errorMessageLabel.TabIndex = 2;
            // 
            // LocoNetMessageTesterForm
            // 
            this.AcceptButton = this.sendButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 93);
            this.Controls.Add(this.errorMessageLabel);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.addChecksumCheckBox);
            this.Controls.Add(this.validateCheckBox);
            this.Controls.Add(this.checkSumTextBox);
            this.Controls.Add(this.messageTextBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(2000, 120);
            this.MinimumSize = new System.Drawing.Size(300, 120);
            this.Name = "LocoNetMessageTesterForm";
            this.Text = "LocoNet Message Tester";
            this.Shown += new System.EventHandler(this.this_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.this_FormClosing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.this_HelpRequested);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Not assigned in InitializeComponent; Dispose checks it for null.
        /// </summary>
        private IContainer components;
        private TextBox messageTextBox;
        private TextBox checkSumTextBox;
        private CheckBox validateCheckBox;
        private CheckBox addChecksumCheckBox;
        private Button sendButton;
        private Label errorMessageLabel;

    } // class
} // namespace
