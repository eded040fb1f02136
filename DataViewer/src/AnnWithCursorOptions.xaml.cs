/*
 * Options panel whose radio buttons set the public showAllChannels flag for other code to read:
 * all channels by default, or only the selected ones. The close button just hides the control, so
 * its state is kept.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataViewer
{
	/// <summary>
	/// Interaction logic for AnnWithCursorOptions.xaml
	/// </summary>
	public partial class AnnWithCursorOptions : UserControl
	{

		public bool showAllChannels = true;

		public AnnWithCursorOptions()
		{
			this.InitializeComponent();
		}

		private void rbAll_Checked(object sender, RoutedEventArgs e)
		{
			showAllChannels = true;
		}

		private void rbSelected_Checked(object sender, RoutedEventArgs e)
		{
			showAllChannels = false;
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Visibility = System.Windows.Visibility.Hidden;
		}
	}
}
