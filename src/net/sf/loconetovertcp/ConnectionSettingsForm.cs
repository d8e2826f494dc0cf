/*
 * Modal dialog that edits a server host name and port. The caller sets Hostname and Port before
 * showing it, and each time the form becomes visible the text boxes are refilled from those
 * properties. OK copies the text back and closes only if validation passes; otherwise the dialog
 * stays open with no message. Key filtering limits the host box to letters, digits and . : - _ and
 * the port box to digits. Help requests are forwarded to the owner when it implements IHelpForm,
 * with the name of the control in question as the topic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using de.gardeto.win;
namespace net.sf.loconetovertcp

{
  /// <summary>
  /// Dialog to enter host name and port of the server.
  /// </summary>
  public class ConnectionSettingsForm : System.Windows.Forms.Form
  {
    public static readonly string SVN_ID = "$Id: ConnectionSettingsForm.cs 1075 2020-07-26 11:56:42Z gardeto $";

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.GroupBox groupBoxServer;
    private System.Windows.Forms.TextBox textBoxPort;
    private System.Windows.Forms.TextBox textBoxHost;
    private System.Windows.Forms.Label labelPort;
    private System.Windows.Forms.Label labelHost;
    private System.Windows.Forms.Button buttonHelp;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // InitializeComponent never assigns components, so this check keeps Dispose from throwing.
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.groupBoxServer = new System.Windows.Forms.GroupBox();
        this.textBoxPort = new System.Windows.Forms.TextBox();
        this.textBoxHost = new System.Windows.Forms.TextBox();
        this.labelPort = new System.Windows.Forms.Label();
        this.labelHost = new System.Windows.Forms.Label();
        this.buttonHelp = new System.Windows.Forms.Button();
        this.groupBoxServer.SuspendLayout();
        this.SuspendLayout();
        // 
        // buttonOk
        // 
        this.buttonOk.Location = new System.Drawing.Point(339, 12);
        this.buttonOk.Name = "buttonOk";
        this.buttonOk.Size = new System.Drawing.Size(75, 23);
        this.buttonOk.TabIndex = 1;
        this.buttonOk.Text = "&OK";
        this.buttonOk.UseVisualStyleBackColor = true;
        this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(339, 41);
        this.buttonCancel.Name = "buttonCancel";
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 2;
        this.buttonCancel.Text = "&Cancel";
        this.buttonCancel.UseVisualStyleBackColor = true;
        this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
        // 
        // groupBoxServer
        // 
        this.groupBoxServer.Controls.Add(this.textBoxPort);
        this.groupBoxServer.Controls.Add(this.textBoxHost);
        this.groupBoxServer.Controls.Add(this.labelPort);
        this.groupBoxServer.Controls.Add(this.labelHost);
        this.groupBoxServer.Location = new System.Drawing.Point(12, 12);
        this.groupBoxServer.Name = "groupBoxServer";
        this.groupBoxServer.Size = new System.Drawing.Size(305, 92);
        this.groupBoxServer.TabIndex = 0;
        this.groupBoxServer.TabStop = false;
        this.groupBoxServer.Text = "Server for the LoconetOverTcp protocol";
        // 
        // textBoxPort
        // 
        this.textBoxPort.Location = new System.Drawing.Point(54, 55);
        this.textBoxPort.MaxLength = 5;
        this.textBoxPort.Name = "textBoxPort";
        this.textBoxPort.Size = new System.Drawing.Size(100, 20);
        this.textBoxPort.TabIndex = 3;
        this.textBoxPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxPort_KeyPress);
        // 
        // textBoxHost
        // 
        this.textBoxHost.Location = new System.Drawing.Point(54, 26);
        this.textBoxHost.MaxLength = 255;
        this.textBoxHost.Name = "textBoxHost";
        this.textBoxHost.Size = new System.Drawing.Size(235, 20);
        this.textBoxHost.TabIndex = 1;
        this.textBoxHost.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxHost_KeyPress);
        // 
        // labelPort
        // 
        this.labelPort.AutoSize = true;
        this.labelPort.Location = new System.Drawing.Point(22, 58);
        this.labelPort.Name = "labelPort";
        this.labelPort.Size = new System.Drawing.Size(26, 13);
        this.labelPort.TabIndex = 2;
        this.labelPort.Text = "Port";
        // 
        // labelHost
        // 
        this.labelHost.AutoSize = true;
        this.labelHost.Location = new System.Drawing.Point(19, 29);
        this.labelHost.Name = "labelHost";
        this.labelHost.Size = new System.Drawing.Size(29, 13);
        this.labelHost.TabIndex = 0;
        this.labelHost.Text = "Host";
        // 
        // buttonHelp
        // 
        this.buttonHelp.Enabled = false;
        this.buttonHelp.Location = new System.Drawing.Point(339, 81);
        this.buttonHelp.Name = "buttonHelp";
        this.buttonHelp.Size = new System.Drawing.Size(75, 23);
        this.buttonHelp.TabIndex = 3;
        this.buttonHelp.Text = "&Help";
        this.buttonHelp.UseVisualStyleBackColor = true;
        this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
        // 
        // connectionSettingsForm
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(428, 119);
        this.Controls.Add(this.buttonHelp);
        this.Controls.Add(this.groupBoxServer);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.buttonOk);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.HelpButton = true;
        this.MaximizeBox = false;
        this.MaximumSize = new System.Drawing.Size(434, 144);
        this.MinimizeBox = false;
        this.MinimumSize = new System.Drawing.Size(434, 144);
        this.Name = "connectionSettingsForm";
        this.ShowInTaskbar = false;
        this.Text = "Connection Settings";
        this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
        this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.this_HelpRequested);
        this.groupBoxServer.ResumeLayout(false);
        this.groupBoxServer.PerformLayout();
        this.ResumeLayout(false);

    }
    #endregion

        /// <summary>
        /// Takes the owner's title and icon. It enables the Help button only when the owner can
        /// serve help, since doHelp forwards everything to that owner.
        /// </summary>
        public ConnectionSettingsForm(Form owner)
            : this()
        {
            Owner = owner;
            // With a null owner the title stays "Connection Settings" and the Help button keeps
            // the disabled state set in InitializeComponent.
            if (owner != null)
            {
                this.Text = owner.Text + " - Connection Settings";
                this.Icon = owner.Icon;
                // enable help button if owner is IHelpForm
                buttonHelp.Enabled = owner is IHelpForm;
            } // if owner
        } // owner

        public ConnectionSettingsForm()
        {
            InitializeComponent();
        } // ConnectionSettingsForm()

    // hostname property and backing variable
        string hostname = "";
        /// <summary>
        /// The setter turns null into "", so Hostname is never null when it is copied into
        /// textBoxHost.
        /// </summary>
        public string Hostname
        {
            set
            {
                if (value == null) value = "";
                hostname = value;
            }
            get { return hostname; }
        } // Hostname

        /// <summary>
        /// buttonOk has no DialogResult of its own, so the dialog closes only when this handler
        /// sets one. Invalid input silently keeps it open.
        /// </summary>
        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            if (validateInput())
            {
                this.Hostname = this.textBoxHost.Text;
                // int.Parse cannot fail here because validateInput has just parsed the same text.
                this.Port = int.Parse(this.textBoxPort.Text);
                this.DialogResult = DialogResult.OK;
            }
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            doHelp(this);
        }

        private void textBoxHost_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass. Every other character outside letters,
            // digits and . : - _ is swallowed by setting Handled. The colon makes IPv6 literals
            // typeable.
            if (!Char.IsControl(e.KeyChar) &&
                !Char.IsLetterOrDigit(e.KeyChar) &&
                e.KeyChar != '.' &&
                e.KeyChar != ':' &&
                e.KeyChar != '-' &&
                e.KeyChar != '_')
            {
                e.Handled = true;
            }
        } // textBoxHost_KeyPress

        private void textBoxPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits can be typed, so no sign is possible. With MaxLength 5, values up to
            // 99999 can still be entered, for example 70000, which validateInput then rejects.
            if (!char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        } // textBoxPort_KeyPress

        // property Port
        public int Port
        {
            // Auto-property defaulting to 0. It is filled from the port text only when OK passes
            // validation.
            set;
            get;
        }

        /// <summary>
        /// handle event when dialog is made visible
        /// by initializing GUI with property data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void this_VisibleChanged(object sender, System.EventArgs e)
        {
            // VisibleChanged also fires on hiding. Refilling only on show means every ShowDialog
            // starts from the properties, which discards text left over from a cancelled earlier
            // showing.
            if (Visible == true)
            {
                textBoxHost.Text  = this.Hostname;
                textBoxPort.Text = this.Port.ToString();
            }
        } // this_VisibleChanged

    /// <summary>
    /// Set when the help key was handled in ProcessCmdKey, so this_HelpRequested can swallow the
    /// help event from that same key press instead of opening help twice.
    /// </summary>
    private bool helpRequestedByF1Key = false;
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // FormHelp.isHelpRequestKey decides which keys count as help. Any other key clears the flag
      // before normal processing.
      if (FormHelp.isHelpRequestKey(keyData))
      {
        helpRequestedByF1Key = true;
        // doHelp returns false when the owner is not an IHelpForm, so the key is then reported as
        // not processed.
        return doHelp(this.ActiveControl);
      }
      helpRequestedByF1Key = false;
      return base.ProcessCmdKey( ref msg, keyData);
    } // ProcessCmdKey

    private void this_HelpRequested(object sender, HelpEventArgs hlpevent)
    {
      if (helpRequestedByF1Key)
      {
        helpRequestedByF1Key = false;
        hlpevent.Handled = true;
        return;
      }
      // Help not triggered by the key, such as the caption help button followed by a click, picks
      // its topic from the control under the current cursor position.
      Point hcp = System.Windows.Forms.Control.MousePosition;
      Control ctrl = de.gardeto.win.FormHelp.getControlAtPoint(this, hcp);
      hlpevent.Handled = doHelp(ctrl);
    } // this_HelpRequested

        /// <summary>
        /// The host must be recognised by Uri.CheckHostName; empty text gives Unknown and is
        /// rejected, while "::1" is accepted as IPv6. The port text must parse as an int in
        /// 0..65535 inclusive. Empty text throws FormatException and "99999" exceeds 0xffff, so
        /// both return false.
        /// </summary>
        private bool validateInput()
        {
            string host = textBoxHost.Text;
            if (Uri.CheckHostName(host) ==UriHostNameType.Unknown)
            {
                return false;
            }
            int port = 0;
            try
            {
                port = int.Parse(textBoxPort.Text);
            }
            catch (System.FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            if (port < 0)
            {
                return false;
            }
            if (port > 0xffff)
            {
                return false;
            }
            return true;
        } // validateInput()

    private bool doHelp(Control topicControl)
    { 
      // The topic is the control's Name, or an empty string when no control is known.
      string topic = topicControl == null ? "" : topicControl.Name;
      // delegate doHelp to owner. Canot open a new help window from
      // here, because then help is triggered twice. Once by F1 key,
      // which is most likely inside a new help window that has focus.
      // Again by this_HelpRequested) on the current help window.
      if (this.Owner is IHelpForm)
      {
        // Returns true only after handing the request to the owner, which tells the callers the
        // help event was handled.
        IHelpForm owner = (IHelpForm)this.Owner;
        owner.doHelp(this, topic);
        return true;
      }
      return false;
    } // doHelp
  } // class ConnectionSettingsForm
} // namespace
