/*
 * Converts a binding value to true when it is non-null and to false when it is null; it supports
 * one-way use only, since ConvertBack throws NotSupportedException.
 */
using System;

namespace UdonBoardMaker
{
	public class NullToBoolConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return false;

			return true;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
