/*
 * Wraps a TextBox whose Text binding is rebuilt each time ValidationRule changes, so the rule
 * checks text on its way to the source. The new rule is registered in the control's name scope
 * under "Rule". An ElementName binding then feeds that rule's ErrorMessage into the
 * ErrorMessageBinding element. Input, Watermark and ErrorMessage are plain dependency properties
 * without callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AlbeLix.ValidationRules;

namespace WellaNia.View.Controls
{
	/// <summary>
	/// Interaction logic for TextControlEx.xaml
	/// </summary>
	public partial class TextControlEx
	{
		private const string RuleName = "Rule";

		private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			if (dependencyObject is TextControlEx textControlEx)
			{
				if (dependencyPropertyChangedEventArgs.Property.Name == "ValidationRule")
				{
					ZenreRo oldValidationRule = dependencyPropertyChangedEventArgs.OldValue as ZenreRo;
					ZenreRo newValidationRule = dependencyPropertyChangedEventArgs.NewValue as ZenreRo;

					// The old rule's message is kept for a new rule without one. For example, old
					// message "Required" and new message "" give the new rule "Required".
					string oldError = null;

					if (oldValidationRule != null)
					{
						oldError = oldValidationRule.ErrorMessage;
					}

					if (oldValidationRule != null)
					{
						// The old name and both bindings are removed before the new rule is
						// registered, since a name scope refuses a second registration under the
						// same name.
						textControlEx.UnregisterName(RuleName);
						BindingOperations.ClearBinding(textControlEx.TextBox, TextBox.TextProperty);
						BindingOperations.ClearBinding(textControlEx.ErrorMessageBinding, AlbeLix.Bindings.ExtendedBinding.TargetProperty);
					}

					if (newValidationRule != null)
					{
						if (string.IsNullOrWhiteSpace(newValidationRule.ErrorMessage))
						{
							newValidationRule.ErrorMessage = oldError;
						}

						textControlEx.RegisterName(RuleName, newValidationRule);

						// With no Source or ElementName set, the path Input resolves against the
						// TextBox's data context. The rule added below runs whenever text is
						// passed back to the source.
						var inputBinding = new Binding
						{
							Path = new PropertyPath("Input"),
							Mode = BindingMode.TwoWay,
						};

						inputBinding.ValidationRules.Add(newValidationRule);

						BindingOperations.SetBinding(textControlEx.TextBox, TextBox.TextProperty, inputBinding);

						// ElementName resolves through the name registered above, which is why
						// RegisterName runs first.
						var errorInputBinding = new Binding
						{
							ElementName = RuleName,
							Path = new PropertyPath("ErrorMessage")
						};

						BindingOperations.SetBinding(textControlEx.ErrorMessageBinding, AlbeLix.Bindings.ExtendedBinding.TargetProperty, errorInputBinding);
					}
				}
			}
		}

		public static readonly DependencyProperty InputProperty = DependencyProperty.Register
		(
			nameof(Input),
			typeof(string),
			typeof(TextControlEx),
			new PropertyMetadata(null)
		);

		public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.Register
		(
			nameof(ErrorMessage),
			typeof(string),
			typeof(TextControlEx),
			new PropertyMetadata(null)
		);

		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register
		(
			nameof(Watermark),
			typeof(string),
			typeof(TextControlEx),
			new PropertyMetadata(null)
		);

		public static readonly DependencyProperty ValidationRuleProperty = DependencyProperty.Register
		(
			nameof(ValidationRule),
			typeof(ZenreRo),
			typeof(TextControlEx),
			new PropertyMetadata(new NoRule(), PropertyChangedCallback)
		);

		/// <summary>
		/// Only ZenreRo values are accepted, because the property is registered with that type.
		/// </summary>
		public ValidationRule ValidationRule
		{
			get => (ValidationRule) GetValue(ValidationRuleProperty);
			set => SetValue(ValidationRuleProperty, value);
		}

		public string Watermark
		{
			get => (string) GetValue(WatermarkProperty);
			set => SetValue(WatermarkProperty, value);
		}

		public string ErrorMessage
		{
			get => (string) GetValue(ErrorMessageProperty);
			set => SetValue(ErrorMessageProperty, value);
		}

		public string Input
		{
			get => (string) GetValue(InputProperty);
			set => SetValue(InputProperty, value);
		}

		public TextControlEx()
		{
			InitializeComponent();
			// Makes the inner TextBox focusable so SetFocus can move keyboard focus there. Focus
			// returns false when it could not.
			TextBox.Focusable = true;
		}

		public bool SetFocus()
		{
			return TextBox.Focus();
		}
	}
}
