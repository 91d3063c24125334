/*
 * Builds the row templates that DashboardView creates in code: an activity row (icon, Title,
 * PurchaseText) and a legend row (colored dot, Label, Count). Both builders take an
 * IServiceProvider so that StaticResourceExtension can resolve the icon geometry and the converter
 * once, when the row is built. Brushes are instead bound through GetResourceObservable, which
 * resolves from the row's place in the visual tree. ResourceParents supplies that provider and
 * exposes the view, then the application, as the lookup stack. Text bindings set no source, so
 * they read the DataContext each row receives.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Path = Avalonia.Controls.Shapes.Path;

namespace PostcardDesk.App.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// The parent stack the row builders' StaticResource lookups read: their static resources are
    /// looked up in the view, then in the application.
    /// </summary>
    private sealed class ResourceParents(DashboardView view) : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        /// <summary>
        /// When Application.Current is null, only the view is searched, so resources defined at
        /// application level cannot be found.
        /// </summary>
        public IEnumerable<object> Parents => Application.Current is { } app ? [view, app] : [view];

        /// <summary>
        /// Every other requested service type gets null, so a lookup needing anything beyond the
        /// parent stack gets nothing from this provider.
        /// </summary>
        public object? GetService(Type serviceType) =>
            serviceType == typeof(IAvaloniaXamlIlParentStackProvider) ? this : null;
    }

    /// <summary>
    /// Holds only static builders, and each call returns a new Grid, so no two items share
    /// controls.
    /// </summary>
    private class ListRows
    {
        /// <summary>
        /// Builds an activity row: a fixed 36px icon column and a star column that gives the text
        /// whatever width is left.
        /// </summary>
        public static Grid BuildActivityRow(IServiceProvider serviceProvider)
        {
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(36, GridUnitType.Pixel)),
                    new ColumnDefinition(GridLength.Star)
                },
                Margin = new Thickness(0, 4, 0, 4)
            };

            var iconBorder = new Border
            {
                Width = 30,
                Height = 30,
                CornerRadius = new CornerRadius(9, 9, 9, 9)
            };
            Grid.SetColumn(iconBorder, 0);
            grid.Children.Add(iconBorder);
            // The brush is resolved from the row's position once it is attached and follows later
            // changes to the resource, unlike the StaticResource lookup below, which is fixed when
            // the row is built.
            iconBorder.Bind(Border.BackgroundProperty, iconBorder.GetResourceObservable("AccentSoftBrush"));
            // Top alignment keeps the icon level with the title line when the text stack is taller
            // than 30px.
            iconBorder.VerticalAlignment = VerticalAlignment.Top;

            var viewbox = new Viewbox
            {
                Width = 15,
                Height = 15
            };
            iconBorder.Child = viewbox;

            var icon = new Path();
            viewbox.Child = icon;
            // If the lookup fails or the resource is not a Geometry, Data is null and the icon
            // draws nothing.
            icon.Data = new StaticResourceExtension("IconCards").ProvideValue(serviceProvider) as Geometry;
            icon.Bind(Shape.FillProperty, icon.GetResourceObservable("AccentBrush"));

            var textPanel = new StackPanel
            {
                Spacing = 1
            };
            Grid.SetColumn(textPanel, 1);
            grid.Children.Add(textPanel);

            var titleText = new TextBlock();
            textPanel.Children.Add(titleText);
            titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
            titleText.FontSize = 12.5;
            titleText.FontWeight = FontWeight.SemiBold;
            titleText.Bind(TextBlock.ForegroundProperty, titleText.GetResourceObservable("TextPrimaryBrush"));
            // Because the star column takes only the remaining width, long titles are cut with an
            // ellipsis rather than widening the row.
            titleText.TextTrimming = TextTrimming.CharacterEllipsis;

            var valueText = new TextBlock();
            textPanel.Children.Add(valueText);
            valueText.Bind(TextBlock.TextProperty, new Binding("PurchaseText"));
            valueText.FontSize = 11;
            // No foreground is bound here; the "muted" class lets a style give the secondary line
            // its color.
            valueText.Classes.Add("muted");
            valueText.TextTrimming = TextTrimming.CharacterEllipsis;

            return grid;
        }

        /// <summary>
        /// Builds a legend line: the dot and value columns size to content, and the title gets
        /// the rest.
        /// </summary>
        public static Grid BuildLegendRow(IServiceProvider serviceProvider)
        {
            // For example, with a 9px dot, the title's 7px left margin and a count plus its 10px
            // margin, the title gets whatever width remains.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                Margin = new Thickness(0, 2, 0, 2)
            };

            var dot = new Ellipse
            {
                Width = 9,
                Height = 9,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(dot, 0);
            grid.Children.Add(dot);
            // The dot's brush comes from the item's ColorHex string through the converter resource.
            // If that resource is not an IValueConverter, the binding has no converter.
            var colorBinding = new Binding("ColorHex")
            {
                Converter = new StaticResourceExtension("StringToBrush").ProvideValue(serviceProvider) as IValueConverter
            };
            // With a null converter, the ColorHex string goes to Fill unconverted.
            dot.Bind(Shape.FillProperty, colorBinding);

            var titleText = new TextBlock();
            Grid.SetColumn(titleText, 1);
            grid.Children.Add(titleText);
            titleText.Bind(TextBlock.TextProperty, new Binding("Label"));
            titleText.Margin = new Thickness(7, 0, 0, 0);
            titleText.FontSize = 11;
            titleText.Bind(TextBlock.ForegroundProperty, titleText.GetResourceObservable("TextPrimaryBrush"));
            titleText.VerticalAlignment = VerticalAlignment.Center;

            var valueText = new TextBlock();
            Grid.SetColumn(valueText, 2);
            grid.Children.Add(valueText);
            // Count is shown as text through the binding's conversion to the Text string.
            valueText.Bind(TextBlock.TextProperty, new Binding("Count"));
            valueText.FontSize = 11;
            valueText.Classes.Add("muted");
            valueText.VerticalAlignment = VerticalAlignment.Center;
            valueText.Margin = new Thickness(10, 0, 0, 0);

            return grid;
        }
    }
}
