/*
 * Negates a bound bool, so a binding receives false for true and true for false.
 */
using MvvmCross.Platform.Converters;
using System;
using System.Globalization;

namespace Briletia.Utility.Converters
{
    public class InverseValueConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
