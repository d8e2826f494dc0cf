/*
 * Shows a fixed-size dialog whose labels are filled from ServerVersion, ConnectionString and
 * Connected at the moment it becomes visible. Those properties must therefore be set before the
 * dialog is shown, because changing them while it is open does not update the screen.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace net.sf.loconetovertcp.lnmsgtest {
    /// <summary>
    /// Shows the program's name and version, the server's version and the connection.
    /// </summary>
    public class AboutBoxForm : System.Windows.Forms.Form {
        private System.Windows.Forms.Label labelProgram;
        private System.Windows.Forms.Label labelServerVersion;
        private System.Windows.Forms.Label labelConnection;
        private System.Windows.Forms.Label labelConnected;
        private System.Windows.Forms.Button buttonOk;

        #region Windows Form Designer generated code
        /// <summary>
        /// buttonOk is both the accept and the cancel button, so Enter and Escape both close the
        /// dialog with DialogResult.OK.
        /// </summary>
        private void InitializeComponent() {
            this.labelProgram = new System.Windows.Forms.Label();
            this.labelServerVersion = new System.Windows.Forms.Label();
            this.labelConnection = new System.Windows.Forms.Label();
            this.labelConnected = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelProgram
            // 
            this.labelProgram.AutoEllipsis = true;
            this.labelProgram.Location = new System.Drawing.Point(12, 12);
            this.labelProgram.Name = "labelProgram";
            this.labelProgram.Size = new System.Drawing.Size(320, 13);
            this.labelProgram.TabIndex = 0;
            // 
            // labelServerVersion
            // 
            this.labelServerVersion.AutoEllipsis = true;
            this.labelServerVersion.Location = new System.Drawing.Point(12, 37);
            this.labelServerVersion.Name = "labelServerVersion";
            this.labelServerVersion.Size = new System.Drawing.Size(320, 13);
            this.labelServerVersion.TabIndex = 1;
            // 
            // labelConnection
            // 
            this.labelConnection.AutoEllipsis = true;
            this.labelConnection.Location = new System.Drawing.Point(12, 58);
            this.labelConnection.Name = "labelConnection";
            this.labelConnection.Size = new System.Drawing.Size(320, 13);
            this.labelConnection.TabIndex = 2;
            // 
            // labelConnected
            // 
            this.labelConnected.AutoEllipsis = true;
            this.labelConnected.Location = new System.Drawing.Point(12, 79);
            this.labelConnected.Name = "labelConnected";
            this.labelConnected.Size = new System.Drawing.Size(320, 13);
            this.labelConnected.TabIndex = 3;
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(257, 104);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 4;
            this.buttonOk.Text = "&OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // aboutBoxForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonOk;
            this.ClientSize = new System.Drawing.Size(344, 139);
            this.Controls.Add(this.labelProgram);
            this.Controls.Add(this.labelServerVersion);
            this.Controls.Add(this.labelConnection);
            this.Controls.Add(this.labelConnected);
            this.Controls.Add(this.buttonOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "aboutBoxForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            this.VisibleChanged += new System.EventHandler(this.this_VisibleChanged);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Sets the title and icon from the owner.
        /// </summary>
        public AboutBoxForm(Form owner)
            : this() {
            // Title and icon are copied only from a non-null owner; with null, the designer title
            // "About" stays.
            Owner = owner;
            if (owner != null) {
                this.Text = owner.Text + " - About";
                this.Icon = owner.Icon;
            }
        } // owner

        public AboutBoxForm() {
            InitializeComponent();
        }

        public string ServerVersion { get; set; }

        public string ConnectionString { get; set; }

        public bool Connected { get; set; }

        /// <summary>
        /// Fills the labels from the properties when the dialog is shown.
        /// </summary>
        private void this_VisibleChanged(object sender, EventArgs e) {
            // VisibleChanged also fires when the dialog is hidden, and only the showing refills
            // the labels.
            if (Visible) {
                AssemblyName program = typeof(AboutBoxForm).Assembly.GetName();
                labelProgram.Text = program.Name + " " + program.Version;
                labelServerVersion.Text = "Server version: " + ServerVersion;
                labelConnection.Text = "Connection: " + ConnectionString;
                labelConnected.Text = Connected ? "Connected" : "Not connected";
            }
        } // this_VisibleChanged
    } // class AboutBoxForm
} // namespace
