using System.Windows.Documents;

namespace LorneTro.Typographics
{
    /// <summary>
    /// 可打印对象的接口
    /// </summary>
    interface IPrintable
    {
        int PageCount { get; }
        float UnitPrice { get; }
        string DocumentName { get; }
        void ExecuteUploadPackageAsync();
        /// <summary>
        /// withWatermark decides whether a watermark is drawn, and watermarkText may be left null.
        /// </summary>
        IDocumentPaginatorSource CreateDocumentPaginatorSource(bool withWatermark, string watermarkText = null);
        /// <summary>
        /// 显示选择对话框
        /// </summary>
        /// <returns>null表示用户取消，否则为所选的打印模式</returns>
        PrintModeResult? ShowSelectDialog();
        /// <summary>
        /// Takes the mode that ShowSelectDialog returned. A null result there means the user
        /// cancelled, so there is nothing to pass in.
        /// </summary>
        void Print(PrintModeResult mode);
    }

    /// <summary>
    /// 打印模式结果
    /// </summary>
    public enum PrintModeResult
    {
        /// <summary>
        /// 原生打印（默认）
        /// </summary>
        Native,
        /// <summary>
        /// GDI+（兼容性打印）
        /// </summary>
        Gdiplus
    }
}
