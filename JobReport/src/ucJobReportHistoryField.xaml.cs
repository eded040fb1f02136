/*
 * Shows one saved report folder as a row with its folder name, its last write date and an open
 * button for each .doc, .pdf and .csv file found directly in the folder. A button stays hidden
 * unless a matching file was found when the row was built. Clicking a button opens the file with
 * the program registered for it, and hovering over a button enlarges it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;


namespace JobReport
{
    /// <summary>
    /// Interaction logic for ucJobReportHistoryField.xaml
    /// </summary>
    public partial class ucJobReportHistoryField : UserControl
    {
        public string reportFolder = "";
        private string docFilepath = "";
        private string pdfFilepath = "";
        private string csvFilepath = "";

        public ucJobReportHistoryField(string reportFolder)
        {
            this.reportFolder = reportFolder;

            InitializeComponent();

            DirectoryInfo info = new DirectoryInfo(reportFolder);
            tbJobName.Text = info.Name;
            tbDateModified.Text = info.LastWriteTime.ToShortDateString();

            string[] names = Directory.GetFiles(reportFolder);
            gdOpenDoc.Visibility = Visibility.Collapsed;
            gdOpenPdf.Visibility = Visibility.Collapsed;
            gdOpenCsv.Visibility = Visibility.Collapsed;
            if (names != null)
            {
                foreach (string filepath in names)
                {
                    string extension = Path.GetExtension(filepath);
                    // StartsWith also matches longer extensions such as .docx, and it is
                    // case-sensitive. When several files share a type, the last one listed by
                    // GetFiles wins.
                    if (extension.StartsWith(".doc"))
                    {
                        docFilepath = filepath;
                        gdOpenDoc.Visibility = Visibility.Visible;
                    }
                    else if (extension.StartsWith(".pdf"))
                    {
                        pdfFilepath = filepath;
                        gdOpenPdf.Visibility = Visibility.Visible;
                    }
                    else if (extension.StartsWith(".csv"))
                    {
                        csvFilepath = filepath;
                        gdOpenCsv.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// A path that no longer exists, including an empty one, is ignored; errors from
        /// Process.Start are shown in a message box.
        /// </summary>
        private void StartProcess(string filepath)
        {
            try
            {
                if (File.Exists(filepath))
                    System.Diagnostics.Process.Start(filepath);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void gdOpenDoc_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StartProcess(docFilepath);
        }

        private void gdOpenPdf_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StartProcess(pdfFilepath);
        }

        private void gdOpenCsv_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StartProcess(csvFilepath);
        }

        /// <summary>
        /// Grows the hovered grid from 44×20 to 48×24, and gd_MouseLeave restores the size; the
        /// sender must be a Grid.
        /// </summary>
        private void gd_MouseEnter(object sender, MouseEventArgs e)
        {
            var grid = sender as Grid;
            grid.Height = 24;
            grid.Width = 48;
        }

        private void gd_MouseLeave(object sender, MouseEventArgs e)
        {
            var grid = sender as Grid;
            grid.Height = 20;
            grid.Width = 44;
        }
    }
}
