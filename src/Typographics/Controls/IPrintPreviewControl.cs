/*
 * Receives a document page to preview and exposes its dispatcher, through which WPF requires calls
 * from other threads.
 */
using System.Windows.Documents;
using System.Windows.Threading;

namespace LorneTro.Typographics.Controls {
    public interface IPrintPreviewControl
    {
        void SetPage(DocumentPage page);
        Dispatcher Dispatcher { get; }
    }
}
