using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace PostcardDesk.App.Converters;

/// <summary>Colour text such as "#2C7FDC" → brush; null when it is not a colour.</summary>
public sealed class StringToBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Color.TryParse(value as string, out var color) ? new SolidColorBrush(color) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Shared converter instances for views built in code.</summary>
public static class IconConverters
{
    public static PathToBitmapConverter PathToBitmap { get; } = new();
    public static StringToBrushConverter StringToBrush { get; } = new();
}
