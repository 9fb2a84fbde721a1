using System.IO;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using LorneTro.Controllers;

namespace LorneTro.ViewModels
{
    /// <summary>
    /// 文档视图模型
    /// </summary>
    public class DocumentViewModel : BaseViewModel
    {
        private readonly IShellController controller;
      
        private FixedDocumentSequence document;

        private XpsDocument xpsDocument;

        /// <summary>
        /// 创建 <see cref="DocumentViewModel"/> 的新实例.
        /// </summary>
        public DocumentViewModel(IShellController controller)
        {
            this.controller = controller;


        }

     

        /// <summary>
        /// 文档
        /// </summary>
        public virtual FixedDocumentSequence Document => document;

        /// <summary>
        /// 加载文件（返回）
        /// </summary>
        protected virtual FixedDocumentSequence LoadXps(string fileName)
        {
            // The package stays open, since the returned pages are read from it as they are used.
            var xpsDocument = new XpsDocument(fileName, FileAccess.Read);
            return xpsDocument.GetFixedDocumentSequence();
        }

        /// <summary>
        /// 加载文档
        /// </summary>
        /// <param name="fileName"></param>
        public virtual void LoadAsync(string fileName)
        {
            // The package stays open while the document is shown, since its pages are read from
            // it as the viewer displays them.
            xpsDocument = new XpsDocument(fileName, FileAccess.Read);
            document = xpsDocument.GetFixedDocumentSequence();
            OnPropertyChanged(nameof(Document));
        }
    }
}
