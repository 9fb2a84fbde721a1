/*
 * Adds payment gating to the WPF document viewer's print command. A signed-in user whose ymzp_date
 * is not current must complete a payment dialog, and the source chosen there decides whether the
 * document is built as a copy. After printing, the printable's package upload starts, and each
 * render also draws rules over the whole control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;
using LorneTro.ViewModels;
using LorneTro.Views;

namespace LorneTro.Typographics.Controls
{
    public class DocumentViewerEx : DocumentViewer
    {
        public DocumentViewerEx()
        {
        }

        protected override void OnPrintCommand()
        {
            // Without a signed-in user the request ends with a warning and nothing is printed.
            if (Platform.User == null)
            {
                Platform.Warning(Window.GetWindow(this), "请先登录后进行操作");
                return;
            }

            IPrintable printable = this.DataContext as IPrintable;
            if (printable != null)
            {
                // Stays false unless the payment dialog below returns with the Copy source.
                bool copy = false;
                Api.UserProvider provider = new Api.UserProvider();
                var model = provider.GetUser(Platform.User.UserId);
                // Dates compare as yyyy-MM-dd strings, which sort like dates. An empty value,
                // 0000-00-00 or a date earlier than today opens payment, while today's date itself
                // still passes.
                if (string.IsNullOrEmpty(model.ymzp_date) || model.ymzp_date == "0000-00-00" || string.Compare(model.ymzp_date, DateTime.Now.ToString("yyyy-MM-dd")) < 0)
                {
                    PaymentViewModel viewModel = null;
                    PaymentDialog paymentDialog = new PaymentDialog();
                    viewModel = new PaymentViewModel(paymentDialog, printable.PageCount, printable.UnitPrice);
                    paymentDialog.Owner = Window.GetWindow(this);
                    paymentDialog.DataContext = viewModel;

                    // Link details load on a worker thread and are set through the dialog's
                    // Dispatcher, so they may arrive after the modal dialog has opened.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        Api.RegionProvider regionProvider = new Api.RegionProvider();
                        Api.Models.LinkInfo link = regionProvider.GetLinkInfo(35);
                        paymentDialog.Dispatcher.Invoke(new Action(() =>
                        {
                            viewModel.VipLinkText = link.Text;
                            viewModel.VipLink = link.Url;
                        }));
                    });
                    bool? result = paymentDialog.ShowDialog();
                    // Any result other than true aborts printing.
                    if (result == null || result.Value == false)
                        return;
                    copy = viewModel.Source == PaymentSource.Copy;
                }

                PrinterHelper.Print(printable.CreateDocumentPaginatorSource(copy, "示例家谱 排版管理系统"), printable.DocumentName);
                printable.ExecuteUploadPackageAsync();
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // Drawn after base rendering so the rules sit on top.
            PageElement.DrawRules(drawingContext, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }
    }
}
