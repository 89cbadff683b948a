/*
 * Builds a PDF from a data overview view model on a background task, writes it to a documents
 * folder on device storage, and then opens it in an external PDF viewer. The export helper
 * supplies the document, the folder name and the file name. ViewPdf shares the file through a
 * FileProvider URI so the viewer app can read it.
 */
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using PELBEDOR.Core.Portable.Services;
using PELBEDOR.Core.Portable.ViewModels;
using Java.IO;
using Syncfusion.Pdf;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Application = Xamarin.Forms.Application;

namespace PELBEDOR.Droid.Services
{
    public class DataOverviewExportServiceDroid : IDataOverviewExportService
    {
        #region ~ Constructor

        public DataOverviewExportServiceDroid(Context context, IExportHelperService exportHelper)
        {
            this.context = context;
            this.exportHelper = exportHelper;
        }

        #endregion


        #region ~ Fields

        private readonly Context context;
        private readonly IExportHelperService exportHelper;

        #endregion


        #region ~ Public methods

        public Task ExportPdf(DataOverviewViewModel dataOverviewViewModel, CancellationToken token)
        {
            // The token only stops the work if it is cancelled before the task starts. Once
            // running, creating and saving the PDF are not interrupted.
            return Task.Run(() =>
            {
                PdfDocumentBase document = exportHelper.CreatePdf(dataOverviewViewModel);

                SaveDocument(document);
            }, token);
        }

        public bool ViewPdf(string filePath, string fileName = null)
        {
            var targetFile = new Java.IO.File(filePath);
            if (!targetFile.Exists())
            {
                return false;
            }

            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            // The authority, package name plus ".provider", must match a FileProvider declared for
            // the app, and the file must lie under that provider's configured paths, or
            // GetUriForFile throws.
            var uriForfile = FileProvider.GetUriForFile(context, context.ApplicationContext?.PackageName + ".provider", targetFile);
            intent.SetDataAndType(uriForfile, "application/pdf");
            intent.SetFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearWhenTaskReset);
            // GrantReadUriPermission lets the receiving viewer open the content URI without
            // storage permission of its own.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            context.StartActivity(intent);

            return true;
        }

        #endregion


        #region ~ Private methods

        private void SaveDocument(PdfDocumentBase document)
        {
            // With emulated external storage, Android versions below R use the storage root, and R
            // or later use the public Documents directory. Without emulated storage, the path is
            // the MyDocuments special folder.
            var path = Android.OS.Environment.IsExternalStorageEmulated ? Build.VERSION.SdkInt < BuildVersionCodes.R ? Android.OS.Environment.ExternalStorageDirectory.ToString() : Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments)?.AbsolutePath : System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            var folderName = new Java.IO.File(path, exportHelper.DocumentsFolderName).Path;
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            var filePath = new Java.IO.File(folderName, exportHelper.FileName).Path;
            // File.Create overwrites an existing file of the same name, so each export replaces
            // the previous one. Close(true) also disposes the document's resources.
            using (FileStream fileStream = System.IO.File.Create(filePath))
            {
                document.Save(fileStream);
                document.Close(true);
            }

            ViewPdf(filePath, null);
        }

        #endregion
    }
}
