/*
 * Attaches one of two SelectionChanged handlers to a ComboBox, and each handler pushes the
 * SelectedItem binding to its source. A value of true picks the handler that asks the user first
 * and moves the selection back on No. A value of false picks the handler that commits every change
 * at once. Both handlers use the combo box's Tag as a shared bool guard, which is true only while
 * a selection is being moved back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AbGui.Controls.Dialogs.InternalMessageBox;
using AbLanguage.Model;

namespace WellaNia.View.Behavior
{
	public static class CancellableSelectionBehavior
	{
		public static readonly DependencyProperty ConfirmationValueBindingProperty = DependencyProperty.RegisterAttached
		(
			"ConfirmationValueBinding",
			typeof(bool?),
			typeof(CancellableSelectionBehavior),
			new PropertyMetadata(null, OnConfirmationValueBindingChanged)
		);

		public static bool GetConfirmationValueBinding(DependencyObject depObj)
		{
			return (bool) depObj.GetValue(ConfirmationValueBindingProperty);
		}

		public static void SetConfirmationValueBinding(DependencyObject depObj, bool value)
		{
			depObj.SetValue(ConfirmationValueBindingProperty, value);
		}


		private static void OnConfirmationValueBindingChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			if (depObj is ComboBox comboBox)
			{
				if ((bool) e.NewValue)
				{
					// Tag is reset to false because both handlers unbox it as bool. Removing
					// before adding stops the handler from being attached twice when true is set
					// again, and detaching the other handler leaves only one running.
					comboBox.Tag = false;
					comboBox.SelectionChanged -= ComboBox_SelectionChangedWithConfirmation;
					comboBox.SelectionChanged += ComboBox_SelectionChangedWithConfirmation;
					comboBox.SelectionChanged -= ComboBox_SelectionChangedWithoutConfirmation;
				}
				else
				{
					comboBox.Tag = false;
					comboBox.SelectionChanged -= ComboBox_SelectionChangedWithoutConfirmation;
					comboBox.SelectionChanged += ComboBox_SelectionChangedWithoutConfirmation;
					comboBox.SelectionChanged -= ComboBox_SelectionChangedWithConfirmation;
				}
			}
		}

		private static void ComboBox_SelectionChangedWithoutConfirmation(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ComboBox comboBox)
			{
				if (!(bool)comboBox.Tag)
				{
					var bindingExpression = comboBox.GetBindingExpression(Selector.SelectedItemProperty);

					var item = (LanguageMeta) comboBox.SelectedItem;

					bindingExpression?.UpdateSource();
				}
			}
		}

		private static void ComboBox_SelectionChangedWithConfirmation(object sender, SelectionChangedEventArgs e)
		{
			if (sender is ComboBox comboBox)
			{
				if (!(bool)comboBox.Tag)
				{
					var bindingExpression = comboBox.GetBindingExpression(Selector.SelectedItemProperty);

					if (bindingExpression != null)
					{
						// An empty RemovedItems means nothing was selected before, so no question
						// is asked and the source is not updated.
						if (e.RemovedItems.Count != 0)
						{
							string title = Application.Current.FindResource("WellaNia.PossibleDataLoss") as string;
							string message = Application.Current.FindResource("WellaNia.PossibleDataLossLanguageChange") as string;

							InternalMessageBoxHelper.Show(title, message, InternalMessageBoxImage.Question, MessageBoxButton.YesNo, result =>
							{
								if (result == MessageBoxResult.Yes)
								{
									bindingExpression.UpdateSource();
								}

								else
								{
									// Tag stays true while UpdateTarget restores the source value,
									// so the SelectionChanged this raises returns early instead of
									// asking again.
									comboBox.Tag = true;
									bindingExpression.UpdateTarget();
									comboBox.Tag = false;
								}
							});
						}
					}
				}
			}
		}
	}
}
