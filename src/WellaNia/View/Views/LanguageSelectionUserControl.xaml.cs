using System.Windows.Controls;

namespace WellaNia.View.Views
{
	/// <summary>
	/// Interaction logic for LanguageSelectionUserControl.xaml
	/// </summary>
	public partial class LanguageSelectionUserControl
	{
		/// <summary>
		/// It holds only the NewLanguage combo box; MainWindow shows and hides it.
		/// </summary>
		public LanguageSelectionUserControl()
		{
			InitializeComponent();
		}
	}
}
