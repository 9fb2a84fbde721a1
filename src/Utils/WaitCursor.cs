using System;
using System.Windows.Input;

namespace LorneTro.Utils
{
    /// <summary>
    /// Shows the wait cursor over the application until disposed, then puts back the cursor that
    /// was there before. Must be used on the window thread.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previous;

        public WaitCursor()
        {
            previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previous;
        }
    }
}
