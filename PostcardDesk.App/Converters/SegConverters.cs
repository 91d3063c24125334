using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace PostcardDesk.App.Converters;

/// <summary>
/// Colours one half of the front/back switch. The value tells whether the back is shown; the
/// parameter ("recto" or "verso") names the half. The half of the side shown looks selected.
/// </summary>
public abstract class SegConverter : IValueConverter
{
    protected abstract string SelectedKey { get; }
    protected abstract string? OtherKey { get; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var selected = (value is true) == (parameter as string == "verso");
        var key = selected ? SelectedKey : OtherKey;
        var app = Application.Current;
        return key is not null && app is not null && app.TryGetResource(key, app.ActualThemeVariant, out var brush)
            ? brush
            : Brushes.Transparent;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>Background of a switch half: the surface when selected, transparent otherwise.</summary>
public sealed class SegBgConverter : SegConverter
{
    protected override string SelectedKey => "SurfaceBrush";
    protected override string? OtherKey => null;
}

/// <summary>Text colour of a switch half: primary when selected, secondary otherwise.</summary>
public sealed class SegFgConverter : SegConverter
{
    protected override string SelectedKey => "TextPrimaryBrush";
    protected override string? OtherKey => "TextSecondaryBrush";
}
