/*
 * A binding converter that maps a null source value to Visible and every non-null value, including
 * an empty string, to Collapsed, which also frees the element's layout space.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;


namespace UdonBoardMaker
{
    // Objectの値から、Visibilityの値を返す
    public class NullToVisibilityConverter : IValueConverter
    {
        // source -> target
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // valueがnullならVisible
            if (value == null)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        // target -> source (このプロジェクトでは使用不要)
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work; writing back through this converter throws.
            throw new NotImplementedException();
        }
    }
}
