using System;
using System.Windows.Data;

namespace WizardBA
{
    /// <summary>
    /// One-way converter that returns the negated value. It throws if the target is not bool, and a
    /// null or non-bool value fails at the cast.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Check to see if the binding target is a boolean object
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // Convert the value to negation of the Value property of the bound ViewModel
            return !(bool)value;
        }

        /// <summary>
        /// Not supported, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
