/*
 * A user control that shows a text label and a menu state, both held as WPF dependency properties.
 * The control binds its own XAML to itself. Each property's change callback writes the new value
 * back through its CLR wrapper. That write causes no loop, because WPF raises no change when the
 * value set equals the current one.
 */
using ActiveProtect.ViewModel.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiveProtect.View.Controls
{
    /// <summary>
    ///     Interaction logic for NavigationButton.xaml
    /// </summary>
    public partial class NavigationButton
    {
        /// <summary>
        /// Registered with an empty string default, so an unset label reads as empty rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty ButtonLabellingProperty = DependencyProperty.Register("ButtonLabelling",
                                                                                                        typeof(string),
                                                                                                        typeof(NavigationButton),
                                                                                                        new PropertyMetadata(String.Empty, OnButtonLabellingChanged));

        /// <summary>
        /// The registered default is Protocol, so an unset MenueType reads as Protocol.
        /// </summary>
        public static readonly DependencyProperty MenueTypeProperty = DependencyProperty.Register("MenueTypeProperty",
                                                                                                  typeof(ActiveProtectStates),
                                                                                                  typeof(NavigationButton),
                                                                                                  new PropertyMetadata(ActiveProtectStates.Protocol, OnMenueTypePropertyChanged));

        private static void OnMenueTypePropertyChanged(DependencyObject d,
                                                       DependencyPropertyChangedEventArgs e)
        {
            NavigationButton navigationButton = (NavigationButton)d;
            navigationButton.MenueType = (ActiveProtectStates) e.NewValue;
        }


        public string ButtonLabelling
        {
            get { return (string)GetValue(ButtonLabellingProperty); }
            set { SetValue(ButtonLabellingProperty, value); }
        }

        /// <summary>
        /// The getter checks the stored value's type and returns Statistics when it is not an
        /// ActiveProtectStates.
        /// </summary>
        public ActiveProtectStates MenueType
        {
            get
            {
                // With the property typed as ActiveProtectStates and defaulting to Protocol, the
                // Statistics fallback is reached only if a value of another type is stored.
                if (GetValue(MenueTypeProperty) is ActiveProtectStates)
                {
                    return (ActiveProtectStates)GetValue(MenueTypeProperty);
                }
                return ActiveProtectStates.Statistics;
            }
            set { SetValue(MenueTypeProperty, value); }
        }


        private static void OnButtonLabellingChanged(DependencyObject d,
                                                     DependencyPropertyChangedEventArgs eventArgs)
        {
            NavigationButton navigationButton = (NavigationButton)d;
            navigationButton.ButtonLabelling = (string)eventArgs.NewValue;
        }

        public NavigationButton()
        {
            InitializeComponent();
            // Making the control its own DataContext lets XAML bindings reach ButtonLabelling and
            // MenueType directly. It also replaces any DataContext inherited from the parent, so
            // outer bindings on this control must name an explicit source.
            DataContext = this;
        }
    }
}
