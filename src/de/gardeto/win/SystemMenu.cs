using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace de.gardeto.win {

    /// <summary>
    /// Adds entries to a window's system menu. Where user32 is missing (Mono on Linux),
    /// HaveSystemMenu is false and nothing is added.
    /// </summary>
    public class SystemMenu {
        /// <summary>The message a window gets when an entry of its system menu is chosen.</summary>
        public const int WM_SYSCOMMAND = 0x0112;

        private const int MF_STRING = 0x0000;
        private const int MF_SEPARATOR = 0x0800;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, IntPtr uIDNewItem, string lpNewItem);

        private readonly IntPtr hMenu = IntPtr.Zero;

        public SystemMenu(Form form) {
            try {
                hMenu = GetSystemMenu(form.Handle, false);
            } catch (DllNotFoundException) {
            } catch (EntryPointNotFoundException) {
            }
        }

        public bool HaveSystemMenu {
            get { return hMenu != IntPtr.Zero; }
        }

        public void AppendSeparator() {
            AppendMenu(hMenu, MF_SEPARATOR, IntPtr.Zero, null);
        }

        public void AppendString(int id, string text) {
            AppendMenu(hMenu, MF_STRING, new IntPtr(id), text);
        }
    } // class SystemMenu

} // namespace de.gardeto.win
