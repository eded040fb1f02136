using System.Windows; // MainWindow : Window

namespace DataViewer
{
	public partial class MainWindow : Window
	{
	}
}
