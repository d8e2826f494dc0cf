using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace de.gardeto.win {

    /// <summary>
    /// Helpers for windows that show help in the system's browser.
    /// </summary>
    public static class FormHelp {

        /// <summary>
        /// true for the help key, F1.
        /// </summary>
        public static bool isHelpRequestKey(Keys keyData) {
            return keyData == Keys.F1;
        }

        /// <summary>
        /// The innermost visible child of parent under the screen point; parent itself where the
        /// point is inside it but on no child; null where it is outside parent.
        /// </summary>
        public static Control getControlAtPoint(Control parent, Point screenPoint) {
            Point clientPoint = parent.PointToClient(screenPoint);
            if (!parent.ClientRectangle.Contains(clientPoint)) return null;
            Control child = parent.GetChildAtPoint(clientPoint, GetChildAtPointSkip.Invisible);
            if (child == null) return parent;
            // on the child's border, outside its client area, the child itself is meant
            return getControlAtPoint(child, screenPoint) ?? child;
        } // getControlAtPoint

        /// <summary>
        /// Opens htmlFile in the system's browser, at the anchor topic unless it is empty. Where
        /// that fails, an error box owned by owner says so.
        /// </summary>
        public static void openHtmlInBrowser(IWin32Window owner, string htmlFile, string topic) {
            try {
                if (!File.Exists(htmlFile)) {
                    throw new FileNotFoundException("The help file " + htmlFile + " is missing.");
                }
                string uri = new Uri(Path.GetFullPath(htmlFile)).AbsoluteUri;
                if (!String.IsNullOrEmpty(topic)) uri += "#" + topic;
                ProcessStartInfo startInfo;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                    startInfo = new ProcessStartInfo(uri);
                    startInfo.UseShellExecute = true;
                } else {
                    // Mono opens no URI through the shell
                    startInfo = new ProcessStartInfo("xdg-open", "\"" + uri + "\"");
                    startInfo.UseShellExecute = false;
                }
                Process.Start(startInfo);
            } catch (Exception e) when (e is FileNotFoundException || e is Win32Exception) {
                MessageBox.Show(owner, "The help can't be shown in a browser: " + e.Message,
                    "Help - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        } // openHtmlInBrowser
    } // class FormHelp

} // namespace de.gardeto.win
