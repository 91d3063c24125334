/*
 * Builds the catalogue view's whole visual tree in code. A single-cell root grid holds two layers:
 * a two-column layout (a searchable, filterable, paged tile list on the left and a fixed-width
 * detail panel on the right), and a full-window zoom overlay drawn on top of it. Almost every
 * control binds by property path to the inherited DataContext, so the view model must expose those
 * names (Query, Items, DetailShowBack, ZoomVisible and so on). BuildLayout registers the
 * converters before it builds any control that uses them and adds the styles for the "seg" and
 * "imgzoom" button classes. The helper methods build the repeated pieces, and SetLocalized fills
 * every translatable text from a resource key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using DeskSuite.Localization.Avalonia;

namespace PostcardDesk.App.Views;

public partial class CatalogueView : UserControl
{
    /// <summary>
    /// Called with the service provider that SetLocalized hands to each localization extension.
    /// Resources.Add fails on a key that already exists, so this method can run only once per view
    /// instance.
    /// </summary>
    private void BuildLayout(IServiceProvider serviceProvider)
    {
        Resources.Add("PathToBitmap", CreatePathToBitmapConverter());
        Resources.Add("SegBg", CreateSegBackgroundConverter());
        Resources.Add("SegFg", CreateSegForegroundConverter());
        // Reads back the same converter instances that were just registered, so the bindings below
        // share the objects stored under these keys.
        var pathToBitmap = (IValueConverter)Resources["PathToBitmap"]!;
        var segBackground = (IValueConverter)Resources["SegBg"]!;
        var segForeground = (IValueConverter)Resources["SegFg"]!;

        AddStyles();

        // Both the main layout and the zoom overlay go into this single-cell grid, so the overlay
        // can cover both columns at once.
        var root = new Grid();
        Content = root;

        // The list column takes whatever width is left after the fixed 340-pixel detail column.
        var main = new Grid { ColumnDefinitions = new ColumnDefinitions("*,340") };
        root.Children.Add(main);

        // Catalogue list
        var listDock = new DockPanel { Margin = new Thickness(28, 22, 14, 20) };
        Grid.SetColumn(listDock, 0);
        main.Children.Add(listDock);

        // The header is docked to the top. The tile ScrollViewer is added last, so it fills the
        // rest of the DockPanel.
        var header = new StackPanel { Spacing = 10 };
        DockPanel.SetDock(header, Dock.Top);
        listDock.Children.Add(header);

        var title = new TextBlock();
        SetLocalized(title, TextBlock.TextProperty, "NavCatalogue", serviceProvider);
        title.Classes.Add("h1");
        header.Children.Add(title);

        var search = new TextBox();
        // TextBox.Text binds two-way by default, so every edit writes the new text back to Query.
        search.Bind(TextBox.TextProperty, new Binding("Query"));
        SetLocalized(search, TextBox.PlaceholderTextProperty, "CatSearchPlaceholder", serviceProvider);
        header.Children.Add(search);

        var filters = new FilterPanelView();
        // The filter panel gets the Filters sub-object as its own DataContext, not the whole view
        // model.
        filters.Bind(DataContextProperty, new Binding("Filters"));
        header.Children.Add(filters);

        // The star column lets the result summary take the free width and pushes the paging
        // controls to the right edge.
        var pager = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Children.Add(pager);

        var summary = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(summary, 0);
        summary.Bind(TextBlock.TextProperty, new Binding("ResultSummary"));
        summary.Classes.Add("muted");
        pager.Children.Add(summary);

        var pagerControls = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(pagerControls, 1);
        pager.Children.Add(pagerControls);

        var pageSize = new ComboBox { Width = 90 };
        pageSize.Bind(ItemsControl.ItemsSourceProperty, new Binding("PageSizeOptions"));
        // The chosen option is written back to SelectedPageSize, and the options list comes from
        // PageSizeOptions.
        pageSize.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedPageSize"));
        pagerControls.Children.Add(pageSize);

        var previous = new Button { Content = "‹" };
        previous.Classes.Add("ghost");
        previous.Bind(Button.CommandProperty, new Binding("PrevPageCommand"));
        // The enabled state follows CanPrev, so the view model decides when the first page has
        // been reached. The next button uses CanNext the same way.
        previous.Bind(InputElement.IsEnabledProperty, new Binding("CanPrev"));
        pagerControls.Children.Add(previous);

        var pageLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        pageLabel.Bind(TextBlock.TextProperty, new Binding("PageInfo"));
        pageLabel.Classes.Add("muted");
        pagerControls.Children.Add(pageLabel);

        var next = new Button { Content = "›" };
        next.Classes.Add("ghost");
        next.Bind(Button.CommandProperty, new Binding("NextPageCommand"));
        next.Bind(InputElement.IsEnabledProperty, new Binding("CanNext"));
        pagerControls.Children.Add(next);

        // Worked example with the minimums: five tiles need 5×190 + 4×8 = 982 pixels, and six need
        // 6×190 + 5×8 = 1180. A list area about 1000 pixels wide therefore fits five columns.
        var tiles = new ItemsRepeater
        {
            Layout = new UniformGridLayout
            {
                MinItemWidth = 190,
                MinItemHeight = 175,
                MinColumnSpacing = 8,
                MinRowSpacing = 8,
            },
            ItemTemplate = BuildTileTemplate(),
        };
        tiles.Bind(ItemsRepeater.ItemsSourceProperty, new Binding("Items"));
        // The repeater sits inside a ScrollViewer, so long result pages scroll instead of growing
        // the window.
        listDock.Children.Add(new ScrollViewer { Margin = new Thickness(0, 14, 0, 0), Content = tiles });

        // Detail panel
        var detailBorder = new Border { BorderThickness = new Thickness(1, 0, 0, 0) };
        Grid.SetColumn(detailBorder, 1);
        // These are dynamic resource lookups, so the brushes update when the theme's resources
        // change.
        detailBorder.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceBrush"));
        detailBorder.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderBrush"));
        // Hiding the panel only hides its content. The column definition still reserves 340
        // pixels.
        detailBorder.Bind(Visual.IsVisibleProperty, new Binding("DetailVisible"));
        main.Children.Add(detailBorder);

        var detailStack = new StackPanel { Margin = new Thickness(18, 22, 22, 18), Spacing = 14 };
        detailBorder.Child = new ScrollViewer { Content = detailStack };

        var sideSwitch = new Border
        {
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(3),
        };
        sideSwitch.Bind(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceAltBrush"));
        sideSwitch.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("BorderBrush"));
        detailStack.Children.Add(sideSwitch);

        // Two equal columns, one for each half of the front/back switch. Column 0 holds the front
        // half and column 1 the back half.
        var sideGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), ColumnSpacing = 4 };
        sideSwitch.Child = sideGrid;
        sideGrid.Children.Add(CreateSideButton(0, "ShowRectoCommand", "CommonFront", "recto", segBackground, segForeground, serviceProvider));
        sideGrid.Children.Add(CreateSideButton(1, "ShowVersoCommand", "CommonBack", "verso", segBackground, segForeground, serviceProvider));

        // The fixed height, together with ClipToBounds, crops the UniformToFill images at the
        // frame's rounded edges.
        var imageFrame = new Border
        {
            Height = 200,
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true,
        };
        imageFrame.Bind(Border.BackgroundProperty, new DynamicResourceExtension("BackgroundBrush"));
        detailStack.Children.Add(imageFrame);

        var imagePanel = new Panel();
        imageFrame.Child = imagePanel;

        // The front and back zoom buttons sit stacked in one panel and their visibility bindings
        // are opposites ("!DetailShowBack" and "DetailShowBack"), so exactly one is shown at a time and
        // only that one receives clicks.
        var frontButton = CreateZoomButton("DetailFrontImagePath", "!DetailShowBack", serviceProvider);
        var frontImage = new Image { Stretch = Stretch.UniformToFill };
        // The path is turned into an image by the PathToBitmap converter. The parameter "1200" is
        // passed to it as given, while the zoom image passes "1600".
        frontImage.Bind(Image.SourceProperty, new Binding("DetailFrontImagePath") { Converter = pathToBitmap, ConverterParameter = "1200" });
        frontButton.Content = frontImage;
        imagePanel.Children.Add(frontButton);

        var backButton = CreateZoomButton("DetailBackImagePath", "DetailShowBack", serviceProvider);
        // A Panel lets the back image and the "no back scan" message overlap in the same area.
        var backContent = new Panel();
        backButton.Content = backContent;
        imagePanel.Children.Add(backButton);

        var backImage = new Image { Stretch = Stretch.UniformToFill };
        backImage.Bind(Image.SourceProperty, new Binding("DetailBackImagePath") { Converter = pathToBitmap, ConverterParameter = "1200" });
        backContent.Children.Add(backImage);

        var noBackScan = new TextBlock
        {
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.8,
        };
        SetLocalized(noBackScan, TextBlock.TextProperty, "CommonNoBackScan", serviceProvider);
        noBackScan.Classes.Add("muted");
        // The message appears only when DetailHasReverse is false. It still sits inside the back
        // button, so a click on it still sends ShowZoomCommand with DetailBackImagePath.
        noBackScan.Bind(Visual.IsVisibleProperty, new Binding("!DetailHasReverse"));
        backContent.Children.Add(noBackScan);

        var cardTitle = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 16,
            TextWrapping = TextWrapping.Wrap,
        };
        cardTitle.Bind(TextBlock.TextProperty, new Binding("DetailTitle"));
        detailStack.Children.Add(cardTitle);

        var details = new StackPanel { Spacing = 9 };
        detailStack.Children.Add(details);
        // Most rows throw away the returned value TextBlock. Only the publisher row keeps it, to
        // adjust it below.
        details.Children.Add(CreateDetailRow("IconGlobe", "FieldCountry", "DetailCountry", false, serviceProvider, out _));
        details.Children.Add(CreateDetailRow("IconBank", "FieldCity", "DetailPlace", false, serviceProvider, out _));
        details.Children.Add(CreateDetailRow("IconCalendar", "FieldYear", "DetailDate", false, serviceProvider, out _));
        details.Children.Add(CreateDetailRow("IconCatalogue", "FieldPublisher", "DetailPublisher", false, serviceProvider, out var publisher));
        // The publisher value doesn't wrap, so a long name is cut off with an ellipsis inside the
        // star column.
        publisher.TextTrimming = TextTrimming.CharacterEllipsis;
        details.Children.Add(CreateDetailRow("IconGrid", "FieldFormat", "DetailFormat", false, serviceProvider, out _));
        details.Children.Add(CreateDetailRow("IconLink", "FieldReference", "DetailReference", false, serviceProvider, out _));
        // The caption is the only multiline row, so its value wraps and its icon and label align
        // to the top.
        details.Children.Add(CreateDetailRow("IconLegend", "FieldCaption", "DetailCaption", true, serviceProvider, out _));

        // TagPanelTemplate and TagTemplate are members of this class that set how the tag list is
        // laid out and how each tag is drawn.
        var tags = new ItemsControl
        {
            ItemsPanel = TagPanelTemplate,
            ItemTemplate = TagTemplate,
        };
        tags.Bind(ItemsControl.ItemsSourceProperty, new Binding("DetailTags"));
        detailStack.Children.Add(tags);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        detailStack.Children.Add(actions);

        var fullRecord = new Button();
        fullRecord.Classes.Add("ghost");
        SetLocalized(fullRecord, ContentControl.ContentProperty, "CommonFullRecord", serviceProvider);
        fullRecord.Bind(Button.CommandProperty, new Binding("OpenFullFicheCommand"));
        actions.Children.Add(fullRecord);

        var add = new Button();
        add.Classes.Add("accent");
        SetLocalized(add, ContentControl.ContentProperty, "CommonAdd", serviceProvider);
        add.Bind(Button.CommandProperty, new Binding("AddDetailToCollectionCommand"));
        actions.Children.Add(add);

        // Enlarged image overlay
        var zoomOverlay = new Border
        {
            Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xE61B2A4A)),
            ZIndex = 100,
        };
        zoomOverlay.Bind(Visual.IsVisibleProperty, new Binding("ZoomVisible"));
        root.Children.Add(zoomOverlay);

        // The button stretches over the whole overlay, so a click anywhere (the image included)
        // runs CloseZoomCommand. The 40-pixel padding keeps the image away from the window edges.
        var closeZoom = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = new Cursor(StandardCursorType.Hand),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Padding = new Thickness(40),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        closeZoom.Bind(Button.CommandProperty, new Binding("CloseZoomCommand"));
        SetLocalized(closeZoom, ToolTip.TipProperty, "CommonClickToClose", serviceProvider);
        zoomOverlay.Child = closeZoom;

        // Uniform stretch shows the whole enlarged image without cropping, unlike the
        // UniformToFill used in the detail frame.
        var zoomImage = new Image { Stretch = Stretch.Uniform };
        zoomImage.Bind(Image.SourceProperty, new Binding("ZoomImagePath") { Converter = pathToBitmap, ConverterParameter = "1600" });
        closeZoom.Content = zoomImage;
    }

    /// <summary>
    /// Adds the styles to this control's own Styles, so they reach every descendant, including
    /// controls built after this call.
    /// </summary>
    private void AddStyles()
    {
        // Strips the button look from catalogue tiles: no background, border or padding, a hand
        // cursor, content stretched across the full width, and a 14-pixel gap on the right and
        // bottom.
        Styles.Add(new Style(x => x.OfType<Button>().Class("catTile"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 14, 14)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
            },
        });

        // The button template gives its content presenter a background on pointer-over. This
        // selector reaches into the template and keeps that background transparent, so tiles show
        // no hover fill.
        Styles.Add(new Style(x => x.OfType<Button>().Class("catTile").Class(":pointerover")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            },
        });

        // A card look: a theme surface and border brush, rounded corners, 7-pixel padding, a fixed
        // width of 156 and a soft drop shadow.
        Styles.Add(new Style(x => x.OfType<Border>().Class("frame"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("SurfaceBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                new Setter(Decorator.PaddingProperty, new Thickness(7)),
                new Setter(Layoutable.WidthProperty, 156d),
                new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 3 10 0 #14000000")),
            },
        });

        // The selected tile is outlined in the accent colour.
        Styles.Add(new Style(x => x.OfType<Border>().Class("frame").Class("selected"))
        {
            Setters =
            {
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("AccentBrush")),
            },
        });

        // Segment buttons stretch across their grid column, so each half of the switch fills its
        // share of the width.
        Styles.Add(new Style(x => x.OfType<Button>().Class("seg"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
            },
        });

        // Keeps the presenter transparent on pointer-over, so the converter-bound colour of the
        // inner face Border stays the only visible state.
        Styles.Add(new Style(x => x.OfType<Button>().Class("seg").Class(":pointerover")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            },
        });

        // Does the same while the button is pressed, so clicking doesn't flash the template's
        // pressed background.
        Styles.Add(new Style(x => x.OfType<Button>().Class("seg").Class(":pressed")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            },
        });

        // The zoom buttons lose their chrome, so the image itself looks like the clickable area.
        Styles.Add(new Style(x => x.OfType<Button>().Class("imgzoom"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
            },
        });
    }

    /// <summary>
    /// Builds one half of the front/back switch. sideKey ("recto" or "verso") is passed as the
    /// converter parameter, so each half's colours depend on both DetailShowBack and which side that
    /// half stands for.
    /// </summary>
    private static Button CreateSideButton(int column, string commandPath, string labelKey, string sideKey,
        IValueConverter background, IValueConverter foreground, IServiceProvider serviceProvider)
    {
        var button = new Button();
        Grid.SetColumn(button, column);
        button.Classes.Add("seg");
        button.Bind(Button.CommandProperty, new Binding(commandPath));

        // The colours are on this inner Border, not on the Button, so the "seg" styles that keep
        // the button transparent don't hide them.
        var face = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(0, 8),
        };
        // Both halves watch the same DetailShowBack value. Only the parameter differs, so the two
        // halves can get different colours from the one shared flag.
        face.Bind(Border.BackgroundProperty, new Binding("DetailShowBack") { Converter = background, ConverterParameter = sideKey });
        button.Content = face;

        var label = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
        };
        SetLocalized(label, TextBlock.TextProperty, labelKey, serviceProvider);
        // The label's text colour comes from the foreground converter with the same side
        // parameter, so it can contrast with its face's background.
        label.Bind(TextBlock.ForegroundProperty, new Binding("DetailShowBack") { Converter = foreground, ConverterParameter = sideKey });
        face.Child = label;

        return button;
    }

    /// <summary>
    /// The image path doubles as the command parameter, so ShowZoomCommand receives the path of the
    /// picture to enlarge. visibilityPath may start with "!", which negates the bound value, as the
    /// front button does.
    /// </summary>
    private static Button CreateZoomButton(string imagePath, string visibilityPath, IServiceProvider serviceProvider)
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        button.Classes.Add("imgzoom");
        button.Bind(Button.CommandProperty, new Binding("ShowZoomCommand"));
        button.Bind(Button.CommandParameterProperty, new Binding(imagePath));
        button.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        SetLocalized(button, ToolTip.TipProperty, "CommonEnlarge", serviceProvider);
        return button;
    }

    /// <summary>
    /// Columns are 18 pixels for the icon, 80 for the label and the rest for the value. The value
    /// TextBlock is handed back through the out parameter so the caller can change it after the row
    /// is built.
    /// </summary>
    private Grid CreateDetailRow(string iconKey, string labelKey, string valuePath, bool multiline,
        IServiceProvider serviceProvider, out TextBlock value)
    {
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("18,80,*") };
        // Multiline rows align the icon and label to the top, so they line up with the first line
        // of wrapped text rather than its middle.
        var alignment = multiline ? VerticalAlignment.Top : VerticalAlignment.Center;

        var icon = new Viewbox { Width = 14, Height = 14, VerticalAlignment = alignment };
        if (multiline)
            icon.Margin = new Thickness(0, 2, 0, 0);
        Grid.SetColumn(icon, 0);
        // If the key isn't found or the resource isn't a Geometry, the cast yields null and the
        // path draws nothing.
        var glyph = new Avalonia.Controls.Shapes.Path { Data = FindStaticResource(iconKey) as Geometry };
        glyph.Bind(Shape.FillProperty, new DynamicResourceExtension("TextSecondaryBrush"));
        icon.Child = glyph;
        row.Children.Add(icon);

        var label = new TextBlock { FontSize = 13, VerticalAlignment = alignment };
        Grid.SetColumn(label, 1);
        SetLocalized(label, TextBlock.TextProperty, labelKey, serviceProvider);
        label.Classes.Add("muted");
        row.Children.Add(label);

        value = new TextBlock { FontSize = 13 };
        Grid.SetColumn(value, 2);
        value.Bind(TextBlock.TextProperty, new Binding(valuePath));
        if (multiline)
            value.TextWrapping = TextWrapping.Wrap;
        else
            value.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(value);

        return row;
    }

    /// <summary>
    /// Looks up the key starting from this control. If that finds nothing, it asks the current
    /// application's resources. It returns null when neither has the key or there is no current
    /// application.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (this.TryFindResource(key, out var value))
            return value;
        return Application.Current?.FindResource(key);
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
        // Whatever ProvideValue returns decides how the value is applied. A binding is attached so
        // the text can keep updating, and any other value is set once as a fixed value.
        object value = new TExtension(key).ProvideValue(serviceProvider);
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
