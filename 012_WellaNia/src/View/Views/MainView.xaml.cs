using System.Windows;
using System.Windows.Controls;

namespace WellaNia.View.Views
{
	/// <summary>
	/// Interaction logic for MainView.xaml
	/// </summary>
	public partial class MainView
	{
		public MainView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The event bubbles, so an ancestor can handle it with AddHandler.
		/// </summary>
		public static readonly RoutedEvent AddNewLanguageEvent = EventManager.RegisterRoutedEvent("AddNewLanguageEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainView));

		public event RoutedEventHandler AddNewLanguage
		{
			add => AddHandler(AddNewLanguageEvent, value);
			remove => RemoveHandler(AddNewLanguageEvent, value);
		}

		/// <summary>
		/// The event starts at this view and bubbles up to its ancestors.
		/// </summary>
		public void ShowLanguageSelectionDialogM()
		{
			RaiseEvent(new RoutedEventArgs(AddNewLanguageEvent));
		}
	}
}
