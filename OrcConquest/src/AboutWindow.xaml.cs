/*
 * Code-behind for the About dialog, which loads its XAML layout and opens centred on the screen.
 */
using System.Windows;

namespace OrcConquest
{
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			InitializeComponent();
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}
	}
}
