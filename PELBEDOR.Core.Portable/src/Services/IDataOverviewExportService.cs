/*
 * Exports the data overview view model to a PDF, cancelable by token, and opens a PDF given its
 * path and name.
 */
using System.Threading;
using System.Threading.Tasks;
using PELBEDOR.Core.Portable.ViewModels;

namespace PELBEDOR.Core.Portable.Services
{
    public interface IDataOverviewExportService
    {
        Task ExportPdf(DataOverviewViewModel dataOverviewViewModel, CancellationToken cancellationToken);

        bool ViewPdf(string filePath, string fileName);
    }
}
