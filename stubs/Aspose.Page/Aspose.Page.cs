// Stand-in for Aspose.Page, a licensed XPS-to-PDF library that cannot be had here. Only the
// members PrintableViewModel.XpsToPdf calls. The licence check stays in force: SetLicense always
// refuses, so no conversion runs past it.
using System;
using System.IO;

namespace Aspose.Page
{
    public class License
    {
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The Aspose.Page licence is not valid.");
        }
    }
}

namespace Aspose.Page.XPS
{
    public class XpsLoadOptions
    {
    }

    public class XpsDocument : IDisposable
    {
        public XpsDocument(Stream stream, XpsLoadOptions options)
        {
            throw new InvalidOperationException("The Aspose.Page licence is not valid.");
        }

        public void Save(Presentation.Pdf.PdfDevice device, Presentation.Pdf.PdfSaveOptions options)
        {
            throw new InvalidOperationException("The Aspose.Page licence is not valid.");
        }

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Page.XPS.Presentation.Pdf
{
    public enum PdfImageCompression
    {
        Auto,
        Jpeg,
        Flate
    }

    public enum PdfTextCompression
    {
        None,
        Flate
    }

    public class PdfSaveOptions
    {
        public int JpegQualityLevel { get; set; }

        public PdfImageCompression ImageCompression { get; set; }

        public PdfTextCompression TextCompression { get; set; }
    }

    public class PdfDevice
    {
        public PdfDevice(Stream output)
        {
        }
    }
}
