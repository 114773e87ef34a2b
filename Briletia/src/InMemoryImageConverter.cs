/*
 * Turns a bound file name into a path by joining the static FileDir, a slash and the name.
 */
using System;
using MvvmCross.Platform.Converters;
using System.Globalization;

namespace Briletia
{
	public class InMemoryImageConverter : MvxValueConverter<string,string>
	{
		/// <summary>
		/// Shared by every instance; while it is still null, a value "a.png" converts to "/a.png".
		/// </summary>
		public static string FileDir;
		protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
		{
			return FileDir + "/" + value;
		}

	}
}
