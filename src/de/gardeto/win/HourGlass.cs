using System;
using System.Windows.Forms;

namespace de.gardeto.win {

    /// <summary>
    /// Shows the wait cursor until it is disposed, for use in a using block around blocking work.
    /// </summary>
    public class HourGlass : IDisposable {
        private readonly Cursor previousCursor;

        public HourGlass() {
            previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// Puts back the cursor that was there before.
        /// </summary>
        public void Dispose() {
            Cursor.Current = previousCursor;
        }
    } // class HourGlass

} // namespace de.gardeto.win
