using System.Windows.Forms;

namespace LorreTro.UI
{
    /// <summary>
    /// Use in a using block; the cursor in effect before construction is restored on Dispose.
    /// </summary>
    public class WaitCursor : System.IDisposable
    {
        private Cursor _previous;

        /// <summary>
        /// Shows <paramref name="cursor"/>, or the wait cursor when it is null.
        /// </summary>
        public WaitCursor(Cursor cursor = null)
        {
            _previous = Cursor.Current;
            Cursor.Current = cursor ?? Cursors.WaitCursor;
        }

        /// <summary>
        /// Puts the previous cursor back before the block ends, e.g. before a message box.
        /// </summary>
        public void Restore()
        {
            Cursor.Current = _previous;
        }

        public void Dispose()
        {
            Restore();
        }
    }    
}
