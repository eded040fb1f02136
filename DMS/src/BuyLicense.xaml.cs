/*
 * Collects a company and a user name and writes them with LIF.Create into a .lic file that the
 * user picks in a save dialog. On load, both fields are filled from the license file in the config
 * folder under mainDirectory, if that file exists. The file name comes from
 * MainWindow.Instance.mainData, so the main window must exist before this window loads. Saving
 * closes the window whether or not the dialog was confirmed.
 */
namespace DMS
{
    using dmslib;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Input;

    public partial class BuyLicense : Window
    {
        private string mainDirectory = "";

        public BuyLicense(string mainDirectory)
        {
            InitializeComponent();
            this.mainDirectory = mainDirectory;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The path is mainDirectory, then Globals.configFolder, then the license file name. An
            // empty mainDirectory gives a path relative to the working directory.
            string backFile = System.IO.Path.Combine(mainDirectory, Globals.configFolder, MainWindow.Instance.mainData.licenseFilename);

            LIF licenseData = new LIF();

            if (System.IO.File.Exists(backFile))
            {
                LIF.DataType data = licenseData.Read(backFile);
                tbCompany.Text = data.Company;
                tbUsername.Text = data.Username;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            CreateLicenseRequestFile(tbCompany.Text, tbUsername.Text);
            this.Close();
        }

        private void CreateLicenseRequestFile(string company, string username)
        {
            LIF licenseData = new LIF();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Suggested name: company X and user Y give License_X_Y.lic.
            saveFileDialog.FileName = "License_" + company + "_" + username + ".lic";
            saveFileDialog.DefaultExt = ".lic"; // Default file extension  
            saveFileDialog.Filter = "Text documents (.lic)|*.lic"; // Filter files by extension  

            // Show save file dialog box  
            System.Windows.Forms.DialogResult result = saveFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // This runs only on OK. Cancelling the dialog writes nothing, but
                // btnSaveFile_Click still closes the window afterwards.
                licenseData.Create("", saveFileDialog.FileName, company, username);
            }
        }

        private void tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            // Once the box holds 50 or more characters, each key that reaches this handler is
            // marked handled and dropped.
            if ((textBox.Text.Length >= 50))
                e.Handled = true;
        }
    }
}
