/*
 * Shows a preview of the given image and, after the print dialog is confirmed, prints a fresh copy
 * scaled to the printer's printable area.
 */
using System.Windows;
using System.Windows.Controls;
using dct;

namespace print
{
    /// <summary>
    /// Shows the picture and prints it, fitted to the printable area, through the WPF print dialog.
    /// </summary>
    public partial class PrintDialog1 : Window
    {
        Image image;

        public PrintDialog1(Image image, LngDictionary dictionary)
        {
            InitializeComponent();
            this.image = image;
            // A new Image shares the source, because the caller's Image element may already have a
            // parent and a WPF element can have only one.
            bPreview.Child = new Image { Source = image.Source, Stretch = image.Stretch };
            Title = dictionary.Translate("Print");
            btnPrint.Content = dictionary.Translate("Print");
            btnCancel.Content = dictionary.Translate("Cancel");
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog dlg = new PrintDialog();
            if (dlg.ShowDialog() != true) return;
            Image page = new Image { Source = image.Source, Stretch = System.Windows.Media.Stretch.Uniform };
            Size size = new Size(dlg.PrintableAreaWidth, dlg.PrintableAreaHeight);
            // The page image is in no window, so it must be measured and arranged to the printable
            // size itself, or it would be laid out at no size.
            page.Measure(size);
            page.Arrange(new Rect(size));
            dlg.PrintVisual(page, Title);
            // The window closes with true only after printing; canceling the print dialog leaves
            // it open.
            DialogResult = true;
        }
    }
}
