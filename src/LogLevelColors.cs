/*
 * Maps a log level to a theme brush for binding: warnings get the caution brush, errors the
 * critical one, and anything else, or a missing resource, plain black.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using CallaVia.PrintClient.Ui;

namespace CallaVia.PrintClient;

/// Colours warnings and problems in the activity log so they stand out.
public sealed class LogLevelColors : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        var resource = value is LogLevel level ? level switch
        {
            LogLevel.Warning => "SystemFillColorCautionBrush",
            LogLevel.Error => "SystemFillColorCriticalBrush",
            _ => null
        } : null;
        return (resource != null ? Application.Current.TryFindResource(resource) : null) as Brush ?? Brushes.Black;
    }

    /// <summary>
    /// One-way only; converting back is not supported.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
