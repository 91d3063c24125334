/*
 * Builds the whole dashboard in code instead of markup. InitializeComponent registers converters
 * and class styles, then stacks a header, four stat cards, the recent and discover tile lists, a
 * three-column grid of activity, quick-stats and featured cards, the quick-action buttons and a
 * save-status footer inside a ScrollViewer. View-model values arrive through bindings by string
 * path on the DataContext. Text flows through Localize, theme brushes through BindResource, and
 * icons and converters through FindStaticResource. The zoom overlay is added last to the root
 * Panel, so it shares the page's cell and draws above it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using DeskSuite.Localization.Avalonia;
using PostcardDesk.App.Controls;
using PostcardDesk.App.Converters;
using PostcardDesk.App.ViewModels;
using PostcardDesk.Core.Dashboard;
using Path = Avalonia.Controls.Shapes.Path;

namespace PostcardDesk.App.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// The two converters are added before any builder runs, because BuildFeaturedCard and
    /// BuildImagePreviewOverlay fetch PathToBitmap by key while they create their image bindings.
    /// The styles match on class names, so builders and templates only add classes such as "stat",
    /// "iconChip", "tile" or "bar" to get the look. In the stats grid the first three cards get a
    /// 14 px right margin and the last card gets null, so the row of four has no gap after its
    /// final card.
    /// </summary>
    private void InitializeComponent()
    {
        Resources.Add("PathToBitmap", IconConverters.PathToBitmap);
        Resources.Add("StringToBrush", IconConverters.StringToBrush);

        Styles.Add(new Style(x => x.OfType<Border>().Class("stat"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(14)),
                new Setter(Decorator.PaddingProperty, new Thickness(16)),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")),
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("iconChip"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 44d),
                new Setter(Layoutable.HeightProperty, 44d),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("tile"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("SurfaceBrush")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("BorderBrush")),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8)),
                new Setter(Layoutable.WidthProperty, 150d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 12, 12)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("tile").Class(":pointerover").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("SurfaceAltBrush")),
                new Setter(ContentPresenter.BorderBrushProperty, new DynamicResourceExtension("AccentBrush")),
            }
        });
        Styles.Add(new Style(x => x.OfType<ProgressBar>().Class("bar"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 7d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4)),
            }
        });

        var root = new Panel();
        Content = root;

        var scroll = new ScrollViewer { Background = Brushes.Transparent };
        root.Children.Add(scroll);

        var page = new StackPanel { Margin = new Thickness(28, 22, 28, 28), Spacing = 18 };
        scroll.Content = page;

        var header = new StackPanel { Spacing = 2 };
        header.Children.Add(LocalizedText("NavHome", "h1"));
        header.Children.Add(LocalizedText("DashWelcome", "muted"));
        // The figures come from the catalogue while nothing is owned; the label says so.
        var source = BoundText("WidgetsSourceLabel", "muted");
        source.Bind(Visual.IsVisibleProperty, new Binding("IsCollectionEmpty"));
        header.Children.Add(source);
        page.Children.Add(header);

        var stats = new UniformGrid { Columns = 4 };
        stats.Children.Add(BuildStatCard("StatBlueBg", "StatBlueFg", "IconCards", "DashTotalCards", "TotalCards", new Thickness(0, 0, 14, 0)));
        stats.Children.Add(BuildStatCard("StatGreenBg", "StatGreenFg", "IconGlobe", "DashCountries", "CountryCount", new Thickness(0, 0, 14, 0)));
        stats.Children.Add(BuildStatCard("StatTanBg", "StatTanFg", "IconBank", "DashCities", "MunicipalityCount", new Thickness(0, 0, 14, 0)));
        stats.Children.Add(BuildStatCard("StatRedBg", "StatRedFg", "IconHeart", "NavFavorites", "FavoriteCount", null));
        page.Children.Add(stats);

        var recentCard = new Border();
        recentCard.Classes.Add("card");
        recentCard.Bind(Visual.IsVisibleProperty, new Binding("HasRecentAcquisitions"));
        var recentContent = new StackPanel { Spacing = 12 };
        recentContent.Children.Add(BuildSectionHeader("DashRecent", "OpenCollectionCommand"));
        var recentList = new ItemsControl
        {
            ItemsPanel = CreateRecentTilePanel(),
            ItemTemplate = CreateRecentTileTemplate(),
        };
        recentList.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecentAcquisitions"));
        recentContent.Children.Add(recentList);
        recentCard.Child = recentContent;
        page.Children.Add(recentCard);

        var discoverCard = new Border();
        discoverCard.Classes.Add("card");
        discoverCard.Bind(Visual.IsVisibleProperty, new Binding("ShowDiscover"));
        var discoverContent = new StackPanel { Spacing = 12 };
        discoverContent.Children.Add(BuildSectionHeader("DashDiscover", "OpenCatalogueCommand"));
        var discoverList = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
            ItemTemplate = CreateTileTemplate("OpenDiscoverCommand"),
        };
        discoverList.Bind(ItemsControl.ItemsSourceProperty, new Binding("DiscoverCards"));
        discoverContent.Children.Add(discoverList);
        discoverCard.Child = discoverContent;
        page.Children.Add(discoverCard);

        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,*,16,*") };
        columns.Children.Add(BuildActivityCard());
        columns.Children.Add(BuildQuickStatsCard());
        columns.Children.Add(BuildFeaturedCard());
        page.Children.Add(columns);

        var quickActions = new WrapPanel();
        quickActions.Children.Add(BuildQuickAction("CommonAddCardPlus", "accent", "AddPieceCommand"));
        quickActions.Children.Add(BuildQuickAction("DashQuickCatalogue", "ghost", "OpenCatalogueCommand"));
        quickActions.Children.Add(BuildQuickAction("NavCollection", "ghost", "OpenCollectionCommand"));
        quickActions.Children.Add(BuildQuickAction("NavFavorites", "ghost", "OpenWishlistCommand"));
        quickActions.Children.Add(BuildQuickAction("NavTrays", "ghost", "OpenTraysCommand"));
        quickActions.Children.Add(BuildQuickAction("DashPrint", "ghost", "PrintCollectionCommand"));
        quickActions.Children.Add(BuildQuickAction("SidebarSaveNow", "ghost", "BackupCommand"));
        page.Children.Add(quickActions);

        var footer = BoundText("SaveStatus", "muted");
        footer.FontSize = 12;
        page.Children.Add(footer);

        root.Children.Add(BuildImagePreviewOverlay());
    }

    /// <summary>
    /// Builds one statistic tile. A tinted border holds a white icon chip in the Auto column, and
    /// the star column holds a localized label above a bound value. The margin is nullable so that
    /// a caller can leave the card's default margin untouched.
    /// </summary>
    private Border BuildStatCard(string backgroundKey, string foregroundKey, string iconKey, string labelKey, string valuePath, Thickness? margin)
    {
        var card = new Border();
        card.Classes.Add("stat");
        // This is a resource binding rather than a one-time lookup, so replacing the brush
        // resource recolors the card without rebuilding it.
        BindResource(card, Border.BackgroundProperty, backgroundKey);
        if (margin.HasValue)
        {
            card.Margin = margin.Value;
        }

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        card.Child = grid;

        var chip = new Border { Background = Brushes.White };
        Grid.SetColumn(chip, 0);
        chip.Classes.Add("iconChip");
        // The 22 px Viewbox scales the icon geometry, whatever its own size, to fit inside the 44
        // px chip. The path's fill is bound to the foregroundKey brush.
        chip.Child = new Viewbox { Width = 22, Height = 22, Child = BuildIcon(iconKey, foregroundKey) };
        grid.Children.Add(chip);

        var texts = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1,
        };
        Grid.SetColumn(texts, 1);
        texts.Children.Add(LocalizedText(labelKey, "statLabel"));
        // valuePath is a binding path on the DataContext, for example "TotalCards" for the first
        // card. It is not a resource key.
        texts.Children.Add(BoundText(valuePath, "statValue"));
        grid.Children.Add(texts);

        return card;
    }

    /// <summary>
    /// Places the title in a star column and a "see all" link button in an Auto column, pinned to
    /// the right. commandPath names a DataContext command, so the recent and discover sections
    /// share this header but open different targets.
    /// </summary>
    private Grid BuildSectionHeader(string titleKey, string commandPath)
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var title = LocalizedText(titleKey, "sectionTitle");
        Grid.SetColumn(title, 0);
        grid.Children.Add(title);

        var seeAll = new Button();
        Grid.SetColumn(seeAll, 1);
        seeAll.Classes.Add("link");
        Localize(seeAll, ContentControl.ContentProperty, "CommonSeeAll");
        seeAll.Bind(Button.CommandProperty, new Binding(commandPath));
        grid.Children.Add(seeAll);

        return grid;
    }

    /// <summary>
    /// The activity list follows RecentAcquisitions and its empty message the inverse of
    /// HasRecentAcquisitions, so one of the two shows.
    /// </summary>
    private Border BuildActivityCard()
    {
        var card = new Border { VerticalAlignment = VerticalAlignment.Stretch };
        Grid.SetColumn(card, 0);
        card.Classes.Add("card");

        var content = new StackPanel { Spacing = 12 };
        content.Children.Add(LocalizedText("DashActivity", "sectionTitle"));

        // The template lambda discards its item argument. ListRows.BuildActivityRow receives only
        // a ResourceParents built on this view.
        var list = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<RecentAcquisition>((item, _) => ListRows.BuildActivityRow(new ResourceParents(this))),
        };
        list.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecentAcquisitions"));
        content.Children.Add(list);

        var noActivity = LocalizedText("DashNoActivity", "muted");
        noActivity.FontSize = 12;
        noActivity.TextWrapping = TextWrapping.Wrap;
        // The leading "!" negates HasRecentAcquisitions inside the binding itself, so no inverting
        // converter is needed.
        noActivity.Bind(Visual.IsVisibleProperty, new Binding("!HasRecentAcquisitions"));
        content.Children.Add(noActivity);

        card.Child = content;
        return card;
    }

    /// <summary>
    /// Builds the middle column: the scope switch, the period donut with its centre texts and
    /// legend, and a list bound to TopAuthorities.
    /// </summary>
    private Border BuildQuickStatsCard()
    {
        var card = new Border { VerticalAlignment = VerticalAlignment.Stretch };
        Grid.SetColumn(card, 2);
        card.Classes.Add("card");

        var content = new StackPanel { Spacing = 14 };
        content.Children.Add(LocalizedText("DashQuickStats", "sectionTitle"));

        // The donut and the top publishers show the catalogue's records ("0") or the owned cards
        // ("1"); the switch is offered only while something is owned, its half that is on in accent.
        var scopeSwitch = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        scopeSwitch.Bind(Visual.IsVisibleProperty, new Binding("HasCollectionData"));
        // Scopes 0 and 1 reach SelectDistributionScopeCommand as the strings "0" and "1", while
        // the accent highlight compares DistributionScope as an int.
        scopeSwitch.Children.Add(BuildScopeButton("DashCenterRecords", 0));
        scopeSwitch.Children.Add(BuildScopeButton("DashCenterCards", 1));
        content.Children.Add(scopeSwitch);

        var byPeriod = LocalizedText("DashByPeriod");
        byPeriod.FontSize = 13;
        byPeriod.FontWeight = FontWeight.SemiBold;
        BindResource(byPeriod, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        content.Children.Add(byPeriod);

        var chartRow = new WrapPanel { ItemSpacing = 14, LineSpacing = 10 };

        // The donut and the centre StackPanel share one 118 by 118 Grid cell. The centre texts are
        // centered on both axes, so they overlay the middle of the chart.
        var chartHost = new Grid { Width = 118, Height = 118 };
        var donut = new DonutChart { Width = 118, Height = 118, Thickness = 18 };
        donut.Bind(DonutChart.SlicesProperty, new Binding("PeriodDistribution"));
        chartHost.Children.Add(donut);

        var centre = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 0,
        };
        // The centre number and its caption both come from the view model by binding, so they
        // change with the data rather than being fixed here.
        var total = BoundText("DistributionCenterValue");
        total.FontSize = 20;
        total.FontWeight = FontWeight.Bold;
        total.HorizontalAlignment = HorizontalAlignment.Center;
        BindResource(total, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        centre.Children.Add(total);

        var overlayText = BoundText("DistributionCenterLabel");
        overlayText.FontSize = 10;
        overlayText.Classes.Add("muted");
        overlayText.HorizontalAlignment = HorizontalAlignment.Center;
        centre.Children.Add(overlayText);
        chartHost.Children.Add(centre);
        chartRow.Children.Add(chartHost);

        // MinWidth 130 keeps the legend from shrinking beside the 118 px chart. In the WrapPanel,
        // the legend drops below the chart once the row is narrower than 118 + 14 + 130 = 262 px.
        var legend = new ItemsControl
        {
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 130,
            ItemTemplate = new FuncDataTemplate<PeriodSlice>((item, _) => ListRows.BuildLegendRow(new ResourceParents(this))),
        };
        // The legend binds to the same PeriodDistribution as the chart, so legend rows and slices
        // come from one collection.
        legend.Bind(ItemsControl.ItemsSourceProperty, new Binding("PeriodDistribution"));
        chartRow.Children.Add(legend);
        content.Children.Add(chartRow);

        var topPublishersTitle = LocalizedText("DashTopPublishers");
        topPublishersTitle.FontSize = 13;
        topPublishersTitle.FontWeight = FontWeight.SemiBold;
        BindResource(topPublishersTitle, TextBlock.ForegroundProperty, "TextPrimaryBrush");
        topPublishersTitle.Margin = new Thickness(0, 2, 0, 0);
        content.Children.Add(topPublishersTitle);

        // The items come from TopAuthorities, and each row is drawn with the ProgressRowTemplate
        // member.
        var topPublishers = new ItemsControl
        {
            ItemTemplate = ProgressRowTemplate,
        };
        topPublishers.Bind(ItemsControl.ItemsSourceProperty, new Binding("TopAuthorities"));
        content.Children.Add(topPublishers);

        card.Child = content;
        return card;
    }

    /// <summary>
    /// Builds the featured card in column 4, where columns 1 and 3 of the parent grid are 16 px
    /// spacers. Visibility follows HasFeatured.
    /// </summary>
    private Border BuildFeaturedCard()
    {
        var card = new Border { VerticalAlignment = VerticalAlignment.Stretch };
        Grid.SetColumn(card, 4);
        card.Classes.Add("card");
        // When HasFeatured is false the card hides, but column 4 is a star column and keeps its
        // share of the width, so that space stays empty.
        card.Bind(Visual.IsVisibleProperty, new Binding("HasFeatured"));

        var content = new StackPanel { Spacing = 10 };

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var title = LocalizedText("DashFeatured", "sectionTitle");
        Grid.SetColumn(title, 0);
        title.VerticalAlignment = VerticalAlignment.Center;
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        header.Children.Add(title);

        var badge = new Border { CornerRadius = new CornerRadius(8), Padding = new Thickness(8, 3, 8, 3) };
        Grid.SetColumn(badge, 1);
        BindResource(badge, Border.BackgroundProperty, "StatRedBg");
        var badgeContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        badgeContent.Children.Add(new Viewbox
        {
            Width = 13,
            Height = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Child = BuildIcon("IconHeart", "HeartBrush"),
        });
        var pick = LocalizedText("DashPick");
        pick.FontSize = 11;
        pick.FontWeight = FontWeight.SemiBold;
        BindResource(pick, TextBlock.ForegroundProperty, "HeartBrush");
        badgeContent.Children.Add(pick);
        badge.Child = badgeContent;
        header.Children.Add(badge);
        content.Children.Add(header);

        var imageFrame = new Border { Height = 150, CornerRadius = new CornerRadius(10), ClipToBounds = true };
        BindResource(imageFrame, Border.BackgroundProperty, "BackgroundBrush");
        // The whole image frame is a transparent, borderless button, so a click anywhere on the
        // thumbnail runs ShowZoomCommand. FeaturedFrontImagePath serves twice: as the command
        // parameter and, through PathToBitmap, as the thumbnail source.
        var enlargeButton = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(0),
            Cursor = new Cursor(StandardCursorType.Hand),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        enlargeButton.Bind(Button.CommandProperty, new Binding("ShowZoomCommand"));
        enlargeButton.Bind(Button.CommandParameterProperty, new Binding("FeaturedFrontImagePath"));
        Localize(enlargeButton, ToolTip.TipProperty, "CommonEnlarge");
        // UniformToFill scales the picture to cover the 150 px tall frame and crops it, and
        // ClipToBounds on the frame cuts off the overflow.
        var thumbnail = new Image { Stretch = Stretch.UniformToFill };
        // The converter is fetched once, at build time. If PathToBitmap cannot be found or is not
        // an IValueConverter, the cast yields null and the binding runs without a converter.
        thumbnail.Bind(Image.SourceProperty, new Binding("FeaturedFrontImagePath")
        {
            Converter = FindStaticResource("PathToBitmap") as IValueConverter,
        });
        enlargeButton.Content = thumbnail;
        imageFrame.Child = enlargeButton;
        content.Children.Add(imageFrame);

        var recommendationTitle = BoundText("FeaturedTitle");
        recommendationTitle.FontWeight = FontWeight.Bold;
        recommendationTitle.FontSize = 15;
        recommendationTitle.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(recommendationTitle);

        // The fixed 64 px label column keeps the four values aligned. Each AddDetailRow call fills
        // one Auto row, with indices 0 to 3.
        var details = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("64,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
        };
        AddDetailRow(details, 0, "FieldCity", "FeaturedPlace");
        var publisher = AddDetailRow(details, 1, "FieldPublisher", "FeaturedPublisher");
        // AddDetailRow returns the value TextBlock so the caller can adjust it. Here the publisher
        // is cut with an ellipsis, and the notes below it wrap.
        publisher.TextTrimming = TextTrimming.CharacterEllipsis;
        AddDetailRow(details, 2, "FieldYear", "FeaturedDate");
        var notes = AddDetailRow(details, 3, "FieldNotes", "FeaturedDescription");
        notes.TextWrapping = TextWrapping.Wrap;
        content.Children.Add(details);

        var navigation = new WrapPanel { ItemSpacing = 8, LineSpacing = 8 };

        // Previous and next both follow CanNavigateFeatured, so they appear and hide together. The
        // position counter between them has no visibility binding.
        var previous = new Button { Content = "‹" };
        previous.Classes.Add("ghost");
        previous.Bind(Button.CommandProperty, new Binding("PreviousFeaturedCommand"));
        previous.Bind(Visual.IsVisibleProperty, new Binding("CanNavigateFeatured"));
        navigation.Children.Add(previous);

        var counter = BoundText("FeaturedPosition");
        counter.VerticalAlignment = VerticalAlignment.Center;
        counter.Classes.Add("muted");
        counter.FontSize = 12;
        navigation.Children.Add(counter);

        var next = new Button { Content = "›" };
        next.Classes.Add("ghost");
        next.Bind(Button.CommandProperty, new Binding("NextFeaturedCommand"));
        next.Bind(Visual.IsVisibleProperty, new Binding("CanNavigateFeatured"));
        navigation.Children.Add(next);

        var open = new Button();
        Localize(open, ContentControl.ContentProperty, "CommonOpen");
        open.Classes.Add("accent");
        open.Bind(Button.CommandProperty, new Binding("OpenFeaturedCommand"));
        navigation.Children.Add(open);
        // BuildQuickAction adds an 8 px right and bottom margin meant for the quick-action strip.
        // Here it is reset to zero because the navigation WrapPanel already spaces its items 8 px
        // apart.
        var edit = BuildQuickAction("CommonEdit", "ghost", "ModifierCommand");
        edit.Margin = new Thickness(0);
        navigation.Children.Add(edit);
        var delete = BuildQuickAction("CommonDelete", "ghost", "SupprimerCommand");
        delete.Margin = new Thickness(0);
        navigation.Children.Add(delete);
        content.Children.Add(navigation);

        card.Child = content;
        return card;
    }

    /// <summary>
    /// Puts a muted localized label in column 0 and a bound value in column 1 of the given row,
    /// both at 12 px. It returns the value so the caller can set trimming or wrapping.
    /// </summary>
    private TextBlock AddDetailRow(Grid grid, int row, string labelKey, string valuePath)
    {
        var label = LocalizedText(labelKey, "muted");
        Grid.SetRow(label, row);
        Grid.SetColumn(label, 0);
        label.FontSize = 12;
        grid.Children.Add(label);

        var value = BoundText(valuePath);
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        value.FontSize = 12;
        grid.Children.Add(value);

        return value;
    }

    /// <summary>
    /// The button carries the "accent" class only while DistributionScope equals its own scope. For
    /// example, with DistributionScope 1, the scope-1 converter returns true and that button is
    /// highlighted, while the scope-0 button gets false and loses the class.
    /// </summary>
    private static Button BuildScopeButton(string labelKey, int scope)
    {
        var button = new Button { CommandParameter = scope.ToString() };
        Localize(button, ContentControl.ContentProperty, labelKey);
        button.Bind(Button.CommandProperty, new Binding("SelectDistributionScopeCommand"));
        button.BindClass("accent", new Binding("DistributionScope") { Converter = new FuncValueConverter<int, bool>(s => s == scope) }, null!);
        return button;
    }

    /// <summary>
    /// Serves both the quick-action strip and the featured card's edit and delete buttons.
    /// styleClass picks the look ("accent" or "ghost"), and commandPath names a DataContext command
    /// such as ModifierCommand or SupprimerCommand.
    /// </summary>
    private Button BuildQuickAction(string contentKey, string styleClass, string commandPath)
    {
        var button = new Button();
        Localize(button, ContentControl.ContentProperty, contentKey);
        button.Classes.Add(styleClass);
        button.Margin = new Thickness(0, 0, 8, 8);
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }

    /// <summary>
    /// The overlay sits in the root Panel above the ScrollViewer, and ZIndex 100 keeps it on top of
    /// the page. It fills the whole view when ZoomVisible is true.
    /// </summary>
    private Border BuildImagePreviewOverlay()
    {
        var overlay = new Border();
        overlay.Bind(Visual.IsVisibleProperty, new Binding("ZoomVisible"));
        overlay.Background = new ImmutableSolidColorBrush(0xE61B2A4A);
        overlay.ZIndex = 100;

        // The close button stretches over the entire overlay, so a click anywhere, on the image or
        // on the dimmed padding, runs CloseZoomCommand. The 40 px padding keeps the image clear of
        // the edges.
        var closeButton = new Button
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
        closeButton.Bind(Button.CommandProperty, new Binding("CloseZoomCommand"));
        Localize(closeButton, ToolTip.TipProperty, "CommonClickToClose");

        // Uniform keeps the whole picture visible, unlike the thumbnail's UniformToFill, which
        // crops.
        var image = new Image { Stretch = Stretch.Uniform };
        image.Bind(Image.SourceProperty, new Binding("ZoomImagePath")
        {
            Converter = FindStaticResource("PathToBitmap") as IValueConverter,
            ConverterParameter = "1600",
        });
        closeButton.Content = image;
        overlay.Child = closeButton;

        return overlay;
    }

    /// <summary>
    /// Looks up the icon geometry by key and binds its fill to a brush resource. If the key is
    /// missing or is not a Geometry, Data is null and the path draws nothing.
    /// </summary>
    private Path BuildIcon(string iconKey, string fillKey)
    {
        var path = new Path { Data = FindStaticResource(iconKey) as Geometry };
        BindResource(path, Shape.FillProperty, fillKey);
        return path;
    }

    /// <summary>
    /// Creates a TextBlock whose text is the translation for key. The style class is added only
    /// when one is given.
    /// </summary>
    private static TextBlock LocalizedText(string key, string? styleClass = null)
    {
        var text = new TextBlock();
        Localize(text, TextBlock.TextProperty, key);
        if (styleClass != null)
        {
            text.Classes.Add(styleClass);
        }
        return text;
    }

    /// <summary>
    /// Works like LocalizedText, except the text follows a DataContext binding path instead of a
    /// translation key.
    /// </summary>
    private static TextBlock BoundText(string path, string? styleClass = null)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path));
        if (styleClass != null)
        {
            text.Classes.Add(styleClass);
        }
        return text;
    }

    /// <summary>
    /// TExtension.ProvideValue can return a binding, an observable or a plain value, and each needs
    /// a different call. Bindings and observables keep updating the property, while anything else
    /// is set once as a fixed value. BindingBase is tested first, so a result that is both kinds is
    /// bound as a binding.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new TExtension(key).ProvideValue(null!);
        switch (value)
        {
            case BindingBase binding:
                target.Bind(property, binding);
                break;
            case IObservable<object?> observable:
                target.Bind(property, observable);
                break;
            default:
                target.SetValue(property, value);
                break;
        }
    }

    /// <summary>
    /// GetResourceObservable produces the resource's current value and produces it again whenever
    /// the resource changes. For example, replacing "StatBlueBg" recolors the first stat card
    /// without any rebuild.
    /// </summary>
    private void BindResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        target.Bind(property, this.GetResourceObservable(key));
    }

    /// <summary>
    /// Searches this control's resource scope first and falls back to Application.Current. It
    /// returns null when neither has the key or when no application exists. Unlike BindResource,
    /// the result is a single snapshot that does not track later changes.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        return this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);
    }
}
