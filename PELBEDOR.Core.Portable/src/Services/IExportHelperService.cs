/*
 * Builds a Syncfusion PDF from the data overview view model and supplies a documents folder name
 * and a file name.
 */
using PELBEDOR.Core.Portable.ViewModels;
using Syncfusion.Pdf;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IExportHelperService
    {
        PdfDocumentBase CreatePdf(DataOverviewViewModel dataOverviewViewModel);

        string DocumentsFolderName { get; }

        string FileName { get; }
    }
}
