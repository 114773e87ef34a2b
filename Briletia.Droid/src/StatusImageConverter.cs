/*
 * Turns a status string into the drawable resource id of its status icon.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

namespace Briletia.Droid
{
	public class StatusImageConverter : MvxValueConverter<string, int>
    {
		protected override int Convert(string value, Type targetType, object parameter, CultureInfo culture)
		{
			// Matching is exact and case-sensitive, so "due" maps to none, and a null value
			// throws.
			if (value.Equals("Due"))
			{
				return Resource.Drawable.due;
			}
			else if (value.Equals("Dropped"))
			{
				return Resource.Drawable.dropped;
			}
			else if (value.Equals("Done"))
			{
				return Resource.Drawable.done;
			}
			else
			{
				return Resource.Drawable.none;
			}
		}
    }
}
