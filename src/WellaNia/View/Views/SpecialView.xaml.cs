using System.Windows.Controls;

namespace WellaNia.View.Views
{
	/// <summary>
	/// Interaction logic for SpecialView.xaml
	/// </summary>
	public partial class SpecialView
	{
		/// <summary>
		/// Its DataContext is a SpecialViewModel made in XAML, not the window's model.
		/// </summary>
		public SpecialView()
		{
			InitializeComponent();
		}
	}
}
