/*
 * Maps an image name to a path chosen by the binding parameter, which must not be null.
 */
using System;
using System.Globalization;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;

namespace Briletia
{
	public class ImageNameValueConverter
		: MvxValueConverter<string, string>
	{

		protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
		{
			// For the value "Home", parameter "0" gives "res:home" and "1" gives "res:Home.png".
			// Parameter "2" resolves a file-store native path, and an empty name falls through and
			// is returned as is. Any other parameter gives "".
			switch (parameter.ToString())
			{
				case "0":
					return "res:" + value.ToLower();
				case "1":
					return "res:" + value + ".png";
				case "2":
					if(!String.IsNullOrEmpty(value)) {
						return Mvx.Resolve<IMvxFileStore>().NativePath(value);
					}
					else {
						break;
					}
				default:
					return "";
			} 
			return value;
		}
	}
}
