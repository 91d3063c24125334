using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using PostcardDesk.App.Services;

namespace PostcardDesk.App.Converters;

/// <summary>
/// Image path → bitmap, null when the path is blank or the file is missing or unreadable. A stored
/// relative path is resolved under the images root; the parameter, when given, is the decode width.
/// </summary>
public sealed class PathToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var path = ImagePathResolver.Resolve(value as string);
        if (path is null || !File.Exists(path)) return null;
        try
        {
            using var stream = File.OpenRead(path);
            return int.TryParse(parameter as string, out var width)
                ? Bitmap.DecodeToWidth(stream, width)
                : new Bitmap(stream);
        }
        catch
        {
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
