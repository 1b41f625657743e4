using System.Windows.Forms;

namespace LorreTro.Scanner
{
    /// <summary>
    /// Use in a using block; the cursor in effect before construction is restored on Dispose.
    /// </summary>
    class WaitCursor : System.IDisposable
    {
        private Cursor _previous;

        public WaitCursor()
        {
            _previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previous;
        }
    }    
}
