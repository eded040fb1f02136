/*
 * Shows a preview of an already rendered bitmap. On Save it asks for a file name, writes the
 * bitmap with the encoder matching the file's extension, and closes. The static ExportBitmapToFile
 * can also be called to save a bitmap without opening the dialog.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using dct;

namespace DataViewer
{
    /// <summary>
    /// Shows the screenshot of the view and saves it as PNG, JPEG or BMP.
    /// </summary>
    public partial class ExportDialog : Window
    {
        private RenderTargetBitmap bmp;
        private string defaultName;

        /// <summary>
        /// The same bitmap is used as the preview and as the image Save writes, so it must already
        /// be rendered when it is passed in.
        /// </summary>
        public ExportDialog(RenderTargetBitmap bmp, LngDictionary dictionary, string defaultName)
        {
            InitializeComponent();
            this.bmp = bmp;
            this.defaultName = defaultName;
            imgPreview.Source = bmp;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = defaultName;
            dlg.Filter = "PNG|*.png|JPEG|*.jpg|BMP|*.bmp";
            // Cancelling the file dialog leaves this window open and writes nothing.
            if (dlg.ShowDialog(this) != true) return;
            ExportBitmapToFile(bmp, dlg.FileName);
            Close();
        }

        // The encoder follows the file extension; PNG unless .jpg/.jpeg/.bmp.
        public static void ExportBitmapToFile(RenderTargetBitmap bmp, string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            BitmapEncoder encoder = ext == ".jpg" || ext == ".jpeg" ? new JpegBitmapEncoder() : ext == ".bmp" ? (BitmapEncoder)new BmpBitmapEncoder() : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // FileMode.Create overwrites a file that already exists at the path.
            using (FileStream fs = new FileStream(path, FileMode.Create))
                encoder.Save(fs);
        }
    }
}
