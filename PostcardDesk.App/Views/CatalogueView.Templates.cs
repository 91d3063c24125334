/*
 * Builds the catalogue's item templates in code: a wrapping panel for tags, a bordered text per
 * tag, and one tile per PostcardTypeListItem. Each tile binds its picture, heart, title, subtitle
 * and selection frame to the item's properties. Its buttons and menu item read the view's own
 * DataContext as a CatalogueViewModel and pass the tile's item to it. The tile template calls
 * BuildTile for each item, so every tile gets its own controls and handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using PostcardDesk.App.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace PostcardDesk.App.Views;

public partial class CatalogueView : UserControl
{
    /// <summary>
    /// Tags run left to right and wrap onto a new line when the row is full.
    /// </summary>
    private static readonly FuncTemplate<Panel?> TagPanelTemplate = new(() => new WrapPanel());

    /// <summary>
    /// A Binding with no path binds Text to the tag object itself, so each tag shows the data item
    /// it was given.
    /// </summary>
    private static readonly FuncDataTemplate<object> TagTemplate = new((_, _) =>
        new Border
        {
            Classes = { "tag" },
            Margin = new Thickness(0, 0, 7, 7),
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding()
            }
        });

    /// <summary>
    /// An instance method, because BuildTile needs the view's Resources and DataContext.
    /// </summary>
    private IDataTemplate BuildTileTemplate() => new FuncDataTemplate<PostcardTypeListItem>((_, _) => BuildTile());

    /// <summary>
    /// One catalogue tile: picture, title, place and date, and the wishlist heart. A click on the
    /// tile shows the type in the detail panel; its context menu deletes the type after
    /// confirmation.
    /// </summary>
    private Control BuildTile()
    {
        var placeholder = new TextBlock
        {
            Text = "⌀",
            FontSize = 30,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Binding to the resource observable keeps the brush in step when the resource changes.
        placeholder.Bind(TextBlock.ForegroundProperty, placeholder.GetResourceObservable("BorderBrush"));
        // The "!" negates HasImage, so the placeholder and the image are never visible together.
        placeholder.Bind(Visual.IsVisibleProperty, new Binding("!HasImage"));

        var image = new Image { Stretch = Stretch.UniformToFill };
        // The path goes through the view's PathToBitmap converter with the parameter "320"; if
        // that resource is missing or is not a converter, the cast leaves Converter null.
        image.Bind(Image.SourceProperty, new Binding("FrontImagePath")
        {
            Converter = Resources["PathToBitmap"] as IValueConverter,
            ConverterParameter = "320",
        });
        image.Bind(Visual.IsVisibleProperty, new Binding("HasImage"));

        // The filled heart shows a wanted type, the outline one that is not.
        var wanted = new Path { Data = FindStaticResource("IconHeart") as Geometry, Stretch = Stretch.Uniform };
        wanted.Bind(Visual.IsVisibleProperty, new Binding("IsWanted"));
        var notWanted = new Path { Data = FindStaticResource("IconHeartOutline") as Geometry, Stretch = Stretch.Uniform };
        notWanted.Bind(Visual.IsVisibleProperty, new Binding("!IsWanted"));
        // Both hearts use the same HeartBrush; only their visibility differs.
        wanted.Bind(Shape.FillProperty, wanted.GetResourceObservable("HeartBrush"));
        notWanted.Bind(Shape.FillProperty, notWanted.GetResourceObservable("HeartBrush"));

        var heart = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(5),
            Width = 26,
            Height = 26,
            Padding = new Thickness(6),
            CornerRadius = new CornerRadius(13),
            Background = Brush.Parse("#CCFFFFFF"),
            Content = new Panel { Children = { wanted, notWanted } },
        };
        SetLocalized(heart, ToolTip.TipProperty, "TipToggleFavorite", null!);
        heart.Click += async (_, _) =>
        {
            // heart.DataContext is inherited from the tile, so it is the list item, while the bare
            // DataContext is the view's. If either one has another type, the click does nothing.
            if (DataContext is CatalogueViewModel vm && heart.DataContext is PostcardTypeListItem item)
                await vm.ToggleWishlistAsync(item);
        };

        // ClipToBounds crops the UniformToFill picture to the rounded 110-pixel frame instead of
        // letting it spill past the corners.
        var thumbnail = new Border
        {
            Height = 110,
            CornerRadius = new CornerRadius(6),
            ClipToBounds = true,
            Child = new Panel { Children = { placeholder, image, heart } },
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
        subtitle.Bind(TextBlock.TextProperty, new Binding("PlaceAndDate"));

        var card = new Border
        {
            Child = new StackPanel { Spacing = 7, Children = { thumbnail, title, subtitle } },
        };
        card.Classes.Add("frame");
        // The "selected" class is on only while the item's IsSelected is true, so the frame's
        // selected style follows the view model.
        card.BindClass("selected", new Binding("IsSelected"), null!);

        var tile = new Button { Content = card };
        tile.Classes.Add("catTile");
        tile.Click += async (_, _) =>
        {
            if (DataContext is CatalogueViewModel vm && tile.DataContext is PostcardTypeListItem item)
                await vm.SelectAsync(item);
        };

        var delete = new MenuItem();
        SetLocalized(delete, MenuItem.HeaderProperty, "CommonDelete", null!);
        delete.Click += async (_, _) =>
        {
            // The menu item reads the tile's DataContext, so the delete acts on the tile whose
            // context menu was opened.
            if (DataContext is CatalogueViewModel vm && tile.DataContext is PostcardTypeListItem item)
                await vm.DeleteTypeAsync(item);
        };
        tile.ContextMenu = new ContextMenu { Items = { delete } };
        return tile;
    }
}
