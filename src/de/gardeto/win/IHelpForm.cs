using System.Windows.Forms;

namespace de.gardeto.win {

    /// <summary>
    /// A window that shows help. Dialogs it owns hand their help requests to it.
    /// </summary>
    public interface IHelpForm {
        /// <summary>
        /// Shows the help at topic, the Name of the control in question, or at its start when
        /// topic is empty.
        /// </summary>
        void doHelp(IWin32Window owner, string topic);
    } // interface IHelpForm

} // namespace de.gardeto.win
