// Stand-in for the maker's WPF helper library AlbeLix: validation rules that carry their error
// message, and an element that holds a bound value.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace AlbeLix.ValidationRules
{
    /// <summary>
    /// A validation rule with the message shown when it fails.
    /// </summary>
    public abstract class ZenreRo : ValidationRule
    {
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Accepts every value.
    /// </summary>
    public class NoRule : ZenreRo
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo) => ValidationResult.ValidResult;
    }
}

namespace AlbeLix.Bindings
{
    /// <summary>
    /// Holds a value through a binding on TargetProperty, so other bindings can reach it by name.
    /// </summary>
    public class ExtendedBinding : FrameworkElement
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(object), typeof(ExtendedBinding));

        public object Target
        {
            get => GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }
    }
}
