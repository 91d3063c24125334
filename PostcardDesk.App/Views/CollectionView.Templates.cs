/*
 * Builds the collection view's visuals in code: it registers three value converters as resources,
 * supplies a wrap-panel items layout, and returns data templates whose factories build a postcard
 * card or a tag chip. The card binds to the item's Path, HasImage, IsFavorite, Title and Subtitle,
 * and takes brushes and a heart geometry from resources. AddLayoutResources should run before any
 * card is built, because each card looks up "PathToBitmap" once, at build time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using PostcardDesk.App.Converters;
using Path = Avalonia.Controls.Shapes.Path;

namespace PostcardDesk.App.Views;

public partial class CollectionView : UserControl
{
    private void AddLayoutResources()
    {
        Resources["PathToBitmap"] = new PathToBitmapConverter();
        Resources["SegBg"] = new SegBgConverter();
        Resources["SegFg"] = new SegFgConverter();
    }

    /// <summary>
    /// Each time the template is applied it creates a fresh WrapPanel, so items flow in a row and
    /// wrap to the next line.
    /// </summary>
    private static ITemplate<Panel?> CreateWrapItemsPanel() => new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>
    /// The factory ignores both arguments; the bindings inside resolve against the DataContext that
    /// the items control gives the built card.
    /// </summary>
    private IDataTemplate CreatePostcardTemplate() => new FuncDataTemplate<object>((_, _) => BuildPostcardCard());

    private static IDataTemplate CreateTagTemplate() => new FuncDataTemplate<object>((_, _) => BuildTagChip());

    private Control BuildPostcardCard()
    {
        var placeholder = new TextBlock
        {
            Text = "⌀",
            FontSize = 30,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // A resource observable re-applies the brush whenever the resource changes, rather than
        // reading it once.
        placeholder.Bind(TextBlock.ForegroundProperty, placeholder.GetResourceObservable("BorderBrush"));
        // The "!" negates HasImage, so the placeholder and the image are never visible together.
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("!HasImage"));

        var image = new Image { Stretch = Stretch.UniformToFill };
        image.Bind(Image.SourceProperty, new Binding("Path")
        {
            Converter = this.TryFindResource("PathToBitmap", out var converter) ? converter as IValueConverter : null,
        });
        image.Bind(Visual.IsVisibleProperty, new Binding("HasImage"));

        var heart = new Path();
        if (this.TryFindResource("IconHeart", out var icon))
            heart.Data = icon as Geometry;
        heart.Fill = Brush.Parse("#D1584F");

        var favouriteBadge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(5),
            Width = 22,
            Height = 22,
            CornerRadius = new CornerRadius(11),
            Background = Brush.Parse("#CCFFFFFF"),
            Child = new Viewbox { Width = 13, Height = 13, Child = heart },
        };
        favouriteBadge.Bind(Visual.IsVisibleProperty, new Binding("IsFavorite"));

        var thumbnail = new Border
        {
            Height = 96,
            CornerRadius = new CornerRadius(6),
            ClipToBounds = true,
            Child = new Panel { Children = { placeholder, image, favouriteBadge } },
        };
        thumbnail.Bind(Border.BackgroundProperty, thumbnail.GetResourceObservable("BackgroundBrush"));

        var title = new TextBlock
        {
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));

        var subtitle = new TextBlock
        {
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        subtitle.Classes.Add("muted");
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));

        var card = new Border
        {
            Child = new StackPanel { Spacing = 7, Children = { thumbnail, title, subtitle } },
        };
        card.Classes.Add("frame");
        return card;
    }

    private static Control BuildTagChip()
    {
        var text = new TextBlock();
        // An empty Binding targets the DataContext itself, so each tag item is shown as its own
        // text.
        text.Bind(TextBlock.TextProperty, new Binding());

        var chip = new Border
        {
            Margin = new Thickness(0, 0, 7, 7),
            Child = text,
        };
        chip.Classes.Add("tag");
        return chip;
    }
}
