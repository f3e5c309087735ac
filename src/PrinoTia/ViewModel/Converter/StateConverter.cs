/*
 * Converts the singleton RegistrationViewModel into the name of the view to display by checking
 * its flags in a fixed priority order. At design time it always returns the online form so the
 * designer has something to render. It converts in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using AbCommons.Helper;

namespace PrinoTia.ViewModel.Converter
{
    public class StateConverter : IValueConverter
    {
        private const string SuccessView = "SuccessView";
        private const string NoInternetView = "NoInternetView";
        private const string OnlineLitRegView = "OnlineLitRegView";
        private const string OfflineLitRegView = "OfflineLitRegView";
        private const string WaitingForActivation = "WaitingForActivation";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (DebugHelper.IsDesignTime())
                return OnlineLitRegView;

            // A value of another type makes the cast throw InvalidCastException; only null gets
            // past the cast and reaches the ArgumentException.
            var vm = (RegistrationViewModel)value;
            if(vm == null )
                throw new ArgumentException(value + " must ne a RegistrationViewModel!");
            
            // The order decides the result: Success beats everything, and offline mode is chosen
            // before connectivity is checked. For example, Success false, UseOnlineLiteReg true,
            // NoInternet true and IsWatingForActivation true gives "NoInternetView".
            if (vm.Success)
                return SuccessView;
            if (!vm.UseOnlineLiteReg)
                return OfflineLitRegView;
            if (vm.NoInternet)
                return NoInternetView;
            if (vm.IsWatingForActivation)
                return WaitingForActivation;
            return OnlineLitRegView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported, so any binding that uses this converter must be
            // one-way.
            throw new NotImplementedException();
        }
    }
}
