using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WellaNia.ViewModel.ViewModels;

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
			DataContextChanged += (s, e) =>
			{
				if (e.OldValue is INotifyPropertyChanged old) old.PropertyChanged -= ViewModel_PropertyChanged;
				if (e.NewValue is INotifyPropertyChanged vm) vm.PropertyChanged += ViewModel_PropertyChanged;
			};
		}

		/// <summary>
		/// Each change of ShowLanguageSelectionDialog shows or hides the new-language dialog.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(MainViewModel.ShowLanguageSelectionDialog))
				ShowLanguageSelectionDialog();
		}

		/// <summary>
		/// A target text edited by the user marks the translation as changed.
		/// </summary>
		private void Target_SourceUpdated(object sender, DataTransferEventArgs e) =>
			((MainViewModel)DataContext).TargetChangedCommand.Execute(null);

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
		public void ShowLanguageSelectionDialog()
		{
			RaiseEvent(new RoutedEventArgs(AddNewLanguageEvent));
		}
	}
}
