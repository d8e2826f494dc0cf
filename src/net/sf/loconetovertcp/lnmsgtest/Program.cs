/*
 * Entry point that runs LocoNetMessageTesterForm as the main window. Any exception escaping
 * construction or Application.Run is shown in an error box and then rethrown.
 */
using System;
using System.Windows.Forms;

namespace net.sf.loconetovertcp.lnmsgtest {
	public static class Program {
		public static readonly String SVN_ID = "$Id: Program.cs 1098 2020-08-05 06:27:09Z gardeto $";

        /// <summary>
        /// Program entry Point
        /// </summary>
		[STAThread]
		static void Main() {
            // display "unhandled exception" errors
            try {
    			Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new LocoNetMessageTesterForm());
            } catch (Exception e) {
                // Concatenating with "" uses the exception's ToString, so the box shows type,
                // message and stack trace; the bare throw keeps the original stack.
                MessageBox.Show("" + e, "LocoNetMessageTester - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
		}
	}
}
